/*
 * An Entity Framework Core migration for TDSContext that reshapes two tables. Up removes the six
 * audit columns (CreatedBy, CreatedOn, EditedBy, EditedOn, RecycledBy, RecycledOn) from
 * OrganisationUnit, widens Person.Gender from char(1) to char(5), and re-creates the ParentID
 * self-reference under a new constraint name. Down reverses these steps in the opposite order. The
 * foreign keys and index that depend on a column are always removed before it and added after it.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20240529052828_UpdateOrganisationUnitDBStructure")]
    public partial class UpdateOrganisationUnitDBStructure : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys go first, since SQL Server will not drop a column that a
            // constraint references. ParentID itself stays, and its self-reference is re-added
            // under a new name at the end of Up.
            migrationBuilder.DropForeignKey(
                name: "FK_OrganisationUnit_ParentID",
                table: "OrganisationUnit");

            migrationBuilder.DropForeignKey(
                name: "FK_OrganisationUnit_RecycledBy",
                table: "OrganisationUnit");

            // The RecycledBy index must also be gone before that column can be dropped.
            migrationBuilder.DropIndex(
                name: "IX_OrganisationUnit_RecycledBy",
                table: "OrganisationUnit");

            // Dropping these columns discards their stored values, and Down cannot bring those
            // values back.
            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "OrganisationUnit");

            migrationBuilder.DropColumn(
                name: "CreatedOn",
                table: "OrganisationUnit");

            migrationBuilder.DropColumn(
                name: "EditedBy",
                table: "OrganisationUnit");

            migrationBuilder.DropColumn(
                name: "EditedOn",
                table: "OrganisationUnit");

            migrationBuilder.DropColumn(
                name: "RecycledBy",
                table: "OrganisationUnit");

            migrationBuilder.DropColumn(
                name: "RecycledOn",
                table: "OrganisationUnit");

            // Gender is a fixed-length char column, so shorter values such as the default 'N' are
            // stored padded with spaces to five characters.
            migrationBuilder.AlterColumn<string>(
                name: "Gender",
                table: "Person",
                type: "char(5)",
                unicode: false,
                fixedLength: true,
                maxLength: 5,
                nullable: false,
                defaultValueSql: "(('N'))",
                oldClrType: typeof(string),
                oldType: "char(1)",
                oldUnicode: false,
                oldFixedLength: true,
                oldMaxLength: 1,
                oldDefaultValueSql: "(('N'))");

            // This constraint covers the same ParentID-to-ID link as the one dropped above. Only
            // its name changes.
            migrationBuilder.AddForeignKey(
                name: "FK_OrganisationUnit_OrganisationUnit_ParentID",
                table: "OrganisationUnit",
                column: "ParentID",
                principalTable: "OrganisationUnit",
                principalColumn: "ID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The new-named constraint is removed first so that the old name can be restored near
            // the end of Down.
            migrationBuilder.DropForeignKey(
                name: "FK_OrganisationUnit_OrganisationUnit_ParentID",
                table: "OrganisationUnit");

            // Narrowing Gender back to char(1) only works while stored values fit in one
            // character.
            migrationBuilder.AlterColumn<string>(
                name: "Gender",
                table: "Person",
                type: "char(1)",
                unicode: false,
                fixedLength: true,
                maxLength: 1,
                nullable: false,
                defaultValueSql: "(('N'))",
                oldClrType: typeof(string),
                oldType: "char(5)",
                oldUnicode: false,
                oldFixedLength: true,
                oldMaxLength: 5,
                oldDefaultValueSql: "(('N'))");

            // CreatedBy is not nullable, so existing rows get 0. EditedBy below works the same
            // way.
            migrationBuilder.AddColumn<int>(
                name: "CreatedBy",
                table: "OrganisationUnit",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing rows receive DateTime(1753,1,1) as CreatedOn, the earliest value that
            // SQL Server datetime accepts.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedOn",
                table: "OrganisationUnit",
                type: "datetime",
                nullable: false,
                defaultValue: new DateTime(1753, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            migrationBuilder.AddColumn<int>(
                name: "EditedBy",
                table: "OrganisationUnit",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<DateTime>(
                name: "EditedOn",
                table: "OrganisationUnit",
                type: "datetime",
                nullable: false,
                defaultValue: new DateTime(1753, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // RecycledBy and RecycledOn allow nulls, so existing rows get NULL. This means no row
            // points at a User when the foreign key is added.
            migrationBuilder.AddColumn<int>(
                name: "RecycledBy",
                table: "OrganisationUnit",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "RecycledOn",
                table: "OrganisationUnit",
                type: "datetime",
                nullable: true);

            // The index and foreign keys are rebuilt only after the columns they use exist again.
            migrationBuilder.CreateIndex(
                name: "IX_OrganisationUnit_RecycledBy",
                table: "OrganisationUnit",
                column: "RecycledBy");

            migrationBuilder.AddForeignKey(
                name: "FK_OrganisationUnit_ParentID",
                table: "OrganisationUnit",
                column: "ParentID",
                principalTable: "OrganisationUnit",
                principalColumn: "ID");

            // A NULL RecycledBy is allowed under this constraint. Any non-null value must match an
            // existing User.UserID.
            migrationBuilder.AddForeignKey(
                name: "FK_OrganisationUnit_RecycledBy",
                table: "OrganisationUnit",
                column: "RecycledBy",
                principalTable: "User",
                principalColumn: "UserID");
        }
    }
}
