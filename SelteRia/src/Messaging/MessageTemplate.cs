/*
 * Represents a reusable email template with its attachments and audit fields, built from a stored
 * template row and its attachment rows; ID and audit setters are protected internal, so outside
 * code can read but not set them.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Messaging {
	[DataContract]
	public class MessageTemplate {
		[DataMember]
		public int ID { get; protected internal set; }
		[DataMember]
		public int ClientSystemID { get; set; }
		[DataMember]
		public int? SchoolID { get; set; }
		
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Subject { get; set; }
		[DataMember]
		public string Body { get; set; }
		[DataMember]
		public List <MessageTemplateAttachment> Attachments { get; set; }
		[DataMember]
		public int CreatedBy { get; protected internal set; }
		[DataMember]
		public DateTime CreatedOn { get; protected internal set; }
		[DataMember]
		public int EditedBy { get; protected internal set; }
		[DataMember]
		public DateTime EditedOn { get; protected internal set; }
		[DataMember]
		public int? RecycledBy { get; protected internal set; }
		[DataMember]
		public DateTime? RecycledOn { get; protected internal set; }

		public MessageTemplate() {
			// Starts with an empty list, which the row constructor relies on by chaining to this
			// one before adding attachments.
			Attachments = new List<MessageTemplateAttachment>();
		}

		internal MessageTemplate(EmailTemplate emailTemplate, IEnumerable<EmailTemplateAttachment> attachments) : this() {
			ID = emailTemplate.Id;
			ClientSystemID = emailTemplate.ClientSystemID;
			SchoolID = emailTemplate.SchoolId;

			Name = emailTemplate.Name;
			Subject = emailTemplate.Subject;
			Body = emailTemplate.Body;
			CreatedBy = emailTemplate.CreatedBy;
			// SpecifyKind marks stored times as UTC without shifting the value; a null RecycledOn
			// stays null.
			CreatedOn = DateTime.SpecifyKind(emailTemplate.CreatedOn, DateTimeKind.Utc);
			EditedBy = emailTemplate.EditedBy;
			EditedOn = DateTime.SpecifyKind(emailTemplate.EditedOn, DateTimeKind.Utc);
			RecycledBy = emailTemplate.RecycledBy;
			RecycledOn = emailTemplate.RecycledOn.HasValue ? DateTime.SpecifyKind(emailTemplate.RecycledOn.Value, DateTimeKind.Utc) : null;

			foreach (var item in attachments) {
				Attachments.Add(new MessageTemplateAttachment(item));
			}
		}
	}
}
