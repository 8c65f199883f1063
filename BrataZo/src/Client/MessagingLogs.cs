/*
 * Wrappers over a MessagingLogsClient that read paged email and internal message logs, single log
 * entries, their recipients and attachments, and delete internal log entries. Each method opens
 * its own ServicesClient in a using block, awaits the remote call inside it and returns the stored
 * result after the block. This means the client is disposed before the caller receives the value.
 * Email and internal logs have parallel method sets: a count, a paged list, one entry by id, and
 * that entry's recipients.
 */
using BrataZo.Services;
namespace BrataZo.Client
{
    public class MessagingLogs
    {
        public static async Task<int> GetEmailLogCount()
        {
            // The zero is only a placeholder that the awaited count overwrites before the return,
            // so a failing call ends in an exception from the await rather than a result of 0.
            var output = 0;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetEmailLogCountAsync();
            }
            return output;
        }
        /// <summary>
        /// The page and pageSize values go to the service unchanged, with no checks here for zero
        /// or negative values.
        /// </summary>
        public static async Task<IEnumerable<MessagingDigest>> GetEmailLogList(int page, int pageSize)
        {
            IEnumerable<MessagingDigest> output;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetEmailLogListAsync(page, pageSize);
            }
            return output;
        }
        /// <summary>
        /// Email and internal entries are fetched through separate service calls, even though both
        /// return a MessagingDigest.
        /// </summary>
        public static async Task<MessagingDigest> GetEmailLog(Guid messageId)
        {
            MessagingDigest output;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetEmailLogAsync(messageId);
            }
            return output;
        }
        public static async Task<IEnumerable<MessagingDigestRecipient>> GetEmailMessagingRecipients(Guid messageId)
        {
            IEnumerable<MessagingDigestRecipient> output;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetEmailMessagingRecipientsAsync(messageId);
            }
            return output;
        }
        public static async Task<int> GetInternalLogCount()
        {
            var output = 0;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetInternalLogCountAsync();
            }
            return output;
        }
        public static async Task<IEnumerable<MessagingDigest>> GetInternalLogList(int page, int pageSize)
        {
            IEnumerable<MessagingDigest> output;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetInternalLogListAsync(page, pageSize);
            }
            return output;
        }
        public static async Task<MessagingDigest> GetInternalLog(Guid messageId)
        {
            MessagingDigest output;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetInternalLogAsync(messageId);
            }
            return output;
        }
        public static async Task<IEnumerable<MessagingDigestRecipient>> GetInternalMessagingRecipients(Guid messageId)
        {
            IEnumerable<MessagingDigestRecipient> output;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetInternalMessagingRecipientsAsync(messageId);
            }
            return output;
        }
        /// <summary>
        /// No result is returned, so the using block only scopes the client around the awaited
        /// delete.
        /// </summary>
        public static async Task DeleteInternalLog(Guid messageId)
        {

            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                 await client.GetClient().MessagingLogs_DeleteInternalLogAsync(messageId);
            }
        }
        /// <summary>
        /// The attachment is identified by its message id together with its title, rather than by
        /// an id of its own.
        /// </summary>
        public static async Task<MessageAttachment> GetMessagingAttachment(Guid messageId, string title)
        {
            MessageAttachment output;
            using (var client = new ServicesClient<MessagingLogsClient>())
            {
                output = await client.GetClient().MessagingLogs_GetMessagingAttachmentAsync(messageId, title);
            }
            return output;
        }
    }
}
