/*
 * Maintains maintenance messages through MaintenanceMessageData. No action passes the school, and
 * Count and List pass no requestor either, so every caller counts and lists the same messages.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Authentication.Model;

namespace SelteRia.Services
{
    public class MaintenanceMessagesController : ServiceController
    {
        /// <summary>
        /// Add and Update take a "messages" array and answer the records as MaintenanceMessageData
        /// returns them.
        /// </summary>
        public Task<IEnumerable<MaintenanceMessage>> Add([FromBody] JObject body) => MaintenanceMessageData.Add(body.Arg<MaintenanceMessage[]>("messages"), RequestorId);

        public Task<IEnumerable<MaintenanceMessage>> Update([FromBody] JObject body) => MaintenanceMessageData.Update(body.Arg<MaintenanceMessage[]>("messages"), RequestorId);

        public Task<int> Count() => MaintenanceMessageData.Count();

        public Task<IEnumerable<MaintenanceMessage>> List() => MaintenanceMessageData.List();

        public Task<MaintenanceMessage> Get([FromBody] JObject body) => MaintenanceMessageData.Get(body.Arg<int>("maintenanceMessageId"), RequestorId);

        /// <summary>
        /// New returns without a Task and passes only the requestor.
        /// </summary>
        public MaintenanceMessage New() => MaintenanceMessageData.New(RequestorId);

        public Task Delete([FromBody] JObject body) => MaintenanceMessageData.Delete(body.Arg<int>("maintenanceMessageId"), RequestorId);

        /// <summary>
        /// DeleteAll and RestoreAll use the array overloads of Delete and Restore with
        /// "maintenanceMessageIds"; Recycle has only the single-id form.
        /// </summary>
        public Task DeleteAll([FromBody] JObject body) => MaintenanceMessageData.Delete(body.Arg<int[]>("maintenanceMessageIds"), RequestorId);

        public Task Recycle([FromBody] JObject body) => MaintenanceMessageData.Recycle(body.Arg<int>("maintenanceMessageId"), RequestorId);

        public Task Restore([FromBody] JObject body) => MaintenanceMessageData.Restore(body.Arg<int>("maintenanceMessageId"), RequestorId);

        public Task RestoreAll([FromBody] JObject body) => MaintenanceMessageData.Restore(body.Arg<int[]>("maintenanceMessageIds"), RequestorId);
    }
}
