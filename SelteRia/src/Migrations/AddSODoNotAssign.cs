/*
 * Adds, and on rollback removes, an SO_DoNotAssign table in which each row links one option,
 * student, class and file by their IDs. Up creates the table with its key and four foreign keys,
 * then one index per foreign key column, and Down drops the whole table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20241222122127_AddSODoNotAssign")]
    public partial class AddSODoNotAssign : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SO_OptionID is int while the other references are bigint, since each column must
            // match the type of the ID column it points at or SQL Server rejects the foreign key.
            // The identity annotation "1, 1" has the database generate ID, starting at 1 and
            // rising by 1.
            migrationBuilder.CreateTable(
                name: "SO_DoNotAssign",
                columns: table => new
                {
                    ID = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SO_OptionID = table.Column<int>(type: "int", nullable: false),
                    SO_StudentID = table.Column<long>(type: "bigint", nullable: false),
                    SO_ClassID = table.Column<long>(type: "bigint", nullable: false),
                    SO_FileID = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SO_DoNotAssign", x => x.ID);
                    // Every foreign key uses NoAction, so deleting an SO_Class, SO_File, SO_Option
                    // or SO_Student row that is still referenced here fails rather than removing
                    // these rows.
                    table.ForeignKey(
                        name: "FK_SO_DoNotAssign_SO_Class_SO_ClassID",
                        column: x => x.SO_ClassID,
                        principalTable: "SO_Class",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.NoAction);
                    // Constraint and index names are stored in the database as written, so a later
                    // migration that alters or drops them must use these exact strings.
                    table.ForeignKey(
                        name: "FK_SO_DoNotAssign_SO_File",
                        column: x => x.SO_FileID,
                        principalTable: "SO_File",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.NoAction);
                    table.ForeignKey(
                        name: "FK_SO_DoNotAssign_SO_Option_SO_OptionID",
                        column: x => x.SO_OptionID,
                        principalTable: "SO_Option",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.NoAction);
                    table.ForeignKey(
                        name: "FK_SO_DoNotAssign_SO_Student_SO_StudentID",
                        column: x => x.SO_StudentID,
                        principalTable: "SO_Student",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.NoAction);
                });

            // SQL Server does not index foreign key columns by itself. These indexes let lookups
            // by file, class, option or student, and the reference checks on delete, avoid
            // scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_SO_DoNotAssign_File",
                table: "SO_DoNotAssign",
                column: "SO_FileID");

            migrationBuilder.CreateIndex(
                name: "IX_SO_DoNotAssign_SO_ClassID",
                table: "SO_DoNotAssign",
                column: "SO_ClassID");

            migrationBuilder.CreateIndex(
                name: "IX_SO_DoNotAssign_SO_OptionID",
                table: "SO_DoNotAssign",
                column: "SO_OptionID");

            migrationBuilder.CreateIndex(
                name: "IX_SO_DoNotAssign_SO_StudentID",
                table: "SO_DoNotAssign",
                column: "SO_StudentID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and foreign keys, so they need no
            // separate calls, and any stored rows are lost.
            migrationBuilder.DropTable(
                name: "SO_DoNotAssign");
        }
    }
}
