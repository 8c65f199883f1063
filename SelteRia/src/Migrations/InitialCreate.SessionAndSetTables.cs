/*
 * Sets up the keys of two tables in the initial migration: one listing applications per user
 * session, one linking users to sets. Each method takes a table builder whose row type exposes the
 * columns as properties, then adds a composite primary key and foreign keys with no referential
 * action, so deleting or updating a referenced parent row does not carry over to these rows. The
 * referenced tables must already exist when these constraints are created.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Column = Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation>;

namespace SelteRia.Migrations;

/// <inheritdoc />
public partial class InitialCreate : Migration
{
    [Serializable]
    private sealed partial class TableBuilders
    {
        internal void CreateSessionApplicationsTable(CreateTableBuilder<SessionApplicationRow<Column, Column, Column, Column, Column>> table)
        {
            // Pairing token with application path lets one session token list each path only once.
            table.PrimaryKey("PK_UserSessionApplications", x => new ApplicationKey<Column, Column>(x.AuthenticationToken, x.ApplicationPath));
            // Columns pair with principalColumns by position, so ClientSystemID, UserID and token
            // must stay in the same order in both lists.
            table.ForeignKey(
                name: "FK_UserSessionApplications_UserSessions",
                columns: x => new CompositeKeyTuple<Column, Column, Column>(x.ClientSystemID, x.UserID, x.AuthenticationToken),
                principalTable: "UserSessions",
                principalColumns: new[] { "ClientSystemID", "UserID", "AuthenticationToken" },
                onUpdate: ReferentialAction.NoAction,
                onDelete: ReferentialAction.NoAction);
        }

        internal void CreateSetMembershipsTable(CreateTableBuilder<SetMembershipRow<Column, Column, Column>> table)
        {
            // The composite key stops the same user from being added to one set twice.
            table.PrimaryKey("PK_UserSetMemberships", x => new SetKey<Column, Column>(x.UserID, x.SetID));
            table.ForeignKey(
                name: "FK_UserSetMemberships_SetID",
                column: x => x.SetID,
                principalTable: "UserSet",
                principalColumn: "SetID",
                onUpdate: ReferentialAction.NoAction,
                onDelete: ReferentialAction.NoAction);
            // This constraint ties each membership to an existing user, separately from the set
            // reference above.
            table.ForeignKey(
                name: "FK_UserSetMemberships_UserID",
                column: x => x.UserID,
                principalTable: "User",
                principalColumn: "UserID",
                onUpdate: ReferentialAction.NoAction,
                onDelete: ReferentialAction.NoAction);
        }
    }
}
