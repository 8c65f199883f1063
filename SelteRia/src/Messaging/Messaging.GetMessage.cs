/*
 * Loads one message by id for a requesting user and returns it as a MessagingDigest, or null when
 * no message with that id has an e-mail distribution. An access check is awaited before any query.
 * The messaging database is then queried for the message row joined to its e-mail distribution,
 * and separately for its non-embedded attachments, and the two results are merged in memory. The
 * sender's username comes from the primary database, and the stored timestamps are marked as UTC.
 */
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Messaging
{
    public partial class Messaging
    {
        /// <summary>
        /// requestorId is used only by the access check; id selects both the message and its
        /// attachments.
        /// </summary>
        public async Task<MessagingDigest?> GetMessage(Guid id, int requestorId)
        {
            await Business.DataAccessSecurity.CheckEmailAccess(id, requestorId);

            // This template has the same property names, order and types as the projection
            // assigned below, so C# treats both as one anonymous type and the assignment compiles;
            // its placeholder values are overwritten before any read.
            var rawMessage = new
            {
                Message = new
                {
                    MessageId = Guid.Empty,
                    Title = string.Empty,
                    Content = string.Empty,
                    CreateOn = DateTime.Now,
                    Sender = 0,
                    Sent = (DateTime?)DateTime.Now,
                    RecpipientCount = 0
                },
                Attachments = (IEnumerable<MessagingDigestAttachment>?)null
            };

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Messaging, false, true))
            {
                // Take(1) keeps at most one row even if the message has several e-mail
                // distributions, so messages has zero or one entry.
                var messages = await context.Messaging_Messages.Join(
                        context.Messaging_Message_Distributions,
                        a => a.Id,
                        b => b.MessageId,
                        (a, b) => new
                        {
                            a,
                            b
                        })
                    .Where(a => a.a.Id == id && a.b.Type == (int)Types.DistributionType.Email)
                    .Select(a => new
                    {
                        MessageId = a.a.Id,
                        a.a.Title,
                        a.a.Content,
                        a.a.CreateOn,
                        a.a.Sender,
                        a.b.Sent,
                        RecpipientCount = a.a.Messaging_Recipients.Count
                    })
                    .Take(1)
                    .ToArrayAsync();

                // An empty id array makes the attachment query return nothing, because Contains
                // matches no rows.
                var messageIds = messages.Select(a => a.MessageId).ToArray();

                // Attachments count unless marked embedded: a null Embedded flag is treated like
                // false.
                var attachments = await context.Messaging_Message_Attachments.Join(
                    context.Messaging_Attachments,
                    a => a.AttachmentId,
                    b => b.Id,
                    (a, b) => new
                    {
                        a,
                        b
                    }).Where(a => messageIds.Contains(a.a.MessageId) &&
                    (!a.b.Embedded.HasValue || !a.b.Embedded.Value))
                    .Select(a => new
                    {
                        a.a.MessageId,
                        Attachment = new MessagingDigestAttachment
                        {
                            Id = a.b.Id,
                            Title = a.b.Title
                        }
                    })
                    .ToArrayAsync();

                // This is an in-memory left join. A message with no attachments survives through
                // DefaultIfEmpty and gets null Attachments, and FirstOrDefault yields null when
                // messages is empty.
                rawMessage = messages
                    .GroupJoin(
                        attachments.GroupBy(a => a.MessageId, a => a.Attachment).Select(c => new { MessageId = c.Key, Attachments = c }),
                        a => a.MessageId,
                        d => d.MessageId,
                        (a, d2) => new { a, d2 })
                    .SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => new { a.a, d })
                    .OrderByDescending(a => a.a.CreateOn)
                    .Select(a => new
                    {
                        Message = a.a,
                        Attachments = a.d != null ? (IEnumerable<MessagingDigestAttachment>)a.d.Attachments : null
                    }).FirstOrDefault();
            }

            if (rawMessage != null)
            {
                using (TDSContext context_1 = new TDSContext(TDSContext.ConnectionType.Primary, false, false)) {

                    // The sender is looked up by matching the message's Sender value to UserID.
                    var sender = context_1.Users.FirstOrDefault(a => a.UserID == rawMessage.Message.Sender);

                    // SpecifyKind relabels rather than converts: a stored 10:00 stays 10:00 but is
                    // marked UTC. A missing Sent value gives a null Completed, and null
                    // attachments become an empty collection.
                    return new MessagingDigest
                    {
                        Id = rawMessage.Message.MessageId,
                        Sender = sender.Username,
                        Subject = rawMessage.Message.Title,
                        Body = rawMessage.Message.Content,
                        Attachments = rawMessage.Attachments ?? [],
                        RecipientCount = rawMessage.Message.RecpipientCount,
                        Created = DateTime.SpecifyKind(rawMessage.Message.CreateOn, DateTimeKind.Utc),
                        Completed = rawMessage.Message.Sent.HasValue? DateTime.SpecifyKind(rawMessage.Message.Sent.Value, DateTimeKind.Utc):default(DateTime?)
                    };
                    

                }
            }

            // Reached only when no matching message was found, so the caller receives null.
            return default;

        }
    }
}
