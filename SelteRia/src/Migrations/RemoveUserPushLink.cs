/*
 * Removes the database link between push-target rows and users by dropping the foreign key and its
 * index on UserID, and Down restores both.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20231009232440_RemoveUserPushLink")]
    public partial class RemoveUserPushLink : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint is dropped before the index because the constraint may rely on that
            // index; the UserID column and its values stay in place.
            migrationBuilder.DropForeignKey(
                name: "FK_Messaging_PushTarget_User_UserID",
                table: "Messaging_PushTarget");

            migrationBuilder.DropIndex(
                name: "IX_Messaging_PushTarget_UserID",
                table: "Messaging_PushTarget");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is recreated first so the foreign key added next has an index on UserID to
            // use.
            migrationBuilder.CreateIndex(
                name: "IX_Messaging_PushTarget_UserID",
                table: "Messaging_PushTarget",
                column: "UserID");

            // Cascade means deleting a User row also deletes its push-target rows.
            migrationBuilder.AddForeignKey(
                name: "FK_Messaging_PushTarget_User_UserID",
                table: "Messaging_PushTarget",
                column: "UserID",
                principalTable: "User",
                principalColumn: "UserID",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
