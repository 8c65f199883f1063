/*
 * Entity Framework Core migration for TDSContext that adds seven columns to the WP_Student table
 * in Up and removes the same seven in Down. The Migration attribute's identifier places it in the
 * context's migration sequence, so Up runs when the database is brought forward and Down runs when
 * it is rolled back past this point.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241211065345_WpStudentTableExtension")]
    public partial class WpStudentTableExtension : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All added columns except YearLevel are nullable, so existing WP_Student rows need no
            // value and receive NULL.
            migrationBuilder.AddColumn<bool>(
                name: "AllowPrerequisiteBreaches",
                table: "WP_Student",
                type: "bit",
                nullable: true);

            // HomeGroup, House and RollClass share a 100-character nvarchar limit.
            migrationBuilder.AddColumn<string>(
                name: "HomeGroup",
                table: "WP_Student",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "House",
                table: "WP_Student",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RollClass",
                table: "WP_Student",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "Status",
                table: "WP_Student",
                type: "bit",
                nullable: true);

            // UnitCutoff is stored as a nullable int, so a missing value stays NULL rather than
            // zero.
            migrationBuilder.AddColumn<int>(
                name: "UnitCutoff",
                table: "WP_Student",
                type: "int",
                nullable: true);

            // YearLevel is NOT NULL, so the empty-string default fills rows that already exist;
            // without a default, SQL Server rejects adding a NOT NULL column to a table that has
            // rows.
            migrationBuilder.AddColumn<string>(
                name: "YearLevel",
                table: "WP_Student",
                type: "nvarchar(40)",
                maxLength: 40,
                nullable: false,
                defaultValue: "");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses Up column by column, and any data written to these columns is
            // discarded when they are dropped.
            migrationBuilder.DropColumn(
                name: "AllowPrerequisiteBreaches",
                table: "WP_Student");

            migrationBuilder.DropColumn(
                name: "HomeGroup",
                table: "WP_Student");

            migrationBuilder.DropColumn(
                name: "House",
                table: "WP_Student");

            migrationBuilder.DropColumn(
                name: "RollClass",
                table: "WP_Student");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "WP_Student");

            migrationBuilder.DropColumn(
                name: "UnitCutoff",
                table: "WP_Student");

            migrationBuilder.DropColumn(
                name: "YearLevel",
                table: "WP_Student");
        }
    }
}
