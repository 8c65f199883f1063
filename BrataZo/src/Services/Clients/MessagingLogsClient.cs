// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Email logs and internal logs have parallel operations: a count, a paged list, a single
    /// digest by Guid and that message's recipients by Guid.
    /// </summary>
    public class MessagingLogsClient : ServiceClientBase
    {
        public MessagingLogsClient() : base("MessagingLogs") { }

        /// <summary>
        /// Within this class, a delete operation exists only for internal logs.
        /// </summary>
        public Task MessagingLogs_DeleteInternalLogAsync(Guid messageId) => Call(new { messageId });
        public Task<MessagingDigest> MessagingLogs_GetEmailLogAsync(Guid messageId) => Call<MessagingDigest>(new { messageId });
        public Task<int> MessagingLogs_GetEmailLogCountAsync() => Call<int>(null);
        /// <summary>
        /// Paging here uses page and pageSize rather than pageIndex, so the property Call receives
        /// is named page.
        /// </summary>
        public Task<ICollection<MessagingDigest>> MessagingLogs_GetEmailLogListAsync(int page, int pageSize) => Call<ICollection<MessagingDigest>>(new { page, pageSize });
        public Task<ICollection<MessagingDigestRecipient>> MessagingLogs_GetEmailMessagingRecipientsAsync(Guid messageId) => Call<ICollection<MessagingDigestRecipient>>(new { messageId });
        public Task<MessagingDigest> MessagingLogs_GetInternalLogAsync(Guid messageId) => Call<MessagingDigest>(new { messageId });
        public Task<int> MessagingLogs_GetInternalLogCountAsync() => Call<int>(null);
        public Task<ICollection<MessagingDigest>> MessagingLogs_GetInternalLogListAsync(int page, int pageSize) => Call<ICollection<MessagingDigest>>(new { page, pageSize });
        public Task<ICollection<MessagingDigestRecipient>> MessagingLogs_GetInternalMessagingRecipientsAsync(Guid messageId) => Call<ICollection<MessagingDigestRecipient>>(new { messageId });
        /// <summary>
        /// The attachment is requested by the message's Guid together with its title string; no
        /// attachment id is sent.
        /// </summary>
        public Task<MessageAttachment> MessagingLogs_GetMessagingAttachmentAsync(Guid messageId, string title) => Call<MessageAttachment>(new { messageId, title });
    }
}
