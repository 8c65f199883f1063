/*
 * Maps a row of the SOFX table: a named file stored as bytes in FileData, owned by a school and a
 * folder, with status, version, publish state and audit columns. User is linked three times,
 * through CreatedBy, PublishedBy and RecycledBy. PublishedSOFXSource is linked twice, as Published
 * and as Source. The InverseProperty names tell Entity Framework Core which collection on the
 * other side pairs with each link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	/// <summary>
	/// Declares non-unique indexes on NeedsPublish and RecycledBy, so queries that filter on either
	/// column can use an index.
	/// </summary>
	[Table("SOFX")]
	[Index(nameof(NeedsPublish), Name = "IX_SOFX_NeedsPublish")]
	[Index(nameof(RecycledBy), Name = "IX_SOFX_RecycledBy")]
	public class SOFX
	{
		public SOFX()
		{
			// Every collection navigation starts as an empty set, so items can be added to a new
			// instance without null checks.
			PublishedSOFXSourceFolders = new HashSet<PublishedSOFXSourceFolder>();
			PublishedSOFXSourcePublisheds = new HashSet<PublishedSOFXSource>();
			PublishedSOFXSourceSources = new HashSet<PublishedSOFXSource>();
			RecycledSOFXSourceFolders = new HashSet<RecycledSOFXSourceFolder>();
			SO_Files = new HashSet<SO_File>();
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
		[Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
		/// <summary>
		/// Required makes FileData a non-null column; the attribute checks only for null, so an
		/// empty array still passes.
		/// </summary>
		[Required]
		public byte[] FileData { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }
		public bool NeedsPublish { get; set; }
		public int PublishedBy { get; set; }
		public int? PublishStatus { get; set; }
		[StringLength(200)]
		public string FileHash { get; set; }
		public Guid? StorageToken { get; set; }
		public bool Deleted { get; set; }

		[ForeignKey("CreatedBy")]
		[InverseProperty("SOFXCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[ForeignKey("FolderID")]
		[InverseProperty("SOFXes")]
		public virtual Folder Folder { get; set; }
		[ForeignKey("PublishedBy")]
		[InverseProperty("SOFXPublishedByNavigations")]
		public virtual User PublishedByNavigation { get; set; }
		[ForeignKey("RecycledBy")]
		[InverseProperty("SOFXRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("SchoolID")]
		[InverseProperty("SOFXes")]
		public virtual School School { get; set; }
		[InverseProperty("SOF")]
		public virtual SchoolCourseInfo SchoolCourseInfo { get; set; }
		[InverseProperty("SOFX")]
		public virtual ICollection<PublishedSOFXSourceFolder> PublishedSOFXSourceFolders { get; set; }
		/// <summary>
		/// Both collections hold PublishedSOFXSource rows. Published gathers the rows whose
		/// Published link is this file, and Source gathers those whose Source link is this file.
		/// </summary>
		[InverseProperty("Published")]
		public virtual ICollection<PublishedSOFXSource> PublishedSOFXSourcePublisheds { get; set; }
		[InverseProperty("Source")]
		public virtual ICollection<PublishedSOFXSource> PublishedSOFXSourceSources { get; set; }
		[InverseProperty("SOFX")]
		public virtual ICollection<RecycledSOFXSourceFolder> RecycledSOFXSourceFolders { get; set; }
		[InverseProperty("SOF")]
		public virtual ICollection<SO_File> SO_Files { get; set; }
	}
}
