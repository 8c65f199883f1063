/*
 * Adds optional links from four tables (SIF.SIFConsumptions, LISSConsumptions, DO_Calendars and
 * ArchiveGroup) to the Campus and TermDateRange tables, and removes them again on rollback. Up
 * works in three passes: it adds a nullable int CampusID and TermDateRangeID column to each table,
 * indexes each new column, then adds a foreign key from each column to the ID of its principal
 * table. Down removes the same eight columns in reverse dependency order: foreign keys first, then
 * indexes, then columns. Both methods refer to each constraint and index by name, so Down only
 * finds what Up created while those names match exactly.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20240918041614_AddCampusTermDateLinks")]
    public partial class AddCampusTermDateLinks : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns are nullable, so existing rows receive NULL and need no default value.
            // Every operation on SIFConsumptions passes schema "SIF"; leaving it out would make
            // the operation target a table of that name in the default schema instead.
            migrationBuilder.AddColumn<int>(
                name: "CampusID",
                schema: "SIF",
                table: "SIFConsumptions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions",
                type: "int",
                nullable: true);

            // LISSConsumptions, DO_Calendars and ArchiveGroup pass no schema, so these operations
            // act on tables in the default schema.
            migrationBuilder.AddColumn<int>(
                name: "CampusID",
                table: "LISSConsumptions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TermDateRangeID",
                table: "LISSConsumptions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "CampusID",
                table: "DO_Calendars",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TermDateRangeID",
                table: "DO_Calendars",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "CampusID",
                table: "ArchiveGroup",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TermDateRangeID",
                table: "ArchiveGroup",
                type: "int",
                nullable: true);

            // Indexes are created only after all eight columns exist, because each one names a
            // column added above. Index names follow IX_<table>_<column> and must stay identical
            // to the names given to DropIndex in Down.
            migrationBuilder.CreateIndex(
                name: "IX_SIFConsumptions_CampusID",
                schema: "SIF",
                table: "SIFConsumptions",
                column: "CampusID");

            migrationBuilder.CreateIndex(
                name: "IX_SIFConsumptions_TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions",
                column: "TermDateRangeID");

            migrationBuilder.CreateIndex(
                name: "IX_LISSConsumptions_CampusID",
                table: "LISSConsumptions",
                column: "CampusID");

            migrationBuilder.CreateIndex(
                name: "IX_LISSConsumptions_TermDateRangeID",
                table: "LISSConsumptions",
                column: "TermDateRangeID");

            migrationBuilder.CreateIndex(
                name: "IX_DO_Calendars_CampusID",
                table: "DO_Calendars",
                column: "CampusID");

            migrationBuilder.CreateIndex(
                name: "IX_DO_Calendars_TermDateRangeID",
                table: "DO_Calendars",
                column: "TermDateRangeID");

            migrationBuilder.CreateIndex(
                name: "IX_ArchiveGroup_CampusID",
                table: "ArchiveGroup",
                column: "CampusID");

            migrationBuilder.CreateIndex(
                name: "IX_ArchiveGroup_TermDateRangeID",
                table: "ArchiveGroup",
                column: "TermDateRangeID");

            // No onDelete argument is given, so each key uses the AddForeignKey default,
            // ReferentialAction.NoAction. The database therefore refuses to delete a Campus or
            // TermDateRange row that any of these tables still references, rather than cascading
            // or setting the column to NULL. Because the columns are nullable, NULL values pass
            // the check, and only non-null values must match an existing ID.
            migrationBuilder.AddForeignKey(
                name: "FK_ArchiveGroup_Campus_CampusID",
                table: "ArchiveGroup",
                column: "CampusID",
                principalTable: "Campus",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_ArchiveGroup_TermDateRange_TermDateRangeID",
                table: "ArchiveGroup",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_DO_Calendars_Campus_CampusID",
                table: "DO_Calendars",
                column: "CampusID",
                principalTable: "Campus",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_DO_Calendars_TermDateRange_TermDateRangeID",
                table: "DO_Calendars",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_LISSConsumptions_Campus_CampusID",
                table: "LISSConsumptions",
                column: "CampusID",
                principalTable: "Campus",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_LISSConsumptions_TermDateRange_TermDateRangeID",
                table: "LISSConsumptions",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");

            // The dependent table is in the SIF schema, but principalSchema is not given, so
            // Campus and TermDateRange are resolved in the default schema, as for the other three
            // tables.
            migrationBuilder.AddForeignKey(
                name: "FK_SIFConsumptions_Campus_CampusID",
                schema: "SIF",
                table: "SIFConsumptions",
                column: "CampusID",
                principalTable: "Campus",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_SIFConsumptions_TermDateRange_TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first, because the columns below cannot be removed while a
            // constraint still uses them. Each is dropped by the name Up gave it, so renaming one
            // side without the other makes rollback fail.
            migrationBuilder.DropForeignKey(
                name: "FK_ArchiveGroup_Campus_CampusID",
                table: "ArchiveGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_ArchiveGroup_TermDateRange_TermDateRangeID",
                table: "ArchiveGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_DO_Calendars_Campus_CampusID",
                table: "DO_Calendars");

            migrationBuilder.DropForeignKey(
                name: "FK_DO_Calendars_TermDateRange_TermDateRangeID",
                table: "DO_Calendars");

            migrationBuilder.DropForeignKey(
                name: "FK_LISSConsumptions_Campus_CampusID",
                table: "LISSConsumptions");

            migrationBuilder.DropForeignKey(
                name: "FK_LISSConsumptions_TermDateRange_TermDateRangeID",
                table: "LISSConsumptions");

            migrationBuilder.DropForeignKey(
                name: "FK_SIFConsumptions_Campus_CampusID",
                schema: "SIF",
                table: "SIFConsumptions");

            migrationBuilder.DropForeignKey(
                name: "FK_SIFConsumptions_TermDateRange_TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions");

            // Indexes go next, after their foreign keys and before their columns, because on
            // providers such as SQL Server an index still built on a column blocks dropping that
            // column.
            migrationBuilder.DropIndex(
                name: "IX_SIFConsumptions_CampusID",
                schema: "SIF",
                table: "SIFConsumptions");

            migrationBuilder.DropIndex(
                name: "IX_SIFConsumptions_TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions");

            migrationBuilder.DropIndex(
                name: "IX_LISSConsumptions_CampusID",
                table: "LISSConsumptions");

            migrationBuilder.DropIndex(
                name: "IX_LISSConsumptions_TermDateRangeID",
                table: "LISSConsumptions");

            migrationBuilder.DropIndex(
                name: "IX_DO_Calendars_CampusID",
                table: "DO_Calendars");

            migrationBuilder.DropIndex(
                name: "IX_DO_Calendars_TermDateRangeID",
                table: "DO_Calendars");

            migrationBuilder.DropIndex(
                name: "IX_ArchiveGroup_CampusID",
                table: "ArchiveGroup");

            migrationBuilder.DropIndex(
                name: "IX_ArchiveGroup_TermDateRangeID",
                table: "ArchiveGroup");

            // Dropping the columns discards every stored campus and term range link. Rolling back
            // and then reapplying Up brings the columns back empty, with NULL in every row, not
            // with their old values.
            migrationBuilder.DropColumn(
                name: "CampusID",
                schema: "SIF",
                table: "SIFConsumptions");

            migrationBuilder.DropColumn(
                name: "TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions");

            migrationBuilder.DropColumn(
                name: "CampusID",
                table: "LISSConsumptions");

            migrationBuilder.DropColumn(
                name: "TermDateRangeID",
                table: "LISSConsumptions");

            migrationBuilder.DropColumn(
                name: "CampusID",
                table: "DO_Calendars");

            migrationBuilder.DropColumn(
                name: "TermDateRangeID",
                table: "DO_Calendars");

            migrationBuilder.DropColumn(
                name: "CampusID",
                table: "ArchiveGroup");

            migrationBuilder.DropColumn(
                name: "TermDateRangeID",
                table: "ArchiveGroup");
        }
    }
}
