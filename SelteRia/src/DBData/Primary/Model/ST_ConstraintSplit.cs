/*
 * Maps a row that splits one constraint within one file into a share held as a two-place decimal.
 * The row is linked to the file, the constraint and three user audit columns. Constraint-class and
 * teacher-class rows point back to a split, so one split can be shared by many class rows. Nothing
 * here makes a split unique per constraint or per file, because all three indexes are non-unique.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	[Table("ST_ConstraintSplit")]
	[Index("ST_ConstraintID", Name = "IX_ConstraintSplit_Constraint")]
	[Index("ST_FileID", Name = "IX_ST_ConstraintSplit_File")]
	[Index("ST_FileID", "ST_ConstraintID", Name = "IX_ST_ConstraintSplit_FileConstraint")]
	public class ST_ConstraintSplit
	{
		/// <summary>
		/// Both collections start as empty sets so children can be added to a new split before it
		/// is saved, without a null check.
		/// </summary>
		public ST_ConstraintSplit()
		{
			ST_ConstraintClasses = new HashSet<ST_ConstraintClass>();
			ST_TeacherClasses = new HashSet<ST_TeacherClass>();
		}

		[Key]
		public int ID { get; set; }
		public int ST_FileID { get; set; }
		public int ST_ConstraintID { get; set; }
        /// <summary>
        /// decimal(18, 2) keeps two places after the point, so a split of 0.333 is stored as 0.33.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
		public decimal Split { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		/// <summary>
		/// Three relationships target User, so each names its own collection on User through
		/// InverseProperty. Without that, EF Core cannot pair the keys with the User collections
		/// and fails to build the model.
		/// </summary>
		[ForeignKey("CreatedBy")]
		[InverseProperty("ST_ConstraintSplitCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[ForeignKey("EditedBy")]
		[InverseProperty("ST_ConstraintSplitEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[ForeignKey("RecycledBy")]
		[InverseProperty("ST_ConstraintSplitRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }
		[ForeignKey("ST_ConstraintID")]
		[InverseProperty("ST_ConstraintSplits")]
		public virtual ST_Constraint ST_Constraint { get; set; } = null!;
		[ForeignKey("ST_FileID")]
		[InverseProperty("ST_ConstraintSplits")]
		public virtual ST_File ST_File { get; set; } = null!;
		/// <summary>
		/// The matching navigation on ST_ConstraintClass is named ST_Split, not ST_ConstraintSplit,
		/// so renaming it there means changing this string too.
		/// </summary>
		[InverseProperty("ST_Split")]
		public virtual ICollection<ST_ConstraintClass> ST_ConstraintClasses { get; set; }
		[InverseProperty("ST_ConstraintSplit")]
		public virtual ICollection<ST_TeacherClass> ST_TeacherClasses { get; set; }
	}
}
