/*
 * Creates two tables as part of this migration's Up step. DO_LessonDigestOverlay holds, for each
 * archived lesson digest, per-calendar and per-date values for teacher notes and homework, each
 * with a lock flag, plus an optional cancellation link and substitute-related fields.
 * PublishedDOFSource is a pure link table that pairs two rows of the DOF table.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "DO_LessonDigestOverlay",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false),
                    CalendarID = table.Column<int>(type: "int", nullable: false),
                    Date = table.Column<DateTime>(type: "datetime2", nullable: false),
                    V1TeacherNotes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    V1TeacherNotesLocked = table.Column<bool>(type: "bit", nullable: false),
                    V1TeacherHomeworks = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    V1TeacherHomeworksLocked = table.Column<bool>(type: "bit", nullable: false),
                    CancellationID = table.Column<int>(type: "int", nullable: true),
                    ManuallyCreated = table.Column<bool>(type: "bit", nullable: false),
                    ImportedFromSubstituteNotes = table.Column<bool>(type: "bit", nullable: false),
                    NumberOfSubstituteTeacherLessons = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // With this three-part key, one digest ID can have many overlay rows, one per
                    // calendar and date pair; inserting a second row for the same triple fails.
                    table.PrimaryKey("PK_DO_LessonDigestOverlay", x => new { x.ID, x.CalendarID, x.Date });
                    // No onDelete is given, so the migration default of no action applies, and
                    // deleting a digest that still has overlay rows is rejected by the database.
                    table.ForeignKey(
                        name: "FK_DO_LessonDigestOverlay_Archive_LessonDigest",
                        column: x => x.ID,
                        principalTable: "Archive_LessonDigest",
                        principalColumn: "ID");
                    // CancellationID is nullable, so overlay rows without a cancellation skip this
                    // check; the principal column here is named Id rather than ID.
                    table.ForeignKey(
                        name: "FK_DO_LessonDigestOverlay_DO_LessonCancellation",
                        column: x => x.CancellationID,
                        principalTable: "DO_LessonCancellations",
                        principalColumn: "Id");
                });

            // Holds no data of its own beyond the two DOF references.
            migrationBuilder.CreateTable(
                name: "PublishedDOFSource",
                columns: table => new
                {
                    SourceID = table.Column<int>(type: "int", nullable: false),
                    PublishedID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Each source and published pair can appear only once, though one DOF row may
                    // be linked to many others in either role.
                    table.PrimaryKey("PK_PublishedDOFSource", x => new { x.SourceID, x.PublishedID });
                    table.ForeignKey(
                        name: "FK_PublishedDOFSource_Published",
                        column: x => x.PublishedID,
                        principalTable: "DOF",
                        principalColumn: "ID");
                    // Both keys point at DOF, so nothing here stops a row from linking a DOF to
                    // itself.
                    table.ForeignKey(
                        name: "FK_PublishedDOFSource_Source",
                        column: x => x.SourceID,
                        principalTable: "DOF",
                        principalColumn: "ID");
                });
        }
    }
}
