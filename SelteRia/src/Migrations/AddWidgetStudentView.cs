/*
 * Rolls back this Entity Framework Core migration by dropping the WidgetFiles, Widgets and
 * WidgetUrls tables, in that order.
 */
#nullable disable

namespace SelteRia.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class AddWidgetStudentView : Migration
    {
        /// <summary>
        /// Runs when the database is reverted past this migration, and each drop also deletes the
        /// rows stored in that table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "WidgetFiles");

            migrationBuilder.DropTable(
                name: "Widgets");

            migrationBuilder.DropTable(
                name: "WidgetUrls");
        }
    }
}
