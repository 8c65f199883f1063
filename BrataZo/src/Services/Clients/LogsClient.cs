// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Each paged getter has a matching count: CountLogData for GetLogData, CountMultiLogData for
    /// GetMultiLogData, and CountSystemLogSummaryData for GetSystemLogSummaryData.
    /// </summary>
    public class LogsClient : ServiceClientBase
    {
        public LogsClient() : base("Logs") { }

        public Task<int> Logs_CountLogDataAsync(DataType type) => Call<int>(new { type });
        public Task<int> Logs_CountMultiLogDataAsync(IEnumerable<DataType> types) => Call<int>(new { types });
        public Task<int> Logs_CountSystemLogSummaryDataAsync(int fileId) => Call<int>(new { fileId });
        public Task<ICollection<LogSummaryEntry>> Logs_GetLogDataAsync(DataType type, int pageIndex, int pageSize) => Call<ICollection<LogSummaryEntry>>(new { type, pageIndex, pageSize });
        public Task<LogSummary> Logs_GetLogSummaryAsync() => Call<LogSummary>(null);
        /// <summary>
        /// Takes pageIndex and pageSize before types, while the matching count takes only types.
        /// The values travel as named properties, so the parameter order matters only to callers.
        /// </summary>
        public Task<ICollection<LogSummaryEntry>> Logs_GetMultiLogDataAsync(int pageIndex, int pageSize, IEnumerable<DataType> types) => Call<ICollection<LogSummaryEntry>>(new { pageIndex, pageSize, types });
        public Task<ICollection<LogSummaryEntry>> Logs_GetSystemLogSummaryDataAsync(int fileId, int pageIndex, int pageSize) => Call<ICollection<LogSummaryEntry>>(new { fileId, pageIndex, pageSize });
    }
}
