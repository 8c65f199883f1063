/*
 * Publishes, exports, copies, moves, recycles and restores one data file, choosing the path from
 * the kinds of its current and target folders: published, archive, recycled or plain. A publish is
 * started through a service bus "Publish:{database}:{file type}:{file id}" message.
 * RunInternalPublish then advances it one pass at a time, either looping in-process or queuing
 * itself again, until PublishStatus reaches Normal, Error or null. Files leaving a published
 * folder get their live data exported into FileData and are then depublished in a background task.
 * Whenever a file enters a published or plain folder, a per-school file-count limit is checked
 * first.
 */
using Microsoft.Data.SqlClient;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx.Synchronous;
using SelteRia.Business;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using static SelteRia.Model.Stateful;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Settings;

namespace SelteRia.DataManagers;
public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
    where T : DataFile
    where U : DataFileReaderWriter
{
    #region "Behaviour / Methods"
    /// <summary>
    /// Runs one publish attempt for this file. If PrePublishInternal refuses, the request is
    /// dropped or queued again. Otherwise PublishInternal is called once per pass. The finally
    /// block always runs the post-publish step and sends notifications once no publish status
    /// remains.
    /// </summary>
    private async Task RunInternalPublish(U reader)
    {
        try
        {
            LogInfo($"Publishing {FileID} ({DataContainer.Name}): Initialise");

            if(!await PrePublishInternal(reader))
            {
                // A refused file older than ten minutes is deleted. A younger one is queued again
                // with a one-minute delay, so it is retried until that age is reached.
                if((DatesAndTimes.Now - DataContainer.CreatedOn).TotalMinutes > 10)
                {
                    LogInfo($"Removing {FileID} ({DataContainer.Name}): Published to archive with no linked Archive_TD after 10 minutes");
                    await Delete();
                }
                else
                {
                    LogInfo($"Retrying {FileID} ({DataContainer.Name}): Published to archive with no linked Archive_TD after 2 minutes");
                    string dbName;
                    // The queue message names the school's database, looked up through the
                    // authentication context, so the receiver can find this file.
                    using (AuthContext ctx = await AuthContext.GetContext()) dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == DataContainer.SchoolID)).Database;
                    await ServiceBus.SendMessage(Settings.GetSetting("ServiceBusQueue_Publishing", ""), $"Publish:{dbName}:{Enum.GetName(typeof(FileType), FileType)}:{FileID}", DateTime.UtcNow.AddMinutes(1), _logger);
                }
                return;
            }

            if (DataContainer.PublishStatus == null) await SetFileStatus(CurrentStatus.WaitingForBackground, "...");

            LogInfo($"Publishing {FileID} ({DataContainer.Name}): Begin processing");

            LogInfo($"Publishing {FileID} ({DataContainer.Name}): Publish {DataContainer.PublishStatus}");

            // In sync mode this method loops until the publish settles. Otherwise it runs a single
            // pass and relies on the delayed queue message below to come back for the next stage.
            bool runSync = ShouldRunSync() || Settings.GetSetting("DesktopServicePublishing", false);

            bool keepRunning = false;
            do
            {
                try
                {
                    await PublishInternal(reader);
                }
                catch (SqlException s) when (s.Number is 1205)
                {
                    //Retry caused by sql server concurrency locks
                }

                // Normal means the final stage finished. Clearing PublishStatus and NeedsPublish
                // and saving them marks the file as fully published.
                if (DataContainer.PublishStatus == CurrentStatus.Normal)
                {
                    DataContainer.PublishStatus = null;
                    DataContainer.NeedsPublish = false;
                    await Update();
                }
                else
                {
                    //Check if we need to repost, only needed for service if not explicitly set to run sync
                    if (!runSync && DataContainer.PublishStatus != CurrentStatus.Error) //Publishing publishes data then finalise, so we need to recall the task to track if the finalise is available yet.
                    {
                        string dbName;
                        using (AuthContext ctx = await AuthContext.GetContext()) dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == DataContainer.SchoolID)).Database;
                        await ServiceBus.SendMessage(Settings.GetSetting("ServiceBusQueue_Publishing", ""), $"Publish:{dbName}:{Enum.GetName(typeof(FileType), FileType)}:{FileID}", DateTime.UtcNow.AddSeconds(10), _logger);
                    }
                }

                if(runSync)
                {
                    // For example, a status of Processing keeps the loop running, while Normal
                    // (already cleared to null above), Error or null stop it.
                    keepRunning = DataContainer.PublishStatus != null && DataContainer.PublishStatus != CurrentStatus.Normal && DataContainer.PublishStatus != CurrentStatus.Error;
                }
            }
            while (keepRunning);
        }
        catch (Exception e)
        {
            // ex stays the outermost exception, whose message is shown to the user. exception
            // walks the InnerException chain so that every level gets logged.
            Exception ex = e;
            Exception exception = ex;
            do
            {
                LogException($"Error publishing {FileID}/{DataContainer.PublishStatus} ({DataContainer.Name}): {exception.Message}\n{exception.StackTrace}");
                exception = exception.InnerException;
            }
            while (exception != null);
            string useMessage = ex.Message.Truncate(482);
            // Lowercasing the first character lets the message read as a continuation of "Error
            // publishing, ".
            useMessage = useMessage.Substring(0, 1).ToLower() + useMessage.Substring(1);
            await SetFileStatusInternal(CurrentStatus.Error, "Error publishing, " + useMessage);
            // Clearing PublishStatus after an error stops further passes and lets the finally
            // block send notifications.
            DataContainer.PublishStatus = null;
            await Update();
        }
        finally
        {
            //Process Notifications, if we are not publishing any periods.
            await PostPublishInternal();

            // PublishStatus is null after a completed publish or a handled error, but not while a
            // stage is still pending.
            if (DataContainer.PublishStatus == null)
            {
                LogInfo($"Imports {DataContainer.Name} completed for user {UserContext}");
                await ProcessNotifications();
            }
        }
    }

    /// <summary>
    /// Emails a single summary to the user, and only once SystemIO reports that all of that user's
    /// imports have completed. Failed files are listed first with their details, then successful
    /// files in one table for each published group.
    /// </summary>
    private async Task ProcessNotifications()
    {
        if (SystemIO.AllImportsCompleted(UserContext))
        {
            var notificationInfo = SystemIO.AllImportNames(UserContext);

            var messageSubject = "Import Completed";

            StringBuilder messageContent = new();

            var successSet = notificationInfo.Where(a => a.Success);
            var failureSet = notificationInfo.Where(a => !a.Success);

            if (failureSet.Any())
            {
                messageSubject = "Import Completed with Errors";
                // The regex removes every run of four or more whitespace characters, which strips
                // the source indentation out of the HTML.
                messageContent.Append(Regex.Replace(@"
                            <table style=""text-align:left"">
                                <tr>
                                    <td valign=""top"" width=""30"" style=""padding:0"">
                                        <img src=""cid:cross.png"" width=""20"" height=""20"" style=""width: 20px; height: 20px"" />
                                    </td>
                                    <td style=""color: #a00000;word-break:break-word;padding:0"">
                                        There was a problem importing the following files:
                                    </td>
                                </tr>
                                <tr>
                                    <td></td>
                                    <td style=""padding:0;"">
                                        <ol style=""padding-left:20px"">
                                            " + failureSet.Aggregate("", (x, y) => x += $"<li>{y.Name}<ul><li style=\"color: #a00000\">{y.Details}</li></ul></li>") + @"
                                        </ol>
                                    </td>
                                </tr>
                            </table>", @"\s{4,}", ""));
            }

            if (successSet.Any())
            {
                // Successes are grouped by PublishedGroup. Groups with a null key get the heading
                // without a group name.
                foreach (var group in successSet.GroupBy(a => a.PublishedGroup).Select(b => new { Group = b.Key, Entries = b.ToArray() }))
                {
                    messageContent.Append(Regex.Replace($@"
                                <table style=""text-align:left"">
                                    <tr>
                                        <td valign=""top"" width=""30"" style=""padding:0"">
                                            <img src=""cid:tick.png"" width=""20"" height=""20"" style=""width: 20px; height: 20px"" />
                                        </td>
                                        <td style=""color: #00a000;word-break:break-word;padding:0"">
                                            The following files imported successfully{(group.Group != null ? " to Published Timetable Group \"" + group.Group + "\"" : "")}:
                                        </td>
                                    </tr>
                                    <tr>
                                        <td></td>
                                        <td style=""padding:0"">
                                            <ol style=""padding-left:20px"">
                                                {group.Entries.Aggregate("", (x, y) => x += "<li>" + y.Name + "</li>")}
                                            </ol>
                                        </td>
                                    </tr>
                                </table>
                                <p style=""text-align:left;margin:0"">They are now ready for use in your Contoso Planner web apps.</p>", @"\s{4,}", ""));
                }
            }

            // When the notification list is empty, both parts stay empty and no email is sent.
            if (messageContent.Length > 0)
            {
                await Emailing.SendGenericEmailTemplate("Contoso Planner Import Completed", messageSubject, messageContent.ToString(), UserContext, new[] { DistributionType.TDS, DistributionType.Email }, null, null, DataContainer.SchoolID);
            }
        }
    }

    /// <summary>
    /// Moves the file back to the folder it was published from. It throws when
    /// FindPublishSourceFolder finds none.
    /// </summary>
    protected override async Task<FileManager> MoveToSourceInternal()
    {
        var targetFolder = await FindPublishSourceFolder();
        if (targetFolder != null) return await Move(targetFolder.ID);
        throw new Exception("No source folder could be found for this file");
    }

    /// <summary>
    /// The default copy name is the stripped display name plus " - Export " and a yyyyMMdd-hhmmss
    /// timestamp, with the extension for the file's version.
    /// </summary>
    public override async Task<FileManager> CopyToSource()
        => await CopyToSource($"{GetStrippedName(DataContainer.DisplayName)} - Export {DatesAndTimes.Now:yyyyMMdd-hhmmss}{GetFileExtension(DataContainer.Version, false)}", null);

    public override async Task<FileManager> CopyToSource(string newFileName, string? overwriteName = null)
    {
        var targetFolder = await FindPublishSourceFolder();
        if (targetFolder != null) return await Copy(targetFolder.ID, newFileName, overwriteName);
        throw new Exception("No source folder could be found for this file");
    }

    /// <summary>
    /// Returns the file's bytes, loading the stored data first if the container was loaded without
    /// it. A file in a published, non-archive folder is exported from its live data. So is a file
    /// whose MaskVersion differs from its own version, so that the result matches the requested
    /// version. Any other file returns the stored FileData.
    /// </summary>
    public override async Task<byte[]?> Get()
    {
        if(DataContainer != null)
        {
            await CheckReloadNeeded();

            if ((Folder.Published && !Folder.Archive) || (MaskVersion != null && DataContainer.Version != MaskVersion.Value))
            {
                return await Export(await GetReaderWriter());
            }
            else
            {
                return DataContainer.FileData;
            }
        }

        return null;
    }

    /// <summary>
    /// Same as Get, but the result is compressed under the display name. The export is used
    /// whenever the folder is published, archive or not, and MaskVersion is not considered.
    /// </summary>
    public override async Task<byte[]?> GetCompressed()
    {
        if(DataContainer != null)
        {
            await CheckReloadNeeded();

            if (Folder.Published)
            {
                var name = DataContainer.DisplayName;
                var data = await Export(await GetReaderWriter());
                return UtilityMethods.CompressByteStream(name, data);
            }
            else
            {
                return UtilityMethods.CompressByteStream(DataContainer.DisplayName, DataContainer.FileData);
            }
        }
        return null;
    }

    private async Task CheckReloadNeeded()
    {
        if(!WithData)
        {
            await ReloadWithData();
        }
    }

    private async Task ReloadWithData()
    {
        // WithData is set before the reload so that LoadDataContainer fetches the file data along
        // with the metadata.
        WithData = true;
        await LoadDataContainer();
    }

    /// <summary>
    /// Sends the file to the school's recycled folder, recording who recycled it, when, and where
    /// it came from so that RestoreInternal can return it.
    /// </summary>
    protected override async Task RecycleInternal()
    {
        if ((Folder.Published || Folder.Archive))
        {
            if (await DoesFolderHaveMatchingFile(await FolderData.GetRecycledFolderID(DataContainer.SchoolID))) throw new Exception("The destination folder already contains a file with the name " + DataContainer.DisplayName);

            DataContainer.RecycledBy = UserContext;
            DataContainer.RecycledOn = DatesAndTimes.Now;
            await AddRecycleSourceFolder();

            // PerformMove skips its depublish branch when the target is recycled, so recycling a
            // published file does that work itself below.
            await PerformMove(await FolderData.GetRecycledFolder(DataContainer.SchoolID, UserContext), false);

            async Task T()
            {
                var data = await Export(await GetReaderWriter());
                DataContainer.FileData = data;
                await Depublish();
            }

            // This is fire-and-forget. The move is already saved, and the export into FileData
            // followed by Depublish happens in the background without being awaited.
            _ = Task.Run(T);
        }
        else
        {
            DataContainer.RecycledBy = UserContext;
            DataContainer.RecycledOn = DatesAndTimes.Now;
            await AddRecycleSourceFolder();
            await MoveInternal(await FolderData.GetRecycledFolderID(DataContainer.SchoolID));
        }
    }

    /// <summary>
    /// Returns a recycled file to its source folder. If a file with the same name is already there,
    /// that file is recycled in its place before this one moves in.
    /// </summary>
    protected override async Task RestoreInternal()
    {
        // The folder the file was recycled from, as recorded when it was recycled.
        var restoreFolderId = await GetRecycleSourceFolder();
        DataContainer.RecycledBy = null;
        DataContainer.RecycledOn = null;
        if (!await DoesFolderHaveMatchingFile(restoreFolderId))
        {
            await MoveInternal(restoreFolderId);
        }
        else
        {
            var match = NewManager(DataContainer.Name, restoreFolderId, false, UserContext, AuthenticationSession, _logger);
            match.DataContainer.RecycledBy = UserContext;
            match.DataContainer.RecycledOn = DatesAndTimes.Now;
            await match.MoveInternal(await FolderData.GetRecycledFolderID(DataContainer.SchoolID));
            await MoveInternal(restoreFolderId);
        }
        await RemoveRecycleSourceFolder();
    }

    /// <summary>
    /// An empty new name makes the copy keep the source's current name.
    /// </summary>
    public override async Task<FileManager> Copy(int folderId, string? overwriteName = null)
    {
        return await Copy(folderId, string.Empty, overwriteName);
    }

    /// <summary>
    /// Copies this file into folderId. The target's kind decides which file-count limit is checked:
    /// published and archive targets use the app-file limit, plain targets use the raw-file limit,
    /// and recycled targets are not checked. When overwriteName is given, an existing file of that
    /// name is overwritten instead of raising an error.
    /// </summary>
    public override async Task<FileManager> Copy(int folderId, string newFileName, string? overwriteName = null)
    {
        var target = await FolderData.GetFolder(folderId, UserContext);
        if (target.Published || target.Archive)
        {
            await SystemIO.EnsureWontExceedMaxAppFiles(Folder.SchoolID, UserContext, 1);
        }
        else if (!target.Published && !target.Recycled && !target.Archive)
        {
            await SystemIO.EnsureWontExceedMaxRawFiles(Folder.SchoolID, UserContext, 1);
        }

        // FileData stays empty for non-published sources. In that case the copy shares the
        // source's StorageToken and FileHash, so the source is moved to storage first if it has no
        // token, under its own name, before the rename below.
        if (!Folder.Published && DataContainer.StorageToken == null) await MigrateToStorage();

        if (!string.IsNullOrEmpty(newFileName))
        {
            // The new name is written onto this container so that both the NewManager lookup and
            // Add below use it.
            DataContainer.Name = newFileName;
            DataContainer.DisplayName = newFileName;
        }

        // The destination manager is looked up by overwriteName when one is given, otherwise by
        // the (possibly new) name. An existing container means a name collision.
        DataFileManager<T, U> copyManager = NewManager(overwriteName ?? DataContainer.Name, folderId, true, UserContext, AuthenticationSession, _logger);

        //If we are copying from a file that isn't a live published file we can copy the filedata and storagetokens
        byte[] fileData = [];

        if (Folder.Published)
        {
            await CheckReloadNeeded();
            //If source file is published, we must use the group file (working copy) as the live copy is in the database
            fileData = await Export(await GetReaderWriter());
        }

        if (copyManager.DataContainer == null || copyManager.DataContainer.IsNew)
        {
            //No collision with destination
            await copyManager.Add(DataContainer.SchoolID, folderId, fileData, DataContainer.FileHash, DataContainer.StorageToken, DataContainer.Name, DataContainer.DisplayName, DataContainer.Version, overwriteName);

            // Copying plain to published links the copy as this file's publication. Copying
            // published to plain records this file as the copy's publish source. No links are made
            // on the overwrite path.
            if (!Folder.Published && target.Published)
            {
                await AddPublishLink(copyManager.FileID);
            }
            else if (Folder.Published && !target.Published)
            {
                await SetPublishSourceLink(copyManager.FileID);
            }
        }
        else
        {
            //Collision with destination
            if (string.IsNullOrEmpty(overwriteName))
            {
                throw new Exception("A file with the same name (" + (string.IsNullOrEmpty(newFileName) ? DataContainer.DisplayName : newFileName) + ") already exists, please remove this and retry");
            }

            copyManager.DataContainer.FileData = fileData;

            // The storage token is only replaced when the hashes differ, so an overwrite with
            // identical content keeps the copy's existing token.
            if (copyManager.DataContainer.FileHash != DataContainer.FileHash)
            {
                copyManager.DataContainer.FileHash = DataContainer.FileHash;
                copyManager.DataContainer.StorageToken = DataContainer.StorageToken;
            }

            // A copy with neither data nor a token keeps its current status. Otherwise a published
            // destination is queued for publishing and any other destination is marked Normal.
            if(copyManager.DataContainer?.FileData?.Length > 0 || copyManager.DataContainer?.StorageToken != null)
            {
                if(copyManager.Folder.Published)
                {
                    copyManager.DataContainer.NeedsPublish = true;
                    copyManager.DataContainer.PublishedBy = UserContext;
                    copyManager.DataContainer.Status = CurrentStatus.Processing;
                    copyManager.DataContainer.StatusMessage = "Publishing Data...";
                }
                else
                {
                    copyManager.DataContainer.NeedsPublish = false;
                    copyManager.DataContainer.Status = CurrentStatus.Normal;
                    copyManager.DataContainer.StatusMessage = null;
                }
            }

            await copyManager.Update();
        }

        return copyManager;
    }

    /// <summary>
    /// Ensures the data is loaded and then saves through UpdateInternal. Copy relies on this to
    /// give a non-published file a StorageToken before sharing it.
    /// </summary>
    public async Task MigrateToStorage()
    {
        await CheckReloadNeeded();
        await UpdateInternal();
    }

    /// <summary>
    /// Sets both Name and DisplayName and saves. No name-collision check is made here.
    /// </summary>
    public override async Task Rename(string name)
    {
        DataContainer.Name = name;
        DataContainer.DisplayName = name;
        await Update();
    }

    /// <summary>
    /// Checks that the file exists and the target folder is found, then moves without forcing a
    /// publish.
    /// </summary>
    protected override async Task<FileManager> MoveInternal(int folderId)
    {
        var target = await FolderData.GetBasicFolder(folderId, UserContext);

        if (DataContainer is null || DataContainer.IsNew) throw new Exception("The file requested for move does not exist");
        if (target == null) throw new Exception("The target folder does not exist");

        await PerformMove(target, false);
        return this;
    }

    /// <summary>
    /// Changes the file's folder and saves. A name clash in the target throws before anything
    /// changes. The previous folder's flags are read before FolderID changes, because they decide
    /// both the limit check and whether to publish or depublish.
    /// </summary>
    protected virtual async Task<T> PerformMove(NORLAVEX_Folder target, bool forcePublish)
    {
        if (await DoesFolderHaveMatchingFile(target.ID)) throw new Exception($"The destination folder already contains a file with the name {DataContainer.DisplayName}");

        var wasRecycled = Folder.Recycled;
        var wasPublished = Folder.Published;

        // The app-file limit applies only when entering published or archive from a plain or
        // recycled folder. The raw-file limit applies only when entering a plain folder from any
        // other kind.
        if ((target.Published || target.Archive) && !Folder.Published && !Folder.Archive)
            await SystemIO.EnsureWontExceedMaxAppFiles(target.SchoolID, UserContext, 1);
        else if (!target.Recycled && !target.Published && !target.Archive && (Folder.Recycled || Folder.Published || Folder.Archive))
            await SystemIO.EnsureWontExceedMaxRawFiles(target.SchoolID, UserContext, 1);

        DataContainer.FolderID = target.ID;

        // Publishing starts when a plain file enters a published folder, or when forcePublish is
        // set. A recycled file moved to a published folder is not republished unless forced.
        if ((!wasPublished && !wasRecycled && target.Published) || (forcePublish && target.Published))
        {
            DataContainer.NeedsPublish = true;
            DataContainer.PublishedBy = UserContext;
            DataContainer.Status = CurrentStatus.Processing;
            DataContainer.StatusMessage = "Publishing Data...";
        }
        else if (wasPublished && !target.Published && !target.Recycled)
        {
            await RemovePublishLinks();
            DataContainer.FileData = await Export(await GetReaderWriter());
            _ = Task.Run(() => Depublish());
        }

        await Update();
        return DataContainer;
    }

    /// <summary>
    /// Removes this manager's temporary copies of the file.
    /// </summary>
    public override void Close()
    {
        if (FileIO.FileAdapter.CurrentPersistenceMode == FileIO.FileAdapter.PersistenceMode.AzureBlobStorage
            && FileToken != null)
        {
            Task t = ZenvaFen.Azure.StorageManagement.DeleteSchoolTemporaryBlob(DataContainer.SchoolID, FileToken);
            // WaitAndUnwrapException blocks until the blob delete finishes and rethrows its
            // exception directly rather than wrapped in an AggregateException.
            t.WaitAndUnwrapException();
        }

        if (File.Exists(FilePath))
        {
            // Attributes are reset to Normal first because File.Delete throws on a read-only file.
            File.SetAttributes(FilePath, FileAttributes.Normal);
            File.Delete(FilePath);
        }
    }
    #endregion
}
