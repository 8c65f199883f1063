/*
 * Adds five boolean flag columns to the school table in Up and removes the same five in Down, so
 * applying and then reverting the migration returns the table's column set to what it was before.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddSchoolAttributes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each column is non-nullable with a default of false, so rows already in the table
            // receive false instead of failing the NOT NULL rule when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "AllowBackupCodes",
                table: "school",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "AllowTotp",
                table: "school",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "Allow_AdaptiveTest",
                table: "school",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "Allow_FTB",
                table: "school",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The bit store type maps the bool property on SQL Server, as for the other four
            // columns.
            migrationBuilder.AddColumn<bool>(
                name: "Uses_PSIS",
                table: "school",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards the values they held; running Up again restores them
            // only as false.
            migrationBuilder.DropColumn(
                name: "AllowBackupCodes",
                table: "school");

            migrationBuilder.DropColumn(
                name: "AllowTotp",
                table: "school");

            migrationBuilder.DropColumn(
                name: "Allow_AdaptiveTest",
                table: "school");

            migrationBuilder.DropColumn(
                name: "Allow_FTB",
                table: "school");

            migrationBuilder.DropColumn(
                name: "Uses_PSIS",
                table: "school");
        }
    }
}
