/*
 * Adds primary keys, and for one table a foreign key, to three tables by way of
 * CreateTableBuilder. Each method takes a builder whose column type exposes the table's columns as
 * properties. The key lambdas pick those properties, so the columns must already be defined on the
 * builder passed in.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using ColumnBuilder = Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation>;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        private sealed partial class TableBuilders
        {
            internal void AddCompositeKey(CreateTableBuilder<CompositeColumns<ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
            {
                // Only three of the table's six columns form the key, so no two rows may share the
                // same CompositeId, WP_FileName and ClassCode.
                table.PrimaryKey("PK_CM_Composite", x => new { x.CompositeId, x.WP_FileName, x.ClassCode });
            }

            internal void AddFileWpFileKeys(CreateTableBuilder<FileWpFileColumns<ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
            {
                table.PrimaryKey("PK_CM_FileWPFile", x => new { x.CM_FileID, x.FileName });
                // With NoAction, deleting a CM_File row that still has file rows pointing at it
                // fails in the database instead of cascading.
                table.ForeignKey(
                    name: "FK_CM_FileWPFile_File",
                    column: x => x.CM_FileID,
                    principalTable: "CM_File",
                    principalColumn: "ID",
                    onDelete: ReferentialAction.NoAction);
            }

            internal void AddContactKey(CreateTableBuilder<ContactColumns<ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
            {
                // The key orders OwnerID before ContactID.
                table.PrimaryKey("PK_Contact", x => new { x.OwnerID, x.ContactID });
            }
        }
    }
}
