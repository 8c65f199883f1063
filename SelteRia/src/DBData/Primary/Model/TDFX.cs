/*
 * Maps one row of the TDFX table as an Entity Framework Core entity. The foreign-key attributes
 * tie the int columns CreatedBy, FolderID, PublishedBy, RecycledBy and SchoolID to navigations on
 * User, Folder and School. Each collection names its partner on the other type through
 * InverseProperty, so both ends of a relationship line up. The constructor gives every collection
 * an empty set, so a newly built instance can take related rows before it is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TDFX")]
    [Index("CreatedOn", Name = "IX_TDFX_CreatedOn")]
    [Index("FolderID", "CreatedOn", Name = "IX_TDFX_Folder")]
    [Index("RecycledBy", Name = "IX_TDFX_RecycledBy")]
    [Index("RecycledOn", "NeedsPublish", "Deleted", Name = "IX_TDFX_Recycled_Published_Deleted")]
    public class TDFX
    {
        public TDFX()
        {
            // Empty sets mean code can add related rows to a new TDFX and loop over its
            // collections without checking for null.
            Archive_TDs = new HashSet<Archive_TD>();
            FileLocks = new HashSet<FileLock>();
            PublishedTDFXSourceFolders = new HashSet<PublishedTDFXSourceFolder>();
            PublishedTDFXSourcePublisheds = new HashSet<PublishedTDFXSource>();
            PublishedTDFXSourceSources = new HashSet<PublishedTDFXSource>();
            RecycledTDFXSourceFolders = new HashSet<RecycledTDFXSourceFolder>();
            TT_Files = new HashSet<TT_File>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(500)]
        public string Name { get; set; } = null!;
        [Required]
        [StringLength(500)]
        public string DisplayName { get; set; } = null!;
        public int SchoolID { get; set; }
        public int FolderID { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }
        [StringLength(500)]
        public string? StatusMessage { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Required]
        public byte[]? FileData { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        /// <summary>
        /// RecycledBy is nullable, unlike CreatedBy and PublishedBy, so the RecycledByNavigation
        /// relationship is optional while the other two user links are required.
        /// </summary>
        public int? RecycledBy { get; set; }
        public bool NeedsPublish { get; set; }
        public int PublishedBy { get; set; }
        public int? PublishStatus { get; set; }
        [StringLength(200)]
        public string? FileHash { get; set; }
        public Guid? StorageToken { get; set; }
        public bool Deleted { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("TDFXCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("FolderID")]
        [InverseProperty("TDFXes")]
        public virtual Folder Folder { get; set; } = null!;
        [ForeignKey("PublishedBy")]
        [InverseProperty("TDFXPublishedByNavigations")]
        public virtual User PublishedByNavigation { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("TDFXRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("TDFXes")]
        public virtual School School { get; set; } = null!;
        [InverseProperty("TDF")]
        public virtual ICollection<Archive_TD> Archive_TDs { get; set; }
        [InverseProperty("TDF")]
        public virtual ICollection<FileLock> FileLocks { get; set; }
        [InverseProperty("TDFX")]
        public virtual ICollection<PublishedTDFXSourceFolder> PublishedTDFXSourceFolders { get; set; }
        /// <summary>
        /// Two collections point at PublishedTDFXSource. The InverseProperty names, Published here
        /// and Source below, tell EF Core which of that type's two references each collection pairs
        /// with; by convention alone it couldn't choose between them.
        /// </summary>
        [InverseProperty("Published")]
        public virtual ICollection<PublishedTDFXSource> PublishedTDFXSourcePublisheds { get; set; }
        [InverseProperty("Source")]
        public virtual ICollection<PublishedTDFXSource> PublishedTDFXSourceSources { get; set; }
        [InverseProperty("TDFX")]
        public virtual ICollection<RecycledTDFXSourceFolder> RecycledTDFXSourceFolders { get; set; }
        [InverseProperty("TDF")]
        public virtual ICollection<TT_File> TT_Files { get; set; }
    }
}
