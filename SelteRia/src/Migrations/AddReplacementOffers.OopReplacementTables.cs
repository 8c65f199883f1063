/*
 * Up creates two tables and seeds two taxi-related rows into organization_feature; Down drops both
 * tables and deletes those rows by their fixed keys. The oop_replacement table holds an offer name
 * per agency ID, and tblMailDoNotSend holds a recipient string per mail ID. The migration is bound
 * to TDSContext and uses MySQL-specific identity and character-set annotations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20230718224849_AddReplacementOffers")]
    public partial class AddReplacementOffers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key uses MySQL auto-increment, so inserts must omit oop_replacement_ID.
            // agency_ID gets no foreign key or index here.
            migrationBuilder.CreateTable(
                name: "oop_replacement",
                columns: table => new
                {
                    oop_replacement_ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    agency_ID = table.Column<int>(type: "int", nullable: false),
                    offer_name = table.Column<string>(type: "varchar(50)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_oop_replacement", x => x.oop_replacement_ID);
                });

            // The link from Mail_ID to tblMail exists only as a column comment, so no foreign key
            // constraint is created. The To column and the table both use utf8mb3, so four-byte
            // characters cannot be stored.
            migrationBuilder.CreateTable(
                name: "tblMailDoNotSend",
                columns: table => new
                {
                    MailDoNotSend_ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Mail_ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("Comment", "Note: FK to tblMail"),
                    To = table.Column<string>(type: "varchar(255)", nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb3")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_tblMailDoNotSend", x => x.MailDoNotSend_ID);
                })
                .Annotation("Relational:Collation", "utf8mb3_general_ci");

            // Both seed rows use explicit IDs 13 and 14. Up fails if organization_feature already
            // contains either key, and Down depends on these exact values to remove them.
            migrationBuilder.InsertData(
                table: "organization_feature",
                columns: new[] { "organization_feature_ID", "category", "description", "key", "title" },
                values: new object[] { 13, "Taxi", "Can request replacement taxi trips for customers in Jalvemex", "taxi_replacement", "Customer Comment Replacement" });

            migrationBuilder.InsertData(
                table: "organization_feature",
                columns: new[] { "organization_feature_ID", "category", "description", "key", "title" },
                values: new object[] { 14, "Taxi", "Can request Customer Comment Credit for customers in Jalvemex", "taxi_credit", "Customer Comment Credit" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the tables discards any rows they hold. Neither table references the other,
            // so the drop order is free.
            migrationBuilder.DropTable(
                name: "oop_replacement");

            migrationBuilder.DropTable(
                name: "tblMailDoNotSend");

            // The delete matches on the key alone, so whatever row has ID 13 is removed, even if
            // its content has changed since seeding.
            migrationBuilder.DeleteData(
                table: "organization_feature",
                keyColumn: "organization_feature_ID",
                keyValue: 13);

            migrationBuilder.DeleteData(
                table: "organization_feature",
                keyColumn: "organization_feature_ID",
                keyValue: 14);
        }
    }
}
