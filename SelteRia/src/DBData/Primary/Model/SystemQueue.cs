/*
 * Maps a queue row in the SIF schema that belongs to one ConsumerSession and owns the connection
 * and message rows filed under it. Connections and messages refer back to it by its long ID, not
 * by the QueueID string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemQueue", Schema = "SIF")]
public class SystemQueue
{
    public SystemQueue()
    {
        // Both child collections start empty so a new queue can take connections and messages
        // before it is saved.
        SystemQueueConnections = new HashSet<SystemQueueConnection>();
        SystemQueueMessages = new HashSet<SystemQueueMessage>();
    }

    [Key]
    public long ID { get; set; }

    [Required]
    [StringLength(200)]
    public string QueueID { get; set; } = null!;

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = null!;

    public long SessionID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime AccessedOn { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    /// <summary>
    /// SessionID is a non-nullable long, so every queue must point at an existing session.
    /// </summary>
    [ForeignKey("SessionID")]
    [InverseProperty("SystemQueues")]
    public virtual ConsumerSession Session { get; set; } = null!;

    [InverseProperty("Queue")]
    public virtual ICollection<SystemQueueConnection> SystemQueueConnections { get; set; }

    [InverseProperty("Queue")]
    public virtual ICollection<SystemQueueMessage> SystemQueueMessages { get; set; }
}
