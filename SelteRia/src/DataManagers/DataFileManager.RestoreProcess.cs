/*
 * Restores a recycled item to the folder it came from, running pre-, post- and finalise hooks
 * around the move. The source folder ID is read first, and nothing happens unless the container
 * exists and that ID is positive. After the move, the recycled marks are cleared and saved, and
 * the recycle source record is removed. If the post-restore hook or restore log fails, the steps
 * are reversed so the item ends up recycled again. The finalise hook runs whenever the move took
 * place, whether the restore succeeded or was rolled back.
 */
using System;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.FileIO.ReaderWriters;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T,U> : TypedFileManager<T> where T : DataFile where U:DataFileReaderWriter
    {
        public async Task RecycleInternal()
        {
            if (this.DataContainer != null)
            {
                await PreRestoreInternal();
                int newFolderID = await GetRecycleSourceFolder();
                // A non-positive ID skips the move, the rollback logic and
                // FinaliseRestoreInternal.
                if (newFolderID > 0)
                {
                    await MoveInternal(newFolderID);
                    this.DataContainer.RecycledBy = null;
                    this.DataContainer.RecycledOn = null;
                    await this.Update();
                    await this.RemoveRecycleSourceFolder();
                    try
                    {
                        try
                        {
                            await PostRestoreInternal();
                            await Logging.Log.AddLog(Logging.Log.Operation.Restore, GetLogType(), this.FileID, newFolderID, this.DataContainer.DisplayName, this.DataContainer.Name, "Name", null, this.DataContainer.Name, this.UserContext);
                        }
                        catch (Exception handledRecycleException)
                        {
                            // Folder.ID is set to the restore target before the recycle source is
                            // re-added and the item is moved back into the school's recycle
                            // folder.
                            Folder.ID = newFolderID;
                            // Add recycle feature to folder again
                            await this.AddRecycleSourceFolder();
                            int recycleFolderID = await Business.FolderData.GetRecycledFolderID(this.DataContainer.SchoolID);
                            await this.MoveInternal(recycleFolderID);
                            this.DataContainer.RecycledBy = UserContext;
                            this.DataContainer.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                            await Update();
                            try
                            {
                                await this.PostRestoreInternalFailed();
                                await Logging.Log.AddLog(Logging.Log.Operation.Recycle, GetLogType(), this.FileID, newFolderID, this.DataContainer.DisplayName, this.DataContainer.Name, "Name", this.DataContainer.Name, null, this.UserContext);
                            }
                            catch(Exception reRecycleException)
                            {
                                // If rollback fails too, both exceptions go to the log, and any
                                // logging error is swallowed. The thrown exception carries only
                                // this message.
                                string errorMessage = $"An error occurred during handeling of an exception within RecycleInternal";
                                try
                                {
                                    this.LogException (
                                        $"{errorMessage}: {reRecycleException.Message}\n{reRecycleException.StackTrace}\nInitial Exception:\n{handledRecycleException.Message}\n{handledRecycleException.StackTrace}"
                                    );
                                }
                                catch(Exception)
                                {
                                }
                                throw new Exception(errorMessage);
                            }
                            // A successful rollback rethrows the original exception with its stack
                            // trace intact.
                            throw;
                        }
                    }
                    finally
                    {
                        await this.FinaliseRestoreInternal();
                    }
                }
            }
        }
    }
}
