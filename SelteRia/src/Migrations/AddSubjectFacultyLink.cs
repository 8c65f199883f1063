/*
 * An Entity Framework Core migration that links subjects to faculties. Up adds a nullable
 * FacultyID column to Subject, indexes it and adds a foreign key to Faculty.ID. Down undoes these
 * steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20240930010228_AddSubjectFacultyLink")]
    public partial class AddSubjectFacultyLink : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Subject rows get null here and need no faculty value when the
            // migration runs.
            migrationBuilder.AddColumn<int>(
                name: "FacultyID",
                table: "Subject",
                type: "int",
                nullable: true);

            // The index on the new key column supports looking up subjects by faculty.
            migrationBuilder.CreateIndex(
                name: "IX_Subject_FacultyID",
                table: "Subject",
                column: "FacultyID");

            migrationBuilder.AddForeignKey(
                name: "FK_Subject_Faculty",
                table: "Subject",
                column: "FacultyID",
                principalTable: "Faculty",
                principalColumn: "ID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first, since the column cannot be dropped while the foreign key
            // still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Subject_Faculty",
                table: "Subject");

            migrationBuilder.DropIndex(
                name: "IX_Subject_FacultyID",
                table: "Subject");

            // Dropping the column discards every stored subject-to-faculty assignment.
            migrationBuilder.DropColumn(
                name: "FacultyID",
                table: "Subject");
        }
    }
}
