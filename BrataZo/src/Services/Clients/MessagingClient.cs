// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Messages are identified by Guid values for delete and mark-read, while threads are requested
    /// by a page number and int user ids.
    /// </summary>
    public class MessagingClient : ServiceClientBase
    {
        public MessagingClient() : base("Messaging") { }

        public Task Messaging_DeleteAsync(IEnumerable<Guid> messageIds) => Call(new { messageIds });
        public Task<ICollection<UserInfo>> Messaging_GetContactsAsync() => Call<ICollection<UserInfo>>(null);
        public Task<string> Messaging_GetDigestAsync() => Call<string>(null);
        /// <summary>
        /// GetMergeFieldsAll passes null, whereas GetMergeFields filters by a context string.
        /// </summary>
        public Task<ICollection<TDS_MergeField>> Messaging_GetMergeFieldsAllAsync() => Call<ICollection<TDS_MergeField>>(null);
        public Task<ICollection<TDS_MergeField>> Messaging_GetMergeFieldsAsync(string context) => Call<ICollection<TDS_MergeField>>(new { context });
        public Task<ICollection<MessageThreadDigest>> Messaging_GetSummaryAsync() => Call<ICollection<MessageThreadDigest>>(null);
        /// <summary>
        /// GetThread sends page and userIds together; this method checks neither, and both go to
        /// Call as given.
        /// </summary>
        public Task<ICollection<MessageDigest>> Messaging_GetThreadAsync(int page, IEnumerable<int> userIds) => Call<ICollection<MessageDigest>>(new { page, userIds });
        public Task<ICollection<MessageThreadDigest>> Messaging_GetUnreadAsync() => Call<ICollection<MessageThreadDigest>>(null);
        /// <summary>
        /// MarkRead and Delete both take a sequence of Guids, so several messages are handled in
        /// one call.
        /// </summary>
        public Task Messaging_MarkReadAsync(IEnumerable<Guid> messageIds) => Call(new { messageIds });
        public Task Messaging_SendAsync(Message message) => Call(new { message });
        /// <summary>
        /// SendGeneric sends the same message argument as Send, under the same property name; the
        /// two differ only in operation.
        /// </summary>
        public Task Messaging_SendGenericAsync(Message message) => Call(new { message });
    }
}
