/*
 * Adds the composite primary keys and foreign keys for four link tables in the initial schema.
 * Each static helper takes the builder for one table and defines its constraints on the column
 * properties of the table's key type. No helper shares state with another. The generic key types
 * fix which columns the lambdas can name.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// The two-column key lets each file–user pair appear only once. Both foreign keys use
        /// NoAction, so deleting or re-keying a file or user that still has rows here does not
        /// change those rows.
        /// </summary>
        private static void ConfigureFileUserTable(CreateTableBuilder<FileUserKey<OperationBuilder<AddColumnOperation>, OperationBuilder<AddColumnOperation>>> table)
        {
            table.PrimaryKey("PK_WP_FileUser", x => new { x.WP_FileID, x.WP_UserID });
            table.ForeignKey(
                name: "FK_FileUser_WP_File",
                column: x => x.WP_FileID,
                principalTable: "WP_File",
                principalColumn: "ID",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
            // The principal here is the UserID column of the User table, not an ID column on a WP_
            // table like the file side uses.
            table.ForeignKey(
                name: "FK_FileUser_WP_User",
                column: x => x.WP_UserID,
                principalTable: "User",
                principalColumn: "UserID",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
        }

        /// <summary>
        /// This table follows the same pattern as the file–user table: a pair key, with NoAction on
        /// both sides.
        /// </summary>
        private static void ConfigureConstraintSubjectTable(CreateTableBuilder<ConstraintSubjectKey<OperationBuilder<AddColumnOperation>, OperationBuilder<AddColumnOperation>>> table)
        {
            table.PrimaryKey("PK_WP_ConstraintSubject", x => new { x.WP_ConstraintID, x.WP_SubjectID });
            table.ForeignKey(
                name: "FK_WP_ConstraintSubject_WP_Constraint",
                column: x => x.WP_ConstraintID,
                principalTable: "WP_Constraint",
                principalColumn: "ID",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
            table.ForeignKey(
                name: "FK_WP_ConstraintSubject_WP_Subject",
                column: x => x.WP_SubjectID,
                principalTable: "WP_Subject",
                principalColumn: "ID",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
        }

        /// <summary>
        /// The key type carries three columns, but only FieldID and ParentID form the key. Only
        /// FieldID gets a foreign key, and its Cascade delete removes a field's data rows when the
        /// TT_Fields row is deleted.
        /// </summary>
        private static void ConfigureFieldDataTable(CreateTableBuilder<FieldDataKey<OperationBuilder<AddColumnOperation>, OperationBuilder<AddColumnOperation>, OperationBuilder<AddColumnOperation>>> table)
        {
            table.PrimaryKey("PK_TT_FieldData", x => new { x.FieldID, x.ParentID });
            table.ForeignKey(
                name: "FK_TT_FieldData_TT_Fields",
                column: x => x.FieldID,
                principalTable: "TT_Fields",
                principalColumn: "ID",
                onDelete: ReferentialAction.Cascade,
                onUpdate: ReferentialAction.NoAction);
        }

        private static void ConfigureSettingsTable(CreateTableBuilder<SettingTeacherKey<OperationBuilder<AddColumnOperation>, OperationBuilder<AddColumnOperation>>> table)
        {
            // The constraint name is stored in the database as written, so later operations on
            // this key must use the same string.
            table.PrimaryKey("PK__TT_Setti__85A558ABECF29F3E", x => new { x.TT_SettingID, x.TT_TeacherID });
            // The principal column is "Id", which is cased differently from the "ID" columns
            // referenced elsewhere.
            table.ForeignKey(
                name: "FK_TT_Settings_Teacher_TT_Settings",
                column: x => x.TT_SettingID,
                principalTable: "TT_Settings",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
            table.ForeignKey(
                name: "FK_TT_Settings_Teacher_TT_Teacher",
                column: x => x.TT_TeacherID,
                principalTable: "TT_Teacher",
                principalColumn: "ID",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
        }
    }
}
