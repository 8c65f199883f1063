// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class AccessLogsClient : ServiceClientBase
    {
        public AccessLogsClient() : base("AccessLogs") { }

        public Task<int> AccessLogs_GetAccessLogCountAsync() => Call<int>(null);
        public Task<ICollection<AccessLog>> AccessLogs_GetAccessLogListAsync(int page, int pageSize) => Call<ICollection<AccessLog>>(new { page, pageSize });
    }
}
