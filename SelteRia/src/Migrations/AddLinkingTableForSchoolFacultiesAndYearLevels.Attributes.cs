using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20240624044311_AddLinkingTableForSchoolFacultiesAndYearLevels")]
    public partial class AddLinkingTableForSchoolFacultiesAndYearLevels : Migration
    {
    }
}
