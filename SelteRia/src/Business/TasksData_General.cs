/*
 * Loads one scheduled task, with its executions, actions and occurrences shaped by
 * Task.Projection, either by ID or by school and name. Both methods check the requestor's access
 * first, then query a primary-connection context.
 */
namespace SelteRia.Business
{
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using SelteRia.DBData.Primary;
    using SelteRia.Model.ScheduledTasks;
    using ZenvaFen;
    using Task = SelteRia.Model.ScheduledTasks.Task;

    public partial class TasksData
    {
        public static async Task<Task> Get(int taskId, int requestorId, bool notRecycled = true)
        {
            // The check is awaited before the context is created, so no query runs until it
            // completes.
            await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

            using var _context = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
            // Tasks with any execution whose RecycledOn is set are skipped, and no match yields
            // null.
            return await _context.Tasks_Tasks
            .Include(a => a.Tasks_Executions)
            .Include(a => a.Tasks_AlertActions)
            .Include(a => a.Tasks_EmailActions)
            .Include(a => a.Tasks_PublishActions)
            .Include(a => a.Tasks_ReportActions)
            .Include(a => a.Tasks_StatusActions)
            .Include(a => a.Tasks_Occurrences)
            .Where(a => !a.Tasks_Executions.Any(a => a.RecycledOn != null) && a.ID == taskId)
            .Select(Task.Projection)
            .FirstOrDefaultAsync();
        }

        public static async Task<Task> GetByName(int schoolId, string name, int requestorId, bool notRecycled = true)
        {
            // Access is checked against the school, not against a task.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using var _context = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
            // Names match exactly and no order is set, so when two tasks in one school share a
            // name, either may be returned.
            return await _context.Tasks_Tasks
            .Include(a => a.Tasks_Executions)
            .Include(a => a.Tasks_AlertActions)
            .Include(a => a.Tasks_EmailActions)
            .Include(a => a.Tasks_PublishActions)
            .Include(a => a.Tasks_ReportActions)
            .Include(a => a.Tasks_StatusActions)
            .Include(a => a.Tasks_Occurrences)
            .Where(a => !a.Tasks_Executions.Any(a => a.RecycledOn != null) && a.SchoolID == schoolId && a.Name == name)
            .Select(Task.Projection)
            .FirstOrDefaultAsync();
        }
    }
}
