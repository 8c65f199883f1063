/*
 * Renames two columns of the Student_Opinionaire table when the migration is applied, and renames
 * them back when it is rolled back. A rename keeps the stored values, so each column's existing
 * data carries over under its new name.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241108022106_ReorganiseSOStudentFields")]
    public partial class ReorganiseSOStudentFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "Would_You_Like_Translation_Adaptation",
                table: "Student_Opinionaire",
                newName: "Would_You_Like_Translation");

            // Neither new name in Up matches the other rename's old name, so the two renames can
            // run in either order.
            migrationBuilder.RenameColumn(
                name: "Would_You_Like_a_Browser_Translation",
                table: "Student_Opinionaire",
                newName: "To_Best_of_Students_Knowledge_Item_Appropriately_Measures_This_Standard");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down undoes each rename from Up by swapping old and new names.
            migrationBuilder.RenameColumn(
                name: "Would_You_Like_Translation",
                table: "Student_Opinionaire",
                newName: "Would_You_Like_Translation_Adaptation");

            migrationBuilder.RenameColumn(
                name: "To_Best_of_Students_Knowledge_Item_Appropriately_Measures_This_Standard",
                table: "Student_Opinionaire",
                newName: "Would_You_Like_a_Browser_Translation");
        }
    }
}
