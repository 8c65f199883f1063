/*
 * Adds prerequisite links between rows of SO_Option: Up gives SO_Option a required integer
 * PrerequisiteMode column and creates SO_Prerequisite, where each row points at two SO_Option rows
 * and carries a SortOrder. Down removes the table first, then the column, discarding their data.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241115031444_AddSOPrerequisites")]
    public partial class AddSOPrerequisites : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing SO_Option rows get 0, since a non-nullable column added to a populated
            // table needs a default.
            migrationBuilder.AddColumn<int>(
                name: "PrerequisiteMode",
                table: "SO_Option",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // ID is an identity starting at 1 and stepping by 1. Both option columns are required,
            // so every link names two existing options.
            migrationBuilder.CreateTable(
                name: "SO_Prerequisite",
                columns: table => new
                {
                    ID = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SO_OptionID = table.Column<long>(type: "bigint", nullable: false),
                    SO_PrerequisiteOptionID = table.Column<long>(type: "bigint", nullable: false),
                    SortOrder = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SO_Prerequisite", x => x.ID);
                    // With NoAction, deleting an SO_Option row still named in either column fails
                    // until its SO_Prerequisite rows are removed.
                    table.ForeignKey(
                        name: "FK_SO_Prerequisite_SO_Option_SO_OptionID",
                        column: x => x.SO_OptionID,
                        principalTable: "SO_Option",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.NoAction);
                    // SQL Server rejects two cascading paths to one table, so cascade cannot be
                    // set on both keys.
                    table.ForeignKey(
                        name: "FK_SO_Prerequisite_SO_Option_SO_PrerequisiteOptionID",
                        column: x => x.SO_PrerequisiteOptionID,
                        principalTable: "SO_Option",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.NoAction);
                });

            // Speeds up finding an option's links and the checks run when an option is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SO_Prerequisite_Option",
                table: "SO_Prerequisite",
                column: "SO_OptionID");

            // Serves the same purpose for lookups from the other option column.
            migrationBuilder.CreateIndex(
                name: "IX_SO_Prerequisite_SO_PrerequisiteOptionID",
                table: "SO_Prerequisite",
                column: "SO_PrerequisiteOptionID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SO_Prerequisite");

            // Stored modes are lost; running Up again resets them to 0.
            migrationBuilder.DropColumn(
                name: "PrerequisiteMode",
                table: "SO_Option");
        }
    }
}
