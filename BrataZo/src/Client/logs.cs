/*
 * Reads log data from the service: an overall summary, counts and pages of entries for one
 * DataType or several, and counts and pages of system-log summary entries for a file id. Each
 * Count method matches a Get method with the same selection, so callers can size their paging
 * before fetching pages. Every call opens and disposes its own ServicesClient for LogsClient.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class Logs
    {
        public static async Task<LogSummary> GetLogSummary()
        {
            var summary = default(LogSummary);
            using (var client = new ServicesClient<LogsClient>())
            {
                summary = await client.GetClient().Logs_GetLogSummaryAsync();
            }
            return summary;
        }
        public static async Task<int> CountLogData(DataType type)
        {
            var count = 0;
            using (var client = new ServicesClient<LogsClient>())
            {
                count = await client.GetClient().Logs_CountLogDataAsync(type);
            }
            return count;
        }
        /// <summary>
        /// The count covers the whole DataType array in one service call rather than adding up
        /// per-type counts here.
        /// </summary>
        public static async Task<int> CountMultiLogData(DataType[] types)
        {
            var count = 0;
            using (var client = new ServicesClient<LogsClient>())
            {
                count = await client.GetClient().Logs_CountMultiLogDataAsync(types);
            }
            return count;
        }
        public static async Task<IEnumerable<LogSummaryEntry>> GetLogData(DataType type, int pageIndex, int pageSize)
        {
            var logs = default(IEnumerable<LogSummaryEntry>);
            using (var client = new ServicesClient<LogsClient>())
            {
                logs = await client.GetClient().Logs_GetLogDataAsync(type, pageIndex, pageSize);
            }
            return logs;
        }
        /// <summary>
        /// The service operation takes pageIndex and pageSize before types, which is the reverse of
        /// this method's parameter order, so the arguments are reordered here. Keep that mapping if
        /// either signature changes.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetMutliLogData(DataType[] types, int pageIndex, int pageSize)
        {
            var logs = default(IEnumerable<LogSummaryEntry>);
            using (var client = new ServicesClient<LogsClient>())
            {
                logs = await client.GetClient().Logs_GetMultiLogDataAsync(pageIndex, pageSize, types);
            }
            return logs;
        }
        public static async Task<int> CountSystemLogSummaryData(int fileId)
        {
            var count = 0;
            using (var client = new ServicesClient<LogsClient>())
            {
                count = await client.GetClient().Logs_CountSystemLogSummaryDataAsync(fileId);
            }
            return count;
        }
        /// <summary>
        /// The paging values go to the service unchanged, as in GetLogData, and fileId is passed
        /// along with them.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetSystemLogSummaryData(int fileId, int pageIndex, int pageSize)
        {
            var logs = default(IEnumerable<LogSummaryEntry>);
            using (var client = new ServicesClient<LogsClient>())
            {
                logs = await client.GetClient().Logs_GetSystemLogSummaryDataAsync(fileId, pageIndex, pageSize);
            }
            return logs;
        }
    }
}
