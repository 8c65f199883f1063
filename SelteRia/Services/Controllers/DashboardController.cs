/*
 * Exposes the requesting user's dashboard for the session's school as service actions. Each action
 * hands off to DashboardData in one line, with the school and requestor ids taken from the
 * session, so a caller never names whose dashboard it reads or changes.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;

namespace SelteRia.Services
{
    /// <summary>
    /// The caller's dashboard in its school and its widgets' activities and contacts (001 DashboardClient).
    /// </summary>
    public class DashboardController : ServiceController
    {
        public Task<IEnumerable<MP_GetActivityResult>> Activities() => DashboardData.ActivityListByUser(SchoolId, RequestorId);
        public Task<Dashboard> Add([FromBody] JObject body) => DashboardData.Add(body.Arg<Dashboard>("dashboard"), SchoolId, RequestorId);
        public Task<IEnumerable<MP_GetContactResult>> Contacts() => DashboardData.ContactList(SchoolId, RequestorId);
        public Task Delete() => DashboardData.Delete(SchoolId, RequestorId);
        /// <summary>
        /// Only Get also passes the session's authentication id; Add and Update read the dashboard
        /// from the body key "dashboard", and Delete needs no body at all.
        /// </summary>
        public Task<Dashboard> Get() => DashboardData.Get(SchoolId, RequestorId, AuthenticationId);
        public Task<Dashboard> Update([FromBody] JObject body) => DashboardData.Update(body.Arg<Dashboard>("dashboard"), SchoolId, RequestorId);
    }
}
