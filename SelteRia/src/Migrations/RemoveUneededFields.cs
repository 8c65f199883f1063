/*
 * Entity Framework Core migration for TDSContext that changes the Subject table. Up drops the
 * Balance1, Balance2 and ClassCount columns and makes YearLevel non-nullable. Down reverses these
 * steps in the opposite order.
 */
#pragma warning disable CS8981 // The type name only contains lower-cased ascii characters. Such names may become reserved for the language.
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20240930035052_RemoveUneededFields")]
    public partial class RemoveUneededFields : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column deletes its stored data, and Down cannot bring those values back.
            migrationBuilder.DropColumn(
                name: "Balance1",
                table: "Subject");

            migrationBuilder.DropColumn(
                name: "Balance2",
                table: "Subject");

            migrationBuilder.DropColumn(
                name: "ClassCount",
                table: "Subject");

            // Only nullability changes here: the type, the 51-character length and the default SQL
            // are the same in the old and new settings.
            migrationBuilder.AlterColumn<string>(
                name: "YearLevel",
                table: "Subject",
                type: "nvarchar(51)",
                maxLength: 51,
                nullable: false,
                defaultValueSql: "((0))",
                oldClrType: typeof(string),
                oldType: "nvarchar(51)",
                oldMaxLength: 51,
                oldNullable: true,
                oldDefaultValueSql: "((0))");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down loosens YearLevel before re-adding columns, the reverse of the order Up used.
            migrationBuilder.AlterColumn<string>(
                name: "YearLevel",
                table: "Subject",
                type: "nvarchar(51)",
                maxLength: 51,
                nullable: true,
                defaultValueSql: "((0))",
                oldClrType: typeof(string),
                oldType: "nvarchar(51)",
                oldMaxLength: 51,
                oldDefaultValueSql: "((0))");

            // Each re-added column is a non-null int with a default of 0, so every existing row
            // gets 0 rather than its value from before Up ran.
            migrationBuilder.AddColumn<int>(
                name: "Balance1",
                table: "Subject",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Balance2",
                table: "Subject",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ClassCount",
                table: "Subject",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
