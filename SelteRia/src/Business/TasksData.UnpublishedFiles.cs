/*
 * Finds, for the given file ids of one publish type, the pending publish executions and returns
 * one date per file. Each method joins task executions to publish actions on task id. It keeps
 * rows of the requested type whose file id is listed and whose execution is neither complete nor
 * recycled. It then folds those rows into a dictionary keyed by file id. The SOF and TDF methods
 * differ only in the type filter.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using PublishAction = SelteRia.Model.ScheduledTasks.PublishAction;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TasksData
    {
        //these are separate so we can avoid double-publishing during transition from SOF to TDF
        public async Task<Dictionary<int, DateTime>> GetUnpublishedSofFilesWithPublishDate(IEnumerable<int> sofIds)
        {
            // Taken once so every row is compared against the same instant.
            DateTime now = DatesAndTimes.Now;
            Dictionary<int, DateTime> retDict = new();
            using TDSContext td = new(DBData.Primary.TDSContext.ConnectionType.Primary);
            // Only executions still waiting to run pass this filter, so a file id with no such row
            // is absent from the result, and an empty id list gives an empty dictionary.
            var results = await td.Tasks_Executions.Join(td.Tasks_PublishActions, p => p.TaskID, q => q.TaskID,
                (p, q) => new
                { Execution = p, PublishAction = q })
                .Where(x => x.PublishAction.Type.Equals(PublishAction.PublishFileType.SOF)
                    && sofIds.Contains(x.PublishAction.FileID)
                    && x.Execution.Complete == false
                    && x.Execution.RecycledOn.HasValue == false)
                .Select(x => new { x.Execution, x.PublishAction })
                .ToArrayAsync();

            // The first row for a file is stored whatever its date, and a later row replaces it
            // only if it is earlier and still in the future. With 10:00 stored, a 09:00 row and
            // now at 08:00, the result is 09:00; with now at 09:30, 10:00 stays.
            foreach (var x in results)
            {
                //for SOF, it's possible there's a duplicate execution
                //both should be counted for the wait time
                if (retDict.ContainsKey(x.PublishAction.FileID) && retDict[x.PublishAction.FileID] > x.Execution.Date && x.Execution.Date > now)
                    retDict[x.PublishAction.FileID] = x.Execution.Date;
                else if (retDict.ContainsKey(x.PublishAction.FileID) == false)
                    retDict.Add(x.PublishAction.FileID, x.Execution.Date);
            }
            return retDict;
        }

        public async Task<Dictionary<int, DateTime>> GetUnpublishedTdfFilesWithPublishDate(IEnumerable<int> tdfIds)
        {
            DateTime now = DatesAndTimes.Now;
            Dictionary<int, DateTime> retDict = new();
            using TDSContext td = new(DBData.Primary.TDSContext.ConnectionType.Primary);
            // Same query as the SOF method, filtered to TDF actions.
            var results = await td.Tasks_Executions
                .Join(td.Tasks_PublishActions, p => p.TaskID, q => q.TaskID,
                    (p, q) => new { Execution = p, PublishAction = q })
                .Where(x => x.PublishAction.Type.Equals(PublishAction.PublishFileType.TDF)
                    && tdfIds.Contains(x.PublishAction.FileID)
                    && x.Execution.Complete == false
                    && x.Execution.RecycledOn.HasValue == false)
                .Select(x => new { x.Execution, x.PublishAction })
                .ToArrayAsync();

            foreach (var x in results)
            {
                //for TDF,it's possible there's a duplicate execution
                //both should be counted for the wait time
                if (retDict.ContainsKey(x.PublishAction.FileID) && retDict[x.PublishAction.FileID] > x.Execution.Date && x.Execution.Date > now)
                    retDict[x.PublishAction.FileID] = x.Execution.Date;
                else if (retDict.ContainsKey(x.PublishAction.FileID) == false)
                    retDict.Add(x.PublishAction.FileID, x.Execution.Date);
            }
            // A date can lie in the past if the first row seen for that file had one.
            return retDict;
        }
    }
}
