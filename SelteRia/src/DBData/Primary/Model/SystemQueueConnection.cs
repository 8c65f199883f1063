/*
 * Maps a connection row in the SIF schema that ties one ConnectionID string to a queue and to one
 * message, with ReachedEnd as a flag on the row. Both foreign keys are non-nullable, so a
 * connection always points at a message as well as a queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemQueueConnection", Schema = "SIF")]
[Index("ConnectionID", Name = "IX_SystemQueueConnection_ConnectionID", IsUnique = true)]
public class SystemQueueConnection
{
    [Key]
    public long ID { get; set; }

    public long QueueID { get; set; }

    [Required]
    [StringLength(200)]
    public string ConnectionID { get; set; } = null!;

    public long MessageID { get; set; }

    public bool ReachedEnd { get; set; }

    [ForeignKey("MessageID")]
    [InverseProperty("SystemQueueConnections")]
    public virtual SystemQueueMessage Message { get; set; } = null!;

    [ForeignKey("QueueID")]
    [InverseProperty("SystemQueueConnections")]
    public virtual SystemQueue Queue { get; set; } = null!;
}
