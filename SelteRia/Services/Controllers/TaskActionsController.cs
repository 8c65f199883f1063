/*
 * Serves a scheduled task's alert and publish actions through TasksData. Arrays from the body are
 * fed to TasksData one action at a time through OneByOne, and the reply is a list. Ids come from
 * differently named keys: id for deletes, actionId for single reads and taskId for lists and new
 * actions.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model.ScheduledTasks;
using Action = SelteRia.Model.ScheduledTasks.Action;
using Task = System.Threading.Tasks.Task;

namespace SelteRia.Services
{
    /// <summary>005 adds and updates one action a call.</summary>
    public class TaskActionsController : ServiceController
    {
        public Task<IEnumerable<AlertAction>> AddAlertAction([FromBody] JObject body) => body.Arg<AlertAction[]>("actions").OneByOne(action => TasksData.AddAlertAction(action, RequestorId));

        public Task<IEnumerable<PublishAction>> AddPublishAction([FromBody] JObject body) => body.Arg<PublishAction[]>("actions").OneByOne(action => TasksData.AddPublishAction(action, RequestorId));

        /// <summary>005 applies and answers nothing: the reply is the task's actions as stored.</summary>
        public Task<IEnumerable<Action>> ApplyAllActions([FromBody] JObject body) =>
            TasksData.ApplyActions(body.Arg<int>("taskId"), body.Arg<Action[]>("actions"), RequestorId).Then(() => TasksData.GetActions(body.Arg<int>("taskId"), RequestorId));

        /// <summary>
        /// The single id is wrapped in a collection expression so that the plural
        /// DeleteAlertActions can take it; publish actions have a single-id delete instead.
        /// </summary>
        public Task DeleteAlertAction([FromBody] JObject body) => TasksData.DeleteAlertActions([body.Arg<int>("id")], RequestorId);

        public Task DeletePublishAction([FromBody] JObject body) => TasksData.DeletePublishAction(body.Arg<int>("id"), RequestorId);

        public Task<AlertAction> GetAlertAction([FromBody] JObject body) => TasksData.GetAlertAction(body.Arg<int>("actionId"), RequestorId);

        /// <summary>
        /// GetPublishAction passes true, where GetAlertAction passes no flag;
        /// ListAlertActionForTask passes true as well.
        /// </summary>
        public Task<PublishAction> GetPublishAction([FromBody] JObject body) => TasksData.GetPublishAction(body.Arg<int>("actionId"), true, RequestorId);

        public Task<IEnumerable<AlertAction>> ListAlertActionForTask([FromBody] JObject body) => TasksData.GetAlertActionList(body.Arg<int>("taskId"), true, RequestorId);

        public Task<IEnumerable<Action>> ListAllActionsForTask([FromBody] JObject body) => TasksData.GetActions(body.Arg<int>("taskId"), RequestorId);

        public Task<IEnumerable<PublishAction>> ListPublishActionForTask([FromBody] JObject body) => TasksData.GetTaskPublishActionList(body.Arg<int>("taskId"), RequestorId);

        /// <summary>
        /// New actions come back directly rather than as a Task, and only an alert action also
        /// needs queryId.
        /// </summary>
        public AlertAction NewAlertAction([FromBody] JObject body) => TasksData.GetNewAlertAction(body.Arg<int>("taskId"), body.Arg<int>("queryId"), RequestorId);

        public PublishAction NewPublishAction([FromBody] JObject body) => TasksData.GetNewPublishAction(body.Arg<int>("taskId"), RequestorId);

        public Task<IEnumerable<AlertAction>> UpdateAlertAction([FromBody] JObject body) => body.Arg<AlertAction[]>("actions").OneByOne(action => TasksData.UpdateAlertAction(action, RequestorId));

        public Task<IEnumerable<PublishAction>> UpdatePublishAction([FromBody] JObject body) => body.Arg<PublishAction[]>("actions").OneByOne(action => TasksData.UpdatePublishAction(action, RequestorId));
    }
}
