/*
 * Static wrappers over the TasksClient service proxy for scheduled tasks. They cover counting with
 * a TaskFilter, plain, per-link and paged listing, lookup by id or name, creation, batch add and
 * update, and recycle, restore and delete. They also fetch and update executions. Every method
 * creates its own ServicesClient<TasksClient> in a using block, awaits exactly one call through
 * GetClient(), and returns the awaited value, so no client is kept between calls. Because the Task
 * alias names the threading type, the scheduled-task model is always written as
 * SelteRia.Model.ScheduledTasks.Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;
using Task = System.Threading.Tasks.Task;

namespace BrataZo.Client
{
    public class Tasks
    {
        /// <summary>
        /// The filter is passed through unchanged; the count comes entirely from the service.
        /// </summary>
        public static async Task<int> Count(TaskFilter filterExpression)
        {
            // The zero is replaced by the awaited count. If the call throws, the exception
            // propagates and zero is never returned.
            int count = 0;

            using (var client = new ServicesClient<TasksClient>())
            {
                count = await client.GetClient().Tasks_CountAsync(filterExpression);
            }

            return count;
        }



        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Task>> List()
        {
            // Empty-array starting value, overwritten by the awaited list; it is not a fallback
            // for failed calls.
            var tasks = new SelteRia.Model.ScheduledTasks.Task[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Task>;
            using (var client = new ServicesClient<TasksClient>())
            {
                tasks = await client.GetClient().Tasks_ListAsync();
            }
            return tasks;
        }



        /// <summary>
        /// LinkTypes and linkId together select the linked record whose tasks are listed; both go
        /// to the service as given.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Task>> ListForLink(LinkTypes type, int linkId)
        {
            var tasks = new SelteRia.Model.ScheduledTasks.Task[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Task>;
            using (var client = new ServicesClient<TasksClient>())
            {
                tasks = await client.GetClient().Tasks_ListForLinkAsync(type, linkId);
            }
            return tasks;
        }



        /// <summary>
        /// pageIndex and pageSize are forwarded without range checks, so their base and limits are
        /// whatever the service applies.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Task>> PagedList(int pageIndex, int pageSize)
        {
            var tasks = new SelteRia.Model.ScheduledTasks.Task[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Task>;
            using (var client = new ServicesClient<TasksClient>())
            {
                tasks = await client.GetClient().Tasks_PagedListAsync(pageIndex, pageSize);
            }
            return tasks;
        }



        /// <summary>
        /// Combines the link filter with paging in one request, with arguments in the order type,
        /// linkId, pageIndex, pageSize.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Task>> PagedListForLink(LinkTypes type, int linkId, int pageIndex, int pageSize)
        {
            var tasks = new SelteRia.Model.ScheduledTasks.Task[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Task>;
            using (var client = new ServicesClient<TasksClient>())
            {
                tasks = await client.GetClient().Tasks_PagedListForLinkAsync(type, linkId, pageIndex, pageSize);
            }
            return tasks;
        }



        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Task>> ListRecycled()
        {
            var tasks = new SelteRia.Model.ScheduledTasks.Task[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Task>;
            using (var client = new ServicesClient<TasksClient>())
            {
                tasks = await client.GetClient().Tasks_ListRecycledAsync();
            }
            return tasks;
        }



        public static async Task<SelteRia.Model.ScheduledTasks.Task> Get(int taskId)
        {
            SelteRia.Model.ScheduledTasks.Task task;
            using (var client = new ServicesClient<TasksClient>())
            {
                task = await client.GetClient().Tasks_GetAsync(taskId);
            }
            return task;
        }



        /// <summary>
        /// Looks a task up by name rather than id; the name string is sent unchanged.
        /// </summary>
        public static async Task<SelteRia.Model.ScheduledTasks.Task> Find(string name)
        {
            SelteRia.Model.ScheduledTasks.Task task;
            using (var client = new ServicesClient<TasksClient>())
            {
                task = await client.GetClient().Tasks_FindAsync(name);
            }
            return task;
        }



        /// <summary>
        /// Requests a new task with the given name from the service and returns the object it sends
        /// back.
        /// </summary>
        public static async Task<SelteRia.Model.ScheduledTasks.Task> New(string name)
        {
            SelteRia.Model.ScheduledTasks.Task task;
            using (var client = new ServicesClient<TasksClient>())
            {
                task = await client.GetClient().Tasks_NewAsync(name);
            }
            return task;
        }



        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Task>> Add(IEnumerable<SelteRia.Model.ScheduledTasks.Task> tasks)
        {
            var records = new SelteRia.Model.ScheduledTasks.Task[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Task>;
            using (var client = new ServicesClient<TasksClient>())
            {
                records = await client.GetClient().Tasks_AddAsync(tasks);
            }
            return records;
        }



        public static async Task<IEnumerable<SelteRia.Model.ScheduledTasks.Task>> Update(IEnumerable<SelteRia.Model.ScheduledTasks.Task> tasks)
        {
            var records = new SelteRia.Model.ScheduledTasks.Task[0] as IEnumerable<SelteRia.Model.ScheduledTasks.Task>;
            using (var client = new ServicesClient<TasksClient>())
            {
                records = await client.GetClient().Tasks_UpdateAsync(tasks);
            }
            return records;
        }



        /// <summary>
        /// Recycle uses a separate endpoint from Delete, and Restore takes the same task id to
        /// reverse it.
        /// </summary>
        public static async Task Recycle(int taskId)
        {
            using (var client = new ServicesClient<TasksClient>())
            {
                await client.GetClient().Tasks_RecycleAsync(taskId);
            }
        }



        public static async Task RecycleAll(int[] taskIds)
        {
            using (var client = new ServicesClient<TasksClient>())
            {
                await client.GetClient().Tasks_RecycleAllAsync(taskIds);
            }
        }



        /// <summary>
        /// Takes no arguments, so which tasks are recycled is decided by the service, not by any
        /// value passed from here.
        /// </summary>
        public static async Task RecycleAllForSchool()
        {
            using (var client = new ServicesClient<TasksClient>())
            {
                await client.GetClient().Tasks_RecycleAllForSchoolAsync();
            }
        }



        public static async Task Restore(int taskId)
        {
            using (var client = new ServicesClient<TasksClient>())
            {
                await client.GetClient().Tasks_RestoreAsync(taskId);
            }
        }




        /// <summary>
        /// Restores all listed ids in one request, mirroring RecycleAll.
        /// </summary>
        public static async Task RestoreAll(int[] taskIds)
        {
            using (var client = new ServicesClient<TasksClient>())
            {
                await client.GetClient().Tasks_RestoreAllAsync(taskIds);
            }
        }



        public static async Task Delete(int taskId)
        {
            using (var client = new ServicesClient<TasksClient>())
            {
                await client.GetClient().Tasks_DeleteAsync(taskId);
            }
        }



        public static async Task DeleteAll(int[] taskIds)
        {
            using (var client = new ServicesClient<TasksClient>())
            {
                await client.GetClient().Tasks_DeleteAllAsync(taskIds);
            }
        }



        /// <summary>
        /// Asks the service for the next execution of taskId and returns it as an Execution.
        /// </summary>
        public static async Task<Execution> NextTaskExecution(int taskId)
        {
            Execution execution;
            using (var client = new ServicesClient<TasksClient>())
            {
                execution = await client.GetClient().Tasks_NextTaskExecutionAsync(taskId);
            }
            return execution;
        }



        /// <summary>
        /// Sends all executions in one call and returns the service's result sequence, held in the
        /// variable named requests.
        /// </summary>
        public static async Task<IEnumerable<Execution>> UpdateExecution(IEnumerable<Execution> executions)
        {
            var requests = new Execution[0] as IEnumerable<Execution>;
            using (var client = new ServicesClient<TasksClient>())
            {
                requests = await client.GetClient().Tasks_UpdateExecutionAsync(executions);
            }
            return requests;
        }
    }
}
