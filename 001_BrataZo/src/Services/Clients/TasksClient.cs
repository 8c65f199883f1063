// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class TasksClient : ServiceClientBase
    {
        public TasksClient() : base("Tasks") { }

        public System.Threading.Tasks.Task<ICollection<Task>> Tasks_AddAsync(IEnumerable<Task> tasks) => Call<ICollection<Task>>(new { tasks });
        public System.Threading.Tasks.Task<int> Tasks_CountAsync(TaskFilter filterExpression) => Call<int>(new { filterExpression });
        public System.Threading.Tasks.Task Tasks_DeleteAllAsync(IEnumerable<int> taskIds) => Call(new { taskIds });
        public System.Threading.Tasks.Task Tasks_DeleteAsync(int taskId) => Call(new { taskId });
        public System.Threading.Tasks.Task<Task> Tasks_FindAsync(string name) => Call<Task>(new { name });
        public System.Threading.Tasks.Task<Task> Tasks_GetAsync(int taskId) => Call<Task>(new { taskId });
        public System.Threading.Tasks.Task<ICollection<Task>> Tasks_ListAsync() => Call<ICollection<Task>>(null);
        public System.Threading.Tasks.Task<ICollection<Task>> Tasks_ListForLinkAsync(LinkTypes type, int linkId) => Call<ICollection<Task>>(new { type, linkId });
        public System.Threading.Tasks.Task<ICollection<Task>> Tasks_ListRecycledAsync() => Call<ICollection<Task>>(null);
        public System.Threading.Tasks.Task<Task> Tasks_NewAsync(string name) => Call<Task>(new { name });
        public System.Threading.Tasks.Task<Execution> Tasks_NextTaskExecutionAsync(int taskId) => Call<Execution>(new { taskId });
        public System.Threading.Tasks.Task<ICollection<Task>> Tasks_PagedListAsync(int pageIndex, int pageSize) => Call<ICollection<Task>>(new { pageIndex, pageSize });
        public System.Threading.Tasks.Task<ICollection<Task>> Tasks_PagedListForLinkAsync(LinkTypes type, int linkId, int pageIndex, int pageSize) => Call<ICollection<Task>>(new { type, linkId, pageIndex, pageSize });
        public System.Threading.Tasks.Task Tasks_RecycleAllAsync(IEnumerable<int> taskIds) => Call(new { taskIds });
        public System.Threading.Tasks.Task Tasks_RecycleAllForSchoolAsync() => Call(null);
        public System.Threading.Tasks.Task Tasks_RecycleAsync(int taskId) => Call(new { taskId });
        public System.Threading.Tasks.Task Tasks_RestoreAllAsync(IEnumerable<int> taskIds) => Call(new { taskIds });
        public System.Threading.Tasks.Task Tasks_RestoreAsync(int taskId) => Call(new { taskId });
        public System.Threading.Tasks.Task<ICollection<Task>> Tasks_UpdateAsync(IEnumerable<Task> tasks) => Call<ICollection<Task>>(new { tasks });
        public System.Threading.Tasks.Task<ICollection<Execution>> Tasks_UpdateExecutionAsync(IEnumerable<Execution> executions) => Call<ICollection<Execution>>(new { executions });
    }
}
