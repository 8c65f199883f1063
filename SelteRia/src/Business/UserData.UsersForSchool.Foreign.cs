/*
 * Sends a templated update message to each requested user who appears in the requestor's school
 * user list, then sends all queued messages in one pass. The user list is fetched once and
 * filtered by the given ids. For each match, a body and subject are built from the
 * UPDATE_PLATFORM_USERS template, a message is queued for that single recipient, and the
 * template's attachments are attached to it.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using SelteRia.Model;
using AuthType = SelteRia.DBData.Authentication.Model;
using PrimaryType = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class UserData
    {
        public static async Task UpdateUsers(IEnumerable<long> userIds, int requestorId)
        {
            try
            {
                var users = await GetUsersForSchool(0, requestorId);
                // The filter is deferred, so it runs again for Any and for the loop; ids not found
                // in the school list are dropped without notice.
                var activeUsers = users.Where(a => userIds.Contains(a.tds_UserID));
                if (activeUsers.Any())
                {
                    var template = MessageTemplate.GetMessageTemplate("UPDATE_PLATFORM_USERS");
                    var message = new Messaging.Message();
                    foreach (var user in activeUsers)
                    {
                        var messageBody = template.MessageBody;
                        messageBody = messageBody.Replace("{url}", $"{Config.TDSUrl}/");
                        messageBody = TokenReplacement(messageBody,
                            $"{user.FirstName} {user.LastName}",
                            "");
                        // Outside PROD the runtime mode is appended: with RuntimeMode "UAT" the
                        // subject is "TDS: <template subject> - UAT", while "prod" matches after
                        // ToUpper and gets no suffix.
                        string? subject = new StringBuilder($"TDS: {template.MessageSubject}").Append(string.IsNullOrWhiteSpace(Config.RuntimeMode) || Config.RuntimeMode.ToUpper() != "PROD" ? $" - {Config.RuntimeMode}" : null).ToString();
                        Guid messgaeId = await message.CreateMessage(requestorId, subject, messageBody, new int[] { ((int)user.tds_UserID) }, true, null);
                        if (template.MessageAttachment != null)
                            foreach (var attachment in template.MessageAttachment)
                                await TDSMessageAttachment.CreateMessageAttachment(messgaeId, attachment.FileName, attachment.ContentType, attachment.Base64Content, requestorId);
                    }
                    await message.SendQueuedMessages();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
