/*
 * Entity Framework Core migration that adds the AssessmentScore table to the TDSContext SQL Server
 * schema and removes it again. Up creates the table with an identity key, score, zone, label and
 * audit columns, plus five foreign keys from ContentLevel1 to ContentLevel5 into
 * AssessmentContentAreaHierarchy.ContentAreaName. Down only drops this table, so rolling back
 * deletes every stored score while leaving the hierarchy table alone.
 * AssessmentContentAreaHierarchy must already exist, with ContentAreaName as a primary or
 * alternate key, before Up runs, or creating the foreign keys fails.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250627041536_AddScore")]
    public partial class AddScore : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AssessmentScoreID is an identity column starting at 1 and counting up by 1. The
            // decimal(5,2) columns hold values up to 999.99, so 87.50 fits but 1000 overflows on
            // insert. The schema does not force ScaleScore, PercentageScore or RawScore to fall
            // between their Min and Max columns. The Min and Max values are stored beside each
            // score only for reading.
            migrationBuilder.CreateTable(
                name: "AssessmentScore",
                columns: table => new
                {
                    AssessmentScoreID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ScoreType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    SchoolID = table.Column<int>(type: "int", nullable: true),
                    StudentGrade = table.Column<int>(type: "int", nullable: true),
                    TestAttemptID = table.Column<int>(type: "int", nullable: true),
                    TestSessionID = table.Column<int>(type: "int", nullable: true),
                    StudentID = table.Column<int>(type: "int", nullable: false),
                    StudentsTestID = table.Column<int>(type: "int", nullable: true),
                    ContentLevel1 = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: false),
                    ContentLevel2 = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: true),
                    ContentLevel3 = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: true),
                    ContentLevel4 = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: true),
                    ContentLevel5 = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: true),
                    UILabelScore = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    UILabelZone = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    ColorCodeZone = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    ScaleScore = table.Column<int>(type: "int", nullable: true),
                    MinScaleScore = table.Column<int>(type: "int", nullable: true),
                    MaxScaleScore = table.Column<int>(type: "int", nullable: true),
                    PercentageScore = table.Column<decimal>(type: "decimal(5,2)", nullable: true),
                    MinPercentageScore = table.Column<decimal>(type: "decimal(5,2)", nullable: true),
                    MaxPercentageScore = table.Column<decimal>(type: "decimal(5,2)", nullable: true),
                    RawScore = table.Column<int>(type: "int", nullable: true),
                    MinRawScore = table.Column<int>(type: "int", nullable: true),
                    MaxRawScore = table.Column<int>(type: "int", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedUserID = table.Column<int>(type: "int", nullable: false),
                    ModifiedUserID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The clustered primary key sits on the identity column, so rows are keyed by
                    // insertion order rather than by student or test.
                    table.PrimaryKey("PK_AssessmentScore", x => x.AssessmentScoreID);
                    // ContentLevel1 is non-nullable, so every score row must name an existing
                    // ContentAreaName. With NoAction, deleting or renaming a referenced hierarchy
                    // row fails instead of cascading into scores. The nvarchar(250) type must
                    // match the principal column for SQL Server to accept the key.
                    table.ForeignKey(
                        name: "FK_AssessmentScore_AssessmentContentAreaHierarchy_ContentLevel1",
                        column: x => x.ContentLevel1,
                        principalTable: "AssessmentContentAreaHierarchy",
                        principalColumn: "ContentAreaName",
                        onDelete: ReferentialAction.NoAction);
                    // ContentLevel2 is nullable, so a null value skips the check. Leaving out
                    // onDelete uses EF Core's default of NoAction here too. That matters because
                    // SQL Server rejects several cascade paths from one table to the same
                    // principal table.
                    table.ForeignKey(
                        name: "FK_AssessmentScore_AssessmentContentAreaHierarchy_ContentLevel2",
                        column: x => x.ContentLevel2,
                        principalTable: "AssessmentContentAreaHierarchy",
                        principalColumn: "ContentAreaName");
                    // Level 3 can be set while level 2 is null; nothing in the schema forces the
                    // levels to be filled in order.
                    table.ForeignKey(
                        name: "FK_AssessmentScore_AssessmentContentAreaHierarchy_ContentLevel3",
                        column: x => x.ContentLevel3,
                        principalTable: "AssessmentContentAreaHierarchy",
                        principalColumn: "ContentAreaName");
                    // Level 4 follows the same optional, non-cascading rule as levels 2 and 3.
                    table.ForeignKey(
                        name: "FK_AssessmentScore_AssessmentContentAreaHierarchy_ContentLevel4",
                        column: x => x.ContentLevel4,
                        principalTable: "AssessmentContentAreaHierarchy",
                        principalColumn: "ContentAreaName");
                    // Level 5 is the deepest level. All five keys point at one principal column,
                    // so each level can name any hierarchy entry, not only one at a matching
                    // depth.
                    table.ForeignKey(
                        name: "FK_AssessmentScore_AssessmentContentAreaHierarchy_ContentLevel5",
                        column: x => x.ContentLevel5,
                        principalTable: "AssessmentContentAreaHierarchy",
                        principalColumn: "ContentAreaName");
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its five foreign-key constraints, which leaves the
            // hierarchy table free to change.
            migrationBuilder.DropTable(
                name: "AssessmentScore");
        }
    }
}
