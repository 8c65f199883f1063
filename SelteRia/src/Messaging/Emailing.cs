/*
 * Builds messages from the system template named "GenericEmailTemplate" and stores them through
 * Message.Store. Each of the three overloads fetches the template, puts the caller's title and
 * content into its [EmailTitle] and [EmailContent] placeholders, sets the Bot user as default
 * sender, and copies the template's own attachments onto the message as embedded parts. They
 * differ in how recipients, school and extra attachments are supplied. The file also declares an
 * exception type for bad addresses and a holder of optional per-recipient records.
 */
using System.Net.Mail;
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.Business;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.Email;

namespace SelteRia.Messaging
{
    public class Emailing
    {
        /// <summary>
        /// Rejects trailing dots, and addresses that MailAddress reformats, such as display-name
        /// forms or addresses with surrounding spaces.
        /// </summary>
        private static bool IsValidEmail(string email)
        {
            // The trimmed copy drives the trailing-dot test and the final comparison, while
            // MailAddress parses the original string.
            var trimmedEmail = email.Trim();

            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == trimmedEmail;
            }
            catch
            {
                // Any parse exception, such as a malformed or empty address, is turned into false
                // instead of propagating.
                return false;
            }
        }

        /// <summary>
        /// Queues a generic template email to one user. If no school id is given it is taken from
        /// the user, and nothing is queued when that user does not exist.
        /// </summary>
        public static async Task SendGenericEmailTemplate(string subject, string title, string content, int userId, IEnumerable<Types.DistributionType>? distributionTypes = null, IEnumerable<MessageAttachment>? attachments = null, ILogger? logger = null, int? schoolID = null)
        {
            // A given school id skips the user lookup, so no auth context is opened and the user
            // is not checked for existence.
            if (schoolID == null)
            {
                using DBData.Authentication.AuthContext db = await DBData.Authentication.AuthContext.GetContext();

                var usr = await db.Users.Include(a => a.Schools).FirstOrDefaultAsync(a => a.UserID == userId);

                if (usr == null)
                    return;

                // Uses the user's first school. A user with no schools gets school 1, and a user
                // with schools 4 and 9 gets 4 if that one is listed first.
                schoolID = (int?)usr.Schools.FirstOrDefault()?.SchoolID ?? 1;
            }

            // First throws if no generic template is found.
            MessageTemplate template = (await Messaging.GetSystemMessageTemplates("GenericEmailTemplate", (int)Types.StandardUser.Bot)).First();

            // ClientSystemID is fixed at 1. Distribution falls back to Email only when the
            // argument is null, so an empty list is kept as given.
            Message message = new()
            {
                Sender = (int)Types.StandardUser.Bot,
                SchoolID = schoolID.Value,
                ClientSystemID = 1,
                Title = subject,
                Content = template.Body.Replace("[EmailTitle]", title).Replace("[EmailContent]", content),
                Distribution = new(distributionTypes ?? [Types.DistributionType.Email]),
                Attachments = [],
                Recipients = [new MessageRecipient()
                {
                    // The single recipient is addressed as a user by id, with no custom target.
                    RecipientType = Types.RecipientType.User,
                    RecipientID = userId,
                }],
            };

            // Template attachments are always embedded, so the body can reference them by name.
            foreach (MessageTemplateAttachment attachment in template.Attachments)
            {
                message.Attachments.Add(new MessageAttachment()
                {
                    Id = Guid.NewGuid(),
                    Mime = attachment.Mime,
                    Title = attachment.Name,
                    Content = attachment.Data,
                    Embedded = true
                });
            }

            // Caller attachments follow the template ones and keep their own Embedded flag. A null
            // list adds nothing.
            foreach (MessageAttachment attachment in attachments ?? [])
            {
                message.Attachments.Add(attachment);
            }

            // The id that Store returns is discarded by this overload.
            await message.Store();
        }

