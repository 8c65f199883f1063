/*
 * Entity Framework Core migration that adds a nullable TtStructure text column to LISSConsumptions
 * and creates a TimetableStructure table whose rows each belong to one consumption. Down undoes
 * both steps in reverse order.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250721062311_TimetableStructure")]
    public partial class TimetableStructure : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing consumption rows need no value when the column is added. Its
            // width matches TimetableStructure.Code, but no key links the two.
            migrationBuilder.AddColumn<string>(
                name: "TtStructure",
                table: "LISSConsumptions",
                type: "nvarchar(20)",
                maxLength: 20,
                nullable: true);

            migrationBuilder.CreateTable(
                name: "TimetableStructure",
                columns: table => new
                {
                    Code = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    ConsumptionID = table.Column<int>(type: "int", nullable: false),
                    StartDT = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedDT = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedUserID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Code alone is the key, so a code can appear only once across all
                    // consumptions, not once per consumption.
                    table.PrimaryKey("PK_TimetableStructure", x => x.Code);
                    // Cascade means deleting a LISSConsumptions row also deletes every
                    // TimetableStructure row that points to it.
                    table.ForeignKey(
                        name: "FK_TimetableStructure_LISSConsumptions_ConsumptionID",
                        column: x => x.ConsumptionID,
                        principalTable: "LISSConsumptions",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index speeds lookups of structures by consumption, including the lookups a
            // cascade delete makes.
            migrationBuilder.CreateIndex(
                name: "IX_TimetableStructure_ConsumptionID",
                table: "TimetableStructure",
                column: "ConsumptionID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "TimetableStructure");

            // Any values stored in this column are lost when it is dropped.
            migrationBuilder.DropColumn(
                name: "TtStructure",
                table: "LISSConsumptions");
        }
    }
}
