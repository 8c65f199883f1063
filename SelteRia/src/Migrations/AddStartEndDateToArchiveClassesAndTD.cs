/*
 * Declares an Entity Framework Core migration type with an empty public parameterless constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddStartEndDateToArchiveClassesAndTD : Migration
    {
        public AddStartEndDateToArchiveClassesAndTD()
        {
        }
    }
}
