/*
 * Ties a timetable class to the timetable teacher, if any, who takes it as an unscheduled duty;
 * TT_TeacherID is nullable so a duty may exist with no teacher assigned, while TT_ClassID is
 * always required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("TT_TeacherUnscheduledDuty")]
public class TT_TeacherUnscheduledDuty
{
    [Key]
    public long ID { get; set; }

    public long? TT_TeacherID { get; set; }

    public long TT_ClassID { get; set; }

    [ForeignKey("TT_ClassID")]
    [InverseProperty("TT_TeacherUnscheduledDuties")]
    public virtual TT_Class TT_Class { get; set; } = null!;

    [ForeignKey("TT_TeacherID")]
    [InverseProperty("TT_TeacherUnscheduledDuties")]
    public virtual TT_Teacher? TT_Teacher { get; set; }
}
