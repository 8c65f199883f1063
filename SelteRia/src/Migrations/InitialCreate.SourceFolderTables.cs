/*
 * Defines the Up step of a migration that creates four two-column link tables, each keyed by its
 * pair of int columns so that a pair can be stored only once. Each table's foreign keys point at
 * EXPORT_Bundle, DOF or Folder, so those tables must already exist when these CreateTable calls
 * run. Only the bundle link cascades on delete; the other foreign keys set no onDelete action.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows pair an export bundle id with an export file id, and each bundle can hold many
            // files.
            migrationBuilder.CreateTable(
                name: "EXPORT_BundleFile",
                columns: table => new
                {
                    ExportBundleId = table.Column<int>(type: "int", nullable: false),
                    ExportFileId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key stops the same bundle and file pair from being inserted
                    // twice, while one bundle may still hold many files.
                    table.PrimaryKey("PK__EXPORT_B__7D67EE462886C291", x => new { x.ExportBundleId, x.ExportFileId });
                    // Deleting a bundle row removes its link rows through the cascade.
                    // ExportFileId gets no foreign key here, so the database accepts any int in
                    // that column.
                    table.ForeignKey(
                        name: "FK_EXPORT_BundleFile_ExportBundleId",
                        column: x => x.ExportBundleId,
                        principalTable: "EXPORT_Bundle",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "PublishedDOFSourceFolder",
                columns: table => new
                {
                    DOFID = table.Column<int>(type: "int", nullable: false),
                    FolderID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PublishedDOFSourceFolder", x => new { x.DOFID, x.FolderID });
                    // No onDelete is given, so the library default of no action applies: a Folder
                    // row that still has link rows cannot be deleted until those rows are removed.
                    table.ForeignKey(
                        name: "FK_PublishedDOFSourceFolder_FolderID",
                        column: x => x.FolderID,
                        principalTable: "Folder",
                        principalColumn: "ID");
                    // The same no-action rule applies to DOF, so link rows must be removed before
                    // their DOF row.
                    table.ForeignKey(
                        name: "FK_PublishedDOFSourceFolder_SOFX",
                        column: x => x.DOFID,
                        principalTable: "DOF",
                        principalColumn: "ID");
                });

            migrationBuilder.CreateTable(
                name: "RecycledDOFSourceFolder",
                columns: table => new
                {
                    DOFID = table.Column<int>(type: "int", nullable: false),
                    FolderID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecycledDOFSourceFolder", x => new { x.DOFID, x.FolderID });
                    // Both foreign keys here use the default no-action rule, like the published
                    // table.
                    table.ForeignKey(
                        name: "FK_RecycledDOFSourceFolder_DOF",
                        column: x => x.DOFID,
                        principalTable: "DOF",
                        principalColumn: "ID");
                    table.ForeignKey(
                        name: "FK_RecycledDOFSourceFolder_Folder",
                        column: x => x.FolderID,
                        principalTable: "Folder",
                        principalColumn: "ID");
                });

            // Both columns reference Folder, so each row links one folder to another folder; for
            // example, folder 7 in container 3 is stored as (7, 3).
            migrationBuilder.CreateTable(
                name: "RecycledFolderSourceFolder",
                columns: table => new
                {
                    FolderID = table.Column<int>(type: "int", nullable: false),
                    ContainerFolderID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecycledFolderSourceFolder", x => new { x.FolderID, x.ContainerFolderID });
                    table.ForeignKey(
                        name: "FK_RecycledFolderSourceFolder_ContainerFolder",
                        column: x => x.ContainerFolderID,
                        principalTable: "Folder",
                        principalColumn: "ID");
                    // Because this is a second no-action key on Folder, a folder row cannot be
                    // deleted while it appears in either column.
                    table.ForeignKey(
                        name: "FK_RecycledFolderSourceFolder_Folder",
                        column: x => x.FolderID,
                        principalTable: "Folder",
                        principalColumn: "ID");
                });
        }
    }
}
