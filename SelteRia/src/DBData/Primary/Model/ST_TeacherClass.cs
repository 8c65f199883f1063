/*
 * Assigns a placed teacher to a placed class within a file with a decimal load. The assignment can
 * be tied to a constraint split and records whether it is current and whether it was
 * auto-allocated. The file-teacher-class index is not unique, so one teacher may hold several rows
 * for the same class, such as one per split. Other indexes serve lookups by split, by class with
 * split, and by teacher.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	[Table("ST_TeacherClass")]
	[Index("ST_FileID", Name = "IX_ST_TeacherClass_File")]
	[Index("ST_FileID", "ST_TeacherID", "ST_ClassID", Name = "IX_ST_TeacherClass_FileTeacherClass")]
	[Index("ST_ConstraintSplitID", Name = "IX_ST_TeacherClass_SplitID")]
	[Index("ST_ClassID", "ST_ConstraintSplitID", Name = "IX_TeacherClass_ClassID")]
	[Index("ST_TeacherID", Name = "IX_TeacherClass_TeacherID")]
	public class ST_TeacherClass
	{
		[Key]
		public int ID { get; set; }
		public int ST_FileID { get; set; }
		public int ST_TeacherID { get; set; }
		public int ST_ClassID { get; set; }
		/// <summary>
		/// Null when the assignment is not tied to a split, and ST_ConstraintSplit is then null.
		/// </summary>
		public int? ST_ConstraintSplitID { get; set; }
		/// <summary>
		/// [Required] makes the column non-nullable even though the C# type admits null;
		/// AutoAllocated below follows the same pattern.
		/// </summary>
		[Required]
		public bool? Current { get; set; }
        /// <summary>
        /// Stored with two decimal places, so a load of 1.5 is kept exactly while 0.333 becomes
        /// 0.33.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
		public decimal Load { get; set; }
		[Required]
		public bool? AutoAllocated { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("CreatedBy")]
		[InverseProperty("ST_TeacherClassCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[ForeignKey("EditedBy")]
		[InverseProperty("ST_TeacherClassEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[ForeignKey("RecycledBy")]
		[InverseProperty("ST_TeacherClassRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }
		[ForeignKey("ST_ClassID")]
		[InverseProperty("ST_TeacherClasses")]
		public virtual ST_Class ST_Class { get; set; } = null!;
		/// <summary>
		/// Optional relationship matching the nullable ST_ConstraintSplitID. Its inverse is the
		/// ST_TeacherClasses collection on ST_ConstraintSplit.
		/// </summary>
		[ForeignKey("ST_ConstraintSplitID")]
		[InverseProperty("ST_TeacherClasses")]
		public virtual ST_ConstraintSplit? ST_ConstraintSplit { get; set; }
		[ForeignKey("ST_FileID")]
		[InverseProperty("ST_TeacherClasses")]
		public virtual ST_File ST_File { get; set; } = null!;
		[ForeignKey("ST_TeacherID")]
		[InverseProperty("ST_TeacherClasses")]
		public virtual ST_Teacher ST_Teacher { get; set; } = null!;
	}
}
