/*
 * Lets each Faculty row point to another Faculty row as its parent, adding a self-referencing key
 * on upgrade and removing it on downgrade.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20240624010715_AddFacultyHierarchy")]
    public partial class AddFacultyHierarchy : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table get NULL and need no parent value when the
            // column is added.
            migrationBuilder.AddColumn<int>(
                name: "ParentID",
                table: "Faculty",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Faculty_ParentID",
                table: "Faculty",
                column: "ParentID");

            // The principal table is Faculty itself, so any non-null ParentID must match an
            // existing Faculty ID.
            migrationBuilder.AddForeignKey(
                name: "FK_Faculty_Parent",
                table: "Faculty",
                column: "ParentID",
                principalTable: "Faculty",
                principalColumn: "ID");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up in reverse order: the foreign key goes first, because the column cannot be
            // dropped while the constraint still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Faculty_Parent",
                table: "Faculty");

            migrationBuilder.DropIndex(
                name: "IX_Faculty_ParentID",
                table: "Faculty");

            migrationBuilder.DropColumn(
                name: "ParentID",
                table: "Faculty");
        }
    }
}
