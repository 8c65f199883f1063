/*
 * Represents a message as it moves between callers and the messaging tables. One constructor
 * rebuilds it from a stored message row, including its distributions, recipients and attachments,
 * and Store goes the other way. Store checks the sender's permissions and strips script elements.
 * It then writes the message, distributions, recipients and both kinds of attachment in one save,
 * queues the message ID for processing and, for the TDS channel, pushes notifications to
 * recipients' devices. IsDistributionSent reads the status captured at load, while
 * SetDistributionSent writes a sent time straight to the database.
 */
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Messaging {
	[DataContract]
	public class Message {
		[DataMember]
		public Guid Id { get; set; }
		/// <summary>
		/// Has no DataMember, so data contract serialization leaves the school ID out and it keeps
		/// its default unless set in code.
		/// </summary>
		public int SchoolID { get; set; }
		[DataMember]
		public int ClientSystemID { get; set; }
		[DataMember]
		public List<Types.DistributionType> Distribution { get; set; }
		[DataMember]
		public Dictionary<Types.DistributionType, int> CustomDistribution { get; set; }
		[DataMember]
		public Dictionary<Types.DistributionType, bool> DistributionStatus { get; set; }
		[DataMember]
		public int Sender { get; set; }
		[DataMember]
		public string Title { get; set; }
		[DataMember]
		public string Content { get; set; }
		[DataMember]
		public List<MessageRecipient> Recipients { get; set; }
		[DataMember]
		public List<MessageAttachment> Attachments { get; set; }

		/// <summary>
		/// New messages get an ID up front; Store still replaces an empty one.
		/// </summary>
		public Message() {
			Id = Guid.NewGuid();
		}

		/// <summary>
		/// A null row leaves every property at its default, including null lists.
		/// </summary>
		public Message(DBData.Primary.Model.Messaging_Message message) {
			if (message != null) {
				Id = message.Id;
				SchoolID = message.SchoolID;
				ClientSystemID = message.ClientSystemID;
				Sender = message.Sender;
				Title = message.Title;
				Content = message.Content;
				Distribution = message.Messaging_Message_Distributions.Select(a => (Types.DistributionType)a.Type).ToList();
				// Only distribution rows carrying a Custom value appear here; ToDictionary throws
				// if two rows share a Type, so each type may occur once per message.
				CustomDistribution = message.Messaging_Message_Distributions.Where(a => a.Custom.HasValue).ToDictionary(a => (Types.DistributionType)a.Type, a => a.Custom!.Value);
				// A type counts as sent when its row has any Sent time, e.g. rows Email (Sent set)
				// and SMS (Sent null) give {Email: true, SMS: false}.
				DistributionStatus = message.Messaging_Message_Distributions.Select(a => new { Type = (Types.DistributionType)a.Type, a.Sent }).ToDictionary(a => a.Type, b => b.Sent.HasValue);
				Recipients = message.Messaging_Recipients.Select(a => new MessageRecipient(a)).ToList();
				Attachments = message.Messaging_Message_Attachments.Select(a => new MessageAttachment(a.Attachment)).ToList();
			}
		}

		/// <summary>
		/// Store/send this message using available methods
		/// </summary>
		/// <returns>the ID of the message</returns>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="Exception"></exception>
		public async Task<Guid> Store() {
			// Admins skip every check below, and the checks run before anything is written, so a
			// refused send stores nothing.
			bool isAdmin = await Business.AuthenticationData.CheckHasAdmin(Sender);
			if (!isAdmin) {
				var permissions = await Business.AuthenticationData.GetUserPermissions(Sender);

				var singlePermissions = permissions.CanSingleWrite(ZenvaFen.Security.Security.Permission.Messaging);
				var multiPermissions = permissions.CanMultiWrite(ZenvaFen.Security.Security.Permission.Messaging);
				var adminPermissions = permissions.CanAdminWrite(ZenvaFen.Security.Security.Permission.Messaging);

				if (!singlePermissions && !multiPermissions && !adminPermissions) throw new UnauthorizedAccessException("You are not authorised to send messages");
				// A group send means more than one recipient entry of any type, e.g. two
				// recipients with only single-write permission are refused.
				if (!multiPermissions && !adminPermissions && Recipients.Count > 1) throw new UnauthorizedAccessException("You are not authorised to send group messages");
				// Email and SMS distributions need admin write permission.
				if (!adminPermissions && Distribution.Any(a => a == Types.DistributionType.Email || a == Types.DistributionType.SMS)) throw new UnauthorizedAccessException("You are not authorised to send external messages");
				// Only user-type recipients are verified, and never for the bot sender; any IDs
				// VerifyContacts returns are listed in the error.
				if (Sender != (int)Types.StandardUser.Bot) {
					var invalidContacts = await Messaging.VerifyContacts(SchoolID, Sender, Recipients.Where(a => a.RecipientType == Types.RecipientType.User).Select(a => a.RecipientID).ToArray());

					if (invalidContacts.Any()) throw new Exception($"You are not authorised to send messages to recipient/s {string.Join(", ", invalidContacts)}");
				}

				if (permissions.IsStudent) {
					// Students may only write into an existing thread whose participants are the
					// recipients plus the sender; Union drops a duplicate sender ID.
					var userIds = Recipients.Select(a => a.RecipientID).Union(new[] { Sender });
					var thread = await Messaging.GetThread(userIds, 0, Sender);

					if (!thread.Any()) throw new Exception("As a student you are not authorised to create new message threads");
				}
			}

			// Removes whole script elements; the lazy match stops at the first closing tag, so two
			// scripts are removed separately rather than everything between them.
			Regex rRemScript = new("<script[^>]*>[\\s\\S]*?</script>");
			Content = rRemScript.Replace(Content, "");

			using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Messaging, false, false);
			// Keeps a caller-supplied ID so the returned and queued ID match what the caller
			// already holds.
			Id = Id == Guid.Empty ? Guid.NewGuid() : Id;

			var message = new DBData.Primary.Model.Messaging_Message {
				Id = Id,
				SchoolID = SchoolID,
				ClientSystemID = ClientSystemID,
				Sender = Sender,
				Title = Title,
				Content = Content,
				CreateOn = ZenvaFen.DatesAndTimes.Now
			};
			await db.Messaging_Messages.AddAsync(message);

			foreach (var item in Distribution) {
				// Related rows point at their parent through navigation properties rather than
				// IDs, so Entity Framework fills the keys when SaveChangesAsync runs; Custom is
				// null unless CustomDistribution has this type.
				await db.Messaging_Message_Distributions.AddAsync(new DBData.Primary.Model.Messaging_Message_Distribution {
					Message = message,
					Type = (int)item,
					Custom = CustomDistribution != null && CustomDistribution.ContainsKey(item) ? CustomDistribution[item] : null
				});
			}
			foreach (var item in Recipients) {
				item.Id = item.Id == Guid.Empty ? Guid.NewGuid() : item.Id;
				var recipient = new DBData.Primary.Model.Messaging_Recipient {
					Id = item.Id,
					Message = message,
					Type = (int)item.RecipientType,
					RecipientID = item.RecipientID,
					CustomTarget = item.CustomTarget
				};
				await db.Messaging_Recipients.AddAsync(recipient);

				// Recipient-specific attachments are stored as ordinary attachment rows linked
				// only to that recipient.
				if (item.Attachments != null) {
					foreach (var subItem in item.Attachments) {
						subItem.Id = subItem.Id == Guid.Empty ? Guid.NewGuid() : subItem.Id;

						var attachment = new DBData.Primary.Model.Messaging_Attachment {
							Id = subItem.Id,
							Title = subItem.Title,
							Mime = subItem.Mime,
							Content = subItem.Content
						};
						await db.Messaging_Attachments.AddAsync(attachment);
						await db.Messaging_Recipient_Attachments.AddAsync(new DBData.Primary.Model.Messaging_Recipient_Attachment {
							Recipient = recipient,
							Attachment = attachment
						});
					}
				}
			}

			// Message-level attachments are shared by all recipients and also keep the Embedded
			// flag.
			if (Attachments != null) {
				foreach (var item in Attachments) {
					item.Id = item.Id == Guid.Empty ? Guid.NewGuid() : item.Id;

					var attachment = new DBData.Primary.Model.Messaging_Attachment {
						Id = item.Id,
						Title = item.Title,
						Mime = item.Mime,
						Content = item.Content,
						Embedded = item.Embedded
					};
					await db.Messaging_Attachments.AddAsync(attachment);
					await db.Messaging_Message_Attachments.AddAsync(new DBData.Primary.Model.Messaging_Message_Attachment {
						Message = message,
						Attachment = attachment
					});
				}
			}

			// Everything above is committed by this single save; the queue entry is sent only
			// afterwards, so the rows it names already exist.
			await db.SaveChangesAsync();
			await Business.ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Messaging", ""), $"Message:Process:{Id}");

			// Push notifications go out only when the TDS distribution is requested.
			if (Distribution.Contains(Types.DistributionType.TDS)) ProcessPush();

			return message.Id;
		}

		/// <summary>
		/// Sends one push per device target of the user-type recipients, each listing the
		/// conversation's other participants from that target user's point of view.
		/// </summary>
		private async Task ProcessPush() {
			var recipients = Recipients.Where(a => a.RecipientType == Types.RecipientType.User).Select(a => a.RecipientID).ToArray();
			var pushTargets = await WebPush.GetTargets(recipients);

			if (pushTargets.Any()) {
				var sender = Sender == (int)Types.StandardUser.Bot ? null : await Business.UserData.GetCutdownUser(Sender, (int)Types.StandardUser.Bot);
				var senderName = sender == null ? "Northwind Scheduling" : sender.FirstName + " " + sender.LastName;

				foreach (var target in pushTargets) {
					List<long> sendReceipient = new();
					// Example: user recipients 5, 9 and 12, target user 9 and sender 3 give [3, 5,
					// 12]; sorting makes the list independent of recipient order.
					sendReceipient.AddRange(recipients.Except(new[] { target.UserID }).Select(a => (long)a));
					// The bot ID stands in when the sender is the bot or the user lookup returned
					// null.
					sendReceipient.Add(sender?.ID ?? (long)Types.StandardUser.Bot);
					sendReceipient.Sort();

					string pushContent = Content;
					// Content wrapped in the email layout table contributes only the table's inner
					// body; otherwise the whole content is used.
					var match = EmailContent.Match(Content);
					if (match.Success) pushContent = match.Groups[1].Value;

					// The plain text is cut to 200 characters.
					pushContent = TextFromHtml(pushContent).Truncate(200);

					await WebPush.SendPushMessage(new[] { target }, JsonSerializer.Serialize(new {
						type = "message",
						id = Id, senderName,
						content = pushContent,
						receipient = sendReceipient.ToArray()
					}));
				}
			}
		}

		/// <summary>
		/// Captures the contents of the first table with class "main tble" up to the first closing
		/// table tag; Singleline lets it span lines, and a nested table ends the capture early.
		/// </summary>
		private static readonly Regex EmailContent = new("<table class=\"main tble\".+?>(.*?)</table>", RegexOptions.Singleline);
		/// <summary>
		/// Adding a space after every "&gt;" keeps words from neighbouring elements apart once tags
		/// go: "&lt;p&gt;Hi&lt;/p&gt;&lt;p&gt;there &amp;amp; you&lt;/p&gt;" yields "Hi there &amp;
		/// you" after decoding entities and collapsing whitespace.
		/// </summary>
		internal static string TextFromHtml(string html) {
			html = html.Replace(">", "> ");
			HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
			doc.LoadHtml(html);

			string? decodedString = System.Web.HttpUtility.HtmlDecode(doc.DocumentNode.InnerText);
			return Regex.Replace(decodedString, @"\s+", " ").Trim();
		}

		/// <summary>
		/// Reflects status at load time; a type with no distribution row reads false, and a later
		/// SetDistributionSent does not change it.
		/// </summary>
		public bool IsDistributionSent(Types.DistributionType type) => DistributionStatus.ContainsKey(type) ? DistributionStatus[type] : false;

		public async Task SetDistributionSent(Types.DistributionType type) {
			using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Messaging);

			// Expects a distribution row for this message and type to exist; without one the next
			// line throws.
			var distribution = await db.Messaging_Message_Distributions.FirstOrDefaultAsync(a => a.MessageId == Id && a.Type == (int)type);
			distribution!.Sent = ZenvaFen.DatesAndTimes.Now;
			await db.SaveChangesAsync();
		}
	}
}
