/*
 * Builds and stores outgoing messages wrapped in the shared "GenericEmailTemplate" system
 * template. Each SendGenericEmailTemplate overload fetches that template, replaces its
 * [EmailTitle] and [EmailContent] placeholders, copies the template's attachments in as embedded
 * items, and hands the finished Message to Store. The single-user overload first resolves an
 * address and checks it with IsValidEmail. The two list overloads pass their recipients through
 * without any address check. When no distribution types are given, every overload defaults to
 * email only.
 */
using System.Net.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using static SelteRia.Constants;
using Microsoft.AspNetCore.Http;
using HtmlAgilityPack;
using Microsoft.Extensions.Logging;

namespace SelteRia.Messaging
{
    public class Emailing
    {
        static bool IsValidEmail(string email)
        {
            var trimmedEmail = email.Trim();

            // An address ending in a dot is rejected before parsing, since it is not left to
            // MailAddress to refuse it.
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
                // Any parse failure counts as invalid instead of propagating an exception.
                return false;
            }
        }
        /// <summary>
        /// Sends the template to one user found by userId. The address is resolved and checked
        /// here, so an unusable address ends the call silently. schoolID falls back to 1, and every
        /// logger call is null-conditional, so logging is optional.
        /// </summary>
        public static async Task SendGenericEmailTemplate(string subject, string title, string content, int userId, IEnumerable<Types.DistributionType> distributionTypes = null, IEnumerable<MessageAttachment> attachments = null, Microsoft.Extensions.Logging.ILogger logger = null, int? schoolID = default)
        {
            logger?.LogTrace($"Emailing - sending email \"{subject}\" to {userId}");
            var user = await SelteRia.Business.UserData.GetUser(userId);
            // User ID 1 is skipped like a missing user, and both cases log the same "could not
            // locate" message.
            if (user != null && user.ID != 1)
            {
                // Target falls back from the primary email to the first email, then to the
                // username. If the chosen target fails validation, nothing is stored and nothing
                // is logged.
                var target = (user.Emails.FirstOrDefault(x => x.Primary) ?? user.Emails.FirstOrDefault())?.Address ?? user.Username;
                if (IsValidEmail(target))
                {
                    // First() throws InvalidOperationException if no "GenericEmailTemplate"
                    // template is returned.
                    var template = (await Messaging.GetSystemMessageTemplates("GenericEmailTemplate")).First();
                    logger?.LogTrace($"Emailing - target email address {target}");
                    // Placeholders are replaced in order, so if title itself contains the text
                    // [EmailContent], that text is then swapped for content as well. Sender is the
                    // Bot standard user and ClientSystemID is fixed at 1.
                    var message = new Message
                    {
                        Sender = (int)Types.StandardUser.Bot,
                        SchoolID = schoolID ?? 1,
                        ClientSystemID = 1,
                        Title = subject,
                        Content = template.Body
                            .Replace("[EmailTitle]", title)
                            .Replace("[EmailContent]", content),
                        Distribution = new List<SelteRia.Types.DistributionType>(distributionTypes ?? new[] { SelteRia.Types.DistributionType.Email }),
                        Recipients = new List<MessageRecipient> {
                            new MessageRecipient {
                                // The single recipient carries CustomTarget, so the address chosen
                                // above travels with the message alongside the user ID.
                                RecipientType = SelteRia.Types.RecipientType.User,
                                CustomTarget = target,
                                RecipientID = (int)user.ID
                            }
                        }
                    };
                    // Template attachments are added first and marked embedded, each with a new
                    // Guid per message. Caller attachments follow with their own flags unchanged.
                    message.Attachments = new List<MessageAttachment>();
                    foreach (var attachment in template.Attachments)
                    {
                        // The template attachment's Name maps to Title and its Data maps to
                        // Content.
                        message.Attachments.Add(new MessageAttachment
                        {
                            Id = Guid.NewGuid(),
                            Mime = attachment.Mime,
                            Title = attachment.Name,
                            Content = attachment.Data,
                            Embedded = true
                        });
                    }
                    // A null attachments argument adds nothing.
                    message.Attachments.AddRange(attachments ?? new MessageAttachment[] { });

                    logger?.LogTrace($"Emailing - sending email");
                    // If Store throws, the exception propagates and the completion trace below is
                    // never written.
                    await message.Store();
                    logger?.LogTrace($"Emailing - email send completed");
                }
            }
            else
            {
                logger?.LogTrace($"Emailing - sending email \"{subject}\" could not locate user {userId}");
            }
        }
        /// <summary>
        /// Sends one message to all users. No CustomTarget is set, caller attachments are not
        /// accepted, and SchoolID is always 1.
        /// </summary>
        public static async Task SendGenericEmailTemplate(string subject, string title, string content, IEnumerable<Model.User> users, IEnumerable<Types.DistributionType> distributionTypes = null)
        {
            // With no users, nothing is stored.
            if (users.Any())
            {
                // The template is fetched only after users proves non-empty, and First() throws
                // when no template comes back.
                var template = (await Messaging.GetSystemMessageTemplates("GenericEmailTemplate")).First();
                // Sender is Bot and ClientSystemID is 1, as in the single-user overload. Select
                // enumerates users again after Any(), producing one User-type recipient per item
                // with RecipientID cast from ID to int.
                var message = new Message
                {
                    Sender = (int)Types.StandardUser.Bot,
                    SchoolID = 1,
                    ClientSystemID = 1,
                    Title = subject,
                    Content = template.Body
                        .Replace("[EmailTitle]", title)
                        .Replace("[EmailContent]", content),
                    Distribution = new List<SelteRia.Types.DistributionType>(distributionTypes ?? new[] { SelteRia.Types.DistributionType.Email }),
                    Recipients = users.Select(a => new MessageRecipient
                                    {
                                        RecipientType = SelteRia.Types.RecipientType.User,
                                        RecipientID = (int)a.ID
                                    }).ToList()
                };
                message.Attachments = new List<MessageAttachment>();
                foreach (var attachment in template.Attachments)
                {
                    message.Attachments.Add(new MessageAttachment
                    {
                        Id = Guid.NewGuid(),
                        Mime = attachment.Mime,
                        Title = attachment.Name,
                        Content = attachment.Data,
                        Embedded = true
                    });
                }
                // The Guid returned by Store is discarded here.
                await message.Store();
            }
        }

