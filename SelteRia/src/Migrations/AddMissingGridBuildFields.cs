/*
 * Entity Framework Core migration that adds nullable tagging and grid-build columns to SO_Line and
 * SO_Class and links SO_Line rows to one another. Up adds the columns first and then the index and
 * foreign key that rest on LineTagID. Down undoes these steps in the opposite order, so each
 * object is removed before the column it depends on.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241122013542_AddMissingGridBuildFields")]
    public partial class AddMissingGridBuildFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing SO_Line rows stay valid with no value; once set, it holds the
            // ID of another SO_Line row.
            migrationBuilder.AddColumn<long>(
                name: "LineTagID",
                table: "SO_Line",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RoomCode",
                table: "SO_Class",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "SameID",
                table: "SO_Class",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TagLevel",
                table: "SO_Class",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "TeacherCode",
                table: "SO_Class",
                type: "nvarchar(max)",
                nullable: true);

            // The filter lets any number of rows hold NULL, while each non-null LineTagID may
            // appear only once, so a line can be tagged by at most one other line.
            migrationBuilder.CreateIndex(
                name: "IX_SO_Line_LineTagID",
                table: "SO_Line",
                column: "LineTagID",
                unique: true,
                filter: "[LineTagID] IS NOT NULL");

            // Self-referencing key: LineTagID must match an existing SO_Line.ID.
            migrationBuilder.AddForeignKey(
                name: "FK_SO_Line_TaggedLine",
                table: "SO_Line",
                column: "LineTagID",
                principalTable: "SO_Line",
                principalColumn: "ID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key and the index must go before LineTagID, since both depend on that column.
            migrationBuilder.DropForeignKey(
                name: "FK_SO_Line_TaggedLine",
                table: "SO_Line");

            migrationBuilder.DropIndex(
                name: "IX_SO_Line_LineTagID",
                table: "SO_Line");

            // Dropping these columns discards whatever data they hold.
            migrationBuilder.DropColumn(
                name: "LineTagID",
                table: "SO_Line");

            migrationBuilder.DropColumn(
                name: "RoomCode",
                table: "SO_Class");

            migrationBuilder.DropColumn(
                name: "SameID",
                table: "SO_Class");

            migrationBuilder.DropColumn(
                name: "TagLevel",
                table: "SO_Class");

            migrationBuilder.DropColumn(
                name: "TeacherCode",
                table: "SO_Class");
        }
    }
}
