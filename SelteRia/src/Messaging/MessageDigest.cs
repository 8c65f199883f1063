/*
 * Holds a short summary of one message for one user, with send time and read flag.
 */
namespace SelteRia.Messaging {
	public class MessageDigest {
		public Guid? Id { get; set; }
		public int UserID { get; set; }
		public string Message { get; set; }
		public DateTime Sent { get; set; }
		public bool Read { get; set; }
	}
}
