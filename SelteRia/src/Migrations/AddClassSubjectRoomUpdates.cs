/*
 * Rolls the database schema back when Entity Framework Core reverts this migration: it removes the
 * Classes, SchoolRooms and SchoolSubjects tables, then strips four columns from Subject, and
 * finally renames an index on ST_Class.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddClassSubjectRoomUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each DropTable deletes its table along with any rows it holds.
            migrationBuilder.DropTable(
                name: "Classes");

            migrationBuilder.DropTable(
                name: "SchoolRooms");

            migrationBuilder.DropTable(
                name: "SchoolSubjects");

            // Balance1, Balance2, ClassCount and CodeGenScheme are dropped one at a time, and
            // their data in Subject is lost.
            migrationBuilder.DropColumn(
                name: "Balance1",
                table: "Subject");

            migrationBuilder.DropColumn(
                name: "Balance2",
                table: "Subject");

            migrationBuilder.DropColumn(
                name: "ClassCount",
                table: "Subject");

            migrationBuilder.DropColumn(
                name: "CodeGenScheme",
                table: "Subject");

            // Only the index name changes; the indexed columns stay as they are.
            migrationBuilder.RenameIndex(
                name: "IX_Subject_Instance1",
                table: "ST_Class",
                newName: "IX_Subject_Instance");
        }
    }
}
