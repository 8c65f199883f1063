/*
 * Returns the number of access logs and one page of them, both for the session's school and
 * requester; the page and its size come from the request body.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Authentication;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class AccessLogsController : ServiceController
    {
        public Task<int> GetAccessLogCount() => AccessLogs.Count(SchoolId, RequestorId);

        public Task<IEnumerable<AccessLog>> GetAccessLogList([FromBody] JObject body) => AccessLogs.List(SchoolId, body.Arg<int>("page"), body.Arg<int>("pageSize"), RequestorId);
    }
}
