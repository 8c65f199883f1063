/*
 * Adds replacement-offer tracking to the billing schema and seeds a third offer type; Down removes
 * all of it. Up runs in this order: it adds four nullable audit columns to BillableServiceOffered,
 * creates a per-firm offer-type settings table and a flat-fee series offer table, rewrites and
 * inserts OfferType seed rows, then indexes every new foreign key column. Down drops the two
 * tables before deleting seed row 3, then drops the columns and restores the earlier descriptions.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddReplacementOffers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All four new columns are nullable, so rows that already exist get NULL and need no
            // default value. Because no schema is passed, they are added to the table in the
            // default schema.
            migrationBuilder.AddColumn<DateTime>(
                name: "TimeFlatFeeDecisionMade",
                table: "BillableServiceOffered",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "UserIdFlatFeeDecisionMade",
                table: "BillableServiceOffered",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "TimeFlatFeeOfferReplaced",
                table: "BillableServiceOffered",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "UserIdFlatFeeOfferReplaced",
                table: "BillableServiceOffered",
                type: "int",
                nullable: true);

            // The table name itself includes the text "AppData." and it also sits in the AppData
            // schema, so the indexes and the drop in Down must use that full name. The identity
            // annotation "1, 1" means a seed of 1 and a step of 1.
            migrationBuilder.CreateTable(
                name: "AppData.FirmBillableServiceOfferType",
                schema: "AppData",
                columns: table => new
                {
                    IdFirmBillableServiceOfferType = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IdFirm = table.Column<int>(type: "int", nullable: false),
                    IdOfferType = table.Column<int>(type: "int", nullable: false),
                    IsTiered = table.Column<bool>(type: "bit", nullable: false),
                    HasWeightAddOn = table.Column<bool>(type: "bit", nullable: false),
                    HourlyThreshold = table.Column<decimal>(type: "decimal(10,5)", nullable: true),
                    HardCapPct = table.Column<int>(type: "int", nullable: true),
                    WarningPct = table.Column<int>(type: "int", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    LastModifiedDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppData.FirmBillableServiceOfferType", x => x.IdFirmBillableServiceOfferType);
                    // With Cascade, deleting a Firm row also deletes that firm's settings rows.
                    table.ForeignKey(
                        name: "FK_AppData.FirmBillableServiceOfferType_AppData.Firm_IdFirm",
                        column: x => x.IdFirm,
                        principalSchema: "AppData",
                        principalTable: "Firm",
                        principalColumn: "IdFirm",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an OfferType row also deletes the settings rows that point to it.
                    // This is why Down drops this table before it deletes offer type 3.
                    table.ForeignKey(
                        name: "FK_AppData.FirmBillableServiceOfferType_AppData.OfferType_IdOfferType",
                        column: x => x.IdOfferType,
                        principalSchema: "AppData",
                        principalTable: "OfferType",
                        principalColumn: "IdOfferType",
                        onDelete: ReferentialAction.Cascade);
                });

            // A row is created with a creator and a time, and TimeDestroyed and IdUserDestroyer
            // stay NULL until the row is ended.
            migrationBuilder.CreateTable(
                name: "BillableServiceTrackedEntityFlatFeeSeriesOffer",
                schema: "Data",
                columns: table => new
                {
                    IdBillableServiceTrackedEntityFlatFeeSeriesOffer = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IdBillableServiceTrackedEntity = table.Column<int>(type: "int", nullable: false),
                    IdTaxSeries = table.Column<int>(type: "int", nullable: false),
                    IdFilteredTaxSeries = table.Column<int>(type: "int", nullable: false),
                    TimeCreated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeDestroyed = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IdUserCreator = table.Column<int>(type: "int", nullable: false),
                    IdUserDestroyer = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BillableServiceTrackedEntityFlatFeeSeriesOffer", x => x.IdBillableServiceTrackedEntityFlatFeeSeriesOffer);
                    table.ForeignKey(
                        name: "FK_BillableServiceTrackedEntityFlatFeeSeriesOffer_BillableServiceTrackedEntity_IdBillableServiceTrackedEntity",
                        column: x => x.IdBillableServiceTrackedEntity,
                        principalSchema: "Data",
                        principalTable: "BillableServiceTrackedEntity",
                        principalColumn: "IdBillableServiceTrackedEntity",
                        onDelete: ReferentialAction.Cascade);
                    // This key points at the same TaxSeries table as the IdTaxSeries key below,
                    // but uses Restrict because SQL Server rejects two cascading paths from one
                    // parent table. As a result, deleting a TaxSeries row fails while any offer
                    // row refers to it through IdFilteredTaxSeries.
                    table.ForeignKey(
                        name: "FK_BillableServiceTrackedEntityFlatFeeSeriesOffer_TaxSeries_IdFilteredTaxSeries",
                        column: x => x.IdFilteredTaxSeries,
                        principalSchema: "AppData",
                        principalTable: "TaxSeries",
                        principalColumn: "IdTaxSeries",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a TaxSeries row removes the offer rows that refer to it through
                    // IdTaxSeries. It does so only if no row also holds it in IdFilteredTaxSeries,
                    // because the Restrict key above blocks the delete first.
                    table.ForeignKey(
                        name: "FK_BillableServiceTrackedEntityFlatFeeSeriesOffer_TaxSeries_IdTaxSeries",
                        column: x => x.IdTaxSeries,
                        principalSchema: "AppData",
                        principalTable: "TaxSeries",
                        principalColumn: "IdTaxSeries",
                        onDelete: ReferentialAction.Cascade);
                });

            // This renames offer type 1 in place and keeps its key, so rows that already point to
            // IdOfferType 1 keep pointing at the same row.
            migrationBuilder.UpdateData(
                schema: "AppData",
                table: "OfferType",
                keyColumn: "IdOfferType",
                keyValue: 1,
                column: "OfferDescription",
                value: "Flat Fee Detail");

            // Both the description and the short code change for type 2. Down restores "Flat Fee
            // Quote" and "FFQ".
            migrationBuilder.UpdateData(
                schema: "AppData",
                table: "OfferType",
                keyColumn: "IdOfferType",
                keyValue: 2,
                columns: new[] { "OfferDescription", "ShortCode" },
                values: new object[] { "Flat Fee Summary", "FFS" });

            // The key 3 is given explicitly, so this insert fails if a row with IdOfferType 3
            // already exists. The values follow the column list in order: primary language 1 and
            // no localization key.
            migrationBuilder.InsertData(
                schema: "AppData",
                table: "OfferType",
                columns: new[] { "IdOfferType", "IdPrimaryLanguage", "LocalizationKey", "OfferDescription", "OfferType", "ShortCode" },
                values: new object[] { 3, 1, null, "Auto Quote", "Auto Quote", "AQ" });

            // Each foreign key column in the two new tables gets its own single-column index, five
            // in all.
            migrationBuilder.CreateIndex(
                name: "IX_AppData.FirmBillableServiceOfferType_IdFirm",
                schema: "AppData",
                table: "AppData.FirmBillableServiceOfferType",
                column: "IdFirm");

            migrationBuilder.CreateIndex(
                name: "IX_AppData.FirmBillableServiceOfferType_IdOfferType",
                schema: "AppData",
                table: "AppData.FirmBillableServiceOfferType",
                column: "IdOfferType");

            migrationBuilder.CreateIndex(
                name: "IX_BillableServiceTrackedEntityFlatFeeSeriesOffer_IdBillableServiceTrackedEntity",
                schema: "Data",
                table: "BillableServiceTrackedEntityFlatFeeSeriesOffer",
                column: "IdBillableServiceTrackedEntity");

            migrationBuilder.CreateIndex(
                name: "IX_BillableServiceTrackedEntityFlatFeeSeriesOffer_IdFilteredTaxSeries",
                schema: "Data",
                table: "BillableServiceTrackedEntityFlatFeeSeriesOffer",
                column: "IdFilteredTaxSeries");

            migrationBuilder.CreateIndex(
                name: "IX_BillableServiceTrackedEntityFlatFeeSeriesOffer_IdTaxSeries",
                schema: "Data",
                table: "BillableServiceTrackedEntityFlatFeeSeriesOffer",
                column: "IdTaxSeries");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also drops its indexes and foreign keys, so Down does not remove
            // them one by one.
            migrationBuilder.DropTable(
                name: "AppData.FirmBillableServiceOfferType",
                schema: "AppData");

            migrationBuilder.DropTable(
                name: "BillableServiceTrackedEntityFlatFeeSeriesOffer",
                schema: "Data");

            // This runs after both tables are dropped, so no row still refers to offer type 3 when
            // it is deleted.
            migrationBuilder.DeleteData(
                schema: "AppData",
                table: "OfferType",
                keyColumn: "IdOfferType",
                keyValue: 3);

            // Dropping these columns discards any decision and replacement times and user ids
            // recorded while the migration was applied.
            migrationBuilder.DropColumn(
                name: "TimeFlatFeeDecisionMade",
                table: "BillableServiceOffered");

            migrationBuilder.DropColumn(
                name: "UserIdFlatFeeDecisionMade",
                table: "BillableServiceOffered");

            migrationBuilder.DropColumn(
                name: "TimeFlatFeeOfferReplaced",
                table: "BillableServiceOffered");

            migrationBuilder.DropColumn(
                name: "UserIdFlatFeeOfferReplaced",
                table: "BillableServiceOffered");

            // Down returns offer type 1 to its earlier description, mirroring the UpdateData in
            // Up.
            migrationBuilder.UpdateData(
                schema: "AppData",
                table: "OfferType",
                keyColumn: "IdOfferType",
                keyValue: 1,
                column: "OfferDescription",
                value: "Flat Fee");

            migrationBuilder.UpdateData(
                schema: "AppData",
                table: "OfferType",
                keyColumn: "IdOfferType",
                keyValue: 2,
                columns: new[] { "OfferDescription", "ShortCode" },
                values: new object[] { "Flat Fee Quote", "FFQ" });
        }
    }
}
