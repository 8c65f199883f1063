/*
 * Entity Framework Core migration that adds a nullable text column, LineConstraintNote, to the
 * SO_Option table on Up and drops it on Down, so the two methods must stay mirror images.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241118033438_AddMissingSOConstraintField")]
    public partial class AddMissingSOConstraintField : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing SO_Option rows simply get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "LineConstraintNote",
                table: "SO_Option",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes the column along with any notes already stored in it.
            migrationBuilder.DropColumn(
                name: "LineConstraintNote",
                table: "SO_Option");
        }
    }
}
