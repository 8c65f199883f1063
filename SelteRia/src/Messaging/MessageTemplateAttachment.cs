/*
 * Holds an email template attachment's ID, owning template ID, file name, MIME type and raw bytes
 * as a data contract, and can be filled from a primary database row.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Messaging
{
    [DataContract]
    public class MessageTemplateAttachment
    {
        [DataMember]
        public Int32 ID { get; protected internal set; }
        [DataMember]
        public int MessageTemplateID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Mime { get; set; }
        [DataMember]
        public byte[] Data { get; set; }

        public MessageTemplateAttachment() { }

        /// <summary>
        /// Maps each column of the row one to one; Data refers to the row's own byte array.
        /// </summary>
        internal MessageTemplateAttachment(DBData.Primary.Model.EmailTemplateAttachment attachment)
        {
            ID = attachment.Id;
            MessageTemplateID = attachment.EmailTemplateId;
            Name = attachment.Name;
            Mime = attachment.Mime;
            Data = attachment.Data;
        }
    }
}
