/*
 * Migration on the School table that swaps the unique, null-filtered AuthenticationDomain index
 * for a plain non-unique index of the same name, and restores the unique one on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20231016012107_AddSchoolDomainIndex")]
    public partial class AddSchoolDomainIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old index is dropped first because the replacement reuses its name, so both
            // cannot exist at once.
            migrationBuilder.DropIndex(
                name: "IX_School_AuthenticationDomain",
                table: "School");

            // With no unique flag or filter, several schools may share one domain, and null rows
            // are indexed too.
            migrationBuilder.CreateIndex(
                name: "IX_School_AuthenticationDomain",
                table: "School",
                column: "AuthenticationDomain");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_School_AuthenticationDomain",
                table: "School");

            // Rollback fails if rows added since Up share a non-null domain; the filter still lets
            // many nulls coexist.
            migrationBuilder.CreateIndex(
                name: "IX_School_AuthenticationDomain",
                table: "School",
                column: "AuthenticationDomain",
                unique: true,
                filter: "([AuthenticationDomain] IS NOT NULL)");
        }
    }
}
