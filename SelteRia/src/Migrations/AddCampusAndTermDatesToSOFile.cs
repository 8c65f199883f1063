/*
 * Extends the SO_File table so each row can optionally point at a Campus and a TermDateRange row
 * by ID. Up adds both nullable int columns, indexes each, then adds foreign keys to them. Down
 * undoes this in reverse order: keys, then indexes, then columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Metadata;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations;
[DbContext(typeof(TDSContext))]
[Migration("20241229011406_AddCampusAndTermDatesToSOFile")]
public partial class AddCampusAndTermDatesToSOFile : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing SO_File rows receive NULL and need no default value.
        migrationBuilder.AddColumn<int>(
            name: "CampusID",
            table: "SO_File",
            type: "int",
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "TermDateRangeID",
            table: "SO_File",
            type: "int",
            nullable: true);

        migrationBuilder.CreateIndex(
            name: "IX_SO_File_CampusID",
            table: "SO_File",
            column: "CampusID");

        migrationBuilder.CreateIndex(
            name: "IX_SO_File_TermDateRangeID",
            table: "SO_File",
            column: "TermDateRangeID");

        // Added only after the columns exist. NoAction makes deleting a referenced Campus row fail
        // rather than cascade to or null out the file rows.
        migrationBuilder.AddForeignKey(
            name: "FK_SO_File_Campus",
            table: "SO_File",
            column: "CampusID",
            principalTable: "Campus",
            principalColumn: "ID",
            onDelete: ReferentialAction.NoAction);

        migrationBuilder.AddForeignKey(
            name: "FK_SO_File_TermDateRange",
            table: "SO_File",
            column: "TermDateRangeID",
            principalTable: "TermDateRange",
            principalColumn: "ID",
            onDelete: ReferentialAction.NoAction);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Keys are dropped first because the columns cannot be removed while constraints still
        // reference them.
        migrationBuilder.DropForeignKey(
            name: "FK_SO_File_Campus",
            table: "SO_File");

        migrationBuilder.DropForeignKey(
            name: "FK_SO_File_TermDateRange",
            table: "SO_File");

        migrationBuilder.DropIndex(
            name: "IX_SO_File_CampusID",
            table: "SO_File");

        migrationBuilder.DropIndex(
            name: "IX_SO_File_TermDateRangeID",
            table: "SO_File");

        // Dropping the columns discards any campus and term links stored since Up ran.
        migrationBuilder.DropColumn(
            name: "CampusID",
            table: "SO_File");

        migrationBuilder.DropColumn(
            name: "TermDateRangeID",
            table: "SO_File");
    }
}
