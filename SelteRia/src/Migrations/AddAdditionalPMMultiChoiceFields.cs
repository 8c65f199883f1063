/*
 * Entity Framework Core schema migration for TDSContext: applying it adds a nullable int column
 * MultiMode to WP_GroupSubject, and reverting it removes that column.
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
            // Being nullable, the column fills existing rows with NULL, so no default value is
            // needed.
            migrationBuilder.AddColumn<int>(
                name: "MultiMode",
                table: "WP_GroupSubject",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes any MultiMode values stored since Up ran.
            migrationBuilder.DropColumn(
                name: "MultiMode",
                table: "WP_GroupSubject");
        }
    }
}
