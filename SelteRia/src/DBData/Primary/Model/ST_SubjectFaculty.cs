/*
 * Links one placed subject to one placed faculty inside a file, holding three foreign keys and
 * audit columns and no other data. The unique index over file, subject and faculty keeps each
 * pairing to one row per file, so inserting the same link twice fails at the database. Both ends
 * expose these links through their ST_SubjectFaculties collections.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	[Table("ST_SubjectFaculty")]
	[Index("ST_FileID", Name = "IX_ST_SubjectFaculty_File")]
	[Index("ST_FileID", "ST_SubjectID", "ST_FacultyID", Name = "IX_ST_SubjectFaculty_FileSubjectFaculty", IsUnique = true)]
	public class ST_SubjectFaculty
	{
		[Key]
		public int ID { get; set; }
		/// <summary>
		/// ST_FileID is stored apart from the files of the linked subject and faculty, and this
		/// class does not check that they match.
		/// </summary>
		public int ST_FileID { get; set; }
		public int ST_SubjectID { get; set; }
		public int ST_FacultyID { get; set; }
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
		/// Three keys target User, so each navigation names its own inverse collection on User.
		/// </summary>
		[ForeignKey("CreatedBy")]
		[InverseProperty("ST_SubjectFacultyCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[ForeignKey("EditedBy")]
		[InverseProperty("ST_SubjectFacultyEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[ForeignKey("RecycledBy")]
		[InverseProperty("ST_SubjectFacultyRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }
		[ForeignKey("ST_FacultyID")]
		[InverseProperty("ST_SubjectFaculties")]
		public virtual ST_Faculty ST_Faculty { get; set; } = null!;
		[ForeignKey("ST_FileID")]
		[InverseProperty("ST_SubjectFaculties")]
		public virtual ST_File ST_File { get; set; } = null!;
		[ForeignKey("ST_SubjectID")]
		[InverseProperty("ST_SubjectFaculties")]
		public virtual ST_Subject ST_Subject { get; set; } = null!;
	}
}
