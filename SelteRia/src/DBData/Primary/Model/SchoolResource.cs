/*
 * Maps a row of SchoolResource: a named file stored as bytes in ResourceData for one school. The
 * row also holds the file name, a Size value, and created, edited and recycled audit columns that
 * each link to a User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SchoolResource")]
	public class SchoolResource
	{
		[Key]
		public int Id { get; set; }
		public int SchoolId { get; set; }
		[Required]
		public byte[] ResourceData { get; set; }
		[Required]
		[StringLength(200)]
		public string Name { get; set; }
		[Required]
		[StringLength(500)]
		public string Filename { get; set; }
		/// <summary>
		/// Size is a plain column set by callers; this class does not derive it from ResourceData.
		/// </summary>
		public int Size { get; set; }
		public int CreatedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int EditedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		/// <summary>
		/// RecycledBy and RecycledOn are nullable, unlike the created and edited columns, so only
		/// these two may be left empty.
		/// </summary>
		public int? RecycledBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }

		[ForeignKey("CreatedBy")]
		[InverseProperty("SchoolResourceCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[ForeignKey("EditedBy")]
		[InverseProperty("SchoolResourceEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }
		[ForeignKey("RecycledBy")]
		[InverseProperty("SchoolResourceRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("SchoolId")]
		[InverseProperty("SchoolResources")]
		public virtual School School { get; set; }
	}
}
