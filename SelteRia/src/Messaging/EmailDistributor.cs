/*
 * Delivers a message by email, one mail per address of each unsent recipient. Distribute chooses
 * an SMTP server, using the school's if it is tested and the main one otherwise. It resolves
 * addresses from a custom target or a lookup by recipient type, skips unsubscribed addresses,
 * attaches shared and per-recipient files, and records each recipient as sent, tried or failed. An
 * SMTP error on the school server marks that server untested, so later runs fall back to the main
 * one. ValidateEmailToUnsubscribe reuses the address lookup to check an address against a stored
 * recipient.
 */
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.StaticFiles;
using System.Net.Mail;
using SelteRia.Business;
using SelteRia.Email;
using SelteRia.Model;
using SelteRia.Model.Email;
using SelteRia.Model.TDArchive;
using ZenvaFen.Settings;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
namespace SelteRia.Messaging
{
    public class EmailDistributor : Distributor
    {
        public EmailDistributor(ILogger logger) : base(logger)
        {
        }
        
        /// <summary>
        /// Maps the file name's extension to a MIME type, e.g. report.pdf gives application/pdf,
        /// while an unknown extension such as data.xyz falls back to application/octet-stream.
        /// </summary>
        private string GetMimeType(string fileName)
        {
            var provider = new FileExtensionContentTypeProvider();
            string contentType;

            if (!provider.TryGetContentType(fileName, out contentType))
            {
                contentType = "application/octet-stream";
            }

            return contentType ?? "application/octet-stream";
        }

        /// <summary>
        /// ArchiveStudent shares the Student label, and any type not listed maps to an empty
        /// string.
        /// </summary>
        private string GetContextType(Types.RecipientType type) => type switch
        {
            Types.RecipientType.User => "User",
            Types.RecipientType.Teacher => "Teacher",
            Types.RecipientType.Student => "Student",
            Types.RecipientType.EmergencyTeacher => "EmergencyTeacher",
            Types.RecipientType.ArchiveStudent => "Student",
            _ => ""
        };

        /// <summary>
        /// Looks up the addresses for a recipient through the same business lookups as the SMS
        /// distributor, as the bot user, in the database the distribution runs in. Returns an empty
        /// sequence when the recipient is missing or the type has no address.
        /// </summary>
        private async Task<IEnumerable<string>> GetContextEmailAddress(MessageRecipient recipient)
        {
            switch (recipient.RecipientType)
            {
                case Types.RecipientType.User:
                    var u = await UserData.GetUser(recipient.RecipientID, (int)Types.StandardUser.Bot);
                    if (u == null) return [];
                    // Only addresses flagged Primary are returned, so a user whose addresses are
                    // all non-primary yields an empty sequence and Distribute marks the recipient
                    // failed.
                    return u.Emails.Where(a => a.Primary).Select(email => email.Address);

                case Types.RecipientType.Teacher:
                    var t = await TeacherData.GetTeacher(recipient.RecipientID, (int)Types.StandardUser.Bot);
                    if (t == null) return [];
                    return t.Emails.Where(a => a.Primary).Select(email => email.Address);
                case Types.RecipientType.EmergencyTeacher:
                    var et = await Business.DailyOrganiser.EmergencyTeacherData.GetEmergencyTeacher(recipient.RecipientID, (int)Types.StandardUser.Bot);
                    // Emergency teachers and archive students have a single Email field; a null or
                    // empty value gives no address.
                    return string.IsNullOrEmpty(et?.Email) ? [] : [et.Email];
                case Types.RecipientType.Student:
                    var s = await StudentData.GetStudent(recipient.RecipientID, (int)Types.StandardUser.Bot);
                    if (s == null) return [];
                    return s.Emails.Where(a => a.Primary).Select(email => email.Address);
                case Types.RecipientType.ArchiveStudent:
                    var archStudent = await TDArchiveData.Students_Single(recipient.RecipientID, (int)Types.StandardUser.Bot);
                    return string.IsNullOrEmpty(archStudent?.Email) ? [] : [archStudent.Email];
                default:
                    return [];
            }
        }

