/*
 * Fetches an access-log count and a single page of access-log entries from the service. Each call
 * opens its own service client and disposes it once the awaited reply has returned.
 */
using BrataZo.Services;

namespace BrataZo.Client 
{ 
    public class AcessLogs
    {
        public static async Task<int> GetAccessLogCount()
        {
            int accessLogCount = 0;
            using (var client = new ServicesClient<AccessLogsClient>())
            {
                accessLogCount = await client
                    .GetClient()
                    .AccessLogs_GetAccessLogCountAsync();
            }

            return accessLogCount;
        }

        public static async Task<ICollection<AccessLog>> GetAccessLogList(int page, int pageSize)
        {
            ICollection<AccessLog> accessLogCount = new AccessLog[0];
            using (var client = new ServicesClient<AccessLogsClient>())
            {
                // page and pageSize are passed on unchecked, so zero or negative values reach the
                // service exactly as given.
                accessLogCount = await client
                    .GetClient()
                    .AccessLogs_GetAccessLogListAsync(page, pageSize);
            }

            return accessLogCount;
        }
    }
}
