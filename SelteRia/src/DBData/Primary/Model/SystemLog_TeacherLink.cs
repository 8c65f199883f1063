/*
 * Join row giving the many-to-many link between a SystemLog entry and a SystemLog_Teacher row;
 * both ID columns carry [Key], so the pair, not either ID alone, identifies a link.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemLog_TeacherLink")]
public class SystemLog_TeacherLink
{
    [Key]
    public long SystemLogID { get; set; }

    [Key]
    public long TeacherLogID { get; set; }

    [ForeignKey("SystemLogID")]
    [InverseProperty("SystemLog_TeacherLinks")]
    public virtual SystemLog SystemLog { get; set; } = null!;

    [ForeignKey("TeacherLogID")]
    [InverseProperty("SystemLog_TeacherLinks")]
    public virtual SystemLog_Teacher TeacherLog { get; set; } = null!;
}
