/*
 * Adds two columns to the WP_Subject table and drops them again on rollback, as an Entity
 * Framework Core migration tied to TDSContext.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250113041055_WpSubjectTableExtension")]
    public partial class WpSubjectTableExtension : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and need no default.
            migrationBuilder.AddColumn<string>(
                name: "SubjectValue",
                table: "WP_Subject",
                type: "nvarchar(50)",
                nullable: true);

            // Existing rows must hold a value for this non-nullable column, so they receive 0;
            // without a default, adding it to a populated table would fail.
            migrationBuilder.AddColumn<int>(
                name: "UnitValue",
                table: "WP_Subject",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any data stored in both columns.
            migrationBuilder.DropColumn(
                name: "SubjectValue",
                table: "WP_Subject");

            migrationBuilder.DropColumn(
                name: "UnitValue",
                table: "WP_Subject");
        }
    }
}