        public override async Task Distribute(Message message)
        {
            // Marking the channel sent stops DistributionFactory from trying email for this
            // message again.
            if (!message.Recipients.Any())
            {
                _logger.LogInformation($"[{message.Id}]: Skipping email due to no recipients");
                await message.SetDistributionSent(Types.DistributionType.Email);
                return;
            }

            // The main server is the configuration for school 1 with no custom distribution; the
            // school's lookup passes the message's custom Email setting when one exists.
            var mainServer = await Email.EmailServer.GetConfiguredSendAddressAndServer(1, null);
            var sendServer = await Email.EmailServer.GetConfiguredSendAddressAndServer(message.SchoolID, message.CustomDistribution != null && message.CustomDistribution.ContainsKey(Types.DistributionType.Email) ? message.CustomDistribution[Types.DistributionType.Email] : null);
            var outbound = new List<MailMessage>();
            // The school's server is kept only when its Tested flag is true; otherwise, or when it
            // is null, the main server is used, so an untested school server never sends.
            sendServer = sendServer?.Item1.Tested == true ? sendServer : mainServer;

            _logger.LogInformation($"[{message.Id}]: Processing send of message");

            // After the fallback, sendServer is null only when mainServer is too, so past this
            // check sendServer is non-null; returning here leaves the channel unsent for a later
            // run.
            if (sendServer == null && mainServer == null)
            {
                _logger.LogInformation($"[{message.Id}]: No server could be found");
                return;
            }

            using SmtpClient client = SmtpEmail.GetSMTPServerClient(sendServer?.Item1 ?? mainServer?.Item1!);
            _logger.LogInformation($"[{message.Id}]: using email server {client.Host}");

            // Recipients already sent by email are skipped, so a rerun after a partial failure
            // only works on the rest.
            foreach (MessageRecipient recipient in message.Recipients.Where(a => !a.IsSent(Types.DistributionType.Email)))
            {
                _logger.LogInformation($"[{message.Id}-{recipient.Id}]: processing recipient");

                try
                {
                    // A non-empty CustomTarget replaces the lookup with that single address.
                    List<string> emailAddresses = recipient.CustomTarget != null && recipient.CustomTarget.Length > 0
                        ? new() { recipient.CustomTarget }
                        : (await GetContextEmailAddress(recipient)).ToList();

                    _logger.LogInformation($"[{message.Id}-{recipient.Id}]: using addresses {string.Join(", ", emailAddresses)}");

                    // A recipient with no address cannot be sent to, so it is marked failed and
                    // not picked up again.
                    if (emailAddresses.Count == 0)
                        await recipient.SetFailed(Types.DistributionType.Email);

                    // Each address gets its own mail, and SetSent runs after each one whether it
                    // was mailed or skipped as unsubscribed, so an unsubscribed address is not
                    // retried.
                    foreach (string? targetEmail in emailAddresses)
                    {
                        //check unsubscription
                        if (!await MessageUnsubscribe.HasUnsubscription(targetEmail))
                        {
                            _logger.LogInformation($"[{message.Id}-{recipient.Id}]: Recipientid not unsubscribed");
                            // The body is the content with recipient replacements applied, then
                            // email fields for this address and recipient id; the sender is the
                            // chosen server's address and name.
                            MailMessage email = SmtpEmail.CompileEmail(
                                    message.Title,
                                    Messaging.ProcessEmailFields(await Messaging.ProcessReplacements(message.Content, recipient), Types.DistributionType.Email, targetEmail, recipient.Id),
                                    sendServer!.Item2.Address,
                                    sendServer!.Item2.Name,
                                    targetEmail,
                                    null);

                            email.Headers.Add("List-Help", $"<mailto:{Settings.GetSetting("ListHelpAddress", "help@unsubscribe.mailer.example")}>");
                            // The subject carries the recipient id without hyphens, e.g.
                            // 3f2504e0-4f89-11d3-9a0c-0305e82c3301 becomes
                            // 3f2504e04f8911d39a0c0305e82c3301.
                            email.Headers.Add("List-Unsubscribe", $"<mailto:un@{Settings.GetSetting("UnsubscribeAddress", "mailer.example")}?subject={recipient.Id.ToString().Replace("-", "")}>");
                            email.Headers.Add("List-Subscribe", $"<mailto:sb@{Settings.GetSetting("UnsubscribeAddress", "mailer.example")}?subject={recipient.Id.ToString().Replace("-", "")}>");
                            email.Headers.Add("List-Owner", $"<mailto:{Settings.GetSetting("OwnerAddress", "support@vendor.example")}>");

                            _logger.LogInformation($"[{message.Id}-{recipient.Id}]: email compiled");

                            foreach (MessageAttachment attachment in message.Attachments)
                            {
                                // Embedded attachments become linked resources on the first
                                // alternate view, with the title as ContentId; First throws if the
                                // compiled mail has no alternate view, and the general catch then
                                // records the recipient as tried.
                                if (attachment.Embedded.HasValue && attachment.Embedded.Value)
                                {
                                    email.AlternateViews.First().LinkedResources.Add(new LinkedResource(new MemoryStream(attachment.Content), attachment.Mime ?? GetMimeType(attachment.Title))
                                    {
                                        ContentId = attachment.Title
                                    });
                                }
                                else
                                {
                                    // Non-embedded ones become regular attachments; a stored Mime
                                    // is used, and a type is derived from the title only when Mime
                                    // is null.
                                    email.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.Title, attachment.Mime ?? GetMimeType(attachment.Title))
                                    {
                                        ContentId = attachment.Title,
                                    });
                                }
                            }

                            _logger.LogInformation($"[{message.Id}-{recipient.Id}]: personal attachments created");

                            foreach (MessageAttachment attachment in recipient.Attachments)
                            {
                                // Per-recipient attachments are always added as regular
                                // attachments, never embedded.
                                email.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.Title, attachment.Mime ?? GetMimeType(attachment.Title))
                                {
                                    ContentId = attachment.Title,
                                });
                            }

                            _logger.LogInformation($"[{message.Id}-{recipient.Id}]: global attachments created");

                            // A throw here goes to the catches below, after any earlier addresses
                            // of this recipient have already been mailed.
                            await client.SendMailAsync(email);

                            _logger.LogInformation($"[{message.Id}-{recipient.Id}]: recipient email despatched");
                        }
                        else
                        {
                            _logger.LogInformation($"[{message.Id}-{recipient.Id}]: recipient unsubscribed, continuing");
                        }

