/*
 * Data-contract shapes that summarise a message: its header fields and counts, its attachments as
 * id and title pairs, and a separate per-recipient record holding an address and a completion
 * time. A data-contract serializer writes only the properties marked DataMember, and these types
 * hold no logic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Messaging
{
     [DataContract]
     public class MessagingDigest
     {
          [DataMember]
          public Guid Id { get; set; }
          [DataMember]
          public string Sender { get; set; }
          [DataMember]
          public string Subject { get; set; }
          [DataMember]
          public string Body { get; set; }
          /// <summary>
          /// AttachmentCount is set on its own and is not computed from Attachments.
          /// </summary>
          [DataMember]
          public int AttachmentCount { get; set; }
          [DataMember]
          public IEnumerable<MessagingDigestAttachment> Attachments { get; set; }
          [DataMember]
          public int RecipientCount { get; set; }
          [DataMember]
          public DateTime Created { get; set; }
          /// <summary>
          /// Nullable, so a digest may carry no completion time.
          /// </summary>
          [DataMember]
          public DateTime? Completed { get; set; }
     }

     [DataContract]
     public class MessagingDigestRecipient
     {
          [DataMember]
          public Guid Id { get; set; }
          [DataMember]
          public string Address { get; set; }
          [DataMember]
          public DateTime? Completed { get; set; }
     }

     [DataContract]
     public class MessagingDigestAttachment
     {
          [DataMember]
          public Guid Id { get; set; }
          [DataMember]
          public string Title { get; set; }
     }
}
