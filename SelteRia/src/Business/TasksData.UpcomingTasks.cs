/*
 * Reads scheduled tasks straight from the primary database context for scheduling. Each method
 * opens its own context, runs one query and returns models built from the rows, with no access
 * checks. The methods cover tasks with an open run, tasks of one link type with their actions and
 * occurrences, and the latest completed publish date for each DOF file.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model.ScheduledTasks;
using Task = SelteRia.Model.ScheduledTasks.Task;

namespace SelteRia.Business
{
    public partial class TasksData
    {
        /// <summary>
        /// Returns every task that has at least one execution that is neither complete nor
        /// recycled.
        /// </summary>
        public static async Task<IEnumerable<Task>> GetUpcomingTasksAsync()
        {
            List<Task> tasks = new();
            using (DBData.Primary.TDSContext context = new(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // The inner join yields a task once per unfinished run; Distinct keeps a task
                // with several open runs to a single entry in the result.
                DBData.Primary.Model.Tasks_Task[] dtoTasks = await context
                    .Tasks_Tasks
                    .Join(context.Tasks_Executions, p => p.ID, q => q.TaskID, (p, q) => new { p, q })
                    .Where(o => !o.q.RecycledOn.HasValue && o.q.Complete.Equals(false))
                    .Select(m => m.p)
                    .Distinct()
                    .ToArrayAsync();

                foreach (DBData.Primary.Model.Tasks_Task dtoTask in dtoTasks)
                {
                    Task task = new(dtoTask);
                    tasks.Add(task);
                }
            }

            // A list with no tasks is returned when no open runs exist.
            return tasks;
        }

        public static async Task<IEnumerable<Task>> GetScheduleTasksAsync(Task.LinkTypes linkType)
        {
            using (DBData.Primary.TDSContext context = new(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // A task is left out if even one of its executions is recycled. A task with no
                // executions at all still passes this filter.
                Task[] _tasks = await context
                    .Tasks_Tasks
                    .Include(a => a.Tasks_Executions)
                    .Include(a => a.Tasks_AlertActions)
                    .Include(a => a.Tasks_EmailActions)
                    .Include(a => a.Tasks_PublishActions)
                    .Include(a => a.Tasks_ReportActions)
                    .Include(a => a.Tasks_StatusActions)
                    .Include(a => a.Tasks_Occurrences)
                    .Where(a => !a.Tasks_Executions.Any(a => a.RecycledOn.HasValue) && !a.RecycledOn.HasValue && a.LinkType == (int)linkType)
                    .Select(Task.Projection)
                    .ToArrayAsync();
                // The context is disposed only after the array has been fully read, so the
                // projection has finished.
                return _tasks;
            }
        }

        public static async Task<Dictionary<int, System.DateTime>> GetLastTaskExecutionDatesAsync(IEnumerable<int> dofIds)
        {
            // Seeding with MinValue keeps never-published fields in the result; a duplicate id in
            // dofIds makes Add throw.
            Dictionary<int, System.DateTime> result = new();

            foreach (int dofID in dofIds)
                result.Add(dofID, System.DateTime.MinValue);

            using (DBData.Primary.TDSContext context = new(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // Completed runs of tasks that publish one of the DOFs.
                var _publishes =
                await context.Tasks_Executions
                    .Join(context.Tasks_PublishActions, a => a.TaskID, a => a.TaskID, (a, b) => new {a, b})
                    .OrderByDescending(o => o.a.Date)
                    .Where(p => p.a.Complete && p.b.Type == (int)Model.ScheduledTasks.PublishAction.PublishFileType.DOF && dofIds.Contains(p.b.FileID))
                    .ToArrayAsync();

                // In-memory GroupBy keeps the descending Date order, so First is each file's
                // latest run.
                foreach (var _group in _publishes.GroupBy(p => p.b.FileID))
                    result[_group.Key] = _group.First().a.Date;
            }
            // Every key was seeded above and the query only returns files in dofIds, so the loop
            // overwrites values and never adds keys. A file with no completed run keeps MinValue.
            return result;
        }
    }
}
