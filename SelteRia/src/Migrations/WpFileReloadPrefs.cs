/*
 * Adds a nullable bit column, ReloadPreferences, to WP_File on upgrade and drops it on rollback;
 * Down must undo exactly what Up adds.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250309044454_WpFileReloadPrefs")]
    public partial class WpFileReloadPrefs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing WP_File rows need no default and hold NULL here.
            migrationBuilder.AddColumn<bool>(
                name: "ReloadPreferences",
                table: "WP_File",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values; rolling back then reapplying leaves every row NULL.
            migrationBuilder.DropColumn(
                name: "ReloadPreferences",
                table: "WP_File");
        }
    }
}
