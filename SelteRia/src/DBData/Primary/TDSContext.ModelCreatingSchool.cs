/*
 * Configures the Entity Framework Core model for the school link tables, giving each a composite
 * primary key made of the IDs it joins and a one-to-many relationship from each side. The method
 * is private to the partial TDSContext, so it only takes effect when called with the ModelBuilder
 * during model creation, before the model is finalised.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class TDSContext : DbContext
    {
        /// <summary>
        /// Each block below sets the key first and then the relationships, so the foreign key
        /// properties named in HasForeignKey are the same ones that make up the key.
        /// </summary>
        private void OnModelCreatingSchool(ModelBuilder modelBuilder)
        {
            // SO_OptionLineRestriction

            modelBuilder.Entity<SO_OptionLineRestriction>(entity =>
            {
                // No HasForeignKey is given for either side here, so EF Core conventions choose
                // the foreign key properties and delete behaviour for both relationships.
                entity.HasKey(e => new { e.SO_OptionID, e.SO_LineID });

                // Each Option and each Line can have many restriction rows, but the composite key
                // allows at most one row per option and line pair.
                entity.HasOne(a => a.Option)
                    .WithMany(p => p.LineRestrictions);

                entity.HasOne(a => a.Line)
                    .WithMany(p => p.LineRestrictions);
            });

            // SchoolAttribute

            modelBuilder.Entity<SchoolAttribute>(entity =>
            {
                // Keying on SchoolID plus Name lets a school hold many attributes, with each name
                // used at most once per school. For example, a second "Motto" row for school 7 is
                // rejected as a duplicate key.
                entity.HasKey(e => new { e.SchoolID, e.Name });

                // ClientSetNull means the database constraint takes no cascading action. A School
                // that still has attribute rows cannot be deleted in the database until those rows
                // are removed.
                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolAttributes)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolAttribute_School");
            });

            // SchoolYearLevel

            modelBuilder.Entity<SchoolYearLevel>(entity =>
            {
                // A school lists each year level at most once, and a year level can belong to many
                // schools.
                entity.HasKey(e => new { e.SchoolID, e.YearLevelID });

                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolYearLevels)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolYearLevels_SchoolID");

                // The year level side uses the same non-cascading delete behaviour as the school
                // side, so deleting either parent needs its link rows cleared first.
                entity.HasOne(d => d.YearLevel)
                    .WithMany(p => p.SchoolYearLevels)
                    .HasForeignKey(d => d.YearLevelID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolYearLevels_YearLevelID");
            });

            // SchoolFaculty

            modelBuilder.Entity<SchoolFaculty>(entity =>
            {
                // The composite key stops the same faculty being linked twice to one school.
                entity.HasKey(e => new { e.SchoolID, e.FacultyID });

                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolFaculties)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolFaculties_SchoolID");

                // The constraint name given here is the name the database constraint carries, so
                // it must match an existing schema's name for that foreign key.
                entity.HasOne(d => d.Faculty)
                    .WithMany(p => p.SchoolFaculties)
                    .HasForeignKey(d => d.FacultyID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolFaculties_YearLevelID");
            });

            // SchoolStudent

            modelBuilder.Entity<SchoolStudent>(entity =>
            {
                // A student may be enrolled at several schools, but only once at each.
                entity.HasKey(e => new { e.SchoolID, e.StudentID });

                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolStudents)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolStudents_SchoolID");

                // Deleting a Student does not cascade to these link rows in the database.
                entity.HasOne(d => d.Student)
                    .WithMany(p => p.SchoolStudents)
                    .HasForeignKey(d => d.StudentID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolStudents_StudentID");
            });

            // SchoolTeacher

            modelBuilder.Entity<SchoolTeacher>(entity =>
            {
                // A teacher may be linked to several schools, but only once at each, as with
                // students.
                entity.HasKey(e => new { e.SchoolID, e.TeacherID });

                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolTeachers)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolTeachers_SchoolID");

                entity.HasOne(d => d.Teacher)
                    .WithMany(p => p.SchoolTeachers)
                    .HasForeignKey(d => d.TeacherID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolTeachers_StudentID");
            });

            // SchoolSubject

            modelBuilder.Entity<SchoolSubject>(entity =>
            {
                // Subjects follow the same pattern, keyed by school and subject.
                entity.HasKey(e => new { e.SchoolID, e.SubjectID });

                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolSubjects)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolSubjects_SchoolID");

                entity.HasOne(d => d.Subject)
                    .WithMany(p => p.SchoolSubjects)
                    .HasForeignKey(d => d.SubjectID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolSubjects_SubjectID");
            });

            // SchoolRoom

            modelBuilder.Entity<SchoolRoom>(entity =>
            {
                // Rooms are keyed by school and room, so a room may be shared across schools.
                entity.HasKey(e => new { e.SchoolID, e.RoomID });

                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolRooms)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolRooms_SchoolID");

                // Room deletion behaves like the other link tables and does not cascade in the
                // database.
                entity.HasOne(d => d.Room)
                    .WithMany(p => p.SchoolRooms)
                    .HasForeignKey(d => d.RoomID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolRooms_StudentID");
            });
        }
    }
}
