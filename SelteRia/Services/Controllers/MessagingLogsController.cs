/*
 * Reads the school's e-mail and internal message logs through Messaging. It mixes static calls
 * with reads on a new Messaging instance per request.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Messaging;
using MessagingData = SelteRia.Messaging.Messaging;

namespace SelteRia.Services
{
    /// <summary>The e-mail log is the messages with an e-mail distribution; the internal log those with an in-app one.</summary>
    public class MessagingLogsController : ServiceController
    {
        public Task DeleteInternalLog([FromBody] JObject body) => MessagingData.DeleteMessage(body.Arg<Guid>("messageId"), RequestorId);

        /// <summary>
        /// GetEmailLog reads through GetMessage and GetInternalLog through RetrieveMessageAsync;
        /// both take a Guid "messageId".
        /// </summary>
        public Task<MessagingDigest> GetEmailLog([FromBody] JObject body) => new MessagingData().GetMessage(body.Arg<Guid>("messageId"), RequestorId);

        /// <summary>
        /// The e-mail count filters by DistributionType.Email, whereas the internal count comes
        /// from GetNewMessageCount.
        /// </summary>
        public Task<int> GetEmailLogCount() => MessagingData.GetMessageCount(SchoolId, Types.DistributionType.Email, RequestorId);

        public Task<IEnumerable<MessagingDigest>> GetEmailLogList([FromBody] JObject body) =>
            new MessagingData().Inbox(RequestorId, SchoolId, body.Arg<int>("page"), body.Arg<int>("pageSize"));

        public Task<MessagingDigest> GetInternalLog([FromBody] JObject body) => new MessagingData().RetrieveMessageAsync(body.Arg<Guid>("messageId"), RequestorId);

        public Task<int> GetInternalLogCount() => MessagingData.GetNewMessageCount(SchoolId, RequestorId);

        /// <summary>
        /// Both lists call Inbox with "page" and "pageSize"; only this one passes
        /// DistributionType.TDS.
        /// </summary>
        public Task<IEnumerable<MessagingDigest>> GetInternalLogList([FromBody] JObject body) =>
            new MessagingData().Inbox(RequestorId, SchoolId, body.Arg<int>("page"), body.Arg<int>("pageSize"), Types.DistributionType.TDS);

        /// <summary>
        /// An attachment is picked by its message's Guid together with the attachment's "title".
        /// </summary>
        public Task<MessageAttachment> GetMessagingAttachment([FromBody] JObject body) => MessagingData.GetAttachment(body.Arg<Guid>("messageId"), body.Arg<string>("title"), RequestorId);
    }
}
