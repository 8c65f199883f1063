/*
 * Maps a row of the ST_TeacherFaculty table for EF Core. Each row pairs one ST_Teacher with one
 * ST_Faculty inside one ST_File and gives that pairing a MinimumLoad and a MaximumLoad. Each
 * foreign-key integer is matched by a virtual navigation. Every [InverseProperty] names the
 * collection on the other entity, so EF Core binds the three User links to the right lists on User
 * instead of guessing which one belongs where.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("ST_TeacherFaculty")]
[Index("ST_FileID", Name = "IX_ST_TeacherFaculty_File")]
[Index("ST_FileID", "ST_TeacherID", "ST_FacultyID", Name = "IX_ST_TeacherFaculty_FileTeacherFaculty", IsUnique = true)]
public class ST_TeacherFaculty
{
    [Key]
    public int ID { get; set; }

    public int ST_FileID { get; set; }

    public int ST_TeacherID { get; set; }

    public int ST_FacultyID { get; set; }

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

    [ForeignKey("CreatedBy")]
    [InverseProperty("ST_TeacherFacultyCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [ForeignKey("EditedBy")]
    [InverseProperty("ST_TeacherFacultyEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [ForeignKey("RecycledBy")]
    [InverseProperty("ST_TeacherFacultyRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("ST_FacultyID")]
    [InverseProperty("ST_TeacherFaculties")]
    public virtual ST_Faculty ST_Faculty { get; set; } = null!;

    [ForeignKey("ST_FileID")]
    [InverseProperty("ST_TeacherFaculties")]
    public virtual ST_File ST_File { get; set; } = null!;

    [ForeignKey("ST_TeacherID")]
    [InverseProperty("ST_TeacherFaculties")]
    public virtual ST_Teacher ST_Teacher { get; set; } = null!;
}
