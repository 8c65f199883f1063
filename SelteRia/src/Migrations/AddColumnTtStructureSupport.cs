/*
 * EF Core schema migration for the TDSContext model that adds a nullable boolean column
 * IsTtStructureSupported to LISSConsumptions when applied and removes it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250911011853_AddColumnTtStructureSupport")]
    public partial class AddColumnTtStructureSupport : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default, so existing rows simply get NULL; "bit"
            // is the SQL Server boolean type.
            migrationBuilder.AddColumn<bool>(
                name: "IsTtStructureSupported",
                table: "LISSConsumptions",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback mirrors Up exactly, and any values stored in the column are lost.
            migrationBuilder.DropColumn(
                name: "IsTtStructureSupported",
                table: "LISSConsumptions");
        }
    }
}
