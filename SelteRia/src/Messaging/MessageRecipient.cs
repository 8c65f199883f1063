/*
 * Represents one recipient of a message and tracks delivery per distribution type. The database
 * constructor loads the recipient's distribution rows into a private list. SetTried, SetFailed and
 * SetSent find or add the entry for a type, update its try count or sent time, and upsert it at
 * once through the nested class's Store, keyed by this recipient's Id. IsSent reads the same list,
 * so it sees changes made through those methods.
 */
using System.Runtime.Serialization;

namespace SelteRia.Messaging {
	[DataContract]
	public class MessageRecipient {
		/// <summary>
		/// Not a data member; Message.Store replaces an empty value with a new ID.
		/// </summary>
		public Guid Id { get; set; }
		[DataMember]
		public Types.RecipientType RecipientType { get; set; }
		[DataMember]
		public int RecipientID { get; set; }
		[DataMember]
		public string CustomTarget { get; set; }
		[DataMember]
		public List<MessageAttachment> Attachments { get; set; }
		/// <summary>
		/// Only the database constructor fills this list, so the methods that use it expect an
		/// instance loaded from a stored recipient.
		/// </summary>
		private List<MessageRecipientDirstibution> Distribution { get; set; }

		public MessageRecipient() {
			Id = Guid.NewGuid();
		}

		public MessageRecipient(DBData.Primary.Model.Messaging_Recipient recipient) {
			if (recipient != null) {
				Id = recipient.Id;
				RecipientType = (Types.RecipientType)recipient.Type;
				RecipientID = recipient.RecipientID;
				CustomTarget = recipient.CustomTarget;
				Distribution = recipient.Messaging_Recipient_Distributions.Select(a => new MessageRecipientDirstibution(a)).ToList();
				Attachments = recipient.Messaging_Recipient_Attachments.Select(a => new MessageAttachment(a.Attachment)).ToList();
			}
		}

		class MessageRecipientDirstibution {
			public Types.DistributionType Type { get; set; }
			public int SendTries { get; set; }
			public DateTime? Sent { get; set; }


			public MessageRecipientDirstibution() {
			}

			public MessageRecipientDirstibution(DBData.Primary.Model.Messaging_Recipient_Distribution distribution) {
				if (distribution != null) {
					Type = (Types.DistributionType)distribution.Type;
					SendTries = distribution.SendTries;
					Sent = distribution.Sent;
				}
			}

			/// <summary>
			/// Upserts by recipient ID and type: updates the existing row or adds one, then copies
			/// the try count and sent time.
			/// </summary>
			public async Task Store(Guid recipientId) {
				using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Messaging, false, false);

				var distribution = db.Messaging_Recipient_Distributions.Where(a => a.RecipientId == recipientId && a.Type == (int)Type).FirstOrDefault();
				if (distribution == null) {
					distribution = new DBData.Primary.Model.Messaging_Recipient_Distribution {
						RecipientId = recipientId,
						Type = (int)Type
					};
					db.Messaging_Recipient_Distributions.Add(distribution);
				}

				distribution.SendTries = SendTries;
				distribution.Sent = Sent;

				await db.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Adds an untried, unsent entry on first use so later updates always have one to change.
		/// </summary>
		MessageRecipientDirstibution EnsureDistribution(Types.DistributionType type) {
			var item = Distribution.Where(a => a.Type == type).FirstOrDefault();
			if (item == null) {
				item = new MessageRecipientDirstibution {
					Type = type,
					SendTries = 0,
					Sent = null
				};
				Distribution.Add(item);
			}

			return item;
		}

		public async Task SetTried(Types.DistributionType type) {
			var distribution = EnsureDistribution(type);
			distribution.SendTries++;
			// After the third try the entry is stamped as sent, so IsSent reports true and that
			// type counts as finished; e.g. 2 tries become 3 and Sent is set.
			if (distribution.SendTries >= 3) {
				distribution.Sent = ZenvaFen.DatesAndTimes.Now;
			}
			await distribution.Store(Id);
		}

		public async Task SetFailed(Types.DistributionType type) {
			var distribution = EnsureDistribution(type);
			// Reaches the same end state as exhausted retries in one step.
			distribution.SendTries = 3;
			distribution.Sent = ZenvaFen.DatesAndTimes.Now;
			await distribution.Store(Id);
		}

		public async Task SetSent(Types.DistributionType type) {
			var distribution = EnsureDistribution(type);
			// Leaves the try count unchanged.
			distribution.Sent = ZenvaFen.DatesAndTimes.Now;
			await distribution.Store(Id);
		}

		public bool IsSent(Types.DistributionType type) => Distribution.Where(a => a.Type == type && a.Sent != null).Any();
	}
}