        /// <summary>
        /// Returns the stored message ID, or Guid.Empty when recipients is empty and nothing is
        /// stored.
        /// </summary>
        public static async Task<Guid> SendGenericEmailTemplate(string subject, string title, string content, IEnumerable<MessageRecipient> recipients, IEnumerable<Types.DistributionType> distributionTypes = null, IEnumerable<MessageAttachment> attachments = null, Dictionary<Types.DistributionType, int> customDistribution = null, MessageMetadata metadata = null)
        {
            var id = Guid.Empty;
            if (recipients.Any())
            {
                var template = (await Messaging.GetSystemMessageTemplates("GenericEmailTemplate")).First();
                // Sender falls back to Bot when metadata is null or its Sender is 0. SchoolID and
                // ClientSystemID fall back to 1 when metadata or that value is null. For example,
                // metadata with Sender 0 and SchoolID 7 yields Sender Bot and SchoolID 7.
                // customDistribution is passed through as given, even when null, and recipients
                // are copied to a new list unchanged.
                var message = new Message
                {
                    Sender = metadata != null && metadata.Sender != 0 ? metadata.Sender : (int)Types.StandardUser.Bot,
                    SchoolID = metadata?.SchoolID ?? 1,
                    ClientSystemID = metadata?.ClientSystemID ?? 1,
                    Title = subject,
                    Content = template.Body
                        .Replace("[EmailTitle]", title)
                        .Replace("[EmailContent]", content),
                    Distribution = new List<SelteRia.Types.DistributionType>(distributionTypes ?? new[] { SelteRia.Types.DistributionType.Email }),
                    CustomDistribution = customDistribution,
                    Recipients = recipients.ToList()
                };
                message.Attachments = new List<MessageAttachment>();
                foreach (var attachment in template.Attachments)
                {
                    message.Attachments.Add(new MessageAttachment
                    {
                        Id = Guid.NewGuid(),
                        Mime = attachment.Mime,
                        Title = attachment.Name,
                        Content = attachment.Data,
                        Embedded = true
                    });
                }
                message.Attachments.AddRange(attachments ?? new MessageAttachment[] { });
                // The Guid returned by Store becomes the method's result.
                id = await message.Store();
            }
            return id;
        }

    }
    /// <summary>
    /// Holds five model references with public setters and no behavior, and any reference left
    /// unset stays null.
    /// </summary>
    public class MergeData
    {
        public SelteRia.Model.Teacher Teacher { get; set; }
        public SelteRia.Model.Student Student { get; set; }
        public SelteRia.Model.NORLAVEX_Student ArchiveStudent { get; set; }
        public SelteRia.Model.NORLAVEX_Teacher ArchiveTeacher { get; set; }
        public SelteRia.Model.User User { get; set; }
    }

    /// <summary>
    /// Exception type with the three conventional constructors, each forwarding its arguments to
    /// the Exception base.
    /// </summary>
    public class InvalidEmailAddressException : Exception
    {
        public InvalidEmailAddressException()
        {

        }

        public InvalidEmailAddressException(string message)
            : base(message)
        {

        }

        public InvalidEmailAddressException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
