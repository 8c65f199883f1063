/*
 * Holds a message, keyed by Guid, with its sender, school, client system, title and body. Four
 * collections hang off it: its attachments, its distributions, the notifications that include it
 * and its recipients. Each child row points back through a MessageId foreign key with a navigation
 * named Message.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Message")]
    public class Messaging_Message
    {
        /// <summary>
        /// All four child collections start empty, so a new message can be built up with its
        /// children and saved in one go.
        /// </summary>
        public Messaging_Message()
        {
            Messaging_Message_Attachments = new HashSet<Messaging_Message_Attachment>();
            Messaging_Message_Distributions = new HashSet<Messaging_Message_Distribution>();
            Messaging_Notification_Messages = new HashSet<Messaging_Notification_Message>();
            Messaging_Recipients = new HashSet<Messaging_Recipient>();
        }
        [Key]
        public Guid Id { get; set; }
        /// <summary>
        /// SchoolID, ClientSystemID and Sender are plain ints with no navigation declared here, so
        /// this class never loads the related rows.
        /// </summary>
        public int SchoolID { get; set; }
        public int ClientSystemID { get; set; }
        public int Sender { get; set; }
        [Required]
        [StringLength(400)]
        public string Title { get; set; } = null!;
        [Required]
        public string Content { get; set; } = null!;
        [Column(TypeName = "datetime")]
        public DateTime CreateOn { get; set; }

        [InverseProperty("Message")]
        public virtual ICollection<Messaging_Message_Attachment> Messaging_Message_Attachments { get; set; }
        [InverseProperty("Message")]
        public virtual ICollection<Messaging_Message_Distribution> Messaging_Message_Distributions { get; set; }
        [InverseProperty("Message")]
        public virtual ICollection<Messaging_Notification_Message> Messaging_Notification_Messages { get; set; }
        [InverseProperty("Message")]
        public virtual ICollection<Messaging_Recipient> Messaging_Recipients { get; set; }
    }
}
