/*
 * Join row between a SystemLog entry and a SystemLog_Student snapshot, keyed by the two long IDs.
 * Each navigation names the SystemLog_StudentLinks collection on the other side, so one entry can
 * list many student snapshots.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemLog_StudentLink")]
public class SystemLog_StudentLink
{
    [Key]
    public long SystemLogID { get; set; }

    [Key]
    public long StudentLogID { get; set; }

    [ForeignKey("StudentLogID")]
    [InverseProperty("SystemLog_StudentLinks")]
    public virtual SystemLog_Student StudentLog { get; set; } = null!;

    [ForeignKey("SystemLogID")]
    [InverseProperty("SystemLog_StudentLinks")]
    public virtual SystemLog SystemLog { get; set; } = null!;
}
