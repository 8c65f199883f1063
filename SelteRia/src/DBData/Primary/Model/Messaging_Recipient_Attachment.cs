/*
 * Join row that gives a single recipient an attachment. RecipientId and AttachmentId form the key,
 * so an attachment links at most once per recipient, while one attachment row can serve many
 * recipients and messages.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Recipient_Attachment")]
    public class Messaging_Recipient_Attachment
    {
        [Key]
        public Guid RecipientId { get; set; }
        [Key]
        public Guid AttachmentId { get; set; }

        [ForeignKey("AttachmentId")]
        [InverseProperty("Messaging_Recipient_Attachments")]
        public virtual Messaging_Attachment Attachment { get; set; } = null!;
        [ForeignKey("RecipientId")]
        [InverseProperty("Messaging_Recipient_Attachments")]
        public virtual Messaging_Recipient Recipient { get; set; } = null!;
    }
}
