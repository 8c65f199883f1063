/*
 * Configures the Entity Framework Core model for six link entities and TDSRoom. Each gets a
 * two-column composite primary key and foreign-key relationships to the entities whose IDs make up
 * that key. Each relationship is paired with an inverse collection on the principal, so it can be
 * navigated from both sides. Explicit constraint and key names replace the names EF would
 * otherwise generate.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class TDSContext : DbContext
    {
        /// <summary>
        /// Registers every mapping below on the single ModelBuilder it receives. Each
        /// modelBuilder.Entity call configures one entity type and is independent of the others, so
        /// their order does not matter.
        /// </summary>
        partial void OnModelCreatingPartial(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SchoolArea>(entity =>
            {
                // A pair can appear only once: adding the same SchoolID and AreaID twice fails as
                // a duplicate key.
                entity.HasKey(e => new { e.SchoolID, e.AreaID });

                // ClientSetNull leaves the database constraint with no delete action. These
                // foreign keys are also key columns, so they cannot be nulled, and link rows have
                // to be removed before their School or Area.
                entity.HasOne(d => d.School)
                    .WithMany(p => p.SchoolAreas)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolAreas_SchoolID");

                entity.HasOne(d => d.Area)
                    .WithMany(p => p.SchoolAreas)
                    .HasForeignKey(d => d.AreaID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SchoolAreas_StudentID");
            });

            // The SystemLog link entities all follow one pattern: the key is SystemLogID plus the
            // linked log's ID, and each half is a required-style foreign key with no database
            // delete action.
            modelBuilder.Entity<SystemLog_RoomLink>(entity =>
            {
                // Lets one system log entry point to many room log entries, and one room log entry
                // to many system log entries, with each pairing stored once.
                entity.HasKey(e => new { e.SystemLogID, e.RoomLogID });

                entity.HasOne(d => d.RoomLog)
                    .WithMany(p => p.SystemLog_RoomLinks)
                    .HasForeignKey(d => d.RoomLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_RoomLink_SystemLog_Rooms");

                entity.HasOne(d => d.SystemLog)
                    .WithMany(p => p.SystemLog_RoomLinks)
                    .HasForeignKey(d => d.SystemLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_RoomLink_SystemLog");
            });

            // Same shape as the room link, for student log entries.
            modelBuilder.Entity<SystemLog_StudentLink>(entity =>
            {
                entity.HasKey(e => new { e.SystemLogID, e.StudentLogID });

                entity.HasOne(d => d.StudentLog)
                    .WithMany(p => p.SystemLog_StudentLinks)
                    .HasForeignKey(d => d.StudentLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_StudentLink_SystemLog_Students");

                entity.HasOne(d => d.SystemLog)
                    .WithMany(p => p.SystemLog_StudentLinks)
                    .HasForeignKey(d => d.SystemLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_StudentLink_SystemLog");
            });

            // Same shape as the room link, for subject log entries.
            modelBuilder.Entity<SystemLog_SubjectLink>(entity =>
            {
                entity.HasKey(e => new { e.SystemLogID, e.SubjectLogID });

                entity.HasOne(d => d.SubjectLog)
                    .WithMany(p => p.SystemLog_SubjectLinks)
                    .HasForeignKey(d => d.SubjectLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_SubjectLink_SystemLog_Subjects");

                entity.HasOne(d => d.SystemLog)
                    .WithMany(p => p.SystemLog_SubjectLinks)
                    .HasForeignKey(d => d.SystemLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_SubjectLink_SystemLog");
            });

            // Same shape again for teacher log entries. Only the order of the two relationship
            // blocks differs, which has no effect on the model.
            modelBuilder.Entity<SystemLog_TeacherLink>(entity =>
            {
                entity.HasKey(e => new { e.SystemLogID, e.TeacherLogID });

                entity.HasOne(d => d.SystemLog)
                    .WithMany(p => p.SystemLog_TeacherLinks)
                    .HasForeignKey(d => d.SystemLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_TeacherLink_SystemLog");

                entity.HasOne(d => d.TeacherLog)
                    .WithMany(p => p.SystemLog_TeacherLinks)
                    .HasForeignKey(d => d.TeacherLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_TeacherLink_SystemLog_Teachers");
            });

            // Same shape for user log entries.
            modelBuilder.Entity<SystemLog_UserLink>(entity =>
            {
                entity.HasKey(e => new { e.SystemLogID, e.UserLogID });

                entity.HasOne(d => d.SystemLog)
                    .WithMany(p => p.SystemLog_UserLinks)
                    .HasForeignKey(d => d.SystemLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_UserLink_SystemLog");

                entity.HasOne(d => d.UserLog)
                    .WithMany(p => p.SystemLog_UserLinks)
                    .HasForeignKey(d => d.UserLogID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SystemLog_UserLink_SystemLog_Users");
            });

            modelBuilder.Entity<TDSRoom>(entity =>
            {
                // HasName fixes the primary key constraint name instead of using EF's generated
                // name. The key is SchoolID plus RoomID, so one room ID can appear under several
                // schools.
                entity.HasKey(e => new { e.SchoolID, e.RoomID })
                    .HasName("PK_TDS_Room");

                // No OnDelete is given here, so EF Core's default delete behaviour applies. That
                // default depends on whether RecycledBy is nullable.
                entity.HasOne(d => d.RecycledByNavigation)
                    .WithMany(p => p.TDSRooms)
                    .HasForeignKey(d => d.RecycledBy)
                    .HasConstraintName("FK_TDS_Room_RecycledBy");

                // Also uses the default delete behaviour. RoomID is both part of the key and this
                // foreign key.
                entity.HasOne(d => d.Room)
                    .WithMany(p => p.TDSRooms)
                    .HasForeignKey(d => d.RoomID)
                    .HasConstraintName("FK_TDS_Room_Room");

                // Unlike the two relationships above, this one sets ClientSetNull explicitly, so
                // deleting a School does not cascade to its rooms in the database.
                entity.HasOne(d => d.School)
                    .WithMany(p => p.TDSRooms)
                    .HasForeignKey(d => d.SchoolID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_TDS_Room_School");
            });

        }
    }
}
