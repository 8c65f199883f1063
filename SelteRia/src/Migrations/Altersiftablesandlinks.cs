/*
 * EF Core runs Down when this migration is rolled back; here it drops six tables in the SIF schema
 * and then rebuilds five of them. Each rebuilt table links one local row to a text identifier:
 * students in SO_Student, subjects in SO_Subject, or teachers in TT_Teacher. The drops must come
 * first, because each CreateTable reuses a name that one of the drops frees.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class Altersiftablesandlinks : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping every SIF table before any CreateTable call keeps each new table from
            // colliding with an existing one of the same name in the same schema.
            migrationBuilder.DropTable(
                name: "StudentPersonal",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "StudentSchoolEnrollment",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "TimeTableSubject",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "StaffPersonal",
                schema: "SIF");

            migrationBuilder.DropTable(
                name: "StaffAssignment",
                schema: "SIF");

            // RoomInfo is dropped here and is not among the tables built below, so after Down the
            // schema has no RoomInfo table.
            migrationBuilder.DropTable(
                name: "RoomInfo",
                schema: "SIF");

            // Both columns are non-nullable, so every row must carry a student key and an
            // OtherSchoolID of at most 200 characters.
            migrationBuilder.CreateTable(
                name: "StudentPersonal",
                schema: "SIF",
                columns: table => new
                {
                    StudentID = table.Column<long>(type: "bigint", nullable: false),
                    OtherSchoolID = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    // The key column is also the foreign key, so each student has at most one row
                    // in this table. Inserting a second OtherSchoolID for student 42 fails on the
                    // primary key instead of adding a row.
                    table.PrimaryKey("PK__StudentP__32C52A79D3F7BACB", x => x.StudentID);
                    // No onDelete action is given, so the migration builder's NoAction default
                    // applies. The database rejects deleting an SO_Student row while a row here
                    // still references it.
                    table.ForeignKey(
                        name: "FK_StudentPersonal_SOStudent",
                        column: x => x.StudentID,
                        principalTable: "SO_Student",
                        principalColumn: "ID");
                });

            migrationBuilder.CreateTable(
                name: "StudentSchoolEnrollment",
                schema: "SIF",
                columns: table => new
                {
                    StudentID = table.Column<long>(type: "bigint", nullable: false),
                    OtherSchoolID = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK__StudentS__32C52A79443F4827", x => x.StudentID);
                    table.ForeignKey(
                        name: "FK_StudentSchoolEnrollment_SOStudent",
                        column: x => x.StudentID,
                        principalTable: "SO_Student",
                        principalColumn: "ID");
                });

            // The table follows the student pattern but is keyed on SubjectID, which references
            // SO_Subject.ID. This allows one external identifier per subject.
            migrationBuilder.CreateTable(
                name: "TimeTableSubject",
                schema: "SIF",
                columns: table => new
                {
                    SubjectID = table.Column<long>(type: "bigint", nullable: false),
                    OtherSchoolID = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK__TimeTabl__AC1BA388CA2C05C7", x => x.SubjectID);
                    table.ForeignKey(
                        name: "FK_TimeTableSubject_SOSubject",
                        column: x => x.SubjectID,
                        principalTable: "SO_Subject",
                        principalColumn: "ID");
                });

            // Teacher links use TeacherID against TT_Teacher.ID. A teacher can have at most one
            // StaffPersonal row and at most one StaffAssignment row.
            migrationBuilder.CreateTable(
                name: "StaffPersonal",
                schema: "SIF",
                columns: table => new
                {
                    TeacherID = table.Column<long>(type: "bigint", nullable: false),
                    OtherSchoolID = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK__StaffPer__EDF25944E215E91C", x => x.TeacherID);
                    table.ForeignKey(
                        name: "FK_StaffPersonal_TTTeacher",
                        column: x => x.TeacherID,
                        principalTable: "TT_Teacher",
                        principalColumn: "ID");
                });

            migrationBuilder.CreateTable(
                name: "StaffAssignment",
                schema: "SIF",
                columns: table => new
                {
                    TeacherID = table.Column<long>(type: "bigint", nullable: false),
                    OtherSchoolID = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    // Because the key is TeacherID alone, StaffAssignment allows one OtherSchoolID
                    // per teacher, not several per teacher.
                    table.PrimaryKey("PK__StaffAss__EDF259446F5900E0", x => x.TeacherID);
                    table.ForeignKey(
                        name: "FK_StaffAssignment_TTTeacher",
                        column: x => x.TeacherID,
                        principalTable: "TT_Teacher",
                        principalColumn: "ID");
                });
        }
    }
}
