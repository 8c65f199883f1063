/*
 * Builds four two-column link tables, each pairing IDs from two existing tables (SO_Constraint,
 * SO_Option, SO_Line, SO_SubgridConstraint), and removes them again on rollback. Up creates each
 * table with both columns as one composite primary key and a cascading foreign key on each column.
 * Those four referenced tables must already exist with an ID column when Up runs. Down drops only
 * these link tables, so the referenced tables and their rows stay.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class ExpandSOTableSet : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row links one constraint to one option, so a constraint can have many options
            // and an option many constraints.
            migrationBuilder.CreateTable(
                name: "SO_ConstraintOption",
                columns: table => new
                {
                    SO_ConstraintID = table.Column<int>(type: "integer", nullable: false),
                    SO_OptionID = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key stops duplicate pairs: inserting (3, 8) twice fails on the
                    // second insert. Because SO_ConstraintID leads the key, lookups by constraint
                    // can use the key's index.
                    table.PrimaryKey("PK_SO_ConstraintOption", x => new { x.SO_ConstraintID, x.SO_OptionID });
                    // With Cascade, deleting constraint 3 also deletes every link row whose
                    // SO_ConstraintID is 3. The option rows those links pointed to are not
                    // deleted.
                    table.ForeignKey(
                        name: "FK_SO_ConstraintOption_SO_Constraint_SO_ConstraintID",
                        column: x => x.SO_ConstraintID,
                        principalTable: "SO_Constraint",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SO_ConstraintOption_SO_Option_SO_OptionID",
                        column: x => x.SO_OptionID,
                        principalTable: "SO_Option",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table and SO_OptionLineRestriction have the same columns, key and cascades.
            // They differ only in name, so any code that reads them must pick the right table.
            migrationBuilder.CreateTable(
                name: "SO_OptionLineJoin",
                columns: table => new
                {
                    SO_OptionID = table.Column<int>(type: "integer", nullable: false),
                    SO_LineID = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SO_OptionLineJoin", x => new { x.SO_OptionID, x.SO_LineID });
                    table.ForeignKey(
                        name: "FK_SO_OptionLineJoin_SO_Line_SO_LineID",
                        column: x => x.SO_LineID,
                        principalTable: "SO_Line",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SO_OptionLineJoin_SO_Option_SO_OptionID",
                        column: x => x.SO_OptionID,
                        principalTable: "SO_Option",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Deleting SO_Line 7 removes the rows with SO_LineID 7 here and in SO_OptionLineJoin.
            // The same holds for an SO_Option row and its SO_OptionID rows in all three tables
            // that reference SO_Option.
            migrationBuilder.CreateTable(
                name: "SO_OptionLineRestriction",
                columns: table => new
                {
                    SO_OptionID = table.Column<int>(type: "integer", nullable: false),
                    SO_LineID = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SO_OptionLineRestriction", x => new { x.SO_OptionID, x.SO_LineID });
                    table.ForeignKey(
                        name: "FK_SO_OptionLineRestriction_SO_Line_SO_LineID",
                        column: x => x.SO_LineID,
                        principalTable: "SO_Line",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SO_OptionLineRestriction_SO_Option_SO_OptionID",
                        column: x => x.SO_OptionID,
                        principalTable: "SO_Option",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unlike the other three tables, these columns are named OptionsID and
            // SubgridConstraintsID rather than after their target tables. Any mapping or query
            // must use these names exactly.
            migrationBuilder.CreateTable(
                name: "SO_OptionSO_SubgridConstraint",
                columns: table => new
                {
                    OptionsID = table.Column<int>(type: "integer", nullable: false),
                    SubgridConstraintsID = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // OptionsID leads this key, so a pair such as (2, 9) can be stored only once.
                    table.PrimaryKey("PK_SO_OptionSO_SubgridConstraint", x => new { x.OptionsID, x.SubgridConstraintsID });
                    table.ForeignKey(
                        name: "FK_SO_OptionSO_SubgridConstraint_SO_Option_OptionsID",
                        column: x => x.OptionsID,
                        principalTable: "SO_Option",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SO_OptionSO_SubgridConstraint_SO_SubgridConstraint_SubgridConstraintsID",
                        column: x => x.SubgridConstraintsID,
                        principalTable: "SO_SubgridConstraint",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // None of the four link tables is referenced by another, so dropping them in any order
            // succeeds. Dropping them deletes every stored link, and running Up again recreates
            // the tables empty.
            migrationBuilder.DropTable(
                name: "SO_ConstraintOption");

            migrationBuilder.DropTable(
                name: "SO_OptionLineJoin");

            migrationBuilder.DropTable(
                name: "SO_OptionLineRestriction");

            migrationBuilder.DropTable(
                name: "SO_OptionSO_SubgridConstraint");
        }
    }
}
