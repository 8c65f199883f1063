/*
 * Holds sending state for one recipient and Type, keyed by RecipientId plus Type. SendTries, Sent
 * and Removed are only stored here, never updated by this class, and Sent stays null until a
 * caller sets it.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Recipient_Distribution")]
    public class Messaging_Recipient_Distribution
    {
        [Key]
        public Guid RecipientId { get; set; }
        [Key]
        public int Type { get; set; }
        public int SendTries { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? Sent { get; set; }
        public bool Removed { get; set; }

        [ForeignKey("RecipientId")]
        [InverseProperty("Messaging_Recipient_Distributions")]
        public virtual Messaging_Recipient Recipient { get; set; } = null!;
    }
}
