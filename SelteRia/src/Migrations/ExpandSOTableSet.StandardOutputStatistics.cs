/*
 * Adds four tables to the schema and seeds two rows into an existing value table, with Down
 * reversing both steps. A snapshot table keyed by identity UID is the parent of day and year
 * statistics tables, which point to it through AggregateId with cascading delete. A filter table
 * stands alone with no foreign keys. Up creates the parent before its children, because a foreign
 * key needs its principal table to exist first. Down drops the children before the parent for the
 * same reason, then deletes the seeded rows by the exact keys Up inserted.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class ExpandSOTableSet : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Creates a standalone table with no foreign keys, so its position in Up and Down does
            // not matter. The identity annotation with seed 1 and step 1 numbers new rows 1, 2, 3
            // and so on. Only UID, SessionID, CreatedBy and CreatedDate are required. The edit,
            // delete and authorise columns start null, and AuthorisedStatus holds at most one
            // character.
            migrationBuilder.CreateTable(
                name: "SchemeFilter",
                columns: table => new
                {
                    UID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AuthorisedStatus = table.Column<string>(type: "char(1)", unicode: false, fixedLength: true, maxLength: 1, nullable: true),
                    SchemeFilterName = table.Column<string>(type: "varchar(50)", unicode: false, maxLength: 50, nullable: true),
                    SchemeFilterDefinition = table.Column<string>(type: "varchar(max)", unicode: false, nullable: true),
                    SessionID = table.Column<int>(type: "int", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "datetime", nullable: false),
                    EditedBy = table.Column<int>(type: "int", nullable: true),
                    EditedDate = table.Column<DateTime>(type: "datetime", nullable: true),
                    DeletedBy = table.Column<int>(type: "int", nullable: true),
                    DeletedDate = table.Column<DateTime>(type: "datetime", nullable: true),
                    AuthorisedBy = table.Column<int>(type: "int", nullable: true),
                    AuthorisedDate = table.Column<DateTime>(type: "datetime", nullable: true)
                },
                constraints: table =>
                {
                    // UID is the only key. Nothing here stops two rows from sharing a
                    // SchemeFilterName.
                    table.PrimaryKey("PK_SchemeFilter", x => x.UID);
                });

            // This is the parent of both statistics tables, so it must be created before them. It
            // must also be dropped after them. MonthDay is a fixed char(5), so SQL Server pads a
            // shorter value with trailing spaces, for example a three-character value is stored as
            // five. The decimal(24,8) columns keep 8 places after the point and 16 before it, so
            // magnitudes up to just under 10^16 fit.
            migrationBuilder.CreateTable(
                name: "StandardOutputAggregatedSnapshot",
                columns: table => new
                {
                    UID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MemberId = table.Column<int>(type: "int", nullable: false),
                    MonthDay = table.Column<string>(type: "char(5)", unicode: false, fixedLength: true, maxLength: 5, nullable: false),
                    SuspectClaims = table.Column<int>(type: "int", nullable: true),
                    OpenDisputes = table.Column<int>(type: "int", nullable: true),
                    ForecastIncome = table.Column<decimal>(type: "decimal(24,8)", nullable: true),
                    ForecastFeeDue = table.Column<decimal>(type: "decimal(24,8)", nullable: true),
                    ForecastIRPayable = table.Column<decimal>(type: "decimal(24,8)", nullable: true),
                    ForecastVATPayable = table.Column<decimal>(type: "decimal(24,8)", nullable: true),
                    ExpectedRefund = table.Column<int>(type: "int", nullable: true),
                    OutstandingWorkItems = table.Column<int>(type: "int", nullable: true),
                    LastJournalDate = table.Column<DateTime>(type: "datetime", nullable: true)
                },
                constraints: table =>
                {
                    // The day and year tables both point at this UID, so every AggregateId they
                    // store must be an existing snapshot UID.
                    table.PrimaryKey("PK_StandardOutputAggregatedSnapshot", x => x.UID);
                });

            // Holds per-item daily figures for one snapshot, linked through AggregateId. The
            // numeric(24,8) columns have the same precision and scale as the decimal(24,8) columns
            // in the snapshot table. All the figure columns allow null, so a missing figure is
            // stored as null rather than zero.
            migrationBuilder.CreateTable(
                name: "StandardOutputDayStatistics",
                columns: table => new
                {
                    UID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AggregateId = table.Column<int>(type: "int", nullable: false),
                    SchemeId = table.Column<int>(type: "int", nullable: false),
                    ItemCode = table.Column<string>(type: "varchar(50)", unicode: false, maxLength: 50, nullable: false),
                    SeqNumberInDay = table.Column<int>(type: "int", nullable: false),
                    LegacyDesc = table.Column<string>(type: "varchar(200)", unicode: false, maxLength: 200, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(500)", unicode: false, maxLength: 500, nullable: false),
                    OTM1_DayCount = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM1_DayValue = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM1_DayVAT = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM1_DayValueNet = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM1_DayCharged = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM1_DayChargedVAT = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_DayCount = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_DayValue = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_DayVAT = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_DayValueNet = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_DayCharged = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_DayChargedVAT = table.Column<decimal>(type: "numeric(24,8)", nullable: true)
                },
                constraints: table =>
                {
                    // The key is only the identity UID. Nothing here makes AggregateId, SchemeId,
                    // ItemCode and SeqNumberInDay unique together, so duplicate item rows for one
                    // snapshot are allowed.
                    table.PrimaryKey("PK_StandardOutputDayStatistics", x => x.UID);
                    // With cascade, deleting one snapshot row also deletes every day-statistics
                    // row whose AggregateId equals that snapshot's UID. Inserting a row with an
                    // AggregateId that matches no snapshot fails.
                    table.ForeignKey(
                        name: "FK_StandardOutputDayStatistics_StandardOutputAggregatedSnapshot_AggregateId",
                        column: x => x.AggregateId,
                        principalTable: "StandardOutputAggregatedSnapshot",
                        principalColumn: "UID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds yearly group figures for one snapshot. It has twelve monthly columns under
            // each of two prefixes, plus year-to-date, adjustment and opportunity columns under
            // the first prefix. All the figure columns are nullable numeric(24,8).
            migrationBuilder.CreateTable(
                name: "StandardOutputYearStatistics",
                columns: table => new
                {
                    UID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AggregateId = table.Column<int>(type: "int", nullable: false),
                    LookupId = table.Column<int>(type: "int", nullable: false),
                    LookupGroupId = table.Column<int>(type: "int", nullable: false),
                    SeqNumberInDay = table.Column<int>(type: "int", nullable: false),
                    GroupCode = table.Column<string>(type: "varchar(50)", unicode: false, maxLength: 50, nullable: false),
                    GroupDescription = table.Column<string>(type: "nvarchar(500)", unicode: false, maxLength: 500, nullable: false),
                    OTM2_Jan = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Feb = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Mar = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Apr = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_May = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Jun = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Jul = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Aug = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Sep = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Oct = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Nov = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Dec = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_TaxYearToDate = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_ClaimYearToDate = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_PrevClaimYearToDate = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_PrevClaimYearEnd = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_ClaimAdjustment = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_TaxYearAdjustment = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    OTM2_Opportunity = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Jan = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Feb = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Mar = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Apr = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_May = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Jun = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Jul = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Aug = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Sep = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Oct = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Nov = table.Column<decimal>(type: "numeric(24,8)", nullable: true),
                    Family_Dec = table.Column<decimal>(type: "numeric(24,8)", nullable: true)
                },
                constraints: table =>
                {
                    // As in the day table, the identity UID is the only uniqueness rule. LookupId
                    // and LookupGroupId are plain required ints with no foreign key declared here.
                    table.PrimaryKey("PK_StandardOutputYearStatistics", x => x.UID);
                    // This second cascading key means removing a snapshot clears both child tables
                    // at once. Because of that, Down must drop both child tables before it drops
                    // the snapshot table.
                    table.ForeignKey(
                        name: "FK_StandardOutputYearStatistics_StandardOutputAggregatedSnapshot_AggregateId",
                        column: x => x.AggregateId,
                        principalTable: "StandardOutputAggregatedSnapshot",
                        principalColumn: "UID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seeds two rows into a table that this migration does not create, so that table must
            // already exist. The two rows have explicit UIDs, so inserting them again or inserting
            // over an existing row with the same key fails. Both rows share
            // ClientSpecificTableRowID 40 and fill column ordinals 3 and 4. The timestamps are
            // fixed constants rather than the current time, so every database gets the same
            // values. The values are given as a multidimensional object array, the form the
            // suppressed CA1814 warning refers to.
            migrationBuilder.InsertData(
                table: "ClientSpecificTableValue",
                columns: new[] { "UID", "AuthorisationID", "ClientSpecificTableRowID", "ColumnOrdinal", "CreatedBy", "CreatedDate", "DataValue", "DataValueAsDateTime", "DataValueAsInt", "DataValueAsMoney", "DataValueAsXML", "DeletedBy", "DeletedDate", "EditedBy", "EditedDate", "SessionID" },
                values: new object[,]
                {
                    { 76191, 0, 40, 3, -1, new DateTime(2024, 11, 1, 4, 38, 48, 957, DateTimeKind.Utc).AddTicks(3640), "YT", null, 0, null, null, null, null, -1, new DateTime(2024, 11, 1, 4, 38, 48, 957, DateTimeKind.Utc).AddTicks(3646), 1 },
                    { 76192, 0, 40, 4, -1, new DateTime(2024, 11, 1, 4, 38, 48, 957, DateTimeKind.Utc).AddTicks(3587), "BC", null, 0, null, null, null, null, -1, new DateTime(2024, 11, 1, 4, 38, 48, 957, DateTimeKind.Utc).AddTicks(3601), 1 }
                });

            // Indexes the foreign key column so that finding a snapshot's day rows avoids a full
            // table scan. Cascading deletes from the snapshot table also use it.
            migrationBuilder.CreateIndex(
                name: "IDX_StandardOutputDayStatistics_AggregateId",
                table: "StandardOutputDayStatistics",
                column: "AggregateId");

            // Does the same for the year table. Both indexes are dropped implicitly when Down
            // drops their tables, which is why Down has no DropIndex calls.
            migrationBuilder.CreateIndex(
                name: "IDX_StandardOutputYearStatistics_AggregateId",
                table: "StandardOutputYearStatistics",
                column: "AggregateId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping this table first is fine because no other table references it.
            migrationBuilder.DropTable(
                name: "SchemeFilter");

            // Child tables are dropped before the snapshot table they reference. Dropping the
            // parent first would be blocked by the foreign keys still pointing at it.
            migrationBuilder.DropTable(
                name: "StandardOutputDayStatistics");

            // This is the second child table, dropped for the same reason before the parent.
            migrationBuilder.DropTable(
                name: "StandardOutputYearStatistics");

            // By this point no foreign key still references this table, so it can be dropped.
            migrationBuilder.DropTable(
                name: "StandardOutputAggregatedSnapshot");

            // Removes the first seeded row by the UID that Up gave it. If the row was already
            // deleted, this deletes nothing.
            migrationBuilder.DeleteData(
                table: "ClientSpecificTableValue",
                keyColumn: "UID",
                keyValue: 76191);

            // Removes the second seeded row by its UID. After this, the shared row 40 in the value
            // table no longer has values at column ordinals 3 and 4.
            migrationBuilder.DeleteData(
                table: "ClientSpecificTableValue",
                keyColumn: "UID",
                keyValue: 76192);
        }
    }
}
