/*
 * Fluent Entity Framework Core mappings for link entities that pair two parent rows, as members of
 * the nested EntityConfigurations class. Each method receives the EntityTypeBuilder for one
 * entity. It declares a composite primary key, then ties each key column to its parent navigation
 * and that parent's collection, naming the database constraint. Most relationships use
 * ClientSetNull, which keeps deletes from cascading to these rows. NVP instead gets server-side
 * date defaults.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class TDSContext : DbContext
    {
        private sealed partial class EntityConfigurations
        {
            /// <summary>
            /// The key pair (RecipientId, AttachmentId) lets one attachment link to many
            /// recipients, but each pair only once. Adding the same pair twice makes the change
            /// tracker or the database reject it. HasName fixes the primary key constraint name so
            /// the model matches the existing table.
            /// </summary>
            internal void ConfigureMessagingRecipientAttachment(EntityTypeBuilder<Messaging_Recipient_Attachment> entity)
            {
                entity.HasKey(e => new { e.RecipientId, e.AttachmentId })
                    .HasName("PK__Messagin__04E4C40612DDA998");

                // With ClientSetNull, EF nulls the foreign key only on dependents it is tracking
                // when the attachment is deleted. The database is not told to cascade, so
                // untracked link rows make the delete fail.
                entity.HasOne(d => d.Attachment)
                    .WithMany(p => p.Messaging_Recipient_Attachments)
                    .HasForeignKey(d => d.AttachmentId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_Messaging_Recipient_Attachment_Messaging_Attachment");

                // No OnDelete is given here, so EF's convention applies: cascade when the foreign
                // key is required, ClientSetNull when it is nullable.
                entity.HasOne(d => d.Recipient)
                    .WithMany(p => p.Messaging_Recipient_Attachments)
                    .HasForeignKey(d => d.RecipientId)
                    .HasConstraintName("FK_Messaging_Recipient_Attachment_Messaging_Recipient");
            }

            internal void ConfigureNVP(EntityTypeBuilder<NVP> entity)
            {
                // The key allows one value per Name within each SchoolID. Writing the same name
                // for the same school again conflicts.
                entity.HasKey(e => new { e.SchoolID, e.Name })
                    .HasName("PK_NVP_1");

                // The SQL Server getdate() default fills the column on insert only when EF leaves
                // it out. EF does that when the property still holds its CLR default.
                entity.Property(e => e.CreatedOn).HasDefaultValueSql("(getdate())");

                // This default fires only on insert, so updates to the row do not refresh EditedOn
                // through this mapping.
                entity.Property(e => e.EditedOn).HasDefaultValueSql("(getdate())");
            }

            internal void ConfigureOrganisationPerson(EntityTypeBuilder<OrganisationPerson> entity)
            {
                // With no HasName, the primary key constraint gets EF's conventional name.
                entity.HasKey(e => new { e.OrganisationID, e.PersonID });

                entity.HasOne(d => d.Organisation)
                    .WithMany(p => p.Members)
                    .HasForeignKey(d => d.OrganisationID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_OrganisationPeople_OrganisationUnit");

                entity.HasOne(d => d.Person)
                    .WithMany(p => p.OrganisationPeople)
                    .HasForeignKey(d => d.PersonID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_OrganisationPeople_Person");
            }

            internal void ConfigurePersonNumber(EntityTypeBuilder<PersonNumber> entity)
            {
                // The key order puts PersonID first, then NumberID, and the column order in the
                // composite key follows it.
                entity.HasKey(e => new { e.PersonID, e.NumberID });

                entity.HasOne(d => d.Number)
                    .WithMany(p => p.PersonNumbers)
                    .HasForeignKey(d => d.NumberID)
                    .HasConstraintName("FK_PersonNumber_Number");

                entity.HasOne(d => d.Person)
                    .WithMany(p => p.PersonNumbers)
                    .HasForeignKey(d => d.PersonID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PersonNumber_Person");

                // RecycledBy is a third, separate relationship. Its delete behavior comes from
                // convention like the Number link above.
                entity.HasOne(d => d.RecycledByNavigation)
                    .WithMany(p => p.PersonNumbers)
                    .HasForeignKey(d => d.RecycledBy)
                    .HasConstraintName("FK_PersonNumber_User");
            }

            internal void ConfigurePublishedDOFSource(EntityTypeBuilder<PublishedDOFSource> entity)
            {
                // Published and Source each have their own collection on the principal side, so EF
                // keeps the two relationships distinct rather than merging them into one.
                entity.HasKey(e => new { e.SourceID, e.PublishedID });

                entity.HasOne(d => d.Published)
                    .WithMany(p => p.PublishedDOFSourcePublisheds)
                    .HasForeignKey(d => d.PublishedID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedDOFSource_Published");

                entity.HasOne(d => d.Source)
                    .WithMany(p => p.PublishedDOFSourceSources)
                    .HasForeignKey(d => d.SourceID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedDOFSource_Source");
            }

            internal void ConfigurePublishedDOFSourceFolder(EntityTypeBuilder<PublishedDOFSourceFolder> entity)
            {
                // Each DOF and Folder pair can appear once; both parents use ClientSetNull.
                entity.HasKey(e => new { e.DOFID, e.FolderID });

                entity.HasOne(d => d.DOF)
                    .WithMany(p => p.PublishedDOFSourceFolders)
                    .HasForeignKey(d => d.DOFID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedDOFSourceFolder_SOFX");

                entity.HasOne(d => d.Folder)
                    .WithMany(p => p.PublishedDOFSourceFolders)
                    .HasForeignKey(d => d.FolderID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedDOFSourceFolder_FolderID");
            }

            internal void ConfigurePublishedSOFXSource(EntityTypeBuilder<PublishedSOFXSource> entity)
            {
                // This mirrors the DOF source mapping: two role-specific collections and no
                // database cascade.
                entity.HasKey(e => new { e.SourceID, e.PublishedID });

                entity.HasOne(d => d.Published)
                    .WithMany(p => p.PublishedSOFXSourcePublisheds)
                    .HasForeignKey(d => d.PublishedID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedSOFXSource_Published");

                entity.HasOne(d => d.Source)
                    .WithMany(p => p.PublishedSOFXSourceSources)
                    .HasForeignKey(d => d.SourceID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedSOFXSource_Source");
            }

            internal void ConfigurePublishedSOFXSourceFolder(EntityTypeBuilder<PublishedSOFXSourceFolder> entity)
            {
                // The key column order is SOFXID then FolderID, although Folder is configured
                // first below. Relationship order does not affect the key.
                entity.HasKey(e => new { e.SOFXID, e.FolderID });

                entity.HasOne(d => d.Folder)
                    .WithMany(p => p.PublishedSOFXSourceFolders)
                    .HasForeignKey(d => d.FolderID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedSOFXSourceFolder_FolderID");

                entity.HasOne(d => d.SOFX)
                    .WithMany(p => p.PublishedSOFXSourceFolders)
                    .HasForeignKey(d => d.SOFXID)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PublishedSOFXSourceFolder_SOFX");
            }
        }
    }
}