        /// <summary>
        /// Queues one message for all the given users under school 1. Nothing is stored when the
        /// list is empty.
        /// </summary>
        public static async Task SendGenericEmailTemplate(string subject, string title, string content, IEnumerable<Model.User> users, IEnumerable<Types.DistributionType>? distributionTypes = null)
        {
            // Any() enumerates users once here, and Select enumerates them again below, so a lazy
            // sequence is read twice.
            if (users.Any())
            {
                MessageTemplate template = (await Messaging.GetSystemMessageTemplates("GenericEmailTemplate", (int)Types.StandardUser.Bot)).First();

                Message message = new()
                {
                    Sender = (int)Types.StandardUser.Bot,
                    SchoolID = 1,
                    ClientSystemID = 1,
                    Title = subject,
                    Content = template.Body.Replace("[EmailTitle]", title).Replace("[EmailContent]", content),
                    Distribution = new(distributionTypes ?? [Types.DistributionType.Email]),
                    Recipients = users.Select(a => new MessageRecipient()
                    {
                        RecipientType = Types.RecipientType.User,
                        RecipientID = (int)a.ID,
                    }).ToList(),
                };

                // Attachments is set after the initializer, and this overload takes no caller
                // attachments, so only template parts are added.
                message.Attachments = new();

                foreach (MessageTemplateAttachment attachment in template.Attachments)
                {
                    message.Attachments.Add(new MessageAttachment()
                    {
                        Id = Guid.NewGuid(),
                        Mime = attachment.Mime,
                        Title = attachment.Name,
                        Content = attachment.Data,
                        Embedded = true
                    });
                }

                await message.Store();
            }
        }

        /// <summary>
        /// Caller-supplied recipients may use any recipient type. Sender, school and client system
        /// come from the metadata when given, and the stored message id is returned.
        /// </summary>
        public async static Task<Guid> SendGenericEmailTemplate(string subject, string title, string content, IEnumerable<MessageRecipient> recipients, IEnumerable<Types.DistributionType>? distributionTypes = null, IEnumerable<MessageAttachment>? attachments = null, Dictionary<Types.DistributionType, int>? customDistribution = null, MessageMetadata? metadata = null)
        {
            // First throws when the lookup returns no template, before anything is stored.
            var template = (await Messaging.GetSystemMessageTemplates("GenericEmailTemplate", (int)Types.StandardUser.Bot)).First();

            // A metadata Sender of 0 falls back to the Bot user. With no metadata, school and
            // client system both become 1. Recipients are copied into a new list, so later changes
            // to the caller's sequence do not reach the message.
            Message message = new()
            {
                Sender = metadata != null && metadata.Sender != 0 ? metadata.Sender : (int)Types.StandardUser.Bot,
                SchoolID = metadata?.SchoolID ?? 1,
                ClientSystemID = metadata?.ClientSystemID ?? 1,
                Title = subject,
                Content = template.Body.Replace("[EmailTitle]", title).Replace("[EmailContent]", content),
                Distribution = new(distributionTypes ?? [Types.DistributionType.Email]),
                Attachments = [],
                Recipients = [.. recipients],
                CustomDistribution = customDistribution
            };

            // Template parts get fresh Guids on every call, so two messages never share attachment
            // ids.
            foreach (MessageTemplateAttachment attachment in template.Attachments)
            {
                message.Attachments.Add(new MessageAttachment()
                {
                    Id = Guid.NewGuid(),
                    Mime = attachment.Mime,
                    Title = attachment.Name,
                    Content = attachment.Data,
                    Embedded = true
                });
            }

            foreach (MessageAttachment attachment in attachments ?? [])
            {
                message.Attachments.Add(attachment);
            }

            // Returns the id assigned by Store, which callers can use to look the message up
            // later.
            return await message.Store();
        }
    }

    /// <summary>
    /// Keeps the three standard Exception constructors, including one that wraps an inner
    /// exception.
    /// </summary>
    public class InvalidEmailAddressException : Exception
    {
        public InvalidEmailAddressException() : base() { }
        public InvalidEmailAddressException(string message) : base(message) { }
        public InvalidEmailAddressException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    /// <summary>
    /// Every property is nullable, so any of these records may be absent, and several may be set at
    /// once.
    /// </summary>
    public class MergeData
    {
        public Teacher? Teacher { get; set; }
        public Model.Student? Student { get; set; }
        public Model.NORLAVEX_Student? ArchiveStudent { get; set; }
        public Model.TDS_Teacher? ArchiveTeacher { get; set; }
        public Model.User? User { get; set; }
    }
}
