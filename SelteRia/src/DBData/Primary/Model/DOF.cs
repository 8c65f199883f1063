/*
 * Maps a row of the DOF table: a required binary payload in FileData with its name, display name,
 * hash, status, version and storage token, owned by one school and one folder. Integer foreign
 * keys record who created, edited, published and, optionally, recycled the row, and each has a
 * matching virtual navigation that loads the User, Folder or School row. Named indexes on
 * FolderID, NeedsPublish and RecycledBy support lookups on those columns. The constructor starts
 * every child collection as an empty set, so related rows can be added to a new instance before it
 * is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;




namespace SelteRia.DBData.Primary.Model
{
    [Table("DOF")]
    [Index(nameof(FolderID), Name = "IX_DOF_Folder")]
    [Index(nameof(NeedsPublish), Name = "IX_DOF_NeedsPublish")]
    [Index(nameof(RecycledBy), Name = "IX_DOF_RecycledBy")]
    public partial class DOF
    {
        public DOF()
        {
            DO_Calendars = new HashSet<DO_Calendar>();
            FileLocks = new HashSet<FileLock>();
            PublishedDOFSourceFolders = new HashSet<PublishedDOFSourceFolder>();
            // There are two PublishedDOFSource collections because that entity refers to DOF
            // twice, once through Published and once through Source. Each collection gathers the
            // rows on one of those sides.
            PublishedDOFSourcePublisheds = new HashSet<PublishedDOFSource>();
            PublishedDOFSourceSources = new HashSet<PublishedDOFSource>();
            RecycledDOFSourceFolders = new HashSet<RecycledDOFSourceFolder>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(500)]
        public string Name { get; set; }
        [Required]
        [StringLength(500)]
        public string DisplayName { get; set; }
        public int SchoolID { get; set; }
        public int FolderID { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }
        [StringLength(500)]
        public string StatusMessage { get; set; }
        /// <summary>
        /// The datetime column type overrides the provider's default date-time mapping, so stored
        /// precision follows that type.
        /// </summary>
        [Column(TypeName = "datetime")]
        public System.DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        /// <summary>
        /// Required on a byte array makes the column non-nullable and rejects only null in
        /// validation; an empty array still passes.
        /// </summary>
        [Required]
        public byte[] FileData { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime? RecycledOn { get; set; }
        /// <summary>
        /// RecycledBy is nullable, so the recycler relationship is optional, while CreatedBy,
        /// EditedBy and PublishedBy are plain ints and must each match an existing User.
        /// </summary>
        public int? RecycledBy { get; set; }
        public bool NeedsPublish { get; set; }
        public int PublishedBy { get; set; }
        public int? PublishStatus { get; set; }
        [StringLength(200)]
        public string FileHash { get; set; }
        public System.Guid? StorageToken { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// InverseProperty is needed because DOF has four foreign keys to User; without it EF Core
        /// cannot pair each navigation with its collection on User and reports the relationships as
        /// ambiguous.
        /// </summary>
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.DOFCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.DOFEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(FolderID))]
        [InverseProperty(nameof(Folder.DOFs))]
        public virtual Folder Folder { get; set; }
        [ForeignKey(nameof(PublishedBy))]
        [InverseProperty(nameof(User.DOFPublishedByNavigations))]
        public virtual User PublishedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.DOFRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(SchoolID))]
        [InverseProperty("DOFs")]
        public virtual School School { get; set; }
        [InverseProperty(nameof(DO_Calendar.DOF))]
        public virtual ICollection<DO_Calendar> DO_Calendars { get; set; }
        [InverseProperty(nameof(FileLock.DOF))]
        public virtual ICollection<FileLock> FileLocks { get; set; }
        [InverseProperty(nameof(PublishedDOFSourceFolder.DOF))]
        public virtual ICollection<PublishedDOFSourceFolder> PublishedDOFSourceFolders { get; set; }
        [InverseProperty(nameof(PublishedDOFSource.Published))]
        public virtual ICollection<PublishedDOFSource> PublishedDOFSourcePublisheds { get; set; }
        [InverseProperty(nameof(PublishedDOFSource.Source))]
        public virtual ICollection<PublishedDOFSource> PublishedDOFSourceSources { get; set; }
        [InverseProperty(nameof(RecycledDOFSourceFolder.DOF))]
        public virtual ICollection<RecycledDOFSourceFolder> RecycledDOFSourceFolders { get; set; }
    }
}
