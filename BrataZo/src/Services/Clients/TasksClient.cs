// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class TasksClient : ServiceClientBase
    {
        public TasksClient() : base("Tasks") { }

        /// <summary>
        /// The model type is spelled SelteRia.Model.ScheduledTasks.Task throughout, because the
        /// bare name Task here is the awaitable every method returns.
        /// </summary>
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Task>> Tasks_AddAsync(IEnumerable<SelteRia.Model.ScheduledTasks.Task> tasks) => Call<ICollection<SelteRia.Model.ScheduledTasks.Task>>(new { tasks });
        /// <summary>
        /// The TaskFilter is stored by reference under the property filterExpression. Changes made
        /// to it after this call but before Call reads it are therefore seen.
        /// </summary>
        public Task<int> Tasks_CountAsync(TaskFilter filterExpression) => Call<int>(new { filterExpression });
        public Task Tasks_DeleteAllAsync(IEnumerable<int> taskIds) => Call(new { taskIds });
        public Task Tasks_DeleteAsync(int taskId) => Call(new { taskId });
        /// <summary>
        /// Both Find and New take just a name and return one task.
        /// </summary>
        public Task<SelteRia.Model.ScheduledTasks.Task> Tasks_FindAsync(string name) => Call<SelteRia.Model.ScheduledTasks.Task>(new { name });
        public Task<SelteRia.Model.ScheduledTasks.Task> Tasks_GetAsync(int taskId) => Call<SelteRia.Model.ScheduledTasks.Task>(new { taskId });
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Task>> Tasks_ListAsync() => Call<ICollection<SelteRia.Model.ScheduledTasks.Task>>(null);
        /// <summary>
        /// The LinkTypes value goes under the property type, and linkId goes beside it.
        /// </summary>
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Task>> Tasks_ListForLinkAsync(LinkTypes type, int linkId) => Call<ICollection<SelteRia.Model.ScheduledTasks.Task>>(new { type, linkId });
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Task>> Tasks_ListRecycledAsync() => Call<ICollection<SelteRia.Model.ScheduledTasks.Task>>(null);
        public Task<SelteRia.Model.ScheduledTasks.Task> Tasks_NewAsync(string name) => Call<SelteRia.Model.ScheduledTasks.Task>(new { name });
        public Task<Execution> Tasks_NextTaskExecutionAsync(int taskId) => Call<Execution>(new { taskId });
        /// <summary>
        /// pageIndex and pageSize are passed through unchecked, so zero or negative values reach
        /// Call unchanged.
        /// </summary>
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Task>> Tasks_PagedListAsync(int pageIndex, int pageSize) => Call<ICollection<SelteRia.Model.ScheduledTasks.Task>>(new { pageIndex, pageSize });
        /// <summary>
        /// Combines the link selection with paging in one object of four properties, in parameter
        /// order.
        /// </summary>
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Task>> Tasks_PagedListForLinkAsync(LinkTypes type, int linkId, int pageIndex, int pageSize) => Call<ICollection<SelteRia.Model.ScheduledTasks.Task>>(new { type, linkId, pageIndex, pageSize });
        public Task Tasks_RecycleAllAsync(IEnumerable<int> taskIds) => Call(new { taskIds });
        /// <summary>
        /// Passes null, so no argument identifies which school is meant.
        /// </summary>
        public Task Tasks_RecycleAllForSchoolAsync() => Call(null);
        public Task Tasks_RecycleAsync(int taskId) => Call(new { taskId });
        public Task Tasks_RestoreAllAsync(IEnumerable<int> taskIds) => Call(new { taskIds });
        public Task Tasks_RestoreAsync(int taskId) => Call(new { taskId });
        public Task<ICollection<SelteRia.Model.ScheduledTasks.Task>> Tasks_UpdateAsync(IEnumerable<SelteRia.Model.ScheduledTasks.Task> tasks) => Call<ICollection<SelteRia.Model.ScheduledTasks.Task>>(new { tasks });
        /// <summary>
        /// Executions are updated in their own batch, separately from the tasks themselves.
        /// </summary>
        public Task<ICollection<Execution>> Tasks_UpdateExecutionAsync(IEnumerable<Execution> executions) => Call<ICollection<Execution>>(new { executions });
    }
}
