using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(DBData.Primary.TDSContext))]
    [Migration("20240708033822_AddStartEndDateToArchiveClassesAndTD")]
    public partial class AddStartEndDateToArchiveClassesAndTD : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<DateTime>(
                name: "LISSEndDate",
                table: "Archive_TD",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LISSStartDate",
                table: "Archive_TD",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "EndDate",
                table: "Archive_Classes",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "StartDate",
                table: "Archive_Classes",
                type: "date",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "LISSEndDate",
                table: "Archive_TD");

            migrationBuilder.DropColumn(
                name: "LISSStartDate",
                table: "Archive_TD");

            migrationBuilder.DropColumn(
                name: "EndDate",
                table: "Archive_Classes");

            migrationBuilder.DropColumn(
                name: "StartDate",
                table: "Archive_Classes");
        }
    }
}
