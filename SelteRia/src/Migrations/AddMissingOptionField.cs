/*
 * Entity Framework Core migration for TDSContext that adds an integer OrderNo column to SO_Subject
 * and a nullable text BOSCode column to SO_Option, with Down dropping both to reverse Up.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241110030519_AddMissingOptionField")]
    public partial class AddMissingOptionField : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the default of 0 fills it for rows that already
            // exist.
            migrationBuilder.AddColumn<int>(
                name: "OrderNo",
                table: "SO_Subject",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Nullable, so existing rows simply hold NULL and need no default.
            migrationBuilder.AddColumn<string>(
                name: "BOSCode",
                table: "SO_Option",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it, so a rollback loses that data.
            migrationBuilder.DropColumn(
                name: "OrderNo",
                table: "SO_Subject");

            migrationBuilder.DropColumn(
                name: "BOSCode",
                table: "SO_Option");
        }
    }
}
