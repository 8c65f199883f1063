/*
 * Routes scheduled-task requests to TasksData, one expression-bodied action per operation. Each
 * action reads its arguments from the JSON body by key with Arg, adds RequestorId and often
 * SchoolId from ServiceController, and returns the data layer's result unchanged, keeping no state
 * between calls. The aliases are needed because the model type is also called Task: Task stays the
 * awaitable type and ScheduledTask is the model. Add, Update and UpdateExecution take arrays and
 * hand each element to a single-item TasksData method through OneByOne.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model.ScheduledTasks;
using SelteRia.SortingAndFiltering;
using Task = System.Threading.Tasks.Task;
using ScheduledTask = SelteRia.Model.ScheduledTasks.Task;

namespace SelteRia.Services
{
    /// <summary>The school's live tasks, unsorted and unfiltered unless the client sends a filter; 005 adds and updates one item a call.</summary>
    public class TasksController : ServiceController
    {
        /// <summary>
        /// Every element of the "tasks" array gets its own AddTask call, so a two-item array means
        /// two calls, and the results come back as one sequence.
        /// </summary>
        public Task<IEnumerable<ScheduledTask>> Add([FromBody] JObject body) => body.Arg<ScheduledTask[]>("tasks").OneByOne(task => TasksData.AddTask(task, RequestorId));

        /// <summary>
        /// If Arg yields null for "filterExpression", a newly constructed TaskFilter is passed
        /// instead, so GetTaskCount always receives a filter object.
        /// </summary>
        public Task<int> Count([FromBody] JObject body) => TasksData.GetTaskCount(SchoolId, true, body.Arg<TaskFilter>("filterExpression") ?? new TaskFilter(), RequestorId);

        public Task DeleteAll([FromBody] JObject body) => TasksData.DeleteTasks(body.Arg<int[]>("taskIds"), RequestorId);

        /// <summary>
        /// Takes one int "taskId"; DeleteAll takes an int array under "taskIds".
        /// </summary>
        public Task Delete([FromBody] JObject body) => TasksData.DeleteTask(body.Arg<int>("taskId"), RequestorId);

        public Task<ScheduledTask> Find([FromBody] JObject body) => TasksData.GetTask(SchoolId, body.Arg<string>("name"), true, RequestorId);

        public Task<ScheduledTask> Get([FromBody] JObject body) => TasksData.GetTask(body.Arg<int>("taskId"), true, RequestorId);

        public Task<IEnumerable<ScheduledTask>> List() => TasksData.GetTaskList(SchoolId, RequestorId);

        public Task<IEnumerable<ScheduledTask>> ListForLink([FromBody] JObject body) =>
            TasksData.GetTaskListForLink(body.Arg<ScheduledTask.LinkTypes>("type"), body.Arg<int>("linkId"), RequestorId);

        /// <summary>
        /// Same GetTaskList as List, but through the overload with a bool, here false, where Count
        /// and PagedList pass true.
        /// </summary>
        public Task<IEnumerable<ScheduledTask>> ListRecycled() => TasksData.GetTaskList(SchoolId, false, RequestorId);

        public ScheduledTask New([FromBody] JObject body) => TasksData.GetNewTask(body.Arg<string>("name"), SchoolId, RequestorId);

        public Task<Execution> NextTaskExecution([FromBody] JObject body) => TasksData.GetNextExecution(body.Arg<int>("taskId"));

        /// <summary>
        /// Paging is read from "pageIndex" and "pageSize"; sort and filter are always new TaskSort
        /// and TaskFilter objects, so no other body key changes order or selection.
        /// </summary>
        public Task<IEnumerable<ScheduledTask>> PagedList([FromBody] JObject body) =>
            TasksData.GetTaskListPaged(SchoolId, true, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"), new TaskSort(), new TaskFilter(), RequestorId);

        public Task<IEnumerable<ScheduledTask>> PagedListForLink([FromBody] JObject body) =>
            TasksData.GetTaskListPagedForLink(body.Arg<ScheduledTask.LinkTypes>("type"), body.Arg<int>("linkId"), true, body.Arg<int>("pageIndex"), body.Arg<int>("pageSize"), new TaskSort(), new TaskFilter(), RequestorId);

        public Task RecycleAll([FromBody] JObject body) => TasksData.RecycleTasks(body.Arg<int[]>("taskIds"), RequestorId);

        /// <summary>
        /// Reads no body and passes SchoolId in place of an id array.
        /// </summary>
        public Task RecycleAllForSchool() => TasksData.RecycleTasks(SchoolId, RequestorId);

        public Task Recycle([FromBody] JObject body) => TasksData.RecycleTask(body.Arg<int>("taskId"), RequestorId);

        public Task RestoreAll([FromBody] JObject body) => TasksData.RestoreTasks(body.Arg<int[]>("taskIds"), RequestorId);

        public Task Restore([FromBody] JObject body) => TasksData.RestoreTask(body.Arg<int>("taskId"), RequestorId);

        public Task<IEnumerable<ScheduledTask>> Update([FromBody] JObject body) => body.Arg<ScheduledTask[]>("tasks").OneByOne(task => TasksData.UpdateTask(task, RequestorId));

        /// <summary>
        /// Execution records come from the "executions" key, and each is sent on its own to
        /// UpdateExecution.
        /// </summary>
        public Task<IEnumerable<Execution>> UpdateExecution([FromBody] JObject body) => body.Arg<Execution[]>("executions").OneByOne(execution => TasksData.UpdateExecution(execution, RequestorId));
    }
}
