/*
 * An EF Core migration that adds a non-nullable boolean flag column to the
 * AdministeredAssetConditionType table, and removes it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250318060402_AddAdditionalPMMultiChoiceFields")]
    public partial class AddAdditionalPMMultiChoiceFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills existing rows, since SQL Server cannot add a NOT NULL column
            // without a default to a table that already has rows.
            migrationBuilder.AddColumn<bool>(
                name: "AssetConditionTypeAssetInspection",
                table: "AdministeredAssetConditionType",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any flag values stored since Up ran.
            migrationBuilder.DropColumn(
                name: "AssetConditionTypeAssetInspection",
                table: "AdministeredAssetConditionType");
        }
    }
}
