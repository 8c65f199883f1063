/*
 * Adds three optional text columns, each capped at 50 characters, to the Organization table of the
 * database mapped by TDSContext, and drops the same three on rollback. Entity Framework Core runs
 * Up when the migration is applied and Down when it is reverted, so the two methods must stay
 * exact inverses of each other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations {
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250210001738_Add new area storage and school links")]
    public partial class Addnewareastorageandschoollinks : Migration {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder) {
            // Every new column is nullable, so rows already in Organization get NULL and the
            // migration needs no default value.
            migrationBuilder.AddColumn<string>(
                name: "AreaCode",
                table: "Organization",
                type: "nvarchar(50)",
                unicode: false,
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AreaGroup",
                table: "Organization",
                type: "nvarchar(50)",
                unicode: false,
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SchoolSiteId",
                table: "Organization",
                type: "nvarchar(50)",
                unicode: false,
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Dropping these columns discards any values stored in them after Up ran, so reverting
            // cannot bring that data back.
            migrationBuilder.DropColumn(
                name: "AreaCode",
                table: "Organization");

            migrationBuilder.DropColumn(
                name: "AreaGroup",
                table: "Organization");

            migrationBuilder.DropColumn(
                name: "SchoolSiteId",
                table: "Organization");
        }
    }
}
