/*
 * Entity Framework Core entity classes mapping the timetable tables. Most rows carry TT_FileID,
 * which ties them to one TT_File. A TT_Class links to lines, students, courses and unscheduled
 * duties through rows that point back to it. A TT_Course fans out to instances in periods, rooms
 * and teachers. ForeignKey and InverseProperty attributes pair each reference with the matching
 * collection on the other side, so EF Core relates both ends. Most classes also carry a nullable
 * RecycledOn/RecycledBy pair, linked to User through the RecycledByNavigation reference.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	/// <summary>
	/// One class row in a timetable file, tied to a subject and a file; the RecycledBy index lets
	/// the database find the rows tied to a given user without scanning the table.
	/// </summary>
	[Table("TT_Class")]
	[Index("RecycledBy", Name = "IX_TT_Class_RecycledBy")]
	public class TT_Class
	{
		/// <summary>
		/// Collections start as empty HashSets, so related rows can be added to a new class without
		/// null checks before it is saved.
		/// </summary>
		public TT_Class()
		{
			TT_ClassLines = new HashSet<TT_ClassLine>();
			TT_ClassStudents = new HashSet<TT_ClassStudent>();
			TT_Courses = new HashSet<TT_Course>();
			TT_TeacherUnscheduledDuties = new HashSet<TT_TeacherUnscheduledDuty>();
		}

		[Key]
		public long ID { get; set; }
		public int Order { get; set; }
		public int TT_FileID { get; set; }
		public long TT_SubjectID { get; set; }
		/// <summary>
		/// Required plus StringLength maps Code to a non-nullable column of at most 50 characters;
		/// SQL Server rejects a longer value on save instead of cutting it.
		/// </summary>
		[Required]
		[StringLength(50)]
		public string Code { get; set; }
		[Required]
		[StringLength(66)]
		public string Name { get; set; }
		/// <summary>
		/// Three separate non-nullable 15-character columns, so every class row must supply all
		/// three values.
		/// </summary>
		[Required]
		[StringLength(15)]
		public string BOSCode1 { get; set; }
		[Required]
		[StringLength(15)]
		public string BOSCode2 { get; set; }
		[Required]
		[StringLength(15)]
		public string BOSCode3 { get; set; }
		/// <summary>
		/// A nullable Guid with no index here, unlike TT_Day, whose Key is required and unique per
		/// file.
		/// </summary>
		public Guid? Key { get; set; }
		/// <summary>
		/// Stored as SQL Server datetime, which holds dates from 1753 on and rounds to steps of
		/// about 3 ms, so a value read back can differ slightly from the one written.
		/// </summary>
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		/// <summary>
		/// InverseProperty names the User collection that pairs with this reference; User holds
		/// several such collections, as the three separate ones used by TT_CourseInstance show, so
		/// EF Core needs the name to match them.
		/// </summary>
		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_Classes")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_Classes")]
		public virtual TT_File TT_File { get; set; }
		[ForeignKey("TT_SubjectID")]
		[InverseProperty("TT_Classes")]
		public virtual TT_Subject TT_Subject { get; set; }
		/// <summary>
		/// Each collection names TT_Class as its inverse, so a child row's TT_Class reference and
		/// this class's collection describe one relationship.
		/// </summary>
		[InverseProperty("TT_Class")]
		public virtual ICollection<TT_ClassLine> TT_ClassLines { get; set; }
		[InverseProperty("TT_Class")]
		public virtual ICollection<TT_ClassStudent> TT_ClassStudents { get; set; }
		[InverseProperty("TT_Class")]
		public virtual ICollection<TT_Course> TT_Courses { get; set; }
		[InverseProperty("TT_Class")]
		public virtual ICollection<TT_TeacherUnscheduledDuty> TT_TeacherUnscheduledDuties { get; set; }
	}

	/// <summary>
	/// Join row placing a class on a line; it stores TT_FileID as well as both ends.
	/// </summary>
	[Table("TT_ClassLine")]
	public class TT_ClassLine
	{
		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		public long TT_LineID { get; set; }
		public long TT_ClassID { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_ClassLines")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("TT_ClassID")]
		[InverseProperty("TT_ClassLines")]
		public virtual TT_Class TT_Class { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_ClassLines")]
		public virtual TT_File TT_File { get; set; }
		[ForeignKey("TT_LineID")]
		[InverseProperty("TT_ClassLines")]
		public virtual TT_Line TT_Line { get; set; }
	}

	/// <summary>
	/// Enrols one student in one class, with indexes on the preference, the recycling user and the
	/// student.
	/// </summary>
	[Table("TT_ClassStudent")]
	[Index("PreferenceID", Name = "IS_ClassStudent_PreferenceID")]
	[Index("RecycledBy", Name = "IX_ClassStudent_RecycledBy")]
	[Index("TT_StudentID", Name = "IX_ClassStudent_StudentID")]
	public class TT_ClassStudent
	{
		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		public long TT_ClassID { get; set; }
		public long TT_StudentID { get; set; }
		/// <summary>
		/// A nullable int with no navigation in this class, so it is a plain indexed value column.
		/// </summary>
		public int? PreferenceID { get; set; }
		/// <summary>
		/// LessonType holds up to 4 characters and LessonPriority one; neither is Required, so both
		/// may be null.
		/// </summary>
		[StringLength(4)]
		public string LessonType { get; set; }
		[StringLength(1)]
		public string LessonPriority { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_ClassStudents")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("TT_ClassID")]
		[InverseProperty("TT_ClassStudents")]
		public virtual TT_Class TT_Class { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_ClassStudents")]
		public virtual TT_File TT_File { get; set; }
		[ForeignKey("TT_StudentID")]
		[InverseProperty("TT_ClassStudents")]
		public virtual TT_Student TT_Student { get; set; }

	}

	/// <summary>
	/// One course row in a file, grouping its period instances, rooms and teachers.
	/// </summary>
	[Table("TT_Course")]
	[Index("RecycledBy", Name = "IX_TT_Course_RecycledBy")]
	public class TT_Course
	{
		/// <summary>
		/// Empty sets let a new course collect instances, rooms and teachers before it is saved.
		/// </summary>
		public TT_Course()
		{
			TT_CourseInstances = new HashSet<TT_CourseInstance>();
			TT_CourseRooms = new HashSet<TT_CourseRoom>();
			TT_CourseTeachers = new HashSet<TT_CourseTeacher>();
		}

		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		/// <summary>
		/// The roll class group is required but TT_ClassID is nullable, so every course has a group
		/// while TT_Class is null for a course with no class.
		/// </summary>
		public long TT_RollClassGroupID { get; set; }
		public long? TT_ClassID { get; set; }
		public int Row { get; set; }
		public bool ShareTeachers { get; set; }
		public bool ShareRooms { get; set; }
		/// <summary>
		/// Unlike TT_CourseInstance.Key, this Key has no unique index, so two courses may hold the
		/// same value.
		/// </summary>
		public Guid? Key { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_Courses")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("TT_ClassID")]
		[InverseProperty("TT_Courses")]
		public virtual TT_Class TT_Class { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_Courses")]
		public virtual TT_File TT_File { get; set; }
		[ForeignKey("TT_RollClassGroupID")]
		[InverseProperty("TT_Courses")]
		public virtual TT_RollClassGroup TT_RollClassGroup { get; set; }
		[InverseProperty("TT_Course")]
		public virtual ICollection<TT_CourseInstance> TT_CourseInstances { get; set; }
		[InverseProperty("TT_Course")]
		public virtual ICollection<TT_CourseRoom> TT_CourseRooms { get; set; }
		[InverseProperty("TT_Course")]
		public virtual ICollection<TT_CourseTeacher> TT_CourseTeachers { get; set; }
	}

	/// <summary>
	/// Places a course in one period; the unique index on Key stops two instances from holding the
	/// same Key value.
	/// </summary>
	[Table("TT_CourseInstance")]
	[Index("Key", Name = "IX_TT_CourseInstance_Key", IsUnique = true)]
	[Index("RecycledBy", Name = "IX_TT_CourseInstance_RecycledBy")]
	public class TT_CourseInstance
	{
		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		public long TT_CourseID { get; set; }
		public long TT_PeriodID { get; set; }
		public Guid? Key { get; set; }
		/// <summary>
		/// CreatedOn and EditedOn are non-nullable datetime columns; a DateTime left at its default
		/// of year 1 lies below the 1753 floor of datetime, so saving fails unless both are set.
		/// </summary>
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
		/// The three User references each pair with their own collection on User, keeping the
		/// created, edited and recycled relationships apart.
		/// </summary>
		[ForeignKey("CreatedBy")]
		[InverseProperty("TT_CourseInstanceCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[ForeignKey("EditedBy")]
		[InverseProperty("TT_CourseInstanceEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }
		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_CourseInstanceRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("TT_CourseID")]
		[InverseProperty("TT_CourseInstances")]
		public virtual TT_Course TT_Course { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_CourseInstances")]
		public virtual TT_File TT_File { get; set; }
		[ForeignKey("TT_PeriodID")]
		[InverseProperty("TT_CourseInstances")]
		public virtual TT_Period TT_Period { get; set; }
	}

	/// <summary>
	/// Assigns one room to a course with the same LessonType/LessonPriority pair as
	/// TT_ClassStudent; the second index covers TT_RoomID.
	/// </summary>
	[Table("TT_CourseRoom")]
	[Index("RecycledBy", Name = "IX_CourseRoom_RecycledBy")]
	[Index("TT_RoomID", Name = "IX_CourseRoom_StudentID")]
	public class TT_CourseRoom
	{
		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		public long TT_CourseID { get; set; }
		public long TT_RoomID { get; set; }
		[StringLength(4)]
		public string LessonType { get; set; }
		[StringLength(1)]
		public string LessonPriority { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_CourseRooms")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("TT_CourseID")]
		[InverseProperty("TT_CourseRooms")]
		public virtual TT_Course TT_Course { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_CourseRooms")]
		public virtual TT_File TT_File { get; set; }
		[ForeignKey("TT_RoomID")]
		[InverseProperty("TT_CourseRooms")]
		public virtual TT_Room TT_Room { get; set; }
	}

	/// <summary>
	/// Join row assigning one teacher to a course.
	/// </summary>
	[Table("TT_CourseTeacher")]
	[Index("RecycledBy", Name = "IX_TT_CourseTeacher_RecycledBy")]
	public class TT_CourseTeacher
	{
		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		public long TT_CourseID { get; set; }
		public long TT_TeacherID { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_CourseTeachers")]
		public virtual User RecycledByNavigation { get; set; }
		[ForeignKey("TT_CourseID")]
		[InverseProperty("TT_CourseTeachers")]
		public virtual TT_Course TT_Course { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_CourseTeachers")]
		public virtual TT_File TT_File { get; set; }
		[ForeignKey("TT_TeacherID")]
		[InverseProperty("TT_CourseTeachers")]
		public virtual TT_Teacher TT_Teacher { get; set; }
	}

	/// <summary>
	/// Both unique indexes are scoped by file: if file 7 has days numbered 1 to 5, a new day with
	/// Number 3 in file 7 is rejected on save, while Number 3 in file 8 is accepted.
	/// </summary>
	[Table("TT_Day")]
	[Index("TT_FileID", "Key", Name = "IX_Day_TimetableIDKey", IsUnique = true)]
	[Index("TT_FileID", "Number", Name = "IX_Day_TimetableIDNumber", IsUnique = true)]
	public class TT_Day
	{
		/// <summary>
		/// Starts with an empty period set so periods can be attached to a new day.
		/// </summary>
		public TT_Day()
		{
			TT_Periods = new HashSet<TT_Period>();
		}

		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		public int Number { get; set; }
		[Required]
		[StringLength(50)]
		public string Code { get; set; }
		[Required]
		[StringLength(200)]
		public string Name { get; set; }
		/// <summary>
		/// A required Guid, unlike the nullable Key on classes and courses, so every day has a Key
		/// for the unique per-file index.
		/// </summary>
		public Guid Key { get; set; }

		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_Days")]
		public virtual TT_File TT_File { get; set; }
		[InverseProperty("TT_Day")]
		public virtual ICollection<TT_Period> TT_Periods { get; set; }
	}

	/// <summary>
	/// Links a file to a Faculty; the unique index allows at most one row for each file and
	/// FacultyID pair.
	/// </summary>
	[Table("TT_Faculty")]
	[Index("TT_FileID", Name = "IX_TT_Faculty_File")]
	[Index("TT_FileID", "FacultyID", Name = "IX_TT_Faculty_FileFaculty", IsUnique = true)]
	public class TT_Faculty
	{
		/// <summary>
		/// Besides subject and teacher links, this includes the set of child faculties that name
		/// this row as their parent.
		/// </summary>
		public TT_Faculty()
		{
			InverseTT_FacultyNavigation = new HashSet<TT_Faculty>();
			TT_SubjectFaculties = new HashSet<TT_SubjectFaculty>();
			TT_TeacherFaculties = new HashSet<TT_TeacherFaculty>();
		}

		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		/// <summary>
		/// Nullable self-reference: a row whose TT_FacultyID is set hangs under another TT_Faculty,
		/// and the parent lists it in InverseTT_FacultyNavigation.
		/// </summary>
		public long? TT_FacultyID { get; set; }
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
		[InverseProperty("TT_FacultyCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[ForeignKey("EditedBy")]
		[InverseProperty("TT_FacultyEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }
		[ForeignKey("FacultyID")]
		[InverseProperty("TT_Faculties")]
		public virtual Faculty Faculty { get; set; }
		[ForeignKey("RecycledBy")]
		[InverseProperty("TT_FacultyRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }
		/// <summary>
		/// This reference and InverseTT_FacultyNavigation name each other as inverses, forming the
		/// parent and children sides of one relationship.
		/// </summary>
		[ForeignKey("TT_FacultyID")]
		[InverseProperty("InverseTT_FacultyNavigation")]
		public virtual TT_Faculty TT_FacultyNavigation { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_Faculties")]
		public virtual TT_File TT_File { get; set; }
		[InverseProperty("TT_FacultyNavigation")]
		public virtual ICollection<TT_Faculty> InverseTT_FacultyNavigation { get; set; }
		[InverseProperty("TT_Faculty")]
		public virtual ICollection<TT_SubjectFaculty> TT_SubjectFaculties { get; set; }
		[InverseProperty("TT_Faculty")]
		public virtual ICollection<TT_TeacherFaculty> TT_TeacherFaculties { get; set; }
	}

	/// <summary>
	/// A named field per file whose values are held as TT_FieldDatum rows pointing back through
	/// FieldID.
	/// </summary>
	public class TT_Field
	{
		public TT_Field()
		{
			TT_FieldData = new HashSet<TT_FieldDatum>();
		}

		[Key]
		public long ID { get; set; }
		public int TT_FileID { get; set; }
		public int Type { get; set; }
		[Required]
		[StringLength(50)]
		public string Name { get; set; }
		/// <summary>
		/// Audit columns are plain ints here, with no User navigations declared in this class.
		/// </summary>
		[Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("TT_FileID")]
		[InverseProperty("TT_Fields")]
		public virtual TT_File TT_File { get; set; }
		[InverseProperty("Field")]
		public virtual ICollection<TT_FieldDatum> TT_FieldData { get; set; }
	}

	/// <summary>
	/// Same FieldID, ParentID and Value shape as TT_FieldDatum, plus Name and Type properties with
	/// no attributes.
	/// </summary>
	public class TT_FieldData
	{
		/// <summary>
		/// FieldID and ParentID together form the key, so each parent holds one value per field: a
		/// second row with field 12 and parent 40 collides with the first.
		/// </summary>
		[Key]
		public long FieldID { get; set; }
		[Key]
		public long ParentID { get; set; }
		[StringLength(200)]
		public string Value { get; set; }

		[ForeignKey("FieldID")]
		[InverseProperty("TT_FieldData")]
		public virtual TT_Field Field { get; set; }

		public string Name { get; set; }
		public int Type { get; set; }

	}

	/// <summary>
	/// The value type that TT_Field.TT_FieldData collects; ParentID has no navigation, so what it
	/// refers to is not fixed here.
	/// </summary>
	public class TT_FieldDatum
	{
		[Key]
		public long FieldID { get; set; }
		[Key]
		public long ParentID { get; set; }
		/// <summary>
		/// Value is optional and holds up to 200 characters.
		/// </summary>
		[StringLength(200)]
		public string Value { get; set; }

		[ForeignKey("FieldID")]
		[InverseProperty("TT_FieldData")]
		public virtual TT_Field Field { get; set; }
	}
}
