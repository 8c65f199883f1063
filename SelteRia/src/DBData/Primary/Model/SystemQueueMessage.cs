/*
 * Maps a message row in the SIF schema holding a stored response for one request: its HTTP status
 * code, response body and body type, with optional paging figures and a Transmitted flag. Each
 * message belongs to one queue by the queue's long ID, and connection rows can point at it through
 * MessageID.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemQueueMessage", Schema = "SIF")]
public class SystemQueueMessage
{
    public SystemQueueMessage()
    {
        SystemQueueConnections = new HashSet<SystemQueueConnection>();
    }

    [Key]
    public long ID { get; set; }

    public long QueueID { get; set; }

    [Required]
    [StringLength(200)]
    public string RequestId { get; set; } = null!;

    public int RequestType { get; set; }

    public int HttpStatusCode { get; set; }

    /// <summary>
    /// No StringLength here, so this class sets no length limit on the body, unlike the
    /// 500-character type column below.
    /// </summary>
    [Required]
    public string ResponseData { get; set; } = null!;

    [Required]
    [StringLength(500)]
    public string ResponseDataType { get; set; } = null!;

    public int? PageIndex { get; set; }

    public int? PageSize { get; set; }

    public int? LastPageIndex { get; set; }

    public long? RecordCount { get; set; }

    public bool Transmitted { get; set; }

    [ForeignKey("QueueID")]
    [InverseProperty("SystemQueueMessages")]
    public virtual SystemQueue Queue { get; set; } = null!;

    [InverseProperty("Message")]
    public virtual ICollection<SystemQueueConnection> SystemQueueConnections { get; set; }
}
