/*
 * Carries the school, client system and sender of a message as a serializable data contract.
 */
using System.Runtime.Serialization;

namespace SelteRia.Messaging {
	[DataContract]
	public class MessageMetadata {
		[DataMember]
		public int SchoolID { get; set; }
		[DataMember]
		public int ClientSystemID { get; set; }
		[DataMember]
		public int Sender { get; set; }
	}
}
