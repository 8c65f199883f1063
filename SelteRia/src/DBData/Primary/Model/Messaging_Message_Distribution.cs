/*
 * Keyed by MessageId plus Type, so a message carries at most one row per Type value. Custom is
 * optional, and Sent is a nullable datetime that stays null until a caller sets it.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Message_Distribution")]
    public class Messaging_Message_Distribution
    {
        [Key]
        public Guid MessageId { get; set; }
        [Key]
        public int Type { get; set; }
        public int? Custom { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? Sent { get; set; }

        [ForeignKey("MessageId")]
        [InverseProperty("Messaging_Message_Distributions")]
        public virtual Messaging_Message Message { get; set; } = null!;
    }
}
