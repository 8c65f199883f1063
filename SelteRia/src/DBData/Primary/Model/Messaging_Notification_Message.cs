/*
 * Join row between a notification and a message. NotificationId and MessageId together form the
 * key, so each pair is stored only once, and each side is reached through the navigation bound to
 * its id.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Notification_Message")]
    public class Messaging_Notification_Message
    {
        [Key]
        public Guid NotificationId { get; set; }
        [Key]
        public Guid MessageId { get; set; }

        [ForeignKey("MessageId")]
        [InverseProperty("Messaging_Notification_Messages")]
        public virtual Messaging_Message Message { get; set; } = null!;
        [ForeignKey("NotificationId")]
        [InverseProperty("Messaging_Notification_Messages")]
        public virtual Messaging_Notification Notification { get; set; } = null!;
    }
}
