/*
 * Join row between a SystemLog entry and a SystemLog_Subject snapshot, keyed by both long IDs. The
 * navigations name each side's SystemLog_SubjectLinks collection, so an entry can list several
 * subject snapshots and a snapshot can belong to several entries.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemLog_SubjectLink")]
public class SystemLog_SubjectLink
{
    [Key]
    public long SystemLogID { get; set; }

    [Key]
    public long SubjectLogID { get; set; }

    [ForeignKey("SubjectLogID")]
    [InverseProperty("SystemLog_SubjectLinks")]
    public virtual SystemLog_Subject SubjectLog { get; set; } = null!;

    [ForeignKey("SystemLogID")]
    [InverseProperty("SystemLog_SubjectLinks")]
    public virtual SystemLog SystemLog { get; set; } = null!;
}
