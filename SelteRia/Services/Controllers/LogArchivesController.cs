/*
 * Lists the school's archived log files and fetches one by its blob file name through
 * LogArchiving.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class LogArchivesController : ServiceController
    {
        /// <summary>
        /// This overload passes the session's school with the name; the one below passes only the
        /// name.
        /// </summary>
        public Task<string> GetArchiveLogFile([FromBody] JObject body) => LogArchiving.GetArchiveFile(SchoolId, body.Arg<string>("blobFileName"), RequestorId);

        /// <summary>The school is the one the archive's name gives.</summary>
        public Task<string> GetArchiveLogFileFromLink([FromBody] JObject body) => LogArchiving.GetArchiveFile(body.Arg<string>("blobFileName"), RequestorId);

        public Task<IEnumerable<ArchiveLog>> GetArchiveLogList() => LogArchiving.GetArchiveLogList(SchoolId, RequestorId);
    }
}
