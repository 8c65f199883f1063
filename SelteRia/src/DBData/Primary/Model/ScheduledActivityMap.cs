/*
 * Maps the SIF ScheduledActivityMap table, pairing a local GUID reference, the key, with a remote
 * GUID reference.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("ScheduledActivityMap", Schema = "SIF")]
public partial class ScheduledActivityMap
{
    [Key]
    public Guid LocalRefId { get; set; }

    public Guid RemoteRefId { get; set; }
}
