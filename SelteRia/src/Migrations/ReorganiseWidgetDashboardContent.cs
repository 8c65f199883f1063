/*
 * Undoes a schema change: it removes three foreign keys, three tables and three indexes, then
 * renames the Widgets column DashboardID to SchoolID. Constraints are dropped first and the rename
 * comes last.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class ReorganiseWidgetDashboardContent : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first, because a table or index a constraint depends on cannot be
            // dropped while that constraint remains.
            migrationBuilder.DropForeignKey(
                name: "FK_WidgetFile_Widget",
                table: "WidgetFiles");

            migrationBuilder.DropForeignKey(
                name: "FK_Widget_Dashboard",
                table: "Widgets");

            migrationBuilder.DropForeignKey(
                name: "FK_WidgetUrl_Widget",
                table: "WidgetUrls");

            migrationBuilder.DropTable(
                name: "DashboardBanner");

            migrationBuilder.DropTable(
                name: "WidgetContact");

            // Dashboards can be dropped here because FK_Widget_Dashboard was removed above.
            migrationBuilder.DropTable(
                name: "Dashboards");

            migrationBuilder.DropIndex(
                name: "IX_WidgetUrl_WidgetID",
                table: "WidgetUrls");

            migrationBuilder.DropIndex(
                name: "IX_Widget_DashboardID",
                table: "Widgets");

            migrationBuilder.DropIndex(
                name: "IX_WidgetFiles_WidgetID",
                table: "WidgetFiles");

            // The rename runs only after the Widgets foreign key and index are gone.
            migrationBuilder.RenameColumn(
                name: "DashboardID",
                table: "Widgets",
                newName: "SchoolID");
        }
    }
}
