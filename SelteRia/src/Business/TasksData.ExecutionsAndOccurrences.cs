/*
 * Reads task executions, the first occurrence of a task and a single publish action from the
 * primary database, each only after an access check has completed. Every method opens its own
 * TDSContext, joins the child table to Tasks_Tasks, and wraps each matching row in a model object
 * before the context is disposed. The notRecycled flag works the same way in each method that
 * takes it: true keeps rows with no RecycledOn value, and false keeps only recycled rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.ScheduledTasks;

namespace SelteRia.Business
{
    public partial class TasksData
    {
        /// <summary>
        /// Returns executions of every task in the school, recycled or not. The join to Tasks_Tasks
        /// is there to reach SchoolID, since executions are filtered by their parent task's school.
        /// </summary>
        public static async Task<IEnumerable<Execution>> GetTaskExecutionsAsync(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var records = new List<Execution>();
            using (TDSContext _context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var queryable =
                    _context.Tasks_Executions
                    .Join(
                        _context.Tasks_Tasks,
                        p => p.TaskID,
                        q => q.ID,
                        (p, q) => new { p, q }
                    )
                    .Where(h => h.q.SchoolID.Equals(schoolId))
                    .Select(h => h.p);

                // Enumerating inside the using block runs the query while the context is still
                // open; enumerating after disposal would fail.
                foreach (Tasks_Execution rec in queryable)
                {
                    records.Add(new Execution(rec));
                }
            }

            // An empty array is returned when the school has no matching executions.
            return records.ToArray();
        }

        public static async Task<IEnumerable<Execution>> GetTaskExecutionsAsync(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var records = new List<Execution>();
            using (TDSContext _context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // HasValue != notRecycled: with notRecycled true, an unrecycled row gives false !=
                // true and is kept, while a recycled row gives true != true and is dropped.
                var queryable =
                    _context.Tasks_Executions
                    .Join(
                        _context.Tasks_Tasks,
                        p => p.TaskID,
                        q => q.ID,
                        (p, q) => new { p, q }
                    )
                    .Where(h => h.q.SchoolID.Equals(schoolId) && (h.p.RecycledOn.HasValue != notRecycled))
                    .Select(h => h.p);

                foreach (Tasks_Execution rec in queryable)
                {
                    records.Add(new Execution(rec));
                }
            }

            return records.ToArray();
        }

        public static async Task<Occurrence?> GetTopTaskOccurrenceAsync(int taskId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);

            Occurrence? occurrence = null;
            using (TDSContext _context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Take(1) has no OrderBy, so the row returned is whichever the database yields
                // first.
                var queryable =
                    _context.Tasks_Occurrences
                        .Join(
                            _context.Tasks_Tasks,
                            p => p.TaskID,
                            q => q.ID,
                            (p, q) => new { p, q }
                        )
                        .Where(h => h.q.ID.Equals(taskId) && (h.p.RecycledOn.HasValue != notRecycled))
                        .Select(h => h.p)
                        .Take(1);

                foreach (Tasks_Occurrence rec in queryable)
                {
                    occurrence = new Occurrence(rec);
                }
            }

            // Stays null when the task has no occurrence in the requested recycled state.
            return occurrence;
        }

        public static async Task<PublishAction?> GetPublishActionsAsync(int actionId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessPublishActions_Throw(actionId, requestorId);

            PublishAction? result = null;
            using (TDSContext _context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Filters on the action's own ID; the join only keeps actions whose TaskID matches
                // an existing task.
                IQueryable<Tasks_PublishAction> queryable =
                    _context.Tasks_PublishActions
                        .Join(
                            _context.Tasks_Tasks,
                            p => p.TaskID,
                            q => q.ID,
                            (p, q) => new { p, q }
                        )
                        .Where(h => h.p.ID.Equals(actionId) && (h.p.RecycledOn.HasValue != notRecycled))
                        .Select(h => h.p);

                foreach (var rec in queryable)
                {
                    result = new PublishAction(rec);
                }
            }

            // The loop leaves the last matching row, or null when nothing matched.
            return result;
        }
    }
}
