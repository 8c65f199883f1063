/*
 * Carries one attachment's title, MIME type, bytes and embedded flag, either new with a fresh ID
 * or copied from a stored attachment row; Id is not a data member, so it is not serialized.
 */
using System.Runtime.Serialization;

namespace SelteRia.Messaging {
	[DataContract]
	public class MessageAttachment {
		public Guid Id { get; set; }
		[DataMember]
		public string Mime { get; set; }
		[DataMember]
		public string Title { get; set; }
		[DataMember]
		public byte[]? Content { get; set; }
		[DataMember]
		public bool? Embedded { get; set; }

		public MessageAttachment() {
			Id = Guid.NewGuid();
		}

		public MessageAttachment(DBData.Primary.Model.Messaging_Attachment attachment) {
			if (attachment != null) {
				Id = attachment.Id;
				Mime = attachment.Mime;
				Title = attachment.Title;
				Content = attachment.Content;
				Embedded = attachment.Embedded;
			}
		}
	}
}
