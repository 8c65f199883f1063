/*
 * Schema migration that adds two linking tables, each pairing a school ID with either a faculty ID
 * or a year level ID as non-nullable int columns. Up creates both tables, then indexes each
 * table's second column; Down drops the two tables.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SelteRia.DBData.Primary.TDSContext))]
    [Migration("20240624044311_AddLinkingTableForSchoolFacultiesAndYearLevels")]
    public partial class AddLinkingTableForSchoolFacultiesAndYearLevels : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "SchoolFaculty",
                columns: table => new
                {
                    SchoolID = table.Column<int>(type: "int", nullable: false),
                    FacultyID = table.Column<int>(type: "int", nullable: false)
                });

            migrationBuilder.CreateTable(
                name: "SchoolYearLevel",
                columns: table => new
                {
                    SchoolID = table.Column<int>(type: "int", nullable: false),
                    YearLevelID = table.Column<int>(type: "int", nullable: false)
                });

            // The indexes must come after the CreateTable calls above, since each names one of
            // those tables; they serve lookups by faculty or year level.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolFaculty_FacultyID",
                table: "SchoolFaculty",
                column: "FacultyID");

            migrationBuilder.CreateIndex(
                name: "IX_SchoolYearLevel_YearLevelID",
                table: "SchoolYearLevel",
                column: "YearLevelID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also drops its indexes, so Down has no separate DropIndex calls.
            migrationBuilder.DropTable(
                name: "SchoolFaculty");

            migrationBuilder.DropTable(
                name: "SchoolYearLevel");
        }
    }
}
