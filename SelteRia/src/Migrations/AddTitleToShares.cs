/*
 * Adds a required Title column of up to 200 characters to ReportShare, and Down drops it again.
 * Rows that already exist get the SQL default text, so a NOT NULL column can be added to a table
 * that already holds data.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250413020259_AddTitleToShares")]
    public partial class AddTitleToShares : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "Title",
                table: "ReportShare",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: false,
                defaultValueSql: "('No Stored Title')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Every stored title is lost here; running Up again gives each row only the default
            // text.
            migrationBuilder.DropColumn(
                name: "Title",
                table: "ReportShare");
        }
    }
}
