/*
 * Moves five foreign keys from the TermDateRange table to the TermDates table, on ArchiveGroup,
 * DO_Calendars, LISSConsumptions, SIF.SIFConsumptions and SO_File, and renames each
 * TermDateRangeID column and its index to TermDatesID. Up works in three passes. It drops all five
 * old constraints, then renames every column and index pair, then adds the new constraints against
 * TermDates.ID. Down runs the same three passes in the same table order to bring back the old
 * names and targets. Columns are renamed rather than copied, so the stored ID values carry over
 * unchanged and now point at the new table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250818020616_ChangeDataLinkFromSemesterToYear")]
    public partial class ChangeDataLinkFromSemesterToYear : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old constraints are dropped before any rename or new constraint. Each is dropped
            // by its exact name, so these strings must match the names the database holds.
            migrationBuilder.DropForeignKey(
                name: "FK_ArchiveGroup_TermDateRange_TermDateRangeID",
                table: "ArchiveGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_DO_Calendars_TermDateRange_TermDateRangeID",
                table: "DO_Calendars");

            migrationBuilder.DropForeignKey(
                name: "FK_LISSConsumptions_TermDateRange_TermDateRangeID",
                table: "LISSConsumptions");

            // SIFConsumptions lives in the SIF schema, so every call that touches it passes the
            // schema. The other four tables use the default schema.
            migrationBuilder.DropForeignKey(
                name: "FK_SIFConsumptions_TermDateRange_TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions");

            // This constraint does not follow the FK_Table_Principal_Column pattern of the other
            // four. It is dropped, recreated and restored in Down under its own short name.
            migrationBuilder.DropForeignKey(
                name: "FK_SO_File_TermDateRange",
                table: "SO_File");

            // A rename keeps the column's existing values, so no data moves here and only the name
            // changes.
            migrationBuilder.RenameColumn(
                name: "TermDateRangeID",
                table: "SO_File",
                newName: "TermDatesID");

            // Each index is renamed straight after its column, so its name stays in step with the
            // column it covers. Down reverses these names one for one.
            migrationBuilder.RenameIndex(
                name: "IX_SO_File_TermDateRangeID",
                table: "SO_File",
                newName: "IX_SO_File_TermDatesID");

            // The schema is given again here. Without it, the rename would look for
            // SIFConsumptions in the default schema.
            migrationBuilder.RenameColumn(
                name: "TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions",
                newName: "TermDatesID");

            migrationBuilder.RenameIndex(
                name: "IX_SIFConsumptions_TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions",
                newName: "IX_SIFConsumptions_TermDatesID");

            migrationBuilder.RenameColumn(
                name: "TermDateRangeID",
                table: "LISSConsumptions",
                newName: "TermDatesID");

            migrationBuilder.RenameIndex(
                name: "IX_LISSConsumptions_TermDateRangeID",
                table: "LISSConsumptions",
                newName: "IX_LISSConsumptions_TermDatesID");

            migrationBuilder.RenameColumn(
                name: "TermDateRangeID",
                table: "DO_Calendars",
                newName: "TermDatesID");

            migrationBuilder.RenameIndex(
                name: "IX_DO_Calendars_TermDateRangeID",
                table: "DO_Calendars",
                newName: "IX_DO_Calendars_TermDatesID");

            migrationBuilder.RenameColumn(
                name: "TermDateRangeID",
                table: "ArchiveGroup",
                newName: "TermDatesID");

            migrationBuilder.RenameIndex(
                name: "IX_ArchiveGroup_TermDateRangeID",
                table: "ArchiveGroup",
                newName: "IX_ArchiveGroup_TermDatesID");

            // The TermDates table, with an ID column, must already exist when this runs. The
            // renamed columns keep their old values, so a stored ID with no matching TermDates.ID
            // can make this step fail on databases that check existing rows. No onDelete is
            // passed, so MigrationBuilder's default of NoAction applies.
            migrationBuilder.AddForeignKey(
                name: "FK_ArchiveGroup_TermDates_TermDatesID",
                table: "ArchiveGroup",
                column: "TermDatesID",
                principalTable: "TermDates",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_DO_Calendars_TermDates_TermDatesID",
                table: "DO_Calendars",
                column: "TermDatesID",
                principalTable: "TermDates",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_LISSConsumptions_TermDates_TermDatesID",
                table: "LISSConsumptions",
                column: "TermDatesID",
                principalTable: "TermDates",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_SIFConsumptions_TermDates_TermDatesID",
                schema: "SIF",
                table: "SIFConsumptions",
                column: "TermDatesID",
                principalTable: "TermDates",
                principalColumn: "ID");

            // This is the last of the five new constraints. After it, every renamed column
            // references TermDates.ID.
            migrationBuilder.AddForeignKey(
                name: "FK_SO_File_TermDates",
                table: "SO_File",
                column: "TermDatesID",
                principalTable: "TermDates",
                principalColumn: "ID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down first drops the constraints that Up created, using their new names. These names
            // must match Up exactly, or the rollback stops at this point.
            migrationBuilder.DropForeignKey(
                name: "FK_ArchiveGroup_TermDates_TermDatesID",
                table: "ArchiveGroup");

            migrationBuilder.DropForeignKey(
                name: "FK_DO_Calendars_TermDates_TermDatesID",
                table: "DO_Calendars");

            migrationBuilder.DropForeignKey(
                name: "FK_LISSConsumptions_TermDates_TermDatesID",
                table: "LISSConsumptions");

            // The SIF schema is needed to find this constraint, just as it was in Up.
            migrationBuilder.DropForeignKey(
                name: "FK_SIFConsumptions_TermDates_TermDatesID",
                schema: "SIF",
                table: "SIFConsumptions");

            migrationBuilder.DropForeignKey(
                name: "FK_SO_File_TermDates",
                table: "SO_File");

            // The renames go back in the same table order as in Up, column first and then index,
            // so each index name again matches its restored column.
            migrationBuilder.RenameColumn(
                name: "TermDatesID",
                table: "SO_File",
                newName: "TermDateRangeID");

            migrationBuilder.RenameIndex(
                name: "IX_SO_File_TermDatesID",
                table: "SO_File",
                newName: "IX_SO_File_TermDateRangeID");

            migrationBuilder.RenameColumn(
                name: "TermDatesID",
                schema: "SIF",
                table: "SIFConsumptions",
                newName: "TermDateRangeID");

            migrationBuilder.RenameIndex(
                name: "IX_SIFConsumptions_TermDatesID",
                schema: "SIF",
                table: "SIFConsumptions",
                newName: "IX_SIFConsumptions_TermDateRangeID");

            migrationBuilder.RenameColumn(
                name: "TermDatesID",
                table: "LISSConsumptions",
                newName: "TermDateRangeID");

            migrationBuilder.RenameIndex(
                name: "IX_LISSConsumptions_TermDatesID",
                table: "LISSConsumptions",
                newName: "IX_LISSConsumptions_TermDateRangeID");

            migrationBuilder.RenameColumn(
                name: "TermDatesID",
                table: "DO_Calendars",
                newName: "TermDateRangeID");

            migrationBuilder.RenameIndex(
                name: "IX_DO_Calendars_TermDatesID",
                table: "DO_Calendars",
                newName: "IX_DO_Calendars_TermDateRangeID");

            migrationBuilder.RenameColumn(
                name: "TermDatesID",
                table: "ArchiveGroup",
                newName: "TermDateRangeID");

            migrationBuilder.RenameIndex(
                name: "IX_ArchiveGroup_TermDatesID",
                table: "ArchiveGroup",
                newName: "IX_ArchiveGroup_TermDateRangeID");

            // This brings back the original link to TermDateRange.ID, so that table must still
            // exist. Rows written to TermDatesID after Up may hold IDs that are not in
            // TermDateRange, which can make this step fail on databases that check existing data.
            migrationBuilder.AddForeignKey(
                name: "FK_ArchiveGroup_TermDateRange_TermDateRangeID",
                table: "ArchiveGroup",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_DO_Calendars_TermDateRange_TermDateRangeID",
                table: "DO_Calendars",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_LISSConsumptions_TermDateRange_TermDateRangeID",
                table: "LISSConsumptions",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");

            migrationBuilder.AddForeignKey(
                name: "FK_SIFConsumptions_TermDateRange_TermDateRangeID",
                schema: "SIF",
                table: "SIFConsumptions",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");

            // This restores the short-named SO_File constraint exactly as Up dropped it, which
            // leaves all five tables in their state before Up.
            migrationBuilder.AddForeignKey(
                name: "FK_SO_File_TermDateRange",
                table: "SO_File",
                column: "TermDateRangeID",
                principalTable: "TermDateRange",
                principalColumn: "ID");
        }
    }
}
