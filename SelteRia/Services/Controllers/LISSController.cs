/*
 * Manages the school's LISS consumptions and their links to LISS configs. IntegrationData takes
 * the consumptions, counts, syncs and error logs, and LISSConfigData takes the configs. The two
 * groups read different body keys for the same consumption: IntegrationData actions read "id",
 * while LISSConfigData actions read "lissConsumptionId".
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class LISSController : ServiceController
    {
        public Task<int> CountLissErrorLog([FromBody] JObject body) => IntegrationData.GetLISSErrorLogCount(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// GetLISSConfigs passes neither school nor requestor, so every caller gets the same
        /// configs.
        /// </summary>
        public Task<IEnumerable<LISSConfig>> GetLISSConfigs() => LISSConfigData.GetLISSConfigs();

        public Task<IEnumerable<int>> GetLISSConsumptionConfigIds([FromBody] JObject body) => LISSConfigData.GetLISSConsumptionConfigIds(body.Arg<int>("lissConsumptionId"), RequestorId);

        public Task<IEnumerable<TimetableStructure>> GetLISSConsumptionTimetableStructure([FromBody] JObject body) =>
            LISSConfigData.GetLISSConsumptionTimetableStructure(body.Arg<int>("lissConsumptionId"), RequestorId);

        public Task<IEnumerable<LISSConsumption>> LISSConsumptionAdd([FromBody] JObject body) => IntegrationData.AddLISSConsumption(body.Arg<LISSConsumption[]>("consumptions"), SchoolId, RequestorId);

        public Task<int> LISSConsumptionCount() => IntegrationData.GetLISSConsumptionCount(SchoolId, RequestorId);

        public Task LISSConsumptionDelete([FromBody] JObject body) => IntegrationData.DeleteLISSConsumption(body.Arg<int>("id"), RequestorId);

        public Task<LISSConsumption> LISSConsumptionGet([FromBody] JObject body) => IntegrationData.GetLISSConsumption(body.Arg<int>("id"), RequestorId);

        /// <summary>
        /// ImmediateSync and ImmediateValidation both pass the consumption's "id" with the
        /// session's school and answer nothing.
        /// </summary>
        public Task LISSConsumptionImmediateSync([FromBody] JObject body) => IntegrationData.IntiateImmediateSyncLISSIntegrations(body.Arg<int>("id"), SchoolId, RequestorId);

        public Task LISSConsumptionImmediateValidation([FromBody] JObject body) => IntegrationData.IntiateImmediateLISSValidation(body.Arg<int>("id"), SchoolId, RequestorId);

        public Task<IEnumerable<LISSConsumption>> LISSConsumptionList() => IntegrationData.GetLISSConsumptions(SchoolId, RequestorId);

        /// <summary>
        /// LISSConsumptionNew returns without a Task and passes only the requestor.
        /// </summary>
        public LISSConsumption LISSConsumptionNew() => IntegrationData.GetNewLISSConsumption(RequestorId);

        /// <summary>
        /// The paged list shares GetLISSConsumptions with LISSConsumptionList and adds "pageIndex"
        /// and "pageSize" from the body.
        /// </summary>
        public Task<IEnumerable<LISSConsumption>> LISSConsumptionPagedList([FromBody] JObject body) =>
            IntegrationData.GetLISSConsumptions(SchoolId, RequestorId, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"));

        /// <summary>
        /// RemoveFiles passes true as the last argument, a flag fixed here.
        /// </summary>
        public Task LISSConsumptionRemoveFiles([FromBody] JObject body) => IntegrationData.DeleteLISSIntegrationFiles(body.Arg<int>("id"), RequestorId, true);

        /// <summary>
        /// Update passes no school id, unlike Add, which passes the session's school.
        /// </summary>
        public Task<IEnumerable<LISSConsumption>> LISSConsumptionUpdate([FromBody] JObject body) => IntegrationData.UpdateLISSConsumption(body.Arg<LISSConsumption[]>("consumptions"), RequestorId);

        /// <summary>
        /// Error logs page with the same "pageIndex" and "pageSize" keys; CountLissErrorLog gives
        /// the total for the same "id".
        /// </summary>
        public Task<IEnumerable<SIFErrorLog>> LissErrorLogs([FromBody] JObject body) =>
            IntegrationData.GetLISSErrorLogs(body.Arg<int>("id"), RequestorId, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"));

        /// <summary>
        /// The config update sends the whole "lissConfigIds" array for one consumption in a single
        /// call.
        /// </summary>
        public Task UpdateLISSConsumptionConfig([FromBody] JObject body) =>
            LISSConfigData.UpdateLISSConsumptionConfig(body.Arg<int>("lissConsumptionId"), body.Arg<int[]>("lissConfigIds"), RequestorId);
    }
}
