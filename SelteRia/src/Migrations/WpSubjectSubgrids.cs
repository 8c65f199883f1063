/*
 * Migration that adds a nullable int column NoOfSubgrids to the WP_Subject table when applied and
 * removes it when rolled back.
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
    [Migration("20250306224204_WpSubjectSubgrids")]
    public partial class WpSubjectSubgrids : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing WP_Subject rows need no default and get
            // NULL here.
            migrationBuilder.AddColumn<int>(
                name: "NoOfSubgrids",
                table: "WP_Subject",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so rolling back and reapplying
            // leaves every row NULL.
            migrationBuilder.DropColumn(
                name: "NoOfSubgrids",
                table: "WP_Subject");
        }
    }
}
