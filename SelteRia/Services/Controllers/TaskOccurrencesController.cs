/*
 * Serves the occurrences of a scheduled task through TasksData. Single calls read occurrenceId,
 * and the All forms of delete, recycle and restore take an occurrenceIds array in one call. Added
 * and updated occurrences are passed on one at a time, and the reply is a list of occurrences.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model.ScheduledTasks;
using Task = System.Threading.Tasks.Task;

namespace SelteRia.Services
{
    /// <summary>005 adds and updates one occurrence a call.</summary>
    public class TaskOccurrencesController : ServiceController
    {
        public Task<IEnumerable<Occurrence>> Add([FromBody] JObject body) => body.Arg<Occurrence[]>("occurrences").OneByOne(occurrence => TasksData.AddOccurrence(occurrence, RequestorId));

        /// <summary>
        /// DeleteAll passes the whole id array to one TasksData call, while Delete takes a single
        /// occurrenceId.
        /// </summary>
        public Task DeleteAll([FromBody] JObject body) => TasksData.DeleteOccurrences(body.Arg<int[]>("occurrenceIds"), RequestorId);

        public Task Delete([FromBody] JObject body) => TasksData.DeleteOccurrence(body.Arg<int>("occurrenceId"), RequestorId);

        public Task<Occurrence> Get([FromBody] JObject body) => TasksData.GetOccurrence(body.Arg<int>("occurrenceId"), true, RequestorId);

        public Task<IEnumerable<Occurrence>> ListForTask([FromBody] JObject body) => TasksData.GetOccurrenceList(body.Arg<int>("taskId"), RequestorId);

        /// <summary>
        /// ListForTask uses the overload without a flag, while the recycled list passes false.
        /// </summary>
        public Task<IEnumerable<Occurrence>> ListRecycledForTask([FromBody] JObject body) => TasksData.GetOccurrenceList(body.Arg<int>("taskId"), false, RequestorId);

        /// <summary>
        /// New returns the occurrence directly, with no Task.
        /// </summary>
        public Occurrence New([FromBody] JObject body) => TasksData.GetNewOccurrence(body.Arg<int>("taskId"), RequestorId);

        public Task RecycleAll([FromBody] JObject body) => TasksData.RecycleOccurrences(body.Arg<int[]>("occurrenceIds"), RequestorId);

        public Task Recycle([FromBody] JObject body) => TasksData.RecycleOccurrence(body.Arg<int>("occurrenceId"), RequestorId);

        public Task RestoreAll([FromBody] JObject body) => TasksData.RestoreOccurrences(body.Arg<int[]>("occurrenceIds"), RequestorId);

        public Task Restore([FromBody] JObject body) => TasksData.RestoreOccurrence(body.Arg<int>("occurrenceId"), RequestorId);

        public Task<IEnumerable<Occurrence>> Update([FromBody] JObject body) => body.Arg<Occurrence[]>("occurrences").OneByOne(occurrence => TasksData.UpdateOccurrence(occurrence, RequestorId));
    }
}
