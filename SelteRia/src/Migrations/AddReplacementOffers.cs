/*
 * Reverts a database migration by dropping two tables in a fixed order: first the table linking
 * replacement offers to teachers, then the replacement offers table itself.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    [DbContext(typeof(TDSContext))]
    [Migration("20230718224849_AddReplacementOffers")]
    public partial class AddReplacementOffers : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "DO_TeacherReplacementOfferTeacher");

            // The offers table is dropped last, after the offer-to-teacher table is already gone.
            migrationBuilder.DropTable(
                name: "DO_TeacherReplacementOffers");
        }
    }
}
