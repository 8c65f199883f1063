/*
 * Changes the yard-duty and archive tables of TDSContext. Up relaxes yard-duty session times to
 * nullable and adds Key, Load and Site columns. It also converts Archive_Periods start and end
 * times from whole minutes stored as int into SQL time, and Down undoes each step in reverse. The
 * period conversion copies values through temporary StartTime1/EndTime1 columns: add them
 * nullable, fill them with an UPDATE, drop the originals, rename, then make them non-null. The
 * index on Archive_TDID is dropped before that sequence and recreated after it.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20240130032645_CleanupPeriodSessionTimeFields")]
    public partial class CleanupPeriodSessionTimeFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only nullability changes; the type stays time, so existing session times are kept as
            // they are.
            migrationBuilder.AlterColumn<TimeSpan>(
                name: "StartTime",
                table: "TT_YardDutySession",
                type: "time",
                nullable: true,
                oldClrType: typeof(TimeSpan),
                oldType: "time");

            migrationBuilder.AlterColumn<TimeSpan>(
                name: "EndTime",
                table: "TT_YardDutySession",
                type: "time",
                nullable: true,
                oldClrType: typeof(TimeSpan),
                oldType: "time");

            // Nullable, so rows that already exist get NULL and no default is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "Key",
                table: "TT_YardDutySession",
                type: "uniqueidentifier",
                nullable: true);

            // Non-null, so the SQL default of 0 fills every existing row when the column is added.
            migrationBuilder.AddColumn<decimal>(
                name: "Load",
                table: "TT_YardDutySession",
                type: "decimal(18,2)",
                nullable: false,
                defaultValueSql: "((0))");

            migrationBuilder.AddColumn<Guid>(
                name: "Key",
                table: "TT_YardDutyAreas",
                type: "uniqueidentifier",
                nullable: true);

            // Same pattern as Load: existing areas get Site 0.
            migrationBuilder.AddColumn<int>(
                name: "Site",
                table: "TT_YardDutyAreas",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The archived session times are dropped and re-added rather than converted. None of
            // their values are carried over, and every existing row ends up with NULL StartTime
            // and EndTime.
            migrationBuilder.DropColumn(
                name: "StartTime",
                table: "Archive_YardDutySessions");

            migrationBuilder.DropColumn(
                name: "EndTime",
                table: "Archive_YardDutySessions");

            migrationBuilder.AddColumn<TimeSpan>(
                name: "StartTime",
                table: "Archive_YardDutySessions",
                type: "time",
                nullable: true);

            migrationBuilder.AddColumn<TimeSpan>(
                name: "EndTime",
                table: "Archive_YardDutySessions",
                type: "time",
                nullable: true);

            // The temporary columns are nullable so they can be added to a table that already has
            // rows, before the UPDATE fills them.
            migrationBuilder.AddColumn<TimeSpan>(
                name: "StartTime1",
                table: "Archive_Periods",
                type: "time",
                nullable: true);

            migrationBuilder.AddColumn<TimeSpan>(
                name: "EndTime1",
                table: "Archive_Periods",
                type: "time",
                nullable: true);

            // Each minute count is split into hours and minutes, joined as text and cast to time.
            // For example, 510 gives FLOOR(510 / 60) = 8 and 510 % 60 = 30, so '8:30' becomes
            // 08:30:00. A count of 1440 or more gives an hour of 24 or higher, and that text
            // cannot be cast to time.
            migrationBuilder.Sql("UPDATE Archive_Periods SET [StartTime1] = CAST(CAST(FLOOR([StartTime] / 60) AS VARCHAR(20)) + ':' + CAST(FLOOR([StartTime] % 60) AS VARCHAR(20)) AS time), [EndTime1] = CAST(CAST(FLOOR([EndTime] / 60) AS VARCHAR(20)) + ':' + CAST(FLOOR([EndTime] % 60) AS VARCHAR(20)) AS time)");

            migrationBuilder.DropIndex(
                name: "IX_Archive_Periods_Archive_TDID",
                table: "Archive_Periods");

            // The original columns are dropped only after the UPDATE has copied their values into
            // the temporary columns.
            migrationBuilder.DropColumn(
                name: "StartTime",
                table: "Archive_Periods");

            migrationBuilder.DropColumn(
                name: "EndTime",
                table: "Archive_Periods");

            // Renaming gives the converted columns back their original names, so the model's
            // StartTime and EndTime map to time values.
            migrationBuilder.RenameColumn(
                name: "StartTime1",
                table: "Archive_Periods",
                newName: "StartTime");

            migrationBuilder.RenameColumn(
                name: "EndTime1",
                table: "Archive_Periods",
                newName: "EndTime");

            // This step can only succeed if the UPDATE left no NULLs in the column.
            migrationBuilder.AlterColumn<TimeSpan>(
                name: "StartTime",
                table: "Archive_Periods",
                type: "time",
                nullable: false);

            migrationBuilder.AlterColumn<TimeSpan>(
                name: "EndTime",
                table: "Archive_Periods",
                type: "time",
                nullable: false);

            migrationBuilder.CreateIndex(
                name: "IX_Archive_Periods_Archive_TDID",
                table: "Archive_Periods",
                column: "Archive_TDID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down first drops the columns that Up added, which discards their values.
            migrationBuilder.DropColumn(
                name: "Key",
                table: "TT_YardDutySession");

            migrationBuilder.DropColumn(
                name: "Load",
                table: "TT_YardDutySession");

            migrationBuilder.DropColumn(
                name: "Key",
                table: "TT_YardDutyAreas");

            migrationBuilder.DropColumn(
                name: "Site",
                table: "TT_YardDutyAreas");

            // The session times return to non-null with a default of 00:00:00.
            migrationBuilder.AlterColumn<TimeSpan>(
                name: "StartTime",
                table: "TT_YardDutySession",
                type: "time",
                nullable: false,
                defaultValue: new TimeSpan(0, 0, 0, 0, 0),
                oldClrType: typeof(TimeSpan),
                oldType: "time",
                oldNullable: true);

            migrationBuilder.AlterColumn<TimeSpan>(
                name: "EndTime",
                table: "TT_YardDutySession",
                type: "time",
                nullable: false,
                defaultValue: new TimeSpan(0, 0, 0, 0, 0),
                oldClrType: typeof(TimeSpan),
                oldType: "time",
                oldNullable: true);

            // As in Up, the archived session times are dropped and re-added as nullable int, so
            // the time values are not converted back.
            migrationBuilder.DropColumn(
                name: "StartTime",
                table: "Archive_YardDutySessions");

            migrationBuilder.DropColumn(
                name: "EndTime",
                table: "Archive_YardDutySessions");

            migrationBuilder.AddColumn<int>(
                name: "StartTime",
                table: "Archive_YardDutySessions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "EndTime",
                table: "Archive_YardDutySessions",
                type: "int",
                nullable: true);

            // These are integer temporary columns that receive the minute counts before the time
            // columns are dropped.
            migrationBuilder.AddColumn<int>(
                name: "StartTime1",
                table: "Archive_Periods",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "EndTime1",
                table: "Archive_Periods",
                type: "int",
                nullable: true);

            // Each time is turned back into minutes since midnight: 08:30:45 gives 8 * 60 + 30 =
            // 510. Seconds are discarded, so a round trip keeps only whole minutes.
            migrationBuilder.Sql("UPDATE Archive_Periods SET [StartTime1] = DATEPART(hour, [StartTime]) * 60 + DATEPART(minute, [StartTime]), [EndTime1] = DATEPART(hour, [EndTime]) * 60 + DATEPART(minute, [EndTime])");

            migrationBuilder.DropIndex(
                name: "IX_Archive_Periods_Archive_TDID",
                table: "Archive_Periods");

            migrationBuilder.DropColumn(
                name: "StartTime",
                table: "Archive_Periods");

            migrationBuilder.DropColumn(
                name: "EndTime",
                table: "Archive_Periods");

            migrationBuilder.RenameColumn(
                name: "StartTime1",
                table: "Archive_Periods",
                newName: "StartTime");

            migrationBuilder.RenameColumn(
                name: "EndTime1",
                table: "Archive_Periods",
                newName: "EndTime");

            // The restored minute columns become non-null again, as they were before Up ran.
            migrationBuilder.AlterColumn<int>(
                name: "StartTime",
                table: "Archive_Periods",
                type: "int",
                nullable: false);

            migrationBuilder.AlterColumn<int>(
                name: "EndTime",
                table: "Archive_Periods",
                type: "int",
                nullable: false);

            // The Archive_TDID index is restored once the column swap is complete, which matches
            // the end state of Up.
            migrationBuilder.CreateIndex(
                name: "IX_Archive_Periods_Archive_TDID",
                table: "Archive_Periods",
                column: "Archive_TDID");
        }
    }
}
