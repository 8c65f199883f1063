/*
 * Builds the Entity Framework Core model for TDSContext in a fixed order. First it configures the
 * archive link tables inline, each with a two-column composite key, two one-to-many relationships
 * and named constraints. Next come the school and WP fragments and the per-entity methods of an
 * EntityConfigurations instance. Multiple [Key] attributes are then turned into composite keys,
 * and PostgreSQL adjustments are applied when the Npgsql provider is active. The partial hook runs
 * last, so it sees and can change everything set before it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using ZenvaFen.Extensions;
using EFCore.BulkExtensions;
using DBModel = SelteRia.DBData.Primary.Model;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SelteRia.DBData.Primary
{
    public partial class TDSContext : DbContext
    {
        /// <summary>
        /// Declared without a body. If no other part of the class supplies one, the call at the end
        /// of OnModelCreating does nothing.
        /// </summary>
        partial void OnModelCreatingPartial(ModelBuilder modelBuilder);

        /// <summary>
        /// Runs once per context type when EF Core builds the model. Calls on the same entity are
        /// cumulative, and a later setting for the same facet replaces an earlier one, so the order
        /// of the blocks below decides which configuration wins.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This link entity is the only inline one with no HasName on its key, so its primary
            // key constraint keeps EF Core's conventional name. Its relationships also set no
            // OnDelete, so they use EF Core's default delete behaviour instead of ClientSetNull.
            modelBuilder.Entity<Archive_FacultyTeacher>(entity =>
            {
                // The composite key lets each pair appear once. For example, FacultyID 3 with
                // TeacherID 7 can be stored only one time, while FacultyID 3 with TeacherID 8 is a
                // separate row.
                entity.HasKey(e => new { e.FacultyID, e.TeacherID });

                // HasConstraintName fixes the database name of the foreign key, so the model
                // matches an existing constraint name rather than one generated from the entity
                // names.
                entity.HasOne(d => d.Faculty)
                    .WithMany(p => p.Archive_FacultyTeachers)
                    .HasForeignKey(d => d.FacultyID)
                    .HasConstraintName("FK_FacultyTeachersArchive_FacultyArchive");

                entity.HasOne(d => d.Teacher)
                    .WithMany(p => p.Archive_FacultyTeachers)
                    .HasForeignKey(d => d.TeacherID)
                    .HasConstraintName("FK_FacultyTeachersArchive_TeachersArchive");
            });

            modelBuilder.Entity<Archive_GroupUnavailable>(entity =>
            {
                // HasName sets the database name of the primary key constraint, not any property
                // name.
                entity.HasKey(e => new { e.ClassGroupID, e.PeriodID })
                    .HasName("PK_GroupUnavailables_Archive");

                // ClientSetNull means deleting a tracked ClassGroup makes EF Core set ClassGroupID
                // to null on loaded dependents. It does not cascade the delete to them and does
                // not ask the database to cascade.
                entity.HasOne(d => d.ClassGroup)
                    .WithMany(p => p.Archive_GroupUnavailables)
                    .HasForeignKey(d => d.ClassGroupID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_GroupUnavailablesArchive_ClassGroupsArchive");

                // The same pattern applies to every archive link below: one relationship per key
                // column, each with ClientSetNull and a named foreign key.
                entity.HasOne(d => d.Period)
                    .WithMany(p => p.Archive_GroupUnavailables)
                    .HasForeignKey(d => d.PeriodID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_GroupUnavailablesArchive_PeriodsArchive");
            });

            modelBuilder.Entity<Archive_MRCGClassGroup>(entity =>
            {
                entity.HasKey(e => new { e.MRCGID, e.ClassGroupID })
                    .HasName("PK_MRCGClassGroups_Archive");

                entity.HasOne(d => d.ClassGroup)
                    .WithMany(p => p.Archive_MRCGClassGroups)
                    .HasForeignKey(d => d.ClassGroupID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_MRCGClassGroupsArchive_ClassGroupsArchive");

                entity.HasOne(d => d.MRCG)
                    .WithMany(p => p.Archive_MRCGClassGroups)
                    .HasForeignKey(d => d.MRCGID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_MRCGClassGroupsArchive_MRCGsArchive");
            });

            modelBuilder.Entity<Archive_MeetingTeacher>(entity =>
            {
                entity.HasKey(e => new { e.MeetingID, e.TeacherID })
                    .HasName("PK_MeetingTeachers_Archive");

                entity.HasOne(d => d.Meeting)
                    .WithMany(p => p.Archive_MeetingTeachers)
                    .HasForeignKey(d => d.MeetingID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_MeetingTeachersArchive_MeetingsArchive");

                entity.HasOne(d => d.Teacher)
                    .WithMany(p => p.Archive_MeetingTeachers)
                    .HasForeignKey(d => d.TeacherID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_MeetingTeachersArchive_TeachersArchive");
            });

            modelBuilder.Entity<Archive_MeetingUnavailable>(entity =>
            {
                entity.HasKey(e => new { e.MeetingID, e.PeriodID })
                    .HasName("PK_MeetingUnavailables_Archive");

                entity.HasOne(d => d.Meeting)
                    .WithMany(p => p.Archive_MeetingUnavailables)
                    .HasForeignKey(d => d.MeetingID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_MeetingUnavailablesArchive_MeetingsArchive");

                entity.HasOne(d => d.Period)
                    .WithMany(p => p.Archive_MeetingUnavailables)
                    .HasForeignKey(d => d.PeriodID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_MeetingUnavailablesArchive_PeriodsArchive");
            });

            modelBuilder.Entity<Archive_RoomUnavailable>(entity =>
            {
                // No HasName here, so the primary key constraint name comes from EF Core
                // convention, as it does for Archive_FacultyTeacher.
                entity.HasKey(e => new { e.RoomID, e.PeriodID });

                entity.HasOne(d => d.Period)
                    .WithMany(p => p.Archive_RoomUnavailables)
                    .HasForeignKey(d => d.PeriodID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RoomUnavailablesArchive_PeriodsArchive");

                entity.HasOne(d => d.Room)
                    .WithMany(p => p.Archive_RoomUnavailables)
                    .HasForeignKey(d => d.RoomID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RoomUnavailablesArchive_RoomsArchive");
            });

            modelBuilder.Entity<Archive_TeacherUnavailable>(entity =>
            {
                entity.HasKey(e => new { e.TeacherID, e.PeriodID })
                    .HasName("PK_TeacherUnavailables_Archive");

                entity.HasOne(d => d.Period)
                    .WithMany(p => p.Archive_TeacherUnavailables)
                    .HasForeignKey(d => d.PeriodID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_TeacherUnavailablesArchive_PeriodsArchive");

                entity.HasOne(d => d.Teacher)
                    .WithMany(p => p.Archive_TeacherUnavailables)
                    .HasForeignKey(d => d.TeacherID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_TeacherUnavailablesArchive_TeachersArchive");
            });

            // The other parts of the model: the school and web-preference fragments, the
            // per-entity configurations and the partial hook.
            OnModelCreatingSchool(modelBuilder);
            // These fragments run before the per-entity methods below. If both configure the same
            // facet of an entity, the later call replaces the fragment's setting.
            OnModelCreatingWP(modelBuilder);
            // Each Configure method is passed as a method group and is invoked with the
            // EntityTypeBuilder for its entity. A single instance serves all of them.
            var cfg = new EntityConfigurations();
            modelBuilder.Entity<Archive_TeacherYardDutyUnavailable>(cfg.ConfigureArchiveTeacherYardDutyUnavailable);
            modelBuilder.Entity<Archive_YardDutyAreaUnavailable>(cfg.ConfigureArchiveYardDutyAreaUnavailable);
            modelBuilder.Entity<CM_ClassStudent>(cfg.ConfigureClassStudent);
            modelBuilder.Entity<DO_CalendarPublished>(cfg.ConfigureCalendarPublished);
            modelBuilder.Entity<EXPORT_BundleFile>(cfg.ConfigureExportBundleFile);
            modelBuilder.Entity<Messaging_Message_Attachment>(cfg.ConfigureMessageAttachment);
            modelBuilder.Entity<Messaging_Notification_Message>(cfg.ConfigureNotificationMessage);
            modelBuilder.Entity<Messaging_Recipient_Attachment>(cfg.ConfigureMessagingRecipientAttachment);
            modelBuilder.Entity<NVP>(cfg.ConfigureNVP);
            modelBuilder.Entity<OrganisationPerson>(cfg.ConfigureOrganisationPerson);
            modelBuilder.Entity<PersonNumber>(cfg.ConfigurePersonNumber);
            modelBuilder.Entity<PublishedDOFSource>(cfg.ConfigurePublishedDOFSource);
            modelBuilder.Entity<PublishedDOFSourceFolder>(cfg.ConfigurePublishedDOFSourceFolder);
            modelBuilder.Entity<PublishedSOFXSource>(cfg.ConfigurePublishedSOFXSource);
            modelBuilder.Entity<PublishedSOFXSourceFolder>(cfg.ConfigurePublishedSOFXSourceFolder);
            modelBuilder.Entity<PublishedTDFXSource>(cfg.ConfigurePublishedTDFXSource);
            modelBuilder.Entity<PublishedTDFXSourceFolder>(cfg.ConfigurePublishedTDFXSourceFolder);
            modelBuilder.Entity<RecycledDOFSourceFolder>(cfg.ConfigureRecycledDOFSourceFolder);
            modelBuilder.Entity<RecycledFolderSourceFolder>(cfg.ConfigureRecycledFolderSourceFolder);
            modelBuilder.Entity<RecycledSOFXSourceFolder>(cfg.ConfigureRecycledSOFXSourceFolder);
            modelBuilder.Entity<RecycledTDFXSourceFolder>(cfg.ConfigureRecycledTDFXSourceFolder);
            modelBuilder.Entity<SO_ConstraintOption>(cfg.ConfigureSOConstraintOption);
            modelBuilder.Entity<SO_OptionLineJoin>(cfg.ConfigureSOOptionLineJoin);
            modelBuilder.Entity<TT_Settings_Teacher>(cfg.ConfigureTTSettingsTeacher);
            modelBuilder.Entity<UserGroupMembership>(cfg.ConfigureUserGroupMemberships);
            modelBuilder.Entity<UserRole_App>(cfg.ConfigureUserRoleApps);
            modelBuilder.Entity<UserRole_Group>(cfg.ConfigureUserRoleGroups);
            modelBuilder.Entity<UserRole_Membership>(cfg.ConfigureUserRoleMemberships);
            modelBuilder.Entity<UserSystemAccess>(cfg.ConfigureUserSystemAccess);
            // Several [Key] attributes make a composite key that EF Core takes only from here: its columns in written order.
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(e => ((IConventionEntityType)e).GetPrimaryKeyConfigurationSource() == ConfigurationSource.DataAnnotation).ToList())
            {
                // Reflection collects the names of the entity's properties that carry [Key]. Only
                // keys still sourced from data annotations reach this loop; a fluent HasKey above
                // raises the source to Explicit and excludes the entity.
                var keys = entityType.ClrType.GetProperties().Where(p => Attribute.IsDefined(p, typeof(System.ComponentModel.DataAnnotations.KeyAttribute))).Select(p => p.Name).ToArray();
                // A single [Key] already gives a complete key through the convention, so only two
                // or more names need the explicit HasKey. That call then records the key with
                // Explicit source.
                if (keys.Length > 1)
                    modelBuilder.Entity(entityType.ClrType).HasKey(keys);
            }
            // Checked after all other configuration, so the PostgreSQL adjustments see the
            // finished model. With any other provider the model is left as configured above.
            if (Database.IsNpgsql())
                AdjustForPostgreSQL(modelBuilder);
            // Called last, so any implementation can override every setting made earlier in this
            // method.
            OnModelCreatingPartial(modelBuilder);
        }
    }
}
