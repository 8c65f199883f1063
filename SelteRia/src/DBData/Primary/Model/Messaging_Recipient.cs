/*
 * One recipient of a message, with its own Guid key and a MessageId foreign key, so a message can
 * have many recipients. Type, RecipientID and an optional CustomTarget of up to 400 characters
 * describe the target. Attachment and distribution rows can belong to this recipient alone.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Recipient")]
    public class Messaging_Recipient
    {
        /// <summary>
        /// Both child collections start empty, so a recipient built in memory can take children
        /// before it is saved.
        /// </summary>
        public Messaging_Recipient()
        {
            Messaging_Recipient_Attachments = new HashSet<Messaging_Recipient_Attachment>();
            Messaging_Recipient_Distributions = new HashSet<Messaging_Recipient_Distribution>();
        }
        [Key]
        public Guid Id { get; set; }
        public Guid MessageId { get; set; }
        public int Type { get; set; }
        public int RecipientID { get; set; }
        [StringLength(400)]
        public string? CustomTarget { get; set; }

        [ForeignKey("MessageId")]
        [InverseProperty("Messaging_Recipients")]
        public virtual Messaging_Message Message { get; set; } = null!;
        [InverseProperty("Recipient")]
        public virtual ICollection<Messaging_Recipient_Attachment> Messaging_Recipient_Attachments { get; set; }
        [InverseProperty("Recipient")]
        public virtual ICollection<Messaging_Recipient_Distribution> Messaging_Recipient_Distributions { get; set; }
    }
}
