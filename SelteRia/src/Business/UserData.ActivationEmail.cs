/*
 * Sends an account activation email to each user in a list. It loads the users and one system
 * message template, then for each user creates an activation token, builds a link from a
 * configured path and stores a message carrying that link and the template's attachments. One
 * message is stored per user, in list order.
 */
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using ZenvaFen.Security;
using ZenvaFen.Settings;
using User = SelteRia.Model.User;

namespace SelteRia.Business;

public partial class UserData
{
    public async Task SendActivationEmail(IEnumerable<long> userIds, int requestorId)
    {
        IEnumerable<User?> users = await GetUserList(userIds, requestorId);
        // First throws when no AccountActivateEmail template is returned, so no user is sent
        // anything in that case.
        MessageTemplate template = (await Messaging.Messaging.GetSystemMessageTemplates("AccountActivateEmail", requestorId)).First();

        foreach (var user in users)
        {
            var path = Settings.GetSetting("TDS_AuthenticationPath");
            var token = await CreateUserActivationToken(user.ID);
            // The token is uppercased after conversion to a string, so the link reads path +
            // "/Activate/" + TOKEN.
            var link = Security.ProcessPathDomain(path + "/Activate/" + token.ToString().ToUpper());

            var message = new Message
            {
                Sender = 1,
                SchoolID = 1,
                ClientSystemID = 1,
                Distribution =
                    new List<DistributionType>
                    {
                        DistributionType.Email
                    },
                Title = template.Subject,
                Content = template.Body.Replace("[ActivationLink]", link),
                Recipients =
                    new List<MessageRecipient>
                    {
                        new MessageRecipient
                        {
                            RecipientType = RecipientType.User,
                            RecipientID = (int)user.ID,
                            CustomTarget =
                                (user.Emails.FirstOrDefault(a => a.Primary) ?? user.Emails.FirstOrDefault())?.Address
                        }
                    },
                Attachments =
                    new List<MessageAttachment>()
            };

            // Each template attachment is copied as embedded content with a freshly generated Guid
            // per message.
            foreach (var attachment in template.Attachments)
                message.Attachments.Add(new MessageAttachment
                {
                    Id = Guid.NewGuid(),
                    Mime = attachment.Mime,
                    Title = attachment.Name,
                    Content = attachment.Data,
                    Embedded = true
                });

            await message.Store();
        }
    }
}
