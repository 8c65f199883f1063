/*
 * Places a shared Subject into one file with scheduling settings. These are an order value, a core
 * flag, two instance counts, two balance values, a code generation scheme, and the IsUnscheduled
 * and DoNotStaff flags. An optional key can tie the subject to a year level. The subject owns the
 * class rows and subject-faculty links that point back to it. The unique index limits each
 * SubjectID to one row per file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	[Table("ST_Subject")]
	[Index("ST_FileID", Name = "IX_ST_Subject_File")]
	[Index("ST_FileID", "SubjectID", Name = "IX_ST_Subject_FileSubject", IsUnique = true)]
	public class ST_Subject
	{
		/// <summary>
		/// Empty sets let classes and faculty links be attached before the subject is saved.
		/// </summary>
		public ST_Subject()
		{
			ST_Classes = new HashSet<ST_Class>();
			ST_SubjectFaculties = new HashSet<ST_SubjectFaculty>();
		}

		[Key]
		public int ID { get; set; }
		public int Order { get; set; }
		public int ST_FileID { get; set; }
		public int SubjectID { get; set; }
		public bool Core { get; set; }
		public int Instances { get; set; }
		public int AutoInstances { get; set; }
		public int Balance1 { get; set; }
		public int Balance2 { get; set; }
		public long CodeGenScheme { get; set; }
		public bool IsUnscheduled { get; set; }
		/// <summary>
		/// This key is nullable, so a subject may have no year level, and ST_YearLevel is then
		/// null.
		/// </summary>
		public long? ST_YearLevelID { get; set; }
		public bool DoNotStaff { get; set; }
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
		/// Each User navigation names its own collection on User, which EF Core needs because three
		/// keys here target the same type.
		/// </summary>
		[ForeignKey("CreatedBy")]
		[InverseProperty("ST_SubjectCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[ForeignKey("EditedBy")]
		[InverseProperty("ST_SubjectEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[ForeignKey("RecycledBy")]
		[InverseProperty("ST_SubjectRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }
		[ForeignKey("ST_FileID")]
		[InverseProperty("ST_Subjects")]
		public virtual ST_File ST_File { get; set; } = null!;
		[ForeignKey("ST_YearLevelID")]
		[InverseProperty("ST_Subjects")]
		public virtual ST_YearLevel? ST_YearLevel { get; set; }
		/// <summary>
		/// Required link to the shared Subject. Together with ST_FileID it must be unique, so the
		/// same Subject cannot be placed twice in one file.
		/// </summary>
		[ForeignKey("SubjectID")]
		[InverseProperty("ST_Subjects")]
		public virtual Subject Subject { get; set; } = null!;
		[InverseProperty("ST_Subject")]
		public virtual ICollection<ST_Class> ST_Classes { get; set; }
		[InverseProperty("ST_Subject")]
		public virtual ICollection<ST_SubjectFaculty> ST_SubjectFaculties { get; set; }
	}
}
