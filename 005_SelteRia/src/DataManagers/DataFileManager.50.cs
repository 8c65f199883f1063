using System;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Extensions;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : Model.DataFile where U : DataFileReaderWriter
    {
        protected async Task PublishInternal()
        {
            try
            {
                bool lockedForPublish = await DatabaseLock(DataContainer.SchoolID, (int)FileType, FileID);
                if (!lockedForPublish)
                {
                    return;
                }

                LogInfo("Publishing file: " + FileID + " (" + DataContainer.Name + ")");

                UserContext = DataContainer.PublishedBy;

                await CheckReloadNeeded();

                U rw1 = await GetReaderWriter();
                rw1.CacheData();

                // This is saved before the publish runs, so a failed publish leaves the flag
                // cleared and the status set to Error.
                DataContainer.NeedsPublish = false;

                await this.Update();

                LogInfo("Commencing publish of file: " + FileID + " (" + DataContainer.Name + ")");
                await RunInternalPublish(rw1);
            }
            catch (Exception ex)
            {
                Exception blame = ex;
                // Logs each exception down the inner chain, starting with the outer one.
                do
                {
                    LogException(string.Format("An error occurred while publishing: {0}\n{1}", blame.Message, blame.StackTrace));
                    blame = blame.InnerException;
                } while (blame != null);
                // The 482 characters plus the 18 of "Error publishing, " keep the status text
                // within 500.
                string message = ex.Message.Truncate(482);
                // Lowercases the first letter so the message reads on after the comma.
                message = message.Substring(0, 1).ToLower() + message.Substring(1);
                await SetFileStatusInternal(Model.Stateful.CurrentStatus.Error, "Error publishing, " + message);
                throw;
            }
            finally
            {
                // Runs on every exit, including the early return when the lock was not taken.
                await DatabaseUnlock(DataContainer.SchoolID, (int)FileType, FileID);
            }
        }

        #region Recycle process - private

        protected async Task RecycleInternal()
        {
            if (DataContainer != null)
            {
                await this.PreRecycleInternal();

                // Kept so the restore and both log entries use the folder from before the move.
                int orgFolder = DataContainer.FolderID;

                await AddRecycleSourceFolder();

                int recycleFolder = await FolderData.GetRecycledFolderID(DataContainer.SchoolID);

                await this.MoveInternal(recycleFolder);

                DataContainer.RecycledBy = UserContext;
                DataContainer.RecycledOn = DatesAndTimes.Now;
                await this.Update();

                Exception rEx = null;

                // A failure before this point skips both the restore and the finalise step.
                try
                {
                    await PostRecycleInternal();

                    await Log.AddLog(SelteRia.Logging.Log.Operation.Recycle, GetLogType(), FileID, orgFolder, DataContainer.DisplayName, DataContainer.Name, "Name", DataContainer.Name, null, UserContext);
                }
                catch (Exception ex)
                {
                    rEx = ex;

                    // A logging failure is swallowed so that the restore still runs.
                    try
                    {
                        LogException(string.Format("An error occurred during RecycleInternal: {0}\n{1}", ex.Message, ex.StackTrace));
                    }
                    catch (Exception)
                    {
                    }

                    // Undoes the move, the recycle stamps and the source folder, in reverse order
                    // of the steps above.
                    await MoveInternal(orgFolder);

                    DataContainer.RecycledBy = null;
                    DataContainer.RecycledOn = null;
                    await this.Update();

                    await RemoveRecycleSourceFolder();

                    try
                    {
                        await PostRecycleInternalFailed();

                        await Log.AddLog(SelteRia.Logging.Log.Operation.Restore, GetLogType(), FileID, orgFolder, DataContainer.DisplayName, DataContainer.Name, "Name", DataContainer.Name, null, UserContext);
                    }
                    catch (Exception ex2)
                    {
                        string s = "An error occurred during handeling of an exception within " + nameof(RecycleInternal);
                        Exception bEx = (ex2);

                        try
                        {
                            LogException(string.Format("{0}: {1}\n{2}\nInitial Exception:\n{3}\n{4}", s, bEx.Message, bEx.StackTrace, rEx.Message, rEx.StackTrace));
                        }
                        catch (Exception)
                        {
                        }

                        // Only this text reaches the caller, and both earlier exceptions are kept
                        // only in the log.
                        throw new Exception(s);
                    }

                    throw;
                }
                finally
                {
                    await FinaliseRecycleInternal();
                }
            }
        }
        #endregion
    }
}
