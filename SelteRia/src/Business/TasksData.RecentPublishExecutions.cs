using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.ScheduledTasks;

namespace SelteRia.Business
{
    public partial class TasksData
    {
        /// <summary>
        /// Finds the most recent execution DateTimes for publishing by SOF ID
        /// </summary>
        /// <param name="sofIds"></param>
        /// <returns></returns>
        public static async Task<Dictionary<int, DateTime>> GetMostRecentPublishExecutions(IEnumerable<int> sofIds)
        {
            // Local time, so the 24-hour window is compared against StartDateTime as local time.
            DateTime startDate = DateTime.Now.AddDays(-1);
            Dictionary<int, DateTime> retDict = new Dictionary<int, DateTime>();
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // Executions link to publish actions through their task. Sorting newest first,
                // then taking the first of each SOF group, gives the latest run per SOF ID.
                var entities = (await (from p in ctx.Tasks_Executions join q in ctx.Tasks_PublishActions on p.TaskID equals q.TaskID
                                where q.Type == (int)Model.ScheduledTasks.PublishAction.PublishFileType.SOF && p.Date > startDate
                                && sofIds.Contains(q.FileID) orderby p.Date descending select new { Execution = p, PublishAction = q })
                                .ToArrayAsync()).GroupBy(p => p.PublishAction.FileID).Select(p => p.First());
                // Grouping yields one entry per SOF ID, so Add never sees a duplicate key. SOF IDs
                // with no run in the past day are absent.
                foreach (var entity in entities)
                    retDict.Add(entity.PublishAction.FileID, entity.Execution.Date);
            };
            return retDict;
        }
    }
}
