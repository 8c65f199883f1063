/*
 * Maps one archived timetable record for Entity Framework Core. Each record is a row of the
 * Archive_TD table that belongs to a school, an archive group and a TDFX record. The child
 * Archive_ entities in its collections point back to it through their Archive_TD navigation. The
 * mapping comes from the attributes alone. [ForeignKey] names the int column behind each
 * reference. [InverseProperty] pairs each navigation with the property of the same relationship on
 * the other class, so renaming either side breaks model building.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// The table name is fixed here, so it does not follow the DbSet name. Both indexes are non-unique
/// and speed up finding archives by group and by TDFX record.
/// </summary>
[Table("Archive_TD")]
[Index("ArchiveGroupID", Name = "IX_Archive_GroupID")]
[Index("TDFID", Name = "IX_Archive_TFDX")]
public class Archive_TD
{
    [Key]
    public int ID { get; set; }

    /// <summary>
    /// SchoolID is non-nullable and sits behind School below, so every archive must reference an
    /// existing school row when it is saved.
    /// </summary>
    public int SchoolID { get; set; }

    /// <summary>
    /// Stored as a date column, so only the calendar day is kept and any time of day set on the
    /// DateTime is not kept.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime StartDate { get; set; }

    /// <summary>
    /// Required makes the column NOT NULL, so an archive with no comment must be saved with an
    /// empty string rather than null.
    /// </summary>
    [Required]
    public string Comments { get; set; }

    /// <summary>
    /// TDFID and ArchiveGroupID are non-nullable keys behind TDF and ArchiveGroup below, so both
    /// parents must exist before the row is saved.
    /// </summary>
    public int TDFID { get; set; }

    public int ArchiveGroupID { get; set; }

    /// <summary>
    /// The six spare fields, three for students and three for teachers, are all NOT NULL and capped
    /// at 255 characters, so each needs at least an empty string before saving.
    /// </summary>
    [Required]
    [StringLength(255)]
    public string StudentSparefield1 { get; set; }

    [Required]
    [StringLength(255)]
    public string StudentSparefield2 { get; set; }

    [Required]
    [StringLength(255)]
    public string StudentSparefield3 { get; set; }

    [Required]
    [StringLength(255)]
    public string TeacherSparefield1 { get; set; }

    [Required]
    [StringLength(255)]
    public string TeacherSparefield2 { get; set; }

    [Required]
    [StringLength(255)]
    public string TeacherSparefield3 { get; set; }

    /// <summary>
    /// The LISS start and end dates are the only nullable dates on this class. Like StartDate, they
    /// keep the day only.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? LISSStartDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? LISSEndDate { get; set; }

    [ForeignKey("ArchiveGroupID")]
    [InverseProperty("Archive_TDs")]
    public virtual ArchiveGroup ArchiveGroup { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("Archive_TDs")]
    public virtual School School { get; set; }

    [ForeignKey("TDFID")]
    [InverseProperty("Archive_TDs")]
    public virtual TDFX TDF { get; set; }

    /// <summary>
    /// Paired with the Timetable property of TimetableInfo. This class holds no key column for that
    /// link.
    /// </summary>
    [InverseProperty("Timetable")]
    public virtual TimetableInfo TimetableInfo { get; set; }

    /// <summary>
    /// Each collection starts as an empty HashSet, so children can be added to a new archive before
    /// it is saved, and code can loop over a collection without a null check. Unless the collection
    /// was loaded, an empty set does not show that the database has no such rows.
    /// </summary>
    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Allocation> Archive_Allocations { get; set; } = new HashSet<Archive_Allocation>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_ClassGroup> Archive_ClassGroups { get; set; } = new HashSet<Archive_ClassGroup>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Class> Archive_Classes { get; set; } = new HashSet<Archive_Class>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Course> Archive_Courses { get; set; } = new HashSet<Archive_Course>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Day> Archive_Days { get; set; } = new HashSet<Archive_Day>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Faculty> Archive_Faculties { get; set; } = new HashSet<Archive_Faculty>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_FacultyGroup> Archive_FacultyGroups { get; set; } = new HashSet<Archive_FacultyGroup>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_MRCG> Archive_MRCGs { get; set; } = new HashSet<Archive_MRCG>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_MeetingAllocation> Archive_MeetingAllocations { get; set; } = new HashSet<Archive_MeetingAllocation>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Meeting> Archive_Meetings { get; set; } = new HashSet<Archive_Meeting>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Period> Archive_Periods { get; set; } = new HashSet<Archive_Period>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_RollClass> Archive_RollClasses { get; set; } = new HashSet<Archive_RollClass>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Room> Archive_Rooms { get; set; } = new HashSet<Archive_Room>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_StudentLesson> Archive_StudentLessons { get; set; } = new HashSet<Archive_StudentLesson>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Student> Archive_Students { get; set; } = new HashSet<Archive_Student>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Teacher> Archive_Teachers { get; set; } = new HashSet<Archive_Teacher>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Timeframe> Archive_Timeframes { get; set; } = new HashSet<Archive_Timeframe>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_TimetableEdit> Archive_TimetableEdits { get; set; } = new HashSet<Archive_TimetableEdit>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_Timetable> Archive_Timetables { get; set; } = new HashSet<Archive_Timetable>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_UnscheduledDuty> Archive_UnscheduledDuties { get; set; } = new HashSet<Archive_UnscheduledDuty>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_YardDuty> Archive_YardDuties { get; set; } = new HashSet<Archive_YardDuty>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_YardDutyArea> Archive_YardDutyAreas { get; set; } = new HashSet<Archive_YardDutyArea>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_YardDutySession> Archive_YardDutySessions { get; set; } = new HashSet<Archive_YardDutySession>();

    [InverseProperty("Archive_TD")]
    public virtual ICollection<Archive_YearLevel> Archive_YearLevels { get; set; } = new HashSet<Archive_YearLevel>();
}
