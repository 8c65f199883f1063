/*
 * Checks whether another file with this file's display name sits in a given published,
 * non-recycled folder, and cancels this file's earliest pending scheduled publish. Each method
 * opens its own primary database context. The removal picks the incomplete, non-recycled execution
 * with the earliest date whose publish action targets this file, then deletes either its task or
 * just that action.
 */
using System;
using SelteRia.Model;
using System.Linq;
using SelteRia.FileIO.ReaderWriters;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        #region Public Methods

        public async Task<bool> IsPublishedAsync(int folderId)
        {
            using TDSContext dbContext = new TDSContext(TDSContext.ConnectionType.Primary);
            // Excluding FileID means a match is a different record sharing this file's display
            // name.
            return await dbContext.TDFXes.AnyAsync(p => p.ID != FileID && p.Folder.Published && !p.Folder.Recycled && p.DisplayName == dbContext.TDFXes.Single(q => q.ID == FileID).DisplayName && p.FolderID == folderId);
        }

        #endregion

        #region Edit Helper Methods

        protected override async Task RemoveEditFileHelper()
        {
            using TDSContext dbContext = new TDSContext(TDSContext.ConnectionType.Primary);
            Tuple<DateTime, Tasks_PublishAction> action = null;
            foreach (var pair in dbContext.Tasks_Executions.Join(dbContext.Tasks_PublishActions, p => p.TaskID, q => q.TaskID, (p, q) => new { Execution = p, PublishAction = q }).Where(p => p.PublishAction.Type.Equals(SelteRia.Model.ScheduledTasks.PublishAction.PublishFileType.TDF) && FileID.Equals(p.PublishAction.FileID) && p.Execution.Complete.Equals(false) && !p.Execution.RecycledOn.HasValue).Select(p => new { p.Execution, p.PublishAction }))
            {
                // Keeps the earliest date; on a tie the first pair seen stays.
                if (action == null || action.Item1 > pair.Execution.Date)
                    action = new Tuple<DateTime, Tasks_PublishAction>(pair.Execution.Date, pair.PublishAction);
            }

            // No pending publish for this file, so nothing is changed.
            if (action == null)
                return;

            Tasks_Task taskToBeDeleted = action.Item2.Task;
            // If this is the task's only publish action, the whole task goes so no empty task is
            // left.
            if (taskToBeDeleted.Tasks_PublishActions.Where(p => !p.ID.Equals(action.Item2.ID)).Count() == 0)
                dbContext.Tasks_Tasks.Remove(taskToBeDeleted);
            else
                dbContext.Tasks_PublishActions.Remove(action.Item2);

            await dbContext.SaveChangesAsync();
        }

        #endregion
    }
}
