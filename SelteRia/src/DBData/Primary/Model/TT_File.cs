/*
 * Maps one row of the TT_File table for Entity Framework Core: a named timetable with a school, an
 * optional TDFX link, a cycle length, a start and end date, a GUID and audit columns. The other
 * TT_ entities hang from it. Each of its collections is the inverse of a navigation on a child
 * entity, which stores this row's ID in its own TT_FileID column. Three separate User navigations
 * record who created, last edited and recycled the file, so each is paired explicitly with its own
 * collection on User.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// EF Core maps the class to the TT_File table and, when it builds the schema, adds a
    /// non-unique index on RecycledBy so rows can be looked up by that column without a full scan.
    /// </summary>
    [Table("TT_File")]
    [Index(nameof(RecycledBy), Name = "IX_Timetable_RecycledBy")]
    public class TT_File
    {
        /// <summary>
        /// Every collection navigation starts as an empty HashSet, so code can add children to a
        /// new file before saving, and a count or loop never meets null. When an entity is loaded,
        /// EF Core fills these sets only with related rows that are included or otherwise loaded.
        /// </summary>
        public TT_File()
        {
            FileLocks = new HashSet<FileLock>();
            LISSConsumptions = new HashSet<LISSConsumption>();
            SIFConsumptions = new HashSet<SIFConsumption>();
            TT_ClassLines = new HashSet<TT_ClassLine>();
            TT_ClassStudents = new HashSet<TT_ClassStudent>();
            TT_Classes = new HashSet<TT_Class>();
            TT_CourseInstances = new HashSet<TT_CourseInstance>();
            TT_CourseRooms = new HashSet<TT_CourseRoom>();
            TT_CourseTeachers = new HashSet<TT_CourseTeacher>();
            TT_Courses = new HashSet<TT_Course>();
            TT_Days = new HashSet<TT_Day>();
            TT_Faculties = new HashSet<TT_Faculty>();
            TT_Fields = new HashSet<TT_Field>();
            TT_Lines = new HashSet<TT_Line>();
            TT_MeetingInstances = new HashSet<TT_MeetingInstance>();
            TT_MeetingTeachers = new HashSet<TT_MeetingTeacher>();
            TT_MeetingUnavailables = new HashSet<TT_MeetingUnavailable>();
            TT_Meetings = new HashSet<TT_Meeting>();
            TT_MultiRollClassGroups = new HashSet<TT_MultiRollClassGroup>();
            TT_Periods = new HashSet<TT_Period>();
            TT_RollClassGroupAllocations = new HashSet<TT_RollClassGroupAllocation>();
            TT_RollClassGroupMultiRollClassGroups = new HashSet<TT_RollClassGroupMultiRollClassGroup>();
            TT_RollClassGroupUnavailables = new HashSet<TT_RollClassGroupUnavailable>();
            TT_RollClassGroups = new HashSet<TT_RollClassGroup>();
            TT_RollClasses = new HashSet<TT_RollClass>();
            TT_RoomUnavailables = new HashSet<TT_RoomUnavailable>();
            TT_Rooms = new HashSet<TT_Room>();
            TT_SOLinks = new HashSet<TT_SOLink>();
            TT_Settings = new HashSet<TT_Setting>();
            TT_Students = new HashSet<TT_Student>();
            TT_SubjectFaculties = new HashSet<TT_SubjectFaculty>();
            TT_Subjects = new HashSet<TT_Subject>();
            TT_TeacherFaculties = new HashSet<TT_TeacherFaculty>();
            TT_TeacherUnavailables = new HashSet<TT_TeacherUnavailable>();
            TT_Teachers = new HashSet<TT_Teacher>();
            TT_YardDutyAreas = new HashSet<TT_YardDutyArea>();
            TT_YardDutySessions = new HashSet<TT_YardDutySession>();
            TT_YearLevels = new HashSet<TT_YearLevel>();
        }

        /// <summary>
        /// Primary key of type int; child rows refer to it through an int TT_FileID, while their
        /// own keys are long.
        /// </summary>
        [Key]
        public int ID { get; set; }
        public int SchoolID { get; set; }
        /// <summary>
        /// Nullable foreign key, so a file can exist without a TDFX row; when set, TDF below
        /// resolves to that row.
        /// </summary>
        public int? TDFID { get; set; }
        /// <summary>
        /// Required and limited to 100 characters: EF Core maps it to a non-null column of that
        /// length, and data-annotation validation rejects a null or longer value.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
        public int CycleLength { get; set; }
        /// <summary>
        /// The datetime column type is set explicitly instead of the provider default, so stored
        /// values keep only that type's coarser fractional-second precision.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime StartDate { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Unlike the Key on TT_Line and TT_Meeting, this Guid is not nullable, so the column
        /// always holds a value.
        /// </summary>
        public Guid Key { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// CreatedBy and EditedBy are non-nullable, so every row must reference a User for both.
        /// </summary>
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// RecycledOn and RecycledBy are the only nullable audit columns; a null RecycledBy leaves
        /// RecycledByNavigation empty.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// User is the target of three relationships from this class, so EF Core cannot pair them
        /// by convention. Each InverseProperty names the matching collection on User, and
        /// ForeignKey names the column holding that user's ID.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("TT_FileCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("TT_FileEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("TT_FileRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// SchoolID is non-nullable, so this relationship is required and every file must belong to
        /// a School.
        /// </summary>
        [ForeignKey("SchoolID")]
        [InverseProperty("TT_Files")]
        public virtual School School { get; set; }
        [ForeignKey("TDFID")]
        [InverseProperty("TT_Files")]
        public virtual TDFX TDF { get; set; }
        /// <summary>
        /// FileLock points back through a navigation named TT rather than TT_File, so its inverse
        /// name differs from the other collections here.
        /// </summary>
        [InverseProperty("TT")]
        public virtual ICollection<FileLock> FileLocks { get; set; }
        /// <summary>
        /// Each collection from here on is the inverse of the TT_File navigation on its child type;
        /// adding a child here and saving sets that child's TT_FileID to this file's ID.
        /// </summary>
        [InverseProperty("TT_File")]
        public virtual ICollection<LISSConsumption> LISSConsumptions { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<SIFConsumption> SIFConsumptions { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_ClassLine> TT_ClassLines { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_ClassStudent> TT_ClassStudents { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Class> TT_Classes { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_CourseInstance> TT_CourseInstances { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_CourseRoom> TT_CourseRooms { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_CourseTeacher> TT_CourseTeachers { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Course> TT_Courses { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Day> TT_Days { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Faculty> TT_Faculties { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Field> TT_Fields { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Line> TT_Lines { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_MeetingInstance> TT_MeetingInstances { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_MeetingTeacher> TT_MeetingTeachers { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_MeetingUnavailable> TT_MeetingUnavailables { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Meeting> TT_Meetings { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_MultiRollClassGroup> TT_MultiRollClassGroups { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Period> TT_Periods { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_RollClassGroupAllocation> TT_RollClassGroupAllocations { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_RollClassGroupMultiRollClassGroup> TT_RollClassGroupMultiRollClassGroups { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_RollClassGroupUnavailable> TT_RollClassGroupUnavailables { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_RollClassGroup> TT_RollClassGroups { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_RollClass> TT_RollClasses { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_RoomUnavailable> TT_RoomUnavailables { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Room> TT_Rooms { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_SOLink> TT_SOLinks { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Setting> TT_Settings { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Student> TT_Students { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_SubjectFaculty> TT_SubjectFaculties { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Subject> TT_Subjects { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_TeacherFaculty> TT_TeacherFaculties { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_TeacherUnavailable> TT_TeacherUnavailables { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_Teacher> TT_Teachers { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_YardDutyArea> TT_YardDutyAreas { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_YardDutySession> TT_YardDutySessions { get; set; }
        [InverseProperty("TT_File")]
        public virtual ICollection<TT_YearLevel> TT_YearLevels { get; set; }
    }
}
