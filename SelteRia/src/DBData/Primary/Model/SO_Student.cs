/*
 * Maps one SO_Student row, which places a school Student in a file with a year level, units to
 * assign, grouping fields and audit users. It also holds that student's preferences and
 * do-not-assign rows for the file.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	/// <summary>
	/// The unique index on SO_FileID together with StudentID allows a student to appear at most
	/// once in a given file.
	/// </summary>
	[Table("SO_Student")]
	[Index(nameof(SO_FileID), Name = "IX_SO_Student_File")]
	[Index(nameof(SO_FileID), nameof(StudentID), Name = "IX_SO_Student_FileTeacher", IsUnique = true)]
	public class SO_Student
	{ 
		/// <summary>
		/// Starts Preferences and DoNotAssigns empty, so rows can be added to a new entry before it
		/// is saved.
		/// </summary>
		public SO_Student()
		{
			Preferences = new HashSet<SO_Preference>();
			DoNotAssigns = new HashSet<SO_DoNotAssign>();
		}

		[Key]
		public long ID { get; set; }
		public int SO_FileID { get; set; }
		/// <summary>
		/// The ID of the Student row, not of this entry; the Student navigation pairs with the
		/// SO_Students collection on Student.
		/// </summary>
		public int StudentID { get; set; }
		public bool LockLessons { get; set; }

		[StringLength(100)]
		public string? YearLevel { get; set; }
		public int UnitsToAssign { get; set; }
		[StringLength(100)]
		public string? HomeGroup { get; set; }
		[StringLength(100)]
		public string? House { get; set; }
		[StringLength(100)]
		public string? RollClass { get; set; }
		public int Number { get; set; }

		[Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
		/// <summary>
		/// RecycledOn and RecycledBy stay null until set, and RecycledByNavigation is null while
		/// RecycledBy is null.
		/// </summary>
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey(nameof(CreatedBy))]
		[InverseProperty("SO_StudentCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[ForeignKey(nameof(EditedBy))]
		[InverseProperty("SO_StudentEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }
		[ForeignKey(nameof(RecycledBy))]
		[InverseProperty("SO_StudentRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }

		[ForeignKey(nameof(SO_FileID))]
		[InverseProperty("Students")]
		public virtual SO_File SO_File { get; set; }

		[ForeignKey(nameof(StudentID))]
		[InverseProperty("SO_Students")]
		public virtual Student Student { get; set; }

		[InverseProperty(nameof(SO_Preference.Student))]
		public virtual ICollection<SO_Preference> Preferences { get; set; }
		[InverseProperty(nameof(SO_DoNotAssign.Student))]
		public virtual ICollection<SO_DoNotAssign> DoNotAssigns { get; set; }
	}
}
