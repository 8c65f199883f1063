/*
 * Adds an integer MaxClassSize column to the SO_Subject table for TDSContext; rolling back removes
 * the column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241110221231_AddAbilityToVarySOSubjectMax")]
    public partial class AddAbilityToVarySOSubjectMax : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so every existing row is given the default value 0 when
            // the column is added.
            migrationBuilder.AddColumn<int>(
                name: "MaxClassSize",
                table: "SO_Subject",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes all stored MaxClassSize values, and they are not restored if Up
            // runs again.
            migrationBuilder.DropColumn(
                name: "MaxClassSize",
                table: "SO_Subject");
        }
    }
}
