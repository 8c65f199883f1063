/*
 * Adds the constraints for three tables whose columns are defined elsewhere: two tables that link
 * a Person to email addresses and to numbers, and a table of named user preferences. Each method
 * takes a table builder that already exposes typed columns and adds a composite primary key plus
 * foreign keys through EF Core's migration builder.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using ColumnBuilder = Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation>;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        private sealed partial class TableBuilders
        {
            /// <summary>
            /// Each person and email address pair can appear only once, because the composite key
            /// is (PersonID, EmailAddressID).
            /// </summary>
            internal void CreatePersonEmailAddressTable(CreateTableBuilder<PersonEmailAddressColumns<ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
            {
                table.PrimaryKey("PK_PersonEmailAddress", x => new PersonEmailAddressKey<ColumnBuilder, ColumnBuilder>(x.PersonID, x.EmailAddressID));
                // Deleting an EmailAddress row also deletes every row that links to it.
                table.ForeignKey(
                    name: "FK_PersonEmailAddress_EmailAddress",
                    column: x => x.EmailAddressID,
                    principalTable: "EmailAddress",
                    principalColumn: "ID",
                    onDelete: ReferentialAction.Cascade);
                // No onDelete is given, so EF Core's default of NoAction applies, and deleting a
                // Person that still has link rows is rejected.
                table.ForeignKey(
                    name: "FK_PersonEmailAddress_Person",
                    column: x => x.PersonID,
                    principalTable: "Person",
                    principalColumn: "ID");
                // RecycledBy holds a UserID, which ties each link row to a User row.
                table.ForeignKey(
                    name: "FK_PersonEmailAddress_User",
                    column: x => x.RecycledBy,
                    principalTable: "User",
                    principalColumn: "UserID");
            }

            /// <summary>
            /// Numbers follow the same pattern as email addresses: a unique (PersonID, NumberID)
            /// pair, cascade from Number, and NoAction from Person.
            /// </summary>
            internal void CreatePersonNumberTable(CreateTableBuilder<PersonNumberColumns<ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
            {
                table.PrimaryKey("PK_PersonNumber", x => new PersonNumberKey<ColumnBuilder, ColumnBuilder>(x.PersonID, x.NumberID));
                table.ForeignKey(
                    name: "FK_PersonNumber_Number",
                    column: x => x.NumberID,
                    principalTable: "Number",
                    principalColumn: "ID",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_PersonNumber_Person",
                    column: x => x.PersonID,
                    principalTable: "Person",
                    principalColumn: "ID");
                table.ForeignKey(
                    name: "FK_PersonNumber_User",
                    column: x => x.RecycledBy,
                    principalTable: "User",
                    principalColumn: "UserID");
            }

            internal void CreateUserPreferenceTable(CreateTableBuilder<UserPreferenceColumns<ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder, ColumnBuilder>> table)
            {
                // A user holds at most one value per preference name; for example, user 5 cannot
                // have two rows named "Theme".
                table.PrimaryKey("PK_UserPreference", x => new UserPreferenceKey<ColumnBuilder, ColumnBuilder>(x.UserID, x.Name));
                // The default of NoAction blocks deleting a User while their preferences remain.
                table.ForeignKey(
                    name: "FK_UserPreference_User",
                    column: x => x.UserID,
                    principalTable: "User",
                    principalColumn: "UserID");
            }
        }
    }
}
