/*
 * Data contract shapes for a summary of a sent message, its attachments and its recipients; only
 * members marked DataMember take part in serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Messaging
{
    [DataContract]
    public class MessagingDigest
    {
        [DataMember]
        public System.Guid Id { get; set; }
        [DataMember]
        public string Sender { get; set; }
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public string Body { get; set; }
        /// <summary>
        /// Set separately from Attachments, and nothing here keeps the two in step.
        /// </summary>
        [DataMember]
        public int AttachmentCount { get; set; }
        [DataMember]
        public IEnumerable<MessagingDigestAttachment> Attachments { get; set; }
        [DataMember]
        public int RecipientCount { get; set; }
        [DataMember]
        public System.DateTime Created { get; set; }
        /// <summary>
        /// Nullable, so a digest can be serialized with no completion time.
        /// </summary>
        [DataMember]
        public System.DateTime? Completed { get; set; }
    }

    [DataContract]
    public class MessagingDigestAttachment
    {
        [DataMember]
        public System.Guid Id { get; set; }
        [DataMember]
        public string Title { get; set; }
    }

    [DataContract]
    public class MessagingDigestRecipient
    {
        /// <summary>
        /// Recipients are a separate shape; MessagingDigest carries only their count.
        /// </summary>
        [DataMember]
        public System.Guid Id { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public System.DateTime? Completed { get; set; }
    }
}
