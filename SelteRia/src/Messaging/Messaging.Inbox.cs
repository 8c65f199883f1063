/*
 * Builds one page of message digests for a school. It checks the requestor's school access, then
 * reads from the messaging database the messages that have a distribution of the requested type,
 * along with counts of their non-embedded attachments. It then resolves sender names from the
 * primary database. The second context is opened only when the first query returned rows;
 * otherwise the result is an empty array.
 */
using AutoMapper;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Messaging;

public partial class Messaging {
    /// <summary>
    /// Defaults the distribution type to Email.
    /// </summary>
    public Task<IEnumerable<MessagingDigest>> Inbox(int requestorId, int schoolId, int page, int pageSize) => Inbox(requestorId, schoolId, page, pageSize, Types.DistributionType.Email);

    /// <summary>
    /// A page of the school's messages with a distribution of the given type, newest first.
    /// </summary>
    public async Task<IEnumerable<MessagingDigest>> Inbox(int requestorId, int schoolId, int page, int pageSize, Types.DistributionType type) {
        // Runs before any database read.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        MessagingDigest[] digests = [];

        // Holds no rows; it only gives digestRows the anonymous type that the later assignment
        // must match.
        var digestRows = from a in new int[0]
                select new {
                    Message = new {
                        MessageId = Guid.Empty,
                        Title = String.Empty,
                        Content = String.Empty,
                        CreateOn = DateTime.Now,
                        Sender = 0,
                        Sent = (DateTime?)DateTime.Now,
                        RecpipientCount = 0
                    },
                    AttachmentCount = 0
                };

        using (var context = new TDSContext(TDSContext.ConnectionType.Messaging, false, true)) {
            // Page is zero-based: page 2 with pageSize 20 skips 40 rows and takes up to 20. A
            // message with several distributions of this type appears once per distribution.
            var rows = await (from a in context.Messaging_Messages
                    join b in context.Messaging_Message_Distributions on a.Id equals b.MessageId
                    where a.SchoolID == schoolId && b.Type == (int)type
                    orderby a.CreateOn descending
                    select new {
                        // Null content becomes an empty string, and longer content is cut to its
                        // first 2048 characters.
                        MessageId = a.Id,
                        Title = a.Title,
                        Content = a.Content == null
                            ? ""
                            : a.Content.Length > 2048
                                ? a.Content.Substring(0, 2048)
                                : a.Content,
                        CreateOn = a.CreateOn,
                        Sender = a.Sender,
                        Sent = b.Sent,
                        RecpipientCount = a.Messaging_Recipients.Count
                    })
                .Skip(page * pageSize)
                .Take(pageSize)
                .ToArrayAsync();

            var messageIds = rows.Select(a => a.MessageId).ToArray();

            // Holds message/attachment pairs for this page only; an attachment with Embedded null
            // counts as not embedded.
            var recipientKeys = await (from a in context.Messaging_Message_Attachments
                    join b in context.Messaging_Attachments on a.AttachmentId equals b.Id
                    where messageIds.Contains(a.MessageId) &&
                          (!b.Embedded.HasValue || !b.Embedded.Value)
                    select new { a.MessageId, AttachId = b.Id })
                .ToArrayAsync();

            // The left join gives messages without attachments a count of 0, so a message with
            // three non-embedded attachments gets 3 and one with none gets 0.
            digestRows = (from a in rows
                join b in recipientKeys.GroupBy(a => a.MessageId, a => a.MessageId).Select(c => new {
                    MessageId = c.Key, AttachmentCount = c.Count()
                }) on a.MessageId equals b.MessageId into lj
                from b in lj.DefaultIfEmpty()
                orderby a.CreateOn descending
                select new { Message = a, AttachmentCount = b?.AttachmentCount ?? 0 }).ToArray();
        }

        if (digestRows != null && digestRows.Any()) {
            using var pageContext = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            var userIds = (from a in digestRows select a.Message.Sender).ToArray();
            // Loads every sender with its Person in one query.
            var users = pageContext.Users.Include(a => a.Person).Where(a => userIds.Contains(a.UserID)).ToArray();

            digests = (from a in digestRows
                select new MessagingDigest {
                    Id = a.Message.MessageId,
                    Body = a.Message.Content,
                    Sender = users.Single(b => b.UserID == a.Message.Sender).Person.FirstName + " " +
                             users.Single(b => b.UserID == a.Message.Sender).Person.LastName,
                    Created = a.Message.Sent ?? a.Message.CreateOn,
                    Subject = a.Message.Title,
                    RecipientCount = a.Message.RecpipientCount,
                    AttachmentCount = a.AttachmentCount
                }).ToArray();
        }

        return digests;
    }
}
