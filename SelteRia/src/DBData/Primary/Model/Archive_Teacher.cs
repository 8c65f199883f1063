/*
 * Maps the Archive_Teachers table, where each row ties one live Teacher row to one Archive_TD.
 * Archived timetable entries, yard duties, unscheduled duties and unavailability records point
 * back to it through a property named Teacher. In those classes, Teacher means this archived row,
 * not the live Teacher entity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Both indexes are non-unique. They speed up finding a teacher's rows within an archive and every
/// archived copy of one live teacher.
/// </summary>
[Index("Archive_TDID", Name = "IX_Archive_Teachers_Archive_TDID")]
[Index("TeacherID", Name = "IX_Archive_Teachers_TeacherID")]
public class Archive_Teacher
{
    [Key]
    public int ID { get; set; }

    public int Archive_TDID { get; set; }

    /// <summary>
    /// This TeacherID holds the key of the live Teacher row. The TeacherID columns of the other
    /// archived classes hold the ID of an Archive_Teacher instead.
    /// </summary>
    public int TeacherID { get; set; }

    public Guid? TeacherKey { get; set; }

    [ForeignKey("Archive_TDID")]
    [InverseProperty("Archive_Teachers")]
    public virtual Archive_TD Archive_TD { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("Archive_Teachers")]
    public virtual Teacher Teacher { get; set; }

    /// <summary>
    /// Empty sets from the start let new archived children be attached before saving.
    /// </summary>
    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_Course> Archive_Courses { get; set; } = new HashSet<Archive_Course>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_FacultyTeacher> Archive_FacultyTeachers { get; set; } = new HashSet<Archive_FacultyTeacher>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_MeetingTeacher> Archive_MeetingTeachers { get; set; } = new HashSet<Archive_MeetingTeacher>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_TeacherUnavailable> Archive_TeacherUnavailables { get; set; } = new HashSet<Archive_TeacherUnavailable>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_TeacherYardDutyUnavailable> Archive_TeacherYardDutyUnavailables { get; set; } = new HashSet<Archive_TeacherYardDutyUnavailable>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_Timetable> Archive_Timetables { get; set; } = new HashSet<Archive_Timetable>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_UnscheduledDuty> Archive_UnscheduledDuties { get; set; } = new HashSet<Archive_UnscheduledDuty>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_YardDuty> Archive_YardDuties { get; set; } = new HashSet<Archive_YardDuty>();

    [InverseProperty("Teacher")]
    public virtual ICollection<Archive_YardDutyAreaUnavailable> Archive_YardDutyAreaUnavailables { get; set; } = new HashSet<Archive_YardDutyAreaUnavailable>();
}
