/*
 * Reads and maintains message and digest data across several database contexts.
 * GetMessagingDigests pages a school's TDS-distributed messages from the messaging context, counts
 * their non-embedded attachments, and then adds sender photos from the primary context. The
 * EmailDigest and InternalDigest families read TDS_MessagingDigest rows with their attachments and
 * recipients, taking sender usernames from either the primary Users table or the authentication
 * context. AllMessagesDigestList merges primary digests with those of every school database.
 * MarkRead, Delete and InternalDelete change stored rows and commit each change with one
 * SaveChangesAsync call. Several methods run an access check first, and if that check throws, no
 * data is read.
 */
#pragma warning disable CS8604, CS8629, CS8625, CS8602

using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SelteRia;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Hashing;
using static SelteRia.Messaging.Types;
using ZenvaFen;
using User = SelteRia.DBData.Primary.Model.User;

namespace SelteRia.Messaging
{
    public partial class Messaging
    {
        /// <summary>
        /// Pages are zero-based. For example, page 2 with pageSize 20 skips 40 messages and returns
        /// the next 20.
        /// </summary>
        public async static Task<IEnumerable<MessagingDigest>> GetMessagingDigests(int requestorId, int schoolId, int page, int pageSize)
        {
            // The access check runs before any messaging data is read.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            IEnumerable<MessagingDigest> digests = Array.Empty<MessagingDigest>();

            // Enumerable.Range(1, 0) yields no elements. It only fixes the anonymous row shape so
            // the later assignment inside the context block can reuse this variable.
            var rows = Enumerable.Range(1,0).Select(a => new
            {
                Message = new
                {
                    MessageId = Guid.Empty,
                    Title = String.Empty,
                    Content = String.Empty,
                    CreateOn = DateTime.Now,
                    Sender = 0,
                    RecpipientCount = 0
                },
                AttachmentCount = 0
            });

            // The join with Messaging_Message_Distributions produces one row per matching
            // distribution. Only messages holding a TDS distribution appear, and a message with
            // two such rows would appear twice and take two places on the page. The recipient
            // count comes from the navigation collection and is counted inside the query.
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Messaging, false, true))
            {
                // Ordering comes before Skip/Take so each page is a stable slice, newest first.
                // Content is cut to 2048 characters in the query, and a null body becomes an empty
                // string.
                var messages = await context.Messaging_Messages
                    .Join(context.Messaging_Message_Distributions, a => a.Id, b => b.MessageId, (a, b) => new { a, b })
                    .Where(a => a.a.SchoolID == schoolId && a.b.Type == (int)Types.DistributionType.TDS)
                    .OrderByDescending(a => a.a.CreateOn)
                    .Select(a => new
                    {
                        MessageId = a.a.Id,
                        Title = a.a.Title,
                        Content = (a.a.Content == null) ? "" : ((a.a.Content.Length > 2048) ? a.a.Content.Substring(0, 2048) : a.a.Content),
                        CreateOn = a.a.CreateOn,
                        Sender = a.a.Sender,
                        RecpipientCount = a.a.Messaging_Recipients.Count
                    })
                    .Skip(page*pageSize)
                    .Take(pageSize)
                    .ToArrayAsync();

                // Attachments are queried only for the messages on this page.
                Guid[] messageIds = messages.Select(a => a.MessageId).ToArray();

                // An attachment counts unless Embedded is explicitly true, so a null value counts
                // as non-embedded.
                var attachments = await context.Messaging_Message_Attachments
                    .Join(context.Messaging_Attachments, a => a.AttachmentId, b => b.Id, (a, b) => new { a, b })
                    .Where(a => messageIds.Contains(a.a.MessageId) && (!a.b.Embedded.HasValue || !a.b.Embedded.Value))
                    .Select(a => new { MessageId = a.a.MessageId, AttachId = a.b.Id })
                    .ToArrayAsync();

                // This is a left join, so a message with no counted attachments gets
                // AttachmentCount 0.
                rows = messages
                    .GroupJoin(attachments.GroupBy(a => a.MessageId, a => a.MessageId).Select(c => new { MessageId = c.Key, AttachmentCount = c.Count() }),
                               a => a.MessageId, d => d.MessageId, (a, d2) => new { a, d2 })
                    .SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => new { a, d })
                    .OrderByDescending(a => a.a.a.CreateOn)
                    .Select(a => new
                    {
                        Message = a.a.a,
                        AttachmentCount = a.d == null ? 0 : a.d.AttachmentCount
                    }).ToArray();
            }

            // The primary context is opened only when the page produced rows, to look up sender
            // profile photos.
            if (rows != null && rows.Any())
            {
                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // Sender IDs may repeat across rows, and Contains still returns each matching
                    // user once.
                    int[] userIds = rows.Select(a => a.Message.Sender).ToArray();

                    // This lookup runs synchronously through ToArray, unlike the awaited queries
                    // above. Each row is then matched to its user in memory, and the truncated
                    // content is placed in Right.
                    var users = context.Users.Where(a => userIds.Contains(a.UserID)).ToArray();

                    // A sender with no matching user gets a null SenderProfilePhoto.
                    return rows.Select(a => new MessagingDigest
                    {
                        MessageId = a.Message.MessageId,
                        Sender = a.Message.Sender,
                        SenderProfilePhoto = users.Where(b => b.UserID == a.Message.Sender).FirstOrDefault()?.ProfilePhoto,
                        CreateOn = a.Message.CreateOn,
                        Title = a.Message.Title,
                        Right = a.Message.Content,
                        RecpipientCount = a.Message.RecpipientCount,
                        AttachmentCount = a.AttachmentCount
                    }).ToArray();
                }
            }

            // When the page has no rows, an empty array is returned.
            return digests;
        }

        /// <summary>
        /// Get a messaging attachment
        /// </summary>
        /// <param name="messageId">The unique identifier for the message being loaded</param>
        /// <param name="title">The name of the attachment being loaded, with extension</param>
        /// <param name="requestorId">The user requesting the attachment</param>
        /// <returns>The attachment with all data included</returns>
        public static async Task<MessageAttachment> MessagingAttachment(Guid messageId, string title, int requestorId)
        {
            MessageAttachment attachment;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                // The lookup is delegated to the Messaging_Attachment stored procedure with the
                // requestor, message ID and title. FirstOrDefault gives null when the procedure
                // returns no row, and that null is returned to the caller.
                attachment = (await db.StoredProcedures.Messaging_Attachment(requestorId, messageId, title)).FirstOrDefault();
            }

            return attachment;
        }

        /// <summary>
        /// Mark the given messages as read for the current user
        /// </summary>
        /// <param name="messageIds">The messages to mark as read</param>
        /// <param name="requestorId">Current user</param>
        public static async Task MarkRead(IEnumerable<Guid> messageIds, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                // Only rows whose UserId is requestorId are loaded, matched by RecipientId against
                // the given IDs. An empty ID list loads nothing, and the save below then writes
                // nothing. Every loaded row is marked read, including rows already read.
                var distributions = await db.Messaging_Recipient_Distributions.Where(a => messageIds.Contains(a.RecipientId) && a.UserId == requestorId).ToArrayAsync();

                foreach (var item in distributions)
                    item.Read = true;

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Hides the given messages for the current user
        /// </summary>
        /// <param name="requestorId">The user performing the action</param>
        /// <param name="messageIds">The messages being hidden</param>
        public static async Task Delete(IEnumerable<Guid> messageIds, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                // All rows tied to the given messages are loaded from three tables in three
                // queries and then filtered in memory, so rows belonging to other users are read
                // but not changed.
                var recipients = await db.Messaging_Recipients.Where(a => messageIds.Contains(a.MessageId)).ToArrayAsync();
                var messages = await db.Messaging_Messages.Where(a => messageIds.Contains(a.MessageId)).ToArrayAsync();
                var distributions = await db.Messaging_Recipient_Distributions.Where(a => messageIds.Contains(a.RecipientId)).ToArrayAsync();

                // Recipient and distribution rows are removed only for requestorId, which hides
                // the message for that user alone.
                foreach (var recipient in recipients.Where(a => a.UserId == requestorId))
                    db.Messaging_Recipients.Remove(recipient);

                foreach (var distribution in distributions.Where(a => a.UserId == requestorId))
                    db.Messaging_Recipient_Distributions.Remove(distribution);

                // A message row is removed only when the requestor sent it and Sent is still null.
                // For example, an already sent message keeps its row, and only the requestor's
                // recipient and distribution rows are removed.
                foreach (var message in messages.Where(a => a.Sender == requestorId && a.Sent == null))
                    db.Messaging_Messages.Remove(message);

                // All removals commit together in one SaveChangesAsync call.
                await db.SaveChangesAsync();
            }
        }


        public static async Task<int> EmailDigestCount(int schoolId, int requestorId)
        {
            // schoolId is used only by this admin check, and the count below covers every
            // TDS_MessagingDigest row in the primary context.
            await Business.DataAccessSecurity.CheckAdminAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await db.TDS_MessagingDigest.CountAsync();
            }
        }

        public static async Task<IEnumerable<MessagingDigest>> EmailDigestList(int schoolId, int page, int pageSize, int requestorId)
        {
            await Business.DataAccessSecurity.CheckAdminAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Reads at most pageSize + 1 digests, each paired with a query for its
                // attachments, with no ordering in the database. Sorting newest first happens in
                // memory after mapping.
                var messages = await db.TDS_MessagingDigest
                                       .Take(pageSize + 1)
                                       .Select(message => new
                                       {
                                           message,
                                           attachments = db.TDS_MessagingDigestAttachments.Where(a => a.MessageId == message.Id)
                                       })
                                       .ToArrayAsync();

                // Sender IDs come from the rows already loaded, are deduplicated, and go to the
                // Users table in one query.
                var users = await db.Users.Where(a => messages.Select(b => b.message.Sender)
                                                              .Distinct()
                                                              .Contains(a.UserID))
                                          .ToArrayAsync();

                // Body is converted from HTML and cut with Truncate(100). Created and Completed
                // are relabeled as UTC without shifting the clock value, and Completed stays null
                // until Sent has a value. A sender with no user row gets a null Sender.
                return messages.Select(a => new MessagingDigest
                                    {
                                        Id = a.message.Id,
                                        Sender = users.FirstOrDefault(b => b.UserID == a.message.Sender)?.Username,
                                        Subject = a.message.Subject,
                                        Body = a.message.Body.FromHtml().Truncate(100),
                                        Attachments = a.attachments.Select(b => new MessagingDigestAttachment(b.Filename, b.Url)).ToArray(),
                                        AttachmentCount = a.attachments.Count(),
                                        RecipientCount = a.message.RecipientCount,
                                        Created = DateTime.SpecifyKind(a.message.CreateOn, DateTimeKind.Utc),
                                        Completed = a.message.Sent.HasValue ? DateTime.SpecifyKind(a.message.Sent.Value, DateTimeKind.Utc) : (DateTime?)null
                                    }).OrderByDescending(a => a.Created)
                                      .ToArray();                
            }
        }

        public static async Task<MessagingDigest> EmailDigest(Guid id, int requestorId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // When no digest matches id, validated is null and the property reads below throw
                // NullReferenceException. The attachment query still runs first.
                var validated = await db.TDS_MessagingDigest.FirstOrDefaultAsync(a => a.Id == id);
                // The attachment list is loaded into the anonymous object right away, so both
                // reads finish before the context closes.
                var rawMessage = new
                {
                    message = validated,
                    attachments = await db.TDS_MessagingDigestAttachments.Where(a => a.MessageId == id)
                                                                        .ToArrayAsync()
                };


                // A missing user falls back to a fixed placeholder sender address instead of null,
                // unlike the list methods.
                var user = (await db.Users.FirstOrDefaultAsync(b => b.UserID == rawMessage.message.Sender));
                // As in the list methods, Body is cut with Truncate(100), and Completed stays null
                // until Sent has a value.
                return new MessagingDigest
                {
                    Id = rawMessage.message.Id,
                    Sender = user != null ? user.Username : "admin@dalriria.com",
                    Subject = rawMessage.message.Subject,
                    Body = rawMessage.message.Body.FromHtml().Truncate(100),
                    Attachments = rawMessage.attachments.Select(x => new MessagingDigestAttachment(x.Filename, x.Url)).ToArray(),
                    AttachmentCount = rawMessage.attachments.Count(),
                    RecipientCount = rawMessage.message.RecipientCount,
                    Created = DateTime.SpecifyKind(rawMessage.message.CreateOn, DateTimeKind.Utc),
                    Completed = rawMessage.message.Sent.HasValue ? DateTime.SpecifyKind(rawMessage.message.Sent.Value, DateTimeKind.Utc) : (DateTime?)null
                };
            }
        }

        public static async Task<IEnumerable<MessagingDigestRecipient>> EmailDigestRecipientList(Guid messageId, int requestorId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Every recipient row of the message is projected to Id, Email and Status, and an
                // unknown messageId gives an empty array.
                var recipients = await db.TDS_MessagingDigestRecipients.Where(a => a.MessageId == messageId).ToArrayAsync();
                return recipients.Select(a => new MessagingDigestRecipient
                {
                    Id = a.RecipientId,
                    Email = a.Email,
                    Status = a.Status
                })
                                 .ToArray();
            }
        }

        public static async Task<int> InternalDigestCount(int schoolId, int requestorId)
        {
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            string database = "";
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                // The school's database name is read from the authentication context's Schools
                // table. That context is disposed before the digest database is opened.
                database = await ctx.Schools.Where(a => a.SchoolID == schoolId).Select(a => a.Database).FirstOrDefaultAsync();
            }

            // A missing school or an empty Database value throws a plain Exception before any
            // digest is read.
            if (string.IsNullOrEmpty(database))
                throw new Exception("Could not identify user database");

            using (TDSContext db = new TDSContext(database))
            {
                // The count covers every digest row in that school's database.
                return await db.TDS_MessagingDigest.CountAsync();
            }
        }

        public static async Task<IEnumerable<MessagingDigest>> InternalDigestList(int schoolId, int page, int pageSize, int requestorId)
        {
            await Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            string database = "";
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                database = await ctx.Schools.Where(a => a.SchoolID == schoolId).Select(a => a.Database).FirstOrDefaultAsync();
            }

            if (string.IsNullOrEmpty(database))
                throw new Exception("Could not identify user database");

            // The digest query reads from the school's own database, found the same way as in
            // InternalDigestCount.
            using (TDSContext db = new TDSContext(database))
            {
                var messages = await db.TDS_MessagingDigest
                                       .Take(pageSize + 1)
                                       .Select(message => new
                                       {
                                           message,
                                           attachments = db.TDS_MessagingDigestAttachments.Where(a => a.MessageId == message.Id)
                                       })
                                       .ToArrayAsync();

                // Sender usernames come from the authentication context's DBO_Users table rather
                // than the school database.
                var authDb = await TDSContext.GetAuthenticationContextAsync();
                // The IDs are deduplicated into an array first, so the user query receives a fixed
                // set.
                var userIds = messages.Select(a => a.message.Sender).Distinct().ToArray();
                var users = await authDb.DBO_Users.Where(a => userIds.Contains(a.UserID)).ToArrayAsync();

                // Both Created and Completed take CreateOn marked as UTC, so Sent plays no part
                // here.
                return messages.Select(a => new MessagingDigest
                {
                    Id = a.message.Id,
                    Sender = users.FirstOrDefault(b => b.UserID == a.message.Sender)?.Username,
                    Subject = a.message.Subject,
                    Body = a.message.Body.FromHtml().Truncate(100),
                    Attachments = a.attachments.Select(b => new MessagingDigestAttachment(b.Filename, b.Url)).ToArray(),
                    AttachmentCount = a.attachments.Count(),
                    RecipientCount = a.message.RecipientCount,
                    Created = DateTime.SpecifyKind(a.message.CreateOn, DateTimeKind.Utc),
                    Completed = DateTime.SpecifyKind(a.message.CreateOn, DateTimeKind.Utc),
                })
                            .OrderByDescending(a => a.Created)
                            .ToArray();
            }
        }

        public static async Task<MessagingDigest> InternalDigest(Guid id, int requestorId)
        {
            // The database context is resolved from requestorId rather than from a school ID.
            var db = await TDSContext.GetDatabaseContextAsync(requestorId);
            var validated = await db.TDS_MessagingDigest.FirstOrDefaultAsync(a => a.Id == id);
            var rawMessage = new
            {
                message = validated,
                attachments = await db.TDS_MessagingDigestAttachments.Where(a => a.MessageId == id)
                                                                    .ToArrayAsync()
            };

            var authDb = await TDSContext.GetAuthenticationContextAsync();
            // Same fallback as EmailDigest: a missing user yields the fixed placeholder address.
            // Completed again mirrors CreateOn.
            var user = (await authDb.DBO_Users.FirstOrDefaultAsync(b => b.UserID == rawMessage.message.Sender));
            return new MessagingDigest
            {
                Id = rawMessage.message.Id,
                Sender = user != null ? user.Username : "admin@dalriria.com",
                Subject = rawMessage.message.Subject,
                Body = rawMessage.message.Body.FromHtml().Truncate(100),
                Attachments = rawMessage.attachments.Select(x => new MessagingDigestAttachment(x.Filename, x.Url)).ToArray(),
                AttachmentCount = rawMessage.attachments.Count(),
                RecipientCount = rawMessage.message.RecipientCount,
                Created = DateTime.SpecifyKind(rawMessage.message.CreateOn, DateTimeKind.Utc),
                Completed = DateTime.SpecifyKind(rawMessage.message.CreateOn, DateTimeKind.Utc)
            };
        }

        public static async Task InternalDelete(Guid id, int requestorId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The row is found by Id in the primary context's TDS_Messages, then removed and
                // committed in one save.
                var message = await db.TDS_Messages.FirstOrDefaultAsync(a => a.Id == id);

                db.TDS_Messages.Remove(message);
                await db.SaveChangesAsync();
            }
        }

        public static async Task<IEnumerable<MessagingDigestRecipient>> InternalDigestRecipientList(Guid messageId, int requestorId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Same projection as EmailDigestRecipientList, over the primary context's
                // recipient rows.
                var recipients = await db.TDS_MessagingDigestRecipients.Where(a => a.MessageId == messageId).ToArrayAsync();
                return recipients.Select(a => new MessagingDigestRecipient
                {
                    Id = a.RecipientId,
                    Email = a.Email,
                    Status = a.Status
                })
                                 .ToArray();
            }
        }

        public static async Task<IEnumerable<MessagingDigest>> AllMessagesDigestList(int schoolId, int page, int pageSize, int requestorId)
        {
            await Business.DataAccessSecurity.CheckAdminAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Starts with up to pageSize + 1 digests from the primary context, with senders
                // resolved through the authentication context. Each school's digests are appended
                // afterwards.
                var messages = await db.TDS_MessagingDigest
                                       .Take(pageSize + 1)
                                       .Select(message => new
                                       {
                                           message,
                                           attachments = db.TDS_MessagingDigestAttachments.Where(a => a.MessageId == message.Id)
                                       })
                                       .ToArrayAsync();

                var authDb = await TDSContext.GetAuthenticationContextAsync();
                var userIds = messages.Select(a => a.message.Sender).Distinct().ToArray();
                var users = await authDb.DBO_Users.Where(a => userIds.Contains(a.UserID)).ToArrayAsync();

                // Primary digests are built into a List so that school digests can be appended
                // with AddRange.
                var internalMessages = messages.Select(a => new MessagingDigest
                {
                    Id = a.message.Id,
                    Sender = users.FirstOrDefault(b => b.UserID == a.message.Sender)?.Username,
                    Subject = a.message.Subject,
                    Body = a.message.Body.FromHtml().Truncate(100),
                    Attachments = a.attachments.Select(b => new MessagingDigestAttachment(b.Filename, b.Url)).ToArray(),
                    AttachmentCount = a.attachments.Count(),
                    RecipientCount = a.message.RecipientCount,
                    Created = DateTime.SpecifyKind(a.message.CreateOn, DateTimeKind.Utc),
                    Completed = DateTime.SpecifyKind(a.message.CreateOn, DateTimeKind.Utc)
                }).ToList();

                // Every school database is then read the same way, with each context opened and
                // disposed within its loop pass. The list can therefore reach (schools + 1) ×
                // (pageSize + 1) items before deduplication. For example, 3 schools and pageSize
                // 10 give at most 4 × 11 = 44.
                using (var authContext = await AuthContext.GetContext())
                {
                    // databases maps SchoolID to its school row for the subject prefix. A digest
                    // whose SchoolId is null throws on the int cast, and one whose ID is not a key
                    // throws KeyNotFoundException.
                    var databases = await authContext.Schools.ToDictionaryAsync(a => a.SchoolID);
                    foreach (var item in await authContext.Schools.ToArrayAsync())
                    {
                        using (var subDb = new TDSContext(item.Database))
                        {
                            // Each school query also takes pageSize + 1 rows, with no offset and
                            // no ordering.
                            var messages2 = (await subDb.TDS_MessagingDigest
                                       .Take(pageSize + 1)
                                       .Select(message => new
                                       {
                                           message,
                                           attachments = subDb.TDS_MessagingDigestAttachments.Where(a => a.MessageId == message.Id)
                                       })
                                       .ToArrayAsync());

                            var userIds2 = messages2.Select(a => a.message.Sender).Distinct().ToArray();
                            // These senders are resolved against the school database's own Users
                            // table rather than the authentication context.
                            var users2 = await subDb.Users.Where(a => userIds2.Contains(a.UserID)).ToArrayAsync();

                            // School digests get their subject prefixed with the school name, for
                            // example "[North] :: Term dates".
                            internalMessages.AddRange(messages2.Select(a => new MessagingDigest
                            {
                                Id = a.message.Id,
                                Sender = users2.FirstOrDefault(b => b.UserID == a.message.Sender)?.Username,
                                Subject = $"[{databases[(int)a.message.SchoolId].SchoolName}] :: {a.message.Subject}",
                                Body = a.message.Body.FromHtml().Truncate(100),
                                Attachments = a.attachments.Select(b => new MessagingDigestAttachment(b.Filename, b.Url)).ToArray(),
                                AttachmentCount = a.attachments.Count(),
                                RecipientCount = a.message.RecipientCount,
                                Created = DateTime.SpecifyKind(a.message.CreateOn, DateTimeKind.Utc),
                                Completed = DateTime.SpecifyKind(a.message.CreateOn, DateTimeKind.Utc)
                            }));
                        }
                    }
                }

                // Duplicates, as judged by MessagingDigest.SchoolComparer, are dropped before
                // sorting newest first. Distinct keeps the first occurrence, so a primary-database
                // entry wins over a matching school entry.
                return internalMessages.Distinct(new MessagingDigest.SchoolComparer()).OrderByDescending(a => a.Created).ToArray();
                
            }
        }

          /// <summary>
          /// Lists the user recipients of one message with a delivery address and completion time.
          /// The join to distributions yields one row per recipient per distribution row, and no
          /// rows when the message has no distribution row.
          /// </summary>
          public async static Task<IEnumerable<MessagingDigestRecipient>> GetMessagingDigestRecipients(Guid messageId, int requestorId)
          {
               // Awaited before the context opens, so if the check throws, no recipient data is
               // read.
               await DataAccessSecurity.CheckMessageAccess(messageId, requestorId);
               using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
               {
                    // The where clause keeps only the User recipient type, so other recipient
                    // types are excluded even when they have distribution rows.
                    return await (from r in db.Messaging_Recipients
                                  join u in db.Sys_Users on r.RecipientID equals u.Id
                                  join d in db.Messaging_Recipient_Distributions on r.MessageId equals d.MessageId
                                  where r.RecipientType == RecipientType.User && r.MessageId == messageId
                                  select new MessagingDigestRecipient()
                                  {
                                       // Address falls back to the username joined to a fixed
                                       // placeholder domain when Email is null, empty or
                                       // whitespace. Completed is kept only when it equals the
                                       // distribution row's Created value, and otherwise it
                                       // becomes null.
                                       Id = r.MessageId,
                                       Address = (!string.IsNullOrWhiteSpace(u.Email)) ? u.Email : u.Username + "@nowhere.com",
                                       Completed = (r.Completed == d.Created) ? r.Completed : null
                                  }).ToArrayAsync();
               }
          }
    }
}
