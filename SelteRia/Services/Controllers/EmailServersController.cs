/*
 * Configures the school's outgoing e-mail server through EmailServerData, keeping one server
 * record per school. The record is read, added, updated, recycled and connection-tested with the
 * session's school and requestor ids.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Email;
using SelteRia.Model.Email;

namespace SelteRia.Services
{
    public class EmailServersController : ServiceController
    {
        public Task<TDS_EmailServer> Add([FromBody] JObject body) => EmailServerData.AddEmailServer(body.Arg<TDS_EmailServer>("server"), SchoolId, RequestorId);

        public Task<TDS_EmailServer> Get() => EmailServerData.GetEmailServerBySchool(SchoolId, RequestorId);

        /// <summary>
        /// Only GetFromEmailAddresses calls EmailServer directly and passes no requestor, only the
        /// school id and null.
        /// </summary>
        public Task<IEnumerable<TDS_SendFromAddress>> GetFromEmailAddresses() => EmailServer.GetConfiguredSendAddresses(SchoolId, null);

        public Task Recycle() => EmailServerData.RecycleEmailServerBySchool(SchoolId, RequestorId);

        public Task TestConnection() => EmailServerData.TestConnection(SchoolId, RequestorId);

        public Task<TDS_EmailServer> Update([FromBody] JObject body) => EmailServerData.UpdateEmailServer(body.Arg<TDS_EmailServer>("server"), SchoolId, RequestorId);
    }
}
