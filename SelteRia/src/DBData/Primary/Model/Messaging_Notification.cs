/*
 * Groups messages under a notification with an optional title, keyed by Guid. The link runs
 * through Messaging_Notification_Message join rows, so one message may belong to several
 * notifications and one notification may hold several messages.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Notification")]
    public class Messaging_Notification
    {
        /// <summary>
        /// The join collection starts empty for new notifications.
        /// </summary>
        public Messaging_Notification()
        {
            Messaging_Notification_Messages = new HashSet<Messaging_Notification_Message>();
        }
        [Key]
        public Guid Id { get; set; }
        [StringLength(200)]
        public string? Title { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }

        [InverseProperty("Notification")]
        public virtual ICollection<Messaging_Notification_Message> Messaging_Notification_Messages { get; set; }
    }
}
