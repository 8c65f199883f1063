/*
 * Places a shared Teacher into one file with a sort order. It gathers the constraints, class
 * assignments and faculty links made for that teacher in the file. The unique index allows each
 * TeacherID once per file. A separate TeacherID index supports finding every file row for a
 * teacher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	[Table("ST_Teacher")]
	[Index("ST_FileID", Name = "IX_ST_Teacher_File")]
	[Index("ST_FileID", "TeacherID", Name = "IX_ST_Teacher_FileTeacher", IsUnique = true)]
	[Index("TeacherID", Name = "IX_Teacher_TeacherID")]
	public class ST_Teacher
	{
		/// <summary>
		/// Empty sets allow constraints, class assignments and faculty links to be added before the
		/// row is saved.
		/// </summary>
		public ST_Teacher()
		{
			ST_Constraints = new HashSet<ST_Constraint>();
			ST_TeacherClasses = new HashSet<ST_TeacherClass>();
			ST_TeacherFaculties = new HashSet<ST_TeacherFaculty>();
		}

		[Key]
		public int ID { get; set; }
		public int Order { get; set; }
		public int ST_FileID { get; set; }
		/// <summary>
		/// Foreign key to the shared Teacher; the pair of TeacherID and ST_FileID must be unique.
		/// </summary>
		public int TeacherID { get; set; }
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
		/// The three User navigations each name a distinct inverse collection so EF Core can keep
		/// the three relationships apart.
		/// </summary>
		[ForeignKey("CreatedBy")]
		[InverseProperty("ST_TeacherCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[ForeignKey("EditedBy")]
		[InverseProperty("ST_TeacherEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[ForeignKey("RecycledBy")]
		[InverseProperty("ST_TeacherRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }
		[ForeignKey("ST_FileID")]
		[InverseProperty("ST_Teachers")]
		public virtual ST_File ST_File { get; set; } = null!;
		[ForeignKey("TeacherID")]
		[InverseProperty("ST_Teachers")]
		public virtual Teacher Teacher { get; set; } = null!;
		[InverseProperty("ST_Teacher")]
		public virtual ICollection<ST_Constraint> ST_Constraints { get; set; }
		[InverseProperty("ST_Teacher")]
		public virtual ICollection<ST_TeacherClass> ST_TeacherClasses { get; set; }
		[InverseProperty("ST_Teacher")]
		public virtual ICollection<ST_TeacherFaculty> ST_TeacherFaculties { get; set; }
	}
}
