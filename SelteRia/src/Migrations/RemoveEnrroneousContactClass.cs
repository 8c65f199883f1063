/*
 * Entity Framework Core migration for TDSContext: applying it drops the ContactInfo table, and
 * reverting it recreates that table's schema.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241031000455_RemoveEnrroneousContactClass")]
    public partial class RemoveEnrroneousContactClass : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes its rows, and Down rebuilds only the empty
            // structure, so the data is not restored on rollback.
            migrationBuilder.DropTable(
                name: "ContactInfo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rebuilds the table with three non-null columns, and ContactInformation is capped at
            // 200 characters.
            migrationBuilder.CreateTable(
                name: "ContactInfo",
                columns: table => new
                {
                    OID = table.Column<int>(type: "int", nullable: false),
                    ContactOID = table.Column<int>(type: "int", nullable: false),
                    ContactInformation = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    // OID alone forms the primary key, and no foreign key is declared here for
                    // ContactOID.
                    table.PrimaryKey("PK_ContactInfo", x => x.OID);
                });
        }
    }
}
