/*
 * Links a timetable subject to a timetable faculty inside one file as a row of TT_SubjectFaculty.
 * It carries the same created, edited and recycled audit links to User as the other timetable
 * entities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("TT_SubjectFaculty")]
[Index("TT_FileID", Name = "IX_TT_SubjectFaculty_File")]
[Index("TT_FileID", "TT_SubjectID", "TT_FacultyID", Name = "IX_TT_SubjectFaculty_FileSubjectFaculty", IsUnique = true)]
public class TT_SubjectFaculty
{
    [Key]
    public long ID { get; set; }

    public int TT_FileID { get; set; }

    public long TT_SubjectID { get; set; }

    public long TT_FacultyID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    /// <summary>
    /// RecycledOn and RecycledBy are both nullable and RecycledByNavigation is optional to match;
    /// nothing in this class requires the two to be set together.
    /// </summary>
    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("TT_SubjectFacultyCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("TT_SubjectFacultyEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_SubjectFacultyRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TT_FacultyID")]
    [InverseProperty("TT_SubjectFaculties")]
    public virtual TT_Faculty TT_Faculty { get; set; } = null!;

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_SubjectFaculties")]
    public virtual TT_File TT_File { get; set; } = null!;

    [ForeignKey("TT_SubjectID")]
    [InverseProperty("TT_SubjectFaculties")]
    public virtual TT_Subject TT_Subject { get; set; } = null!;
}
