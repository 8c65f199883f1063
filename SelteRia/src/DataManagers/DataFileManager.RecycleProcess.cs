/*
 * Moves the loaded data file into its school's recycled folder, stamps who recycled it and when,
 * saves the change, then runs a post-recycle hook and writes a Recycle log entry. If the hook or
 * log step throws, the move and stamps are rolled back, a failure hook runs and a Restore entry is
 * logged before the error is rethrown. A finalise hook follows success and failure alike.
 */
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
        // PublishInternal: built in DataFileManager.cs, as the override the publish steps call.

        #region Recycle process - private

        protected async Task RecycleInternal()
        {
            // With no loaded container the method returns without doing anything.
            if (DataContainer != null)
            {
                await this.PreRecycleInternal();

                // Captured before the move so the rollback and both log entries can use the
                // original folder.
                int orgFolder = DataContainer.FolderID;

                await AddRecycleSourceFolder();

                int recycleFolder = await FolderData.GetRecycledFolderID(DataContainer.SchoolID);

                await this.MoveInternal(recycleFolder);

                DataContainer.RecycledBy = UserContext;
                DataContainer.RecycledOn = DatesAndTimes.Now;
                // Exceptions from these earlier steps propagate directly, so neither the rollback
                // nor the finalise hook runs for them.
                await this.Update();

                // Keeps the first failure so that a failure during rollback can log both
                // exceptions.
                Exception rEx = null;

                try
                {
                    await PostRecycleInternal();

                    await Log.AddLog(SelteRia.Logging.Log.Operation.Recycle, GetLogType(), FileID, orgFolder, DataContainer.DisplayName, DataContainer.Name, "Name", DataContainer.Name, null, UserContext);
                }
                catch (Exception ex)
                {
                    rEx = ex;

                    try
                    {
                        // The empty catch keeps a logging error from replacing the original
                        // exception or skipping the rollback.
                        LogException(string.Format("An error occurred during RecycleInternal: {0}\n{1}", ex.Message, ex.StackTrace));
                    }
                    catch (Exception)
                    {
                    }

                    // Rollback undoes the forward steps in reverse: move back, clear the stamps,
                    // save, then remove the recycle source folder.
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

                        // The caller then gets only message s; both underlying exceptions appear
                        // only in the log.
                        throw new Exception(s);
                    }

                    // Rethrows the original exception with its stack trace intact.
                    throw;
                }
                finally
                {
                    // Runs after both success and failure, including while the exception
                    // propagates.
                    await FinaliseRecycleInternal();
                }
            }
        }
        #endregion
    }
}
