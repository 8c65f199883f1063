/*
 * Maps join entities to the database with the EF Core fluent API, one method per entity type, each
 * taking that type's builder. Each method gives its entity a two-column composite key and wires
 * both key columns as foreign keys to their principal entities, each with a navigation collection
 * on the principal side. Most relationships name their database constraint and use ClientSetNull.
 * With ClientSetNull, deleting a principal clears the foreign key only on dependents the context
 * is tracking, and no cascade action is configured in the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class TDSContext : DbContext
    {
        private sealed partial class EntityConfigurations
        {
            #region PublishedTDFXSource

            /// <summary>
            /// Links a published record to its source record, both presumably of the same principal
            /// type given the paired collections.
            /// </summary>
            internal void ConfigurePublishedTDFXSource(EntityTypeBuilder<PublishedTDFXSource> entity)
            {
                // The pair (SourceID, PublishedID) is the key, so a given source can be linked to
                // a given published record at most once; the column order here is the key's column
                // order.
                entity.HasKey(e => new { e.SourceID, e.PublishedID });

                // Two relationships share one principal type, so each needs its own collection
                // (PublishedTDFXSourcePublisheds versus PublishedTDFXSourceSources) to keep EF
                // Core from confusing them.
                entity.HasOne(d => d.Published)
                    .WithMany(p => p.PublishedTDFXSourcePublisheds)
                    .HasForeignKey(d => d.PublishedID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedTDFXSource_Published");

                entity.HasOne(d => d.Source)
                    .WithMany(p => p.PublishedTDFXSourceSources)
                    .HasForeignKey(d => d.SourceID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedTDFXSource_Source");
            }

            #endregion

            #region PublishedTDFXSourceFolder

            internal void ConfigurePublishedTDFXSourceFolder(EntityTypeBuilder<PublishedTDFXSourceFolder> entity)
            {
                entity.HasKey(e => new { e.TDFXID, e.FolderID });

                // No OnDelete is set here, unlike the TDFX side, so the EF Core default applies;
                // because FolderID is part of the key and therefore required, that default is
                // Cascade.
                entity.HasOne(d => d.Folder)
                    .WithMany(p => p.PublishedTDFXSourceFolders)
                    .HasForeignKey(d => d.FolderID)
                    .HasConstraintName("FK_PublishedTDFXSourceFolder_FolderID");

                entity.HasOne(d => d.TDFX)
                    .WithMany(p => p.PublishedTDFXSourceFolders)
                    .HasForeignKey(d => d.TDFXID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedTDFXSourceFolder_TDFX");
            }

            #endregion

            #region RecycledDOFSourceFolder

            internal void ConfigureRecycledDOFSourceFolder(EntityTypeBuilder<RecycledDOFSourceFolder> entity)
            {
                // Keyed on (DOFID, FolderID), so a DOF row has at most one entry per folder.
                entity.HasKey(e => new { e.DOFID, e.FolderID });

                entity.HasOne(d => d.DOF)
                    .WithMany(p => p.RecycledDOFSourceFolders)
                    .HasForeignKey(d => d.DOFID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledDOFSourceFolder_DOF");

                entity.HasOne(d => d.Folder)
                    .WithMany(p => p.RecycledDOFSourceFolders)
                    .HasForeignKey(d => d.FolderID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledDOFSourceFolder_Folder");
            }

            #endregion

            #region RecycledFolderSourceFolder

            /// <summary>
            /// Both foreign keys point at folders: FolderID is the recycled folder and
            /// ContainerFolderID is the folder it sat in.
            /// </summary>
            internal void ConfigureRecycledFolderSourceFolder(EntityTypeBuilder<RecycledFolderSourceFolder> entity)
            {
                // For example, recycling folder 7 out of folder 3 stores the key (7, 3); recording
                // folder 7 under folder 3 a second time would clash with that key.
                entity.HasKey(e => new { e.FolderID, e.ContainerFolderID });

                // Each side has its own collection on the folder type, so a folder can list the
                // rows where it is the container separately from the rows where it is the recycled
                // folder.
                entity.HasOne(d => d.ContainerFolder)
                    .WithMany(p => p.RecycledFolderSourceFolderContainerFolders)
                    .HasForeignKey(d => d.ContainerFolderID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledFolderSourceFolder_ContainerFolder");

                entity.HasOne(d => d.Folder)
                    .WithMany(p => p.RecycledFolderSourceFolderFolders)
                    .HasForeignKey(d => d.FolderID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledFolderSourceFolder_Folder");
            }

            #endregion
            #region RecycledSOFXSourceFolder

            internal void ConfigureRecycledSOFXSourceFolder(EntityTypeBuilder<RecycledSOFXSourceFolder> entity)
            {
                // Keyed on (SOFXID, FolderID), matching the shape of the DOF and TDFX recycle
                // tables.
                entity.HasKey(e => new { e.SOFXID, e.FolderID });

                entity.HasOne(d => d.Folder)
                    .WithMany(p => p.RecycledSOFXSourceFolders)
                    .HasForeignKey(d => d.FolderID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledSOFXSourceFolder_Folder");

                entity.HasOne(d => d.SOFX)
                    .WithMany(p => p.RecycledSOFXSourceFolders)
                    .HasForeignKey(d => d.SOFXID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledSOFXSourceFolder_SOFX");
            }

            #endregion

            #region RecycledTDFXSourceFolder

            internal void ConfigureRecycledTDFXSourceFolder(EntityTypeBuilder<RecycledTDFXSourceFolder> entity)
            {
                // Keyed on (TDFXID, FolderID), the same column order as the published TDFX folder
                // link.
                entity.HasKey(e => new { e.TDFXID, e.FolderID });

                entity.HasOne(d => d.Folder)
                    .WithMany(p => p.RecycledTDFXSourceFolders)
                    .HasForeignKey(d => d.FolderID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledTDFXSourceFolder_Folder");

                entity.HasOne(d => d.TDFX)
                    .WithMany(p => p.RecycledTDFXSourceFolders)
                    .HasForeignKey(d => d.TDFXID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_RecycledTDFXSourceFolder_TDFX");
            }

            #endregion

            /// <summary>
            /// Joins constraints to options in both directions: Constraint.Options and
            /// Option.Constraints both hold the join rows.
            /// </summary>
            internal void ConfigureSOConstraintOption(EntityTypeBuilder<SO_ConstraintOption> entity)
            {
                entity.HasKey(e => new { e.SO_ConstraintID, e.SO_OptionID });

                // No foreign key, constraint name or delete behaviour is given, so EF Core
                // conventions pick them for both relationships in this method.
                entity.HasOne(a => a.Constraint)
                    .WithMany(p => p.Options);

                entity.HasOne(a => a.Option)
                    .WithMany(p => p.Constraints);
            }

            /// <summary>
            /// Joins options to lines; both sides expose their join rows through collections named
            /// LineJoins.
            /// </summary>
            internal void ConfigureSOOptionLineJoin(EntityTypeBuilder<SO_OptionLineJoin> entity)
            {
                // The pair (SO_OptionID, SO_LineID) keys the join, so an option is linked to a
                // line at most once.
                entity.HasKey(e => new { e.SO_OptionID, e.SO_LineID });

                entity.HasOne(a => a.Option)
                    .WithMany(p => p.LineJoins);

                entity.HasOne(a => a.Line)
                    .WithMany(p => p.LineJoins);
            }
        }
    }
}
