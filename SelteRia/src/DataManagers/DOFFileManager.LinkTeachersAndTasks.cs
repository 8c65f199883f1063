using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.ScheduledTasks;
using Task = System.Threading.Tasks.Task;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// Class that manages read/write functions for the end user DOF document file.
    /// </summary>
    public partial class DOFFileManager : DataFileManager<SelteRia.Model.DOF, DOFFileReaderWriter>
    {
        /// <summary>
        /// Gets the available producers for the associated Calendar.
        /// Emergency producers are combined with the generic producers, each ordered by their display order.
        /// </summary>
        /// <param name="calendarId">
        /// The CalendarID of the related calendar record.
        /// </param>
        public async Task<IEnumerable<Teacher>> GetAvailableLinkTeachers(int calendarId)
        {
            Teacher[] teachers = new Teacher[] { };
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false)) 
            {
                // Union removes duplicates, so a teacher who is both an emergency teacher and a
                // regular teacher for this calendar is returned once. Recycled links are excluded
                // from both lists.
                teachers = await db.Teachers
                    .Join(db.DO_EmergencyTeachers,
                        a => a.TeacherID,
                        b => b.TeacherID,
                        (a, b) => new { a, b })
                    .Where(a => a.b.CalendarID == calendarId && !a.b.RecycledOn.HasValue)
                    .OrderBy(a => a.a.Order)
                    .Select(a => a.a)
                    .Union(db.Teachers
                    .Join(db.DO_TeacherDetails,
                        a => a.TeacherID,
                        b => b.TeacherID,
                        (a, b) => new { a, b })
                    .Where(a => a.b.CalendarID == calendarId && !a.b.RecycledOn.HasValue)
                    .OrderBy(a => a.a.Order)
                    .Select(a => a.a))
                    .ToArrayAsync()
                ;
            }
            return teachers;
        }
        /// <summary>
        /// Reverses the earliest incomplete scheduled task execution related to this producer.
        /// If the task also publishes other files, only the publish action of this producer
        /// is removed; otherwise the whole task is removed.
        /// </summary>
        protected override async Task ReverseTaskComplete()
        {
            Tuple<DateTime, Tasks_PublishAction> action = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Only executions that are not complete and not recycled, whose task publishes
                // this DOF file, are candidates for reversal.
                var actions = await (from p in db.Tasks_Executions
                                        join q in db.Tasks_PublishActions on p.TaskID equals q.TaskID
                                        where q.Type.Equals(PublishAction.PublishFileType.DOF) && this.FileID.Equals(q.FileID) && p.Complete.Equals(false) && !p.RecycledOn.HasValue
                                        select new
                                        {
                                            Execution = p,
                                            PublishAction = q
                                        })
                                        .ToArrayAsync();
                foreach (var a in actions)
                {
                    // Keeps the execution with the earliest date. The comparison is strict, so on
                    // equal dates the first one read is kept.
                    if (action == null || action.Item1 > a.Execution.Date) action = new Tuple<DateTime, Tasks_PublishAction>(a.Execution.Date, a.PublishAction);
                }
                // With no pending execution, nothing is removed and nothing is saved.
                if (action != null)
                {
                    Tasks_Task t = action.Item2.Task;
                    // The whole task goes only when every publish action on it belongs to this
                    // file. Otherwise just this file's action is removed, so the other files still
                    // publish.
                    if (t.Tasks_PublishActions.Where(a => !a.FileID.Equals(this.FileID)).Count().Equals(0))
                    {
                        db.Tasks_Tasks.Remove(t);
                    }
                    else
                    {
                        db.Tasks_PublishActions.Remove(action.Item2);
                    }
                    await db.SaveChangesAsync();
                }
            }
        }
    }
}
