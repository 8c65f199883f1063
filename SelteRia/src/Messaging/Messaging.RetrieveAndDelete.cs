/*
 * Reads and deletes a single messaging-log entry, each only after
 * DataAccessSecurity.CheckMessageAccess has been awaited for the message and requestor. Retrieval
 * loads the message and its non-embedded attachment titles through the messaging connection. It
 * then looks up the sender's username through the primary connection and builds a MessagingDigest
 * from them. Deletion loads and removes the message row through the messaging context.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Business;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace SelteRia.Messaging
{
    public partial class Messaging
    {
        /// <summary>
        /// Returns null when the message has no distribution of type TDS, because the first query
        /// then yields no rows.
        /// </summary>
        public async Task<MessagingDigest> RetrieveMessageAsync(Guid id, int requestorId)
        {
            await DataAccessSecurity.CheckMessageAccess(id, requestorId);

            MessagingDigest result = null;

            // This anonymous object only fixes the shape of rawMessage, so the later query
            // projection with identical property names and types can be assigned to it. Its values
            // are replaced by that result, which may be null.
            var rawMessage = new
            {
                Message = new
                {
                    MessageId = Guid.Empty,
                    Title = string.Empty,
                    Content = string.Empty,
                    CreateOn = DateTime.Now,
                    Sender = 0,
                    RecpipientCount = 0
                },
                Attachments = (IEnumerable<MessagingDigestAttachment>)null
            };

            using (TDSContext context = new(TDSContext.ConnectionType.Messaging, false, true))
            {
                // Get messages details

                var messages = await (from a in context.Messaging_Messages
                                      join b in context.Messaging_Message_Distributions on a.Id equals b.MessageId
                                      where a.Id == id && b.Type == (int)Types.DistributionType.TDS
                                      select new
                                      {
                                          MessageId = a.Id,
                                          a.Title,
                                          a.Content,
                                          a.CreateOn,
                                          a.Sender,
                                          RecpipientCount = a.Messaging_Recipients.Count
                                      }).Take(1).ToArrayAsync();

                // This holds zero or one id; with none, the attachment query below matches
                // nothing.
                Guid[] messageIds = messages.Select(a => a.MessageId).ToArray();

                // Get messages attachments

                var rawAttachments = await (from a in context.Messaging_Message_Attachments
                                            join b in context.Messaging_Attachments on a.AttachmentId equals b.Id
                                            where messageIds.Contains(a.MessageId) && (b.Embedded == null || !b.Embedded.Value)
                                            select new
                                            {
                                                a.MessageId,
                                                Attachment = new MessagingDigestAttachment()
                                                {
                                                    Id = b.Id,
                                                    Title = b.Title
                                                }
                                            }).ToArrayAsync();

                // This in-memory left join groups attachments by message id. DefaultIfEmpty leaves
                // d null for a message without attachments, so Attachments is null and becomes an
                // empty collection later. FirstOrDefault gives null when no message was found,
                // which the check below relies on.
                rawMessage = (from a in messages
                              join d in (from x in rawAttachments
                                         group x.Attachment by x.MessageId into c
                                         select new { MessageId = c.Key, Attachments = c })
                              on a.MessageId equals d.MessageId into d2
                              from d in d2.DefaultIfEmpty()
                              orderby a.CreateOn descending
                              select new
                              {
                                  Message = a,
                                  Attachments = (IEnumerable<MessagingDigestAttachment>)d?.Attachments
                              }).FirstOrDefault();
            }

            if (rawMessage != null)
            {
                // Get sender

                using (TDSContext context = new(TDSContext.ConnectionType.Primary, false, false))
                {
                    // The username is read from a separate context on the primary connection, not
                    // the messaging one.
                    string sender = (from a in context.Users where a.UserID == rawMessage.Message.Sender select a).FirstOrDefault().Username;

                    result = new()
                    {
                        Id = rawMessage.Message.MessageId,
                        Sender = sender,
                        Subject = rawMessage.Message.Title,
                        Body = rawMessage.Message.Content,
                        Attachments = rawMessage.Attachments ?? [],
                        RecipientCount = rawMessage.Message.RecpipientCount,
                        Created = DateTime.SpecifyKind(rawMessage.Message.CreateOn, DateTimeKind.Utc),
                        Completed = DateTime.SpecifyKind(rawMessage.Message.CreateOn, DateTimeKind.Utc)
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the message from the log, with its recipients, distributions and attachment links.
        /// </summary>
        public static async Task DeleteMessage(Guid id, int requestorId)
        {
            await DataAccessSecurity.CheckMessageAccess(id, requestorId);

            // Matching rows are loaded first and then removed. If the id matches nothing, no rows
            // are removed.
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Messaging))
            {
                context.Messaging_Messages.RemoveRange(await context.Messaging_Messages.Where(a => a.Id == id).ToArrayAsync());
                await context.SaveChangesAsync();
            }
        }
    }
}
