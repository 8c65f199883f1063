/*
 * Records one period in which a timetable teacher is unavailable, with a required reason, as a row
 * of TT_TeacherUnavailable. Unlike most timetable entities it keeps only recycle fields, with no
 * created or edited audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("TT_TeacherUnavailable")]
[Index("RecycledBy", Name = "IX_TT_TeacherUnavailable_RecycledBy")]
public class TT_TeacherUnavailable
{
    [Key]
    public long ID { get; set; }

    public int TT_FileID { get; set; }

    public long TT_PeriodID { get; set; }

    public long TT_TeacherID { get; set; }

    /// <summary>
    /// Required and limited to 200 characters, which also sets the column's maximum length.
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Reason { get; set; } = null!;

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("TT_TeacherUnavailables")]
    public virtual User? RecycledByNavigation { get; set; }

    [ForeignKey("TT_FileID")]
    [InverseProperty("TT_TeacherUnavailables")]
    public virtual TT_File TT_File { get; set; } = null!;

    [ForeignKey("TT_PeriodID")]
    [InverseProperty("TT_TeacherUnavailables")]
    public virtual TT_Period TT_Period { get; set; } = null!;

    [ForeignKey("TT_TeacherID")]
    [InverseProperty("TT_TeacherUnavailables")]
    public virtual TT_Teacher TT_Teacher { get; set; } = null!;
}
