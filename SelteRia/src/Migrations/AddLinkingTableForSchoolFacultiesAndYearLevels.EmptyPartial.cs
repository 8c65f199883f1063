#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddLinkingTableForSchoolFacultiesAndYearLevels : Migration
    {
    }
}
