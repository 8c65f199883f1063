using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.ScheduledTasks;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TasksData
    {
        /// <summary>
        /// Gets, for each passed DOF ID, the date of an incomplete, non-recycled execution of a task that publishes it, preferring the earliest one later than now.
        /// </summary>
        public static async Task<Dictionary<int, DateTime>> GetLastExecutionPublishedDOFsTodayAsync(IEnumerable<int> dofIds)
        {
            DateTime today = DatesAndTimes.Now;
            var output = new Dictionary<int, DateTime>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // A file can match several executions and several tasks, so the same FileID may
                // appear in many rows.
                var join = await db.Tasks_Executions
                    .Join(db.Tasks_PublishActions, p => p.TaskID, q => q.TaskID, (p, q) => new { Execution = p, PublishAction = q })
                    .Where(p => p.PublishAction.Type.Equals(SelteRia.Model.ScheduledTasks.PublishAction.PublishFileType.DOF) && dofIds.Contains(p.PublishAction.FileID) && p.Execution.Complete == false && p.Execution.RecycledOn == null)
                    .Select(p => new { Execution = p.Execution, PublishAction = p.PublishAction }).ToArrayAsync();

                foreach (var row in join)
                {
                    // The first row seen for a file is kept whatever its date. It is replaced only
                    // by an earlier date still after now. For example, with now at 08:00 and 10:00
                    // stored, a 09:00 row replaces it but a 07:00 row does not.
                    if (output.ContainsKey(row.PublishAction.FileID) && output[row.PublishAction.FileID] > row.Execution.Date && row.Execution.Date > today)
                    {
                        output[row.PublishAction.FileID] = row.Execution.Date;
                    }
                    else if (!output.ContainsKey(row.PublishAction.FileID))
                    {
                        output.Add(row.PublishAction.FileID, row.Execution.Date);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Gets an incomplete execution of a specified task, if permissions allow.<br/>
        /// </summary>
        /// <param name="taskId">ID from Tasks_Task table - Specifies the task whose execution to retrieve.</param>
        /// <param name="notRecycled">TRUE => The execution must not be recycled; FALSE => The execution must be recycled.</param>
        public static async Task<Execution?> GetTaskExecution(int taskId, bool notRecycled, int requestorId)
        {
            //Check the requestor exists, and is allowed access to this task:
            await DataAccessSecurity.CheckHasAccessToTasks(taskId, requestorId);
            
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Execution is pending when it is not complete. The inequality keeps unrecycled
                // rows when notRecycled is true, and recycled rows when it is false. With no
                // ordering, Take(1) returns whichever match the database yields first.
                foreach (Tasks_Execution execution in await db.Tasks_Executions.Join(db.Tasks_Tasks, p => p.TaskID, q => q.ID, (p, q) => new { p, q })
                    .Where(p => p.q.ID == taskId && !p.p.Complete && p.p.RecycledOn.HasValue != notRecycled).Select(p => p.p).Take(1).ToArrayAsync())
                {
                    return new Execution(execution);
                }
            }

            // Reached when no execution matches.
            return null;
        }
    }
}
