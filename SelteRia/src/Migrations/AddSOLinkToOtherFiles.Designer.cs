using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20241114232619_AddSOLinkToOtherFiles")]
    public partial class AddSOLinkToOtherFiles : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "SO_SOLink",
                columns: table => new
                {
                    ID = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SO_FileID = table.Column<int>(type: "int", nullable: false),
                    SO_LinkID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SO_SOLink", x => x.ID);
                    table.ForeignKey(
                        name: "IX_SO_SOLink_File",
                        column: x => x.SO_FileID,
                        principalTable: "SO_File",
                        principalColumn: "ID");
                    table.ForeignKey(
                        name: "IX_SO_SOLink_Link",
                        column: x => x.SO_LinkID,
                        principalTable: "SO_File",
                        principalColumn: "ID");
                });

            migrationBuilder.CreateIndex(
                name: "IX_SO_SOLink_File",
                table: "SO_SOLink",
                column: "SO_FileID");

            migrationBuilder.CreateIndex(
                name: "IX_SO_SOLink_SO_LinkID",
                table: "SO_SOLink",
                column: "SO_LinkID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SO_SOLink");
        }
    }
}
