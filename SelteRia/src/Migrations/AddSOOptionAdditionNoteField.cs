/*
 * Adds a nullable nvarchar(max) SubgridConstraintsNote column to SO_Option on upgrade and drops it
 * on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20241118230038_AddSOOptionAdditionNoteField")]
    public partial class AddSOOptionAdditionNoteField : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing SO_Option rows need no default value when the column is added.
            migrationBuilder.AddColumn<string>(
                name: "SubgridConstraintsNote",
                table: "SO_Option",
                type: "nvarchar(max)",
                nullable: true
                );
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any note text already stored in this column.
            migrationBuilder.DropColumn(
                name: "SubgridConstraintsNote",
                table: "SO_Option");
        }
    }
}
