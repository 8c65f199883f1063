/*
 * Maps one archived teacher and period pair with a reason text and an Unavailable flag. TeacherID
 * refers to an Archive_Teacher row and PeriodID to an Archive_Period row, and both are marked as
 * key columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

public class Archive_TeacherUnavailable
{
    [Key]
    public int TeacherID { get; set; }

    [Key]
    public int PeriodID { get; set; }

    [Required]
    [StringLength(255)]
    public string Reason { get; set; }

    public bool Unavailable { get; set; }

    [ForeignKey("PeriodID")]
    [InverseProperty("Archive_TeacherUnavailables")]
    public virtual Archive_Period Period { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("Archive_TeacherUnavailables")]
    public virtual Archive_Teacher Teacher { get; set; }
}
