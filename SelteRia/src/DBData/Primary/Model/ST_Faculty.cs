/*
 * Places a shared Faculty into one file as a row that can sit under another row of the same type.
 * The nullable ST_FacultyID and the InverseST_FacultyNavigation collection of children form a
 * tree. Order holds a per-row sort value, and subject-faculty and teacher-faculty link rows hang
 * off each placed faculty. The unique index allows a given FacultyID at most once per file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	[Table("ST_Faculty")]
	[Index("ST_FileID", Name = "IX_ST_Faculty_File")]
	[Index("ST_FileID", "FacultyID", Name = "IX_ST_Faculty_FileFaculty", IsUnique = true)]
	public class ST_Faculty
	{
		/// <summary>
		/// Empty sets let child faculties, subject links and teacher links be attached to a new row
		/// before it is saved.
		/// </summary>
		public ST_Faculty()
		{
			InverseST_FacultyNavigation = new HashSet<ST_Faculty>();
			ST_SubjectFaculties = new HashSet<ST_SubjectFaculty>();
			ST_TeacherFaculties = new HashSet<ST_TeacherFaculty>();
		}

		[Key]
		public int ID { get; set; }
		public int Order { get; set; }
		public int ST_FileID { get; set; }
		/// <summary>
		/// Null means the row has no parent and sits at the top of the tree.
		/// </summary>
		public int? ST_FacultyID { get; set; }
		public int FacultyID { get; set; }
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
		[InverseProperty("ST_FacultyCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[ForeignKey("EditedBy")]
		[InverseProperty("ST_FacultyEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[ForeignKey("FacultyID")]
		[InverseProperty("ST_Faculties")]
		public virtual Faculty Faculty { get; set; } = null!;
		[ForeignKey("RecycledBy")]
		[InverseProperty("ST_FacultyRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }
		/// <summary>
		/// This is one end of a self-reference on ST_FacultyID, and InverseST_FacultyNavigation is
		/// the other end, so setting the parent here and adding to the parent's children describe
		/// the same link.
		/// </summary>
		[ForeignKey("ST_FacultyID")]
		[InverseProperty("InverseST_FacultyNavigation")]
		public virtual ST_Faculty? ST_FacultyNavigation { get; set; }
		[ForeignKey("ST_FileID")]
		[InverseProperty("ST_Faculties")]
		public virtual ST_File ST_File { get; set; } = null!;
		[InverseProperty("ST_FacultyNavigation")]
		public virtual ICollection<ST_Faculty> InverseST_FacultyNavigation { get; set; }
		[InverseProperty("ST_Faculty")]
		public virtual ICollection<ST_SubjectFaculty> ST_SubjectFaculties { get; set; }
		[InverseProperty("ST_Faculty")]
		public virtual ICollection<ST_TeacherFaculty> ST_TeacherFaculties { get; set; }
	}
}
