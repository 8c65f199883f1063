/*
 * Maps one SO_Preference row, which records a student's choice of an option within a file,
 * numbered by PreferenceNo and optionally tied to a class. Every navigation and audit field has
 * JsonIgnore, so serialized rows carry only the ID columns and PreferenceNo.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_Preference")]
	[Index(nameof(SO_FileID), Name = "IX_SO_Preference_File")]
	public class SO_Preference
	{
		[Key]
		public long ID { get; set; }
		/// <summary>
		/// The file ID is stored on the row as well as being reachable through the student, which
		/// lets the IX_SO_Preference_File index find a file's preferences directly.
		/// </summary>
		public int SO_FileID { get; set; }

		public long SO_StudentID { get; set; }
		public long SO_OptionID { get; set; }
		/// <summary>
		/// Nullable, so a preference can name an option with no class; Class is then null.
		/// </summary>
		public long? SO_ClassID { get; set; }
		public int PreferenceNo { get; set; }

		[JsonIgnore]
		[Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		[JsonIgnore]
		public int CreatedBy { get; set; }
		[JsonIgnore]
		[Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		[JsonIgnore]
		public int EditedBy { get; set; }
		[JsonIgnore]
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		[JsonIgnore]
		public int? RecycledBy { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(CreatedBy))]
		[InverseProperty("SO_PreferenceCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(EditedBy))]
		[InverseProperty("SO_PreferenceEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(RecycledBy))]
		[InverseProperty("SO_PreferenceRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }

		/// <summary>
		/// Student, Option and Class each pair with a Preferences collection on the referenced
		/// type.
		/// </summary>
		[JsonIgnore]
		[ForeignKey(nameof(SO_StudentID))]
		[InverseProperty("Preferences")]
		public virtual SO_Student Student { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(SO_OptionID))]
		[InverseProperty("Preferences")]
		public virtual SO_Option Option { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(SO_ClassID))]
		[InverseProperty("Preferences")]
		public virtual SO_Class Class { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(SO_FileID))]
		[InverseProperty("Preferences")]
		public virtual SO_File SO_File { get; set; }
	}
}
