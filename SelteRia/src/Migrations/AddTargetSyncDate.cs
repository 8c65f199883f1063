/*
 * Schema migration for TDSContext that adds a nullable TargetSyncDate date column to the
 * LISSConsumptions table and drops it again when rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20250908025519_AddTargetSyncDate")]
    public partial class AddTargetSyncDate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no default value. The database date type holds no
            // time of day.
            migrationBuilder.AddColumn<DateTime>(
                name: "TargetSyncDate",
                table: "LISSConsumptions",
                type: "date",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes the column along with every value stored in it.
            migrationBuilder.DropColumn(
                name: "TargetSyncDate",
                table: "LISSConsumptions");
        }
    }
}
