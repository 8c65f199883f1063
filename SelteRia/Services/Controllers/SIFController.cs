/*
 * Exposes SIF integrated applications, their consumptions, sessions and error logs as actions
 * driven by the request body. Each action reads named properties from the JSON body with Arg and
 * passes them to IntegrationData, together with RequestorId and, where needed, SchoolId from
 * ServiceController. Collection reads, counts and adds are scoped by SchoolId, while gets, deletes
 * and updates addressed by id take only the id and RequestorId. Each paged variant calls the same
 * IntegrationData method as its unpaged list, adding pageIndex and pageSize from the body.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    /// <summary>005 deletes one application or consumption a call.</summary>
    public class SIFController : ServiceController
    {
        /// <summary>
        /// The "id" read here goes in the first argument of GetSIFErrorLogCount, the same position
        /// SIFErrorLogs uses, so the count and the paged error log list are keyed alike.
        /// </summary>
        public Task<int> CountSIFErrorLog([FromBody] JObject body) => IntegrationData.GetSIFErrorLogCount(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<SIFIntegratedApplication>> SIFAdd([FromBody] JObject body) =>
            IntegrationData.AddSIFApplication(body.Arg<SIFIntegratedApplication[]>("applications"), SchoolId, RequestorId);

        public Task<IEnumerable<SIFConsumption>> SIFConsumptionAdd([FromBody] JObject body) => IntegrationData.AddSIFConsumption(body.Arg<SIFConsumption[]>("consumptions"), SchoolId, RequestorId);

        public Task<int> SIFConsumptionCount() => IntegrationData.GetSIFConsumptionCount(SchoolId, RequestorId);

        /// <summary>
        /// OneByOne walks the ids array with a lambda that passes a single id to
        /// DeleteSIFConsumption, so the data layer never sees the batch. SIFSessionDelete, by
        /// contrast, hands its whole array over in one call.
        /// </summary>
        public Task SIFConsumptionDelete([FromBody] JObject body) => body.Arg<int[]>("ids").OneByOne(id => IntegrationData.DeleteSIFConsumption(id, RequestorId));

        public Task<SIFConsumption> SIFConsumptionGet([FromBody] JObject body) => IntegrationData.GetSIFConsumption(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Unlike the other calls addressed by id, the sync also passes SchoolId alongside the
        /// consumption id.
        /// </summary>
        public Task SIFConsumptionImmediateSync([FromBody] JObject body) => IntegrationData.IntiateImmediateSyncSIFIntegrations(body.Arg<int>("id"), SchoolId, RequestorId);

        public Task<IEnumerable<SIFConsumption>> SIFConsumptionList() => IntegrationData.GetSIFConsumptions(SchoolId, RequestorId);

        public SIFConsumption SIFConsumptionNew() => IntegrationData.GetNewSIFConsumption(RequestorId);

        public Task<IEnumerable<SIFConsumption>> SIFConsumptionPagedList([FromBody] JObject body) =>
            IntegrationData.GetSIFConsumptions(SchoolId, RequestorId, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"));

        public Task SIFConsumptionRemoveFiles([FromBody] JObject body) => IntegrationData.DeleteSIFIntegrationFiles(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// Unlike SIFUpdate, the consumption update passes no SchoolId, only the items and
        /// RequestorId.
        /// </summary>
        public Task<IEnumerable<SIFConsumption>> SIFConsumptionUpdate([FromBody] JObject body) => IntegrationData.UpdateSIFConsumption(body.Arg<SIFConsumption[]>("consumptions"), RequestorId);

        public Task<int> SIFCount() => IntegrationData.GetSIFApplicationCount(SchoolId, RequestorId);

        public Task SIFDelete([FromBody] JObject body) => body.Arg<int[]>("ids").OneByOne(id => IntegrationData.DeleteSIFApplication(id, RequestorId));

        public Task<IEnumerable<SIFErrorLog>> SIFErrorLogs([FromBody] JObject body) =>
            IntegrationData.GetSIFErrorLogs(body.Arg<int>("id"), RequestorId, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"));

        public Task<SIFIntegratedApplication> SIFGet([FromBody] JObject body) => IntegrationData.GetSIFApplication(body.Arg<int>("id"), RequestorId);

        public Task<IEnumerable<SIFIntegratedApplication>> SIFList() => IntegrationData.GetSIFApplications(SchoolId, RequestorId);

        public SIFIntegratedApplication SIFNew() => IntegrationData.GetNewSIFApplication(RequestorId);

        public Task<IEnumerable<SIFIntegratedApplication>> SIFPagedList([FromBody] JObject body) =>
            IntegrationData.GetSIFApplications(SchoolId, RequestorId, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"));

        /// <summary>
        /// Session ids are read as long rather than int and reach the data layer as a single array.
        /// </summary>
        public Task SIFSessionDelete([FromBody] JObject body) => IntegrationData.DeleteSIFApplicationSessions(body.Arg<long[]>("ids"), RequestorId);

        /// <summary>
        /// Sessions are looked up by the string "applicationKey" rather than by a numeric
        /// application id.
        /// </summary>
        public Task<IEnumerable<SIFApplicationSession>> SIFSessionList([FromBody] JObject body) => IntegrationData.GetSIFApplicationSessions(body.Arg<string>("applicationKey"), RequestorId);

        public Task<IEnumerable<SIFIntegratedApplication>> SIFUpdate([FromBody] JObject body) =>
            IntegrationData.UpdateSIFApplication(body.Arg<SIFIntegratedApplication[]>("applications"), SchoolId, RequestorId);
    }
}
