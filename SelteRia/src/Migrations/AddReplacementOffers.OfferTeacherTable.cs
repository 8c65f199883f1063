/*
 * Adds a join table that records which teacher codes belong to each teacher replacement offer,
 * with one row per offer-teacher pair.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddReplacementOffers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "DO_TeacherReplacementOfferTeacher",
                columns: table => new
                {
                    OfferID = table.Column<int>(type: "int", nullable: false),
                    TeacherCode = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key on both columns lets a teacher code appear at most once
                    // per offer.
                    table.PrimaryKey("PK_DO_TeacherReplacementOfferTeacher", x => new { x.OfferID, x.TeacherCode });
                    // Only OfferID gets a foreign key, so deleting an offer also deletes its rows
                    // here, while TeacherCode references no table.
                    table.ForeignKey(
                        name: "FK_DO_TeacherReplacementOfferTeacher_DO_TeacherReplacementOffers_OfferID",
                        column: x => x.OfferID,
                        principalTable: "DO_TeacherReplacementOffers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
