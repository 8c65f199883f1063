/*
 * Holds the minimum and maximum load for a timetable teacher within a timetable faculty in one
 * file, as a row of TT_TeacherFaculty with created, edited and recycled audit links to User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("TT_TeacherFaculty")]
[Index("TT_FileID", Name = "IX_TT_TeacherFaculty_File")]
[Index("TT_FileID", "TT_TeacherID", "TT_FacultyID", Name = "IX_TT_TeacherFaculty_FileTeacherFaculty", IsUnique = true)]
public class TT_TeacherFaculty
{
    [Key]
    public long ID { get; set; }

    public int TT_FileID { get; set; }

    public long TT_TeacherID { get; set; }

    public long TT_FacultyID { get; set; }

    /// <summary>
    /// Both loads are stored as decimal(18, 2), keeping two places after the point, so a value such
    /// as 1.255 cannot be held exactly; nothing in this class checks that MinimumLoad is at most
    /// MaximumLoad.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal MinimumLoad { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal MaximumLoad { get; set; }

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
    /// CreatedBy and EditedBy are non-nullable ints, so these User relationships are required and
    /// saving fails if either ID matches no user.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("TT_TeacherFacultyCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("TT_TeacherFacultyEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_TeacherFacultyRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TT_FacultyID")]
    [InverseProperty("TT_TeacherFaculties")]
    public virtual TT_Faculty TT_Faculty { get; set; } = null!;

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_TeacherFaculties")]
    public virtual TT_File TT_File { get; set; } = null!;

    [ForeignKey("TT_TeacherID")]
    [InverseProperty("TT_TeacherFaculties")]
    public virtual TT_Teacher TT_Teacher { get; set; } = null!;
}