                        await recipient.SetSent(Types.DistributionType.Email);
                    }
                }
                catch (InvalidEmailAddressException em)
                {
                    // An invalid address is treated as permanent, so the recipient is marked
                    // failed rather than tried.
                    _logger.LogError(em, "Send Error - Recipient ID:{0} - {1}", recipient.Id, em.Message.ToString());

                    await recipient.SetFailed(Types.DistributionType.Email);
                }
                catch (SmtpException em)
                {
                    _logger.LogError(em, "Send Error - Recipient ID:{0} - {1}", recipient.Id, em.Message.ToString());

                    // When a main server exists and the failing server is a different one, that
                    // server is marked untested and saved so the fallback above picks the main
                    // server next time, and the recipient is only marked tried. The client for
                    // this run is unchanged, so the remaining recipients still use it. Otherwise,
                    // including when no main server exists, the recipient fails.
                    if (mainServer != null && sendServer!.Item1.ID != mainServer.Item1.ID)
                    {
                        sendServer.Item1.Tested = false;
                        await EmailServerData.UpdateEmailServer(sendServer.Item1, sendServer.Item1.SchoolID.GetValueOrDefault(), (int)Types.StandardUser.Bot);

                        await recipient.SetTried(Types.DistributionType.Email);
                    }
                    else
                        await recipient.SetFailed(Types.DistributionType.Email);
                }
                catch (Exception em)
                {
                    _logger.LogError(em, "Send Error - Recipient ID:{0} - {1}", recipient.Id, em.Message.ToString());

                    // Any other error marks the recipient tried rather than failed.
                    await recipient.SetTried(Types.DistributionType.Email);
                }
                
                // Checked after every recipient, so the channel is marked sent as soon as all
                // recipients report sent for email.
                if (message.Recipients.All(a => a.IsSent(Types.DistributionType.Email)))
                    await message.SetDistributionSent(Types.DistributionType.Email);
            }
        }

        /// <summary>
        /// Returns true only when the stored recipient's address matches emailToVerify ignoring
        /// case; an unknown recipient id or a recipient with no address gives false.
        /// </summary>
        public async Task<bool> ValidateEmailToUnsubscribe(Guid recipientId, string emailToVerify)
        {
            using DBData.Primary.TDSContext db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Messaging);

            Messaging_Recipient? recipient = db.Messaging_Recipients
                                                        .Include(a => a.Message)
                                                        .FirstOrDefault(p => p.Id == recipientId);
            if (recipient == null)
                return false;

            DBData.Authentication.Model.School school;
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                school = await ctx.Schools.FirstAsync(a => a.SchoolID == recipient.Message.SchoolID);
            }
                        
            // The row is wrapped in a MessageRecipient to reuse the lookup, and only the first
            // returned address is compared, so another primary address of the same person does not
            // match.
            string? targetEmail = !string.IsNullOrEmpty(recipient.CustomTarget) ? recipient.CustomTarget : (await GetContextEmailAddress(new MessageRecipient(recipient))).FirstOrDefault();

            if (targetEmail == null || emailToVerify.ToLower() != targetEmail.ToLower())
                return false;
           
            return true;
        }
    }
}
