/*
 * Reverses a schema change on a SQL Server database through Entity Framework Core's
 * MigrationBuilder. Ten SO_ tables are dropped, then added columns are removed from SO_Subject and
 * SO_File, and finally the Subject table gets its key default and two flag columns back. Each
 * builder call only records an operation, and the operations run in the order they are written.
 */
namespace SelteRia.Migrations
{
    using System;
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class ExpandSOTableSet : Migration
    {
        /// <summary>
        /// The builder returned by each call is discarded with _ = because none of these operations
        /// need further configuration.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SO_Constraint, SO_SubgridConstraint, SO_Class, SO_Line and SO_Option are dropped
            // only after the tables listed before them, so any table that joins or refers to them
            // is already gone.
            _ = migrationBuilder.DropTable(
                name: "SO_ConstraintOption");

            _ = migrationBuilder.DropTable(
                name: "SO_OptionLineJoin");

            _ = migrationBuilder.DropTable(
                name: "SO_OptionLineRestriction");

            _ = migrationBuilder.DropTable(
                name: "SO_OptionSO_SubgridConstraint");

            _ = migrationBuilder.DropTable(
                name: "SO_Preference");

            _ = migrationBuilder.DropTable(
                name: "SO_Constraint");

            _ = migrationBuilder.DropTable(
                name: "SO_SubgridConstraint");

            _ = migrationBuilder.DropTable(
                name: "SO_Class");

            _ = migrationBuilder.DropTable(
                name: "SO_Line");

            _ = migrationBuilder.DropTable(
                name: "SO_Option");

            // Dropping a column discards its data, and re-adding it later will not bring the
            // values back.
            _ = migrationBuilder.DropColumn(
                name: "CorrespondingLines",
                table: "SO_Subject");

            _ = migrationBuilder.DropColumn(
                name: "Key",
                table: "SO_Subject");

            _ = migrationBuilder.DropColumn(
                name: "SameStudents",
                table: "SO_Subject");

            // SO_File loses nine columns here, with the same loss of stored values.
            _ = migrationBuilder.DropColumn(
                name: "DefaultPeriods",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "DefaultStudentUnits",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "LinesProposed",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "OptionSpareField1",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "OptionSpareField2",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "ShowHomeGroup",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "StudentSpareField1",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "StudentSpareField2",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "StudentSpareField3",
                table: "SO_File");

            _ = migrationBuilder.DropColumn(
                name: "Subgrids",
                table: "SO_File");

            // Gives Subject.Key a database default of newid(), so an insert that omits Key gets a
            // generated GUID instead of failing the NOT NULL rule.
            _ = migrationBuilder.AlterColumn<Guid>(
                name: "Key",
                table: "Subject",
                type: "uniqueidentifier",
                nullable: false,
                defaultValueSql: "(newid())",
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            // A non-nullable bit column added to a table that already has rows needs a default;
            // here every existing row gets 0 (false).
            _ = migrationBuilder.AddColumn<bool>(
                name: "CorrespondingLines",
                table: "Subject",
                type: "bit",
                nullable: false,
                defaultValueSql: "((0))");

            // Same rule as CorrespondingLines: existing rows get 0.
            _ = migrationBuilder.AddColumn<bool>(
                name: "SameStudents",
                table: "Subject",
                type: "bit",
                nullable: false,
                defaultValueSql: "((0))");
        }
    }
}
