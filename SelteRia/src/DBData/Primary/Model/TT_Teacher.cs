/*
 * Represents a teacher included in one timetable file, stored in TT_Teacher with references to the
 * base Teacher record and to the file. Six collections hang off it: TT_CourseTeachers,
 * TT_MeetingTeachers, TT_Settings_Teachers, TT_TeacherFaculties, TT_TeacherUnavailables and
 * TT_TeacherUnscheduledDuties. Each child entity links back through its own TT_Teacher navigation,
 * which InverseProperty names on both sides.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("TT_Teacher")]
[Index("TT_FileID", Name = "IX_TT_Teacher_File")]
[Index("TT_FileID", "TeacherID", Name = "IX_TT_Teacher_FileTeacher", IsUnique = true)]
public class TT_Teacher
{
    /// <summary>
    /// Every collection is created empty here so a new entity can collect children before saving;
    /// for an entity read from the database EF Core fills them only when they are loaded.
    /// </summary>
    public TT_Teacher()
    {
        TT_CourseTeachers = new HashSet<TT_CourseTeacher>();
        TT_MeetingTeachers = new HashSet<TT_MeetingTeacher>();
        TT_Settings_Teachers = new HashSet<TT_Settings_Teacher>();
        TT_TeacherFaculties = new HashSet<TT_TeacherFaculty>();
        TT_TeacherUnavailables = new HashSet<TT_TeacherUnavailable>();
        TT_TeacherUnscheduledDuties = new HashSet<TT_TeacherUnscheduledDuty>();
    }

    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Order is a plain int with no index or uniqueness declared, so two teachers in the same file
    /// may share a value.
    /// </summary>
    public int Order { get; set; }

    public int TT_FileID { get; set; }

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
    /// CreatedBy and EditedBy are non-nullable, so these relationships to User are required and
    /// each row must reference an existing user, while RecycledBy stays optional.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("TT_TeacherCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("TT_TeacherEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_TeacherRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_Teachers")]
    public virtual TT_File TT_File { get; set; } = null!;

    [ForeignKey("TeacherID")]
    [InverseProperty("TT_Teachers")]
    public virtual Teacher Teacher { get; set; } = null!;

    [InverseProperty("TT_Teacher")]
    public virtual ICollection<TT_CourseTeacher> TT_CourseTeachers { get; set; }

    [InverseProperty("TT_Teacher")]
    public virtual ICollection<TT_MeetingTeacher> TT_MeetingTeachers { get; set; }

    [InverseProperty("TT_Teacher")]
    public virtual ICollection<TT_Settings_Teacher> TT_Settings_Teachers { get; set; }

    [InverseProperty("TT_Teacher")]
    public virtual ICollection<TT_TeacherFaculty> TT_TeacherFaculties { get; set; }

    [InverseProperty("TT_Teacher")]
    public virtual ICollection<TT_TeacherUnavailable> TT_TeacherUnavailables { get; set; }

    [InverseProperty("TT_Teacher")]
    public virtual ICollection<TT_TeacherUnscheduledDuty> TT_TeacherUnscheduledDuties { get; set; }
}
