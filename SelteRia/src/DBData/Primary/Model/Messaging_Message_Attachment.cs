/*
 * Join row that links one message to one attachment. MessageId and AttachmentId together form the
 * key, so an attachment appears at most once per message but can be shared by several messages.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Message_Attachment")]
    public class Messaging_Message_Attachment
    {
        [Key]
        public Guid MessageId { get; set; }
        [Key]
        public Guid AttachmentId { get; set; }

        [ForeignKey("AttachmentId")]
        [InverseProperty("Messaging_Message_Attachments")]
        public virtual Messaging_Attachment Attachment { get; set; } = null!;
        [ForeignKey("MessageId")]
        [InverseProperty("Messaging_Message_Attachments")]
        public virtual Messaging_Message Message { get; set; } = null!;
    }
}
