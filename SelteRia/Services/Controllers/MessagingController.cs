/*
 * Sends and reads user messages through Messaging and Emailing. Both send actions first pass the
 * body's message through FromSession, so the sender, school and client system come from the
 * session. Send then stores the message, while SendGeneric e-mails it through the generic
 * template. Reads pass the requestor, and contacts and merge fields also pass the school.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Messaging;
using SelteRia.Model;
using MessagingData = SelteRia.Messaging.Messaging;

namespace SelteRia.Services
{
    public class MessagingController : ServiceController
    {
        public Task Delete([FromBody] JObject body) => MessagingData.Delete(body.Arg<Guid[]>("messageIds"), RequestorId);

        public Task<IEnumerable<UserInfo>> GetContacts() => MessagingData.GetContacts(SchoolId, RequestorId);

        public Task<string> GetDigest() => MessagingData.GetUserDigest(RequestorId);

        /// <summary>
        /// GetMergeFieldsAll passes null where GetMergeFields passes the body's "context".
        /// </summary>
        public Task<IEnumerable<NORLAVEX_MergeField>> GetMergeFieldsAll() => MessagingData.GetMergeFields(null, SchoolId, RequestorId);

        public Task<IEnumerable<NORLAVEX_MergeField>> GetMergeFields([FromBody] JObject body) => MessagingData.GetMergeFields(body.Arg<string>("context"), SchoolId, RequestorId);

        public Task<IEnumerable<MessageThreadDigest>> GetSummary() => MessagingData.GetSummary(RequestorId);

        /// <summary>
        /// GetThread reads by an array of "userIds" and a "page" number.
        /// </summary>
        public Task<IEnumerable<MessageDigest>> GetThread([FromBody] JObject body) => MessagingData.GetThread(body.Arg<int[]>("userIds"), body.Arg<int>("page"), RequestorId);

        public Task<IEnumerable<MessageThreadDigest>> GetUnread() => MessagingData.GetUnread(RequestorId);

        /// <summary>Stores the message (its sender, school and client system the session's) and queues it for the worker.</summary>
        public Task Send([FromBody] JObject body) => FromSession(body.Arg<Message>("message")).Store();

        /// <summary>The message's title and content in the generic template, to its recipients by its distributions.</summary>
        public Task SendGeneric([FromBody] JObject body) => SendGeneric(FromSession(body.Arg<Message>("message")));

        /// <summary>
        /// Title fills both of the first two arguments, which EmailTemplatesController fills from
        /// "subject" and "title"; the metadata copies the fields FromSession already set.
        /// </summary>
        private static Task SendGeneric(Message message) =>
            Emailing.SendGenericEmailTemplate(message.Title, message.Title, message.Content, message.Recipients, message.Distribution, message.Attachments, message.CustomDistribution,
                new MessageMetadata { Sender = message.Sender, SchoolID = message.SchoolID, ClientSystemID = message.ClientSystemID });

        /// <summary>
        /// Overwrites whatever the body set for these three fields and returns the same instance.
        /// </summary>
        private Message FromSession(Message message)
        {
            message.Sender = RequestorId;
            message.SchoolID = SchoolId;
            message.ClientSystemID = ClientSystemId;
            return message;
        }
    }
}
