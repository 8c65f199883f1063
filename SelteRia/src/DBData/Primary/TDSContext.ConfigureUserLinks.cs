/*
 * Maps six link entities of the EF Core model onto their database tables by setting each one's
 * composite primary key, its relationships with constraint names, and, for user system access,
 * column defaults. Each method fluently configures the EntityTypeBuilder passed to it and shares
 * no state with the others, so they can run in any order while the model is built. Relationships
 * marked ClientSetNull only null dependent keys on entities tracked in memory; those without
 * OnDelete fall back to EF Core's default, which depends on whether the foreign key is nullable.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.DBData.Primary;

public partial class TDSContext : DbContext
{
    [Serializable]
    private sealed partial class EntityConfigurations
    {
        internal void ConfigureTTSettingsTeacher(EntityTypeBuilder<TT_Settings_Teacher> entity)
        {
            // The key's columns run in the order listed, and HasName gives the primary key
            // constraint the exact name used in the database.
            entity.HasKey(e => new { e.TT_SettingID, e.TT_TeacherID }).HasName("PK__TT_Setti__85A558ABECF29F3E");

            // Each side of this link table is a separate one-to-many relationship, and together
            // they form a many-to-many between settings and teachers.
            entity.HasOne(d => d.TT_Setting).WithMany(p => p.TT_Settings_Teachers)
                .HasForeignKey(d => d.TT_SettingID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TT_Settings_Teacher_TT_Settings");

            entity.HasOne(d => d.TT_Teacher).WithMany(p => p.TT_Settings_Teachers)
                .HasForeignKey(d => d.TT_TeacherID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TT_Settings_Teacher_TT_Teacher");
        }

        internal void ConfigureUserGroupMemberships(EntityTypeBuilder<UserGroupMembership> entity)
        {
            // The composite key means a user can hold each group membership only once.
            entity.HasKey(e => new { e.UserID, e.GroupID });

            entity.HasOne(d => d.Group).WithMany(p => p.UserGroupMemberships)
                .HasForeignKey(d => d.GroupID)
                .HasConstraintName("FK_UserGroupMemberships_UserGroups");

            // A second relationship to the user entity needs its own inverse collection; otherwise
            // EF Core cannot tell which navigation pairs with which key.
            entity.HasOne(d => d.RecycledByNavigation).WithMany(p => p.UserGroupMembershipRecycledByNavigations)
                .HasForeignKey(d => d.RecycledBy)
                .HasConstraintName("FK_UserGroupMemberships_User1");

            entity.HasOne(d => d.User).WithMany(p => p.UserGroupMembershipUsers)
                .HasForeignKey(d => d.UserID)
                .HasConstraintName("FK_UserGroupMemberships_User");
        }

        internal void ConfigureUserRoleApps(EntityTypeBuilder<UserRole_App> entity)
        {
            // Each role-to-client-system pairing can appear only once.
            entity.HasKey(e => new { e.UserRoleID, e.ClientSystemID });

            entity.HasOne(d => d.ClientSystem).WithMany(p => p.UserRole_Apps)
                .HasForeignKey(d => d.ClientSystemID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserRole_Apps_ClientSystem");

            entity.HasOne(d => d.UserRole).WithMany(p => p.UserRole_Apps)
                .HasForeignKey(d => d.UserRoleID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserRole_Apps_UserRoles");
        }

        internal void ConfigureUserRoleGroups(EntityTypeBuilder<UserRole_Group> entity)
        {
            // The key is ordered role first, so the key's index is sorted by role before group.
            entity.HasKey(e => new { e.UserRoleID, e.UserGroupID });

            entity.HasOne(d => d.UserGroup).WithMany(p => p.UserRole_Groups)
                .HasForeignKey(d => d.UserGroupID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserRole_Groups_UserGroups");

            entity.HasOne(d => d.UserRole).WithMany(p => p.UserRole_Groups)
                .HasForeignKey(d => d.UserRoleID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserRole_Groups_UserRoles");
        }

        internal void ConfigureUserRoleMemberships(EntityTypeBuilder<UserRole_Membership> entity)
        {
            // The key is ordered role first, then user, unlike group memberships, which put the
            // user first.
            entity.HasKey(e => new { e.UserRoleID, e.UserID });

            entity.HasOne(d => d.User).WithMany(p => p.UserRole_Memberships)
                .HasForeignKey(d => d.UserID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserRole_Memberships_User");

            entity.HasOne(d => d.UserRole).WithMany(p => p.UserRole_Memberships)
                .HasForeignKey(d => d.UserRoleID)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserRole_Memberships_UserRoles");
        }

        internal void ConfigureUserSystemAccess(EntityTypeBuilder<UserSystemAccess> entity)
        {
            entity.HasKey(e => new { e.UserID, e.SystemID });

            // EF Core leaves a column with a SQL default out of the INSERT while the property
            // still holds its CLR default. For example, a CreatedBy left at 0 is stored as 1, and
            // an unset CreatedOn takes the SQL Server getdate() value.
            entity.Property(e => e.CreatedBy).HasDefaultValueSql("((1))");
            entity.Property(e => e.CreatedOn).HasDefaultValueSql("(getdate())");
            entity.Property(e => e.EditedBy).HasDefaultValueSql("((1))");
            entity.Property(e => e.EditedOn).HasDefaultValueSql("(getdate())");

            // Because CreatedBy and EditedBy default to 1, inserting a row without setting them
            // requires a user with key 1 to satisfy these constraints.
            entity.HasOne(d => d.CreatedByNavigation).WithMany(p => p.UserSystemAccessCreatedByNavigations)
                .HasForeignKey(d => d.CreatedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserSystemAccess_User1");

            entity.HasOne(d => d.EditedByNavigation).WithMany(p => p.UserSystemAccessEditedByNavigations)
                .HasForeignKey(d => d.EditedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_UserSystemAccess_User2");

            // This relationship and those below set no OnDelete, so they use EF Core's default
            // delete behavior.
            entity.HasOne(d => d.RecycledByNavigation).WithMany(p => p.UserSystemAccessRecycledByNavigations)
                .HasForeignKey(d => d.RecycledBy)
                .HasConstraintName("FK_UserSystemAccess_User3");

            entity.HasOne(d => d.System).WithMany(p => p.UserSystemAccesses)
                .HasForeignKey(d => d.SystemID)
                .HasConstraintName("FK_UserSystemAccess_System");

            // UserID is both part of the primary key and the foreign key to the user the access
            // belongs to.
            entity.HasOne(d => d.User).WithMany(p => p.UserSystemAccessUsers)
                .HasForeignKey(d => d.UserID)
                .HasConstraintName("FK_UserSystemAccess_User");
        }
    }
}
