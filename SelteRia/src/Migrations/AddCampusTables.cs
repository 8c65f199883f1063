/*
 * Reverting this Entity Framework Core migration runs Down, which drops the Campus table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddCampusTables : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every row stored in it.
            migrationBuilder.DropTable("Campus");
        }

    }
}
