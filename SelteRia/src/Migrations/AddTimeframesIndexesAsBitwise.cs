/*
 * An Entity Framework Core migration adds a non-nullable bigint column TimeframeIndexes to four
 * tables, and a non-nullable bit column AllDay to three of them. DO_TeacherReplacements gets no
 * AllDay column. Up adds the columns and Down drops the same seven, so the two can be applied and
 * rolled back as a pair. Existing rows take the declared defaults.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SelteRia.DBData.Primary;


namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20251104044813_AddTimeframesIndexesAsBitwise")]
    public partial class AddTimeframesIndexesAsBitwise : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Adding a non-nullable column to a table that already has rows needs a default, so
            // every existing replacement row starts with TimeframeIndexes = 0.
            migrationBuilder.AddColumn<long>(
                name: "TimeframeIndexes",
                table: "DO_TeacherReplacements",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Existing absence rows get AllDay = false, so none of them counts as all-day until
            // the value is written.
            migrationBuilder.AddColumn<bool>(
                name: "AllDay",
                table: "DO_TeacherAbsences",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<long>(
                name: "TimeframeIndexes",
                table: "DO_TeacherAbsences",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // The columns on room availability follow the same pattern as on teacher absences:
            // AllDay defaults to false and TimeframeIndexes to 0.
            migrationBuilder.AddColumn<bool>(
                name: "AllDay",
                table: "DO_RoomAvailability",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<long>(
                name: "TimeframeIndexes",
                table: "DO_RoomAvailability",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Emergency teacher availability is the last of the three tables that get both
            // columns.
            migrationBuilder.AddColumn<bool>(
                name: "AllDay",
                table: "DO_EmergencyTeacherAvailability",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<long>(
                name: "TimeframeIndexes",
                table: "DO_EmergencyTeacherAvailability",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes exactly the columns Up added, and any values stored in them are lost on
            // rollback.
            migrationBuilder.DropColumn(
                name: "TimeframeIndexes",
                table: "DO_TeacherReplacements");

            migrationBuilder.DropColumn(
                name: "AllDay",
                table: "DO_TeacherAbsences");

            migrationBuilder.DropColumn(
                name: "TimeframeIndexes",
                table: "DO_TeacherAbsences");

            migrationBuilder.DropColumn(
                name: "AllDay",
                table: "DO_RoomAvailability");

            migrationBuilder.DropColumn(
                name: "TimeframeIndexes",
                table: "DO_RoomAvailability");

            migrationBuilder.DropColumn(
                name: "AllDay",
                table: "DO_EmergencyTeacherAvailability");

            // The last drop leaves all four tables with the columns they had before Up ran.
            migrationBuilder.DropColumn(
                name: "TimeframeIndexes",
                table: "DO_EmergencyTeacherAvailability");
        }
    }
}
