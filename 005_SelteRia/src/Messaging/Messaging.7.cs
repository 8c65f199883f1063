#pragma warning disable CS8604, CS8629, CS8625, CS8602

using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SelteRia;
using SelteRia.Business;
using SelteRia.DBData.Primary;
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

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Messaging, false, true))
            {
                // Ordering comes before Skip/Take so each page is a stable slice, newest first.
                // Content is cut to 2048 characters in the query, and a null body becomes an empty
                // string.
                var messages = await context.Messaging_Messages
                    .Join(context.Messaging_Message_Distributions, a => a.Id, b => b.MessageId, (a, b) => new { a, b })
                    .Where(a => a.a.SchoolID == schoolId && a.b.Type == 0)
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

            if (rows != null && rows.Any())
            {
                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    int[] userIds = rows.Select(a => a.Message.Sender).ToArray();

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
    }
}
