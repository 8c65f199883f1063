/*
 * Static wrappers that forward each messaging operation to a MessagingClient obtained from a
 * ServicesClient, await the remote call and return its result unchanged. Each method creates its
 * own ServicesClient and disposes it when the method exits. As a result, no client or state is
 * shared between calls, and the methods can be called in any order.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Messaging
    {
        public static async Task<IEnumerable<TDS_MergeField>> GetMergeFields(string context)
        {
            // The await keeps the client alive until the call finishes, because the using
            // declaration disposes it only at the end of the method, after the awaited result is
            // in hand.
            using var client = new ServicesClient<MessagingClient>();
            return await client.GetClient().Messaging_GetMergeFieldsAsync(context);
        }
        public static async Task<IEnumerable<TDS_MergeField>> GetMergeFieldsAll()
        {
            using var client = new ServicesClient<MessagingClient>();
            return await client.GetClient().Messaging_GetMergeFieldsAllAsync();
        }
        public static async Task<IEnumerable<UserInfo>> GetContacts()
        {
            using var client = new ServicesClient<MessagingClient>();
            return await client.GetClient().Messaging_GetContactsAsync();
        }
        public static async Task<IEnumerable<MessageDigest>> GetThread(IEnumerable<int> userIds, int page)
        {
            using var client = new ServicesClient<MessagingClient>();
            // The service method takes the page first and the user ids second, the reverse of this
            // wrapper's parameter order.
            return await client.GetClient().Messaging_GetThreadAsync(page, userIds);
        }
        public static async Task<IEnumerable<MessageThreadDigest>> GetUnread()
        {
            using var client = new ServicesClient<MessagingClient>();
            return await client.GetClient().Messaging_GetUnreadAsync();
        }
        public static async Task<IEnumerable<MessageThreadDigest>> GetSummary()
        {
            using var client = new ServicesClient<MessagingClient>();
            return await client.GetClient().Messaging_GetSummaryAsync();
        }
        public static async Task<string> GetDigest()
        {
            using var client = new ServicesClient<MessagingClient>();
            return await client.GetClient().Messaging_GetDigestAsync();
        }
        /// <summary>
        /// Send and SendGeneric pass the same Message type to two different service operations and
        /// return nothing.
        /// </summary>
        public static async Task Send(Message message)
        {
            using var client = new ServicesClient<MessagingClient>();
            await client.GetClient().Messaging_SendAsync(message);
        }
        public static async Task SendGeneric(Message message)
        {
            using var client = new ServicesClient<MessagingClient>();
            await client.GetClient().Messaging_SendGenericAsync(message);
        }
        /// <summary>
        /// MarkRead and Delete pass the whole collection of message ids in a single call rather
        /// than sending one request per id.
        /// </summary>
        public static async Task MarkRead(IEnumerable<Guid> messageIds)
        {
            using var client = new ServicesClient<MessagingClient>();
            await client.GetClient().Messaging_MarkReadAsync(messageIds);
        }
        public static async Task Delete(IEnumerable<Guid> messageIds)
        {
            using var client = new ServicesClient<MessagingClient>();
            await client.GetClient().Messaging_DeleteAsync(messageIds);
        }
    }
}
