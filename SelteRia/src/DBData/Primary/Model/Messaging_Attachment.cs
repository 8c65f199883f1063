/*
 * Holds one stored file, keyed by Guid, with a Title, an optional Mime type and the raw Content
 * bytes. Two join tables can link the same attachment row to whole messages and to single
 * recipients, and the collections below reach both.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_Attachment")]
    public class Messaging_Attachment
    {
        /// <summary>
        /// Both link collections start empty, so callers can add links to a new attachment before
        /// it is saved.
        /// </summary>
        public Messaging_Attachment()
        {
            Messaging_Message_Attachments = new HashSet<Messaging_Message_Attachment>();
            Messaging_Recipient_Attachments = new HashSet<Messaging_Recipient_Attachment>();
        }

        [Key]
        public Guid Id { get; set; }
        [Required]
        [StringLength(200)]
        public string Title { get; set; } = null!;
        [StringLength(200)]
        public string? Mime { get; set; }
        [Required]
        public byte[] Content { get; set; } = null!;
        public bool? Embedded { get; set; }

        [InverseProperty("Attachment")]
        public virtual ICollection<Messaging_Message_Attachment> Messaging_Message_Attachments { get; set; }
        [InverseProperty("Attachment")]
        public virtual ICollection<Messaging_Recipient_Attachment> Messaging_Recipient_Attachments { get; set; }
    }
}
