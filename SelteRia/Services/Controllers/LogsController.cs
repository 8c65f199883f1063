/*
 * Reads the change logs and a file's system log summary through LogData and LogSummary. Counts and
 * pages alike get a fresh ChangeLogSort and ChangeLogFilter on each call.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Logging;
using SelteRia.SortingAndFiltering;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Services
{
    /// <summary>The change logs unsorted and unfiltered; a file's system log is a daily organiser file's (SystemIO.GetSystemLogs).</summary>
    public class LogsController : ServiceController
    {
        /// <summary>
        /// A single "type" is wrapped in a one-element array so that single-type and multi-type
        /// counts share CountLogData; {"type": X} counts the same as {"types": [X]}.
        /// </summary>
        public Task<int> CountLogData([FromBody] JObject body) => LogData.CountLogData(SchoolId, [body.Arg<Log.DataType>("type")], new ChangeLogFilter(), RequestorId);

        public Task<int> CountMultiLogData([FromBody] JObject body) => LogData.CountLogData(SchoolId, body.Arg<Log.DataType[]>("types"), new ChangeLogFilter(), RequestorId);

        /// <summary>
        /// The file type is fixed to DOF, so "fileId" is read as a DOF's id. The count passes no
        /// requestor, while the paged read below does.
        /// </summary>
        public Task<int> CountSystemLogSummaryData([FromBody] JObject body) => LogData.CountSystemLogSummaryData(SchoolId, FileType.DOF, body.Arg<int>("fileId"), new ChangeLogFilter());

        public Task<IEnumerable<LogSummaryEntry>> GetLogData([FromBody] JObject body) =>
            LogData.GetLogData(SchoolId, body.Arg<Log.DataType>("type"), body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"), new ChangeLogSort(), new ChangeLogFilter(), RequestorId);

        /// <summary>
        /// GetLogSummary returns without a Task and builds the summary from the session's school
        /// and requestor.
        /// </summary>
        public LogSummary GetLogSummary() => LogSummary.GetLogSummary(SchoolId, RequestorId);

        public Task<IEnumerable<LogSummaryEntry>> GetMultiLogData([FromBody] JObject body) =>
            LogData.GetMultiLogData(SchoolId, body.Arg<Log.DataType[]>("types"), body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"), new ChangeLogSort(), new ChangeLogFilter(), RequestorId);

        public Task<IEnumerable<LogSummaryEntry>> GetSystemLogSummaryData([FromBody] JObject body) =>
            LogData.GetSystemLogSummaryData(SchoolId, FileType.DOF, body.Arg<int>("fileId"), body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"), new ChangeLogSort(), new ChangeLogFilter(), RequestorId);
    }
}
