/*
 * Reverts the term-date schema change by dropping two tables, TermDateRange first and then
 * TermDates.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddTermDates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes all of its rows, so rolling back loses any stored term
            // dates.
            migrationBuilder.DropTable(
                name: "TermDateRange");

            migrationBuilder.DropTable(
                name: "TermDates");
        }
    }
}
