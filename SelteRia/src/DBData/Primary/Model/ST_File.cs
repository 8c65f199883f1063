/*
 * Maps the root record that the ST_ rows and file locks point back to. It is scoped to one School
 * and carries defaults such as teacher load, subject load, code scheme and minutes per periods
 * load. Each child collection pairs with an ST_File navigation on the child type, except
 * FileLocks, whose navigation on FileLock is named ST. Including these collections in a query
 * gathers the file's classes, constraints, faculties, subjects, teachers and year levels into one
 * graph. Audit columns record who created and last edited the file, and optionally who recycled
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
	[Table("ST_File")]
	public class ST_File
	{
		/// <summary>
		/// Every collection starts as an empty set. A new file can then be filled with children in
		/// memory and saved in one SaveChanges call, and EF inserts the file before the rows that
		/// reference it.
		/// </summary>
		public ST_File()
		{
			FileLocks = new HashSet<FileLock>();
			ST_Classes = new HashSet<ST_Class>();
			ST_ConstraintClasses = new HashSet<ST_ConstraintClass>();
			ST_ConstraintConstraints = new HashSet<ST_ConstraintConstraint>();
			ST_ConstraintSplits = new HashSet<ST_ConstraintSplit>();
			ST_Constraints = new HashSet<ST_Constraint>();
			ST_Faculties = new HashSet<ST_Faculty>();
			ST_SubjectFaculties = new HashSet<ST_SubjectFaculty>();
			ST_Subjects = new HashSet<ST_Subject>();
			ST_TeacherClasses = new HashSet<ST_TeacherClass>();
			ST_TeacherFaculties = new HashSet<ST_TeacherFaculty>();
			ST_Teachers = new HashSet<ST_Teacher>();
			ST_YearLevels = new HashSet<ST_YearLevel>();
		}

		[Key]
		public int ID { get; set; }
		public int SchoolID { get; set; }
		/// <summary>
		/// Name must be non-null and at most 200 characters, and its column is non-nullable and
		/// sized to 200.
		/// </summary>
		[Required]
		[StringLength(200)]
		public string Name { get; set; } = null!;
		public int Mode { get; set; }
		public bool IsFileCopied { get; set; }
        /// <summary>
        /// Both defaults keep two decimal places, the same scale as Load on ST_TeacherClass and
        /// Split on ST_ConstraintSplit. A value of 2.505, for example, cannot be held exactly.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
		public decimal DefaultTeacherLoad { get; set; }
        [Column(TypeName = "decimal(18, 2)")]
		public decimal DefaultSubjectLoad { get; set; }
		public long DefaultCodeScheme { get; set; }
		public int MinutesPerPeriodsLoad { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
        /// <summary>
        /// RecycledOn and RecycledBy are separate nullable columns, and this class does not require
        /// them to be set together.
        /// </summary>
        [Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		/// <summary>
		/// Three relationships target User, so each uses InverseProperty to name its own collection
		/// on User. Without that, EF Core cannot tell which key goes with which collection.
		/// </summary>
		[ForeignKey("CreatedBy")]
		[InverseProperty("ST_FileCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[ForeignKey("EditedBy")]
		[InverseProperty("ST_FileEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[ForeignKey("RecycledBy")]
		[InverseProperty("ST_FileRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }
		/// <summary>
		/// Required link to School. Every file belongs to exactly one school through SchoolID.
		/// </summary>
		[ForeignKey("SchoolID")]
		[InverseProperty("ST_Files")]
		public virtual School School { get; set; } = null!;
		/// <summary>
		/// The inverse is the FileLock navigation named ST, so this is the one collection whose
		/// string differs from ST_File.
		/// </summary>
		[InverseProperty("ST")]
		public virtual ICollection<FileLock> FileLocks { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_Class> ST_Classes { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_ConstraintClass> ST_ConstraintClasses { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_ConstraintConstraint> ST_ConstraintConstraints { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_ConstraintSplit> ST_ConstraintSplits { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_Constraint> ST_Constraints { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_Faculty> ST_Faculties { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_SubjectFaculty> ST_SubjectFaculties { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_Subject> ST_Subjects { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_TeacherClass> ST_TeacherClasses { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_TeacherFaculty> ST_TeacherFaculties { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_Teacher> ST_Teachers { get; set; }
		[InverseProperty("ST_File")]
		public virtual ICollection<ST_YearLevel> ST_YearLevels { get; set; }
	}
}
