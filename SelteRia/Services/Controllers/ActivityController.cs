/*
 * Serves sign-in and activity summaries for one school or, in the _Admin forms, without a school,
 * along with the publishing summary and a restart of one publish job.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class ActivityController : ServiceController
    {
        /// <summary>
        /// A schoolId in the body wins, and when it yields null the session's SchoolId is used:
        /// {"schoolId":7} asks for school 7 and {} asks for the session's school.
        /// </summary>
        public Task<ActivitySummaryEntry_Aggregate> GetActivityLogins([FromBody] JObject body) =>
            AuthenticationData.GetActivitySummary_Logins(body.Arg<int?>("schoolId") ?? SchoolId, RequestorId);

        public Task<ActivitySummaryEntry_Aggregate> GetActivityLogins_Admin() => AuthenticationData.GetActivitySummary_Logins_Admin(RequestorId);

        public Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary([FromBody] JObject body) =>
            AuthenticationData.GetActivitySummary(body.Arg<int?>("schoolId") ?? SchoolId, RequestorId);

        public Task<IEnumerable<ActivitySummaryEntry>> GetActivitySummary_Admin() => AuthenticationData.GetActivitySummary_Admin(RequestorId);

        public Task<IEnumerable<ActivitySummaryEntry_Publishing>> GetActivityPublishing() => SystemIO.GetActivitySummary_Publishing(Logger);

        /// <summary>
        /// Unlike the summaries, schoolId here has no fallback to the session's school.
        /// </summary>
        public Task RestartActivityPublishing([FromBody] JObject body) =>
            SystemIO.RestartPublish(body.Arg<int>("schoolId"), body.Arg<TDS_SystemFileDetails.SystemFileType>("fileType"), body.Arg<long>("id"));
    }
}
