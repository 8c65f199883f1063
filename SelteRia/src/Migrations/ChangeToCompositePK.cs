/*
 * Entity Framework Core migration that changes the TimetableStructure primary key from Code alone
 * to the pair Code and ConsumptionID, and reverses that on rollback.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20250828001126_ChangeToCompositePK")]
    public partial class ChangeToCompositePK : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old key is dropped first because a table holds only one primary key, and the new
            // key reuses its name.
            migrationBuilder.DropPrimaryKey(
                name: "PK_TimetableStructure",
                table: "TimetableStructure");

            // One Code may now repeat across rows as long as each ConsumptionID differs.
            migrationBuilder.AddPrimaryKey(
                name: "PK_TimetableStructure",
                table: "TimetableStructure",
                columns: new[] { "Code", "ConsumptionID" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropPrimaryKey(
                name: "PK_TimetableStructure",
                table: "TimetableStructure");

            // Rolling back fails if rows sharing one Code exist by then.
            migrationBuilder.AddPrimaryKey(
                name: "PK_TimetableStructure",
                table: "TimetableStructure",
                column: "Code");
        }
    }
}
