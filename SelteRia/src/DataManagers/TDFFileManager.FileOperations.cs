/*
 * Keeps the stored side of a timetable data file in step with its manager. This covers its TDFXes
 * row, its blob in school storage and the tables that tie a published copy to its source file and
 * source folder. Import helpers add a matching TT_File row and link it to published SO files with
 * the same base name. Recycle and restore hooks set an archive blocking-date setting first, then
 * reprocess linked organisers, or reset them on failure, and remove the setting in the finalise
 * step. UpdateInternal runs two passes that share heldHash: the first stores new data and keeps
 * the old hash, and the second writes the version and hash and logs an edit only when something
 * differs.
 */
#region Imports

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nito.AsyncEx.Synchronous;
using OfficeOpenXml;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using static SelteRia.Model.Stateful;
using SelteRia.Model.TDArchive;
using ZenvaFen.Azure;

#endregion

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        #region Properties

        #region Import

        /// <summary>
        /// Looks up the row through the caller's context, so the entity is tracked there and a
        /// later SaveChanges on that context writes any change to it; null when no row has this
        /// FileID.
        /// </summary>
        public TT_File Import_GetFile(TDSContext db)
        {
            return db.TT_Files.Where(a => a.TDFID == FileID).FirstOrDefault();
        }

        /// <summary>
        /// Nothing is saved here; the caller's SaveChanges writes the new row. A new row gets a
        /// cycle length of 5 and runs from today to the same day a year later.
        /// </summary>
        private void Import_CreateFile(TDSContext db)
        {
            TT_File file = db.TT_Files.Where(a => a.TDFID == FileID).FirstOrDefault();

            if (file == null)
            {
                db.TT_Files.Add(new TT_File
                {
                    SchoolID = DataContainer.SchoolID,
                    TDFID = FileID,
                    Name = DataContainer.DisplayName,
                    CycleLength = 5,
                    StartDate = DateTime.Today,
                    EndDate = DateTime.Today.AddYears(1),
                    Key = Guid.NewGuid(),
                    CreatedOn = ZenvaFen.DatesAndTimes.Now,
                    CreatedBy = UserContext,
                    EditedOn = ZenvaFen.DatesAndTimes.Now,
                    EditedBy = UserContext
                }); ;
            }
        }

        /// <summary>
        /// Adds a TT_SOLink from this TT_File to each published SO file in the same school and
        /// folder whose name matches a linked file's name. The caller's SaveChanges writes the
        /// links.
        /// </summary>
        private async Task Import_LinkFiles(TT_File file, IEnumerable<TDFLinkedFile> links, TDSContext db)
        {
            SOFFileManagerCollection publishedSOFiles = await FileManager.GetSOFList(DataContainer.SchoolID, DataContainer.FolderID, true,
                                                                           UserContext, null, null, null);
            foreach (SOFFileManager soFile in publishedSOFiles)
            {
                // Each published SO file needs its own imported row already; if Import_GetFile
                // returns null, reading ID throws here.
                int soID = soFile.Import_GetFile(db).ID;

                foreach (TDFLinkedFile link in links)
                {
                    // Names match with their extensions removed, so "Term1.abc" and "Term1.def"
                    // both give "Term1" and link. The Count check skips a pair already stored in
                    // the database.
                    if (System.IO.Path.GetFileNameWithoutExtension(link.FileName) == System.IO.Path.GetFileNameWithoutExtension(soFile.DataContainer.Name) &&
                        db.TT_SOLinks.Where(a => a.SO_FileID == soID && a.TT_FileID == file.ID).Count() == 0)
                    {
                        db.TT_SOLinks.Add(new TT_SOLink
                        {
                            SO_FileID = soID,
                            TT_FileID = file.ID
                        });
                    }
                }
            }
        }

        #endregion

        #region File Operations

        /// <summary>
        /// Copies the stored data into readerWriter only when a mask version is set and differs
        /// from the container's version; in every case the writer is flushed at the end.
        /// </summary>
        private async Task ExportArchive(TDFFileReaderWriter readerWriter)
        {
            if (MaskVersion != null && MaskVersion != DataContainer.Version)
            {
                string fileName = System.IO.Path.GetFileName(FilePath);
                // Worked example: FilePath "a/b/Term.x" with a version extension ".y" gives
                // readName "Term.y" and tempPath "a/b/Term.y". Replace swaps every occurrence of
                // the file name within the path.
                string readName = System.IO.Path.ChangeExtension(fileName, GetFileExtension(DataContainer.Version, false));
                string tempPath = FilePath.Replace(fileName, readName);
                // A fresh token on each export keeps this temporary copy under its own key.
                string tempToken = Guid.NewGuid().ToString();
                await FileAdapter.WriteDataStream(DataContainer.SchoolID, tempPath, tempToken, DataContainer.FileData);

                IFileAdapter readAdapter = null;

                switch (DataContainer.Version)
                {
                    case TDS_SystemFileDetails.FileVersion.V8: readAdapter = new MDBFileAdapter(DataContainer.SchoolID, tempPath, tempToken, _logger); break;
                    case TDS_SystemFileDetails.FileVersion.V9: readAdapter = new XMLFileAdapter(DataContainer.SchoolID, tempPath, tempToken, _logger); break;
                    case TDS_SystemFileDetails.FileVersion.V10: readAdapter = new JSONFileAdapter(DataContainer.SchoolID, tempPath, tempToken, _logger); break;
                    // Only V8, V9 and V10 have a read adapter; any other version stops the export
                    // with an exception.
                    default: throw new Exception(string.Format("Unrecognised file version {0}", DataContainer.Version));
                }

                TDFFileReaderWriter sourceReaderWritter = new TDFFileReaderWriter(adapter: readAdapter, logger: _logger);

                sourceReaderWritter.CopyTo(readerWriter);
            }

            // Flushing comes after any copy, so copied data reaches the writer's target too.
            readerWriter.FlushAll();
        }

        /// <summary>
        /// Sets the status to Processing, then holds the intensive-processing lock for the body;
        /// the finally block releases the lock on success and on error alike.
        /// </summary>
        protected override async Task DepublishInternal()
        {
            int schoolId = 0;
            bool done = false;
            int tryCount = 5;

            await SetFileStatusInternal(CurrentStatus.Processing, "Depublishing Timetable DBData.Primary.Model...");

            try
            {
                await FileManager.LockIntensiveProcessing();

                using (TDSContext db = new TDSContext())
                {
                    // Allows commands up to 300 seconds.
                    db.Database.SetCommandTimeout(300);

                    // Up to five attempts are made; each SqlException uses one. If all five fail,
                    // the loop ends without an exception and the status is still set back to
                    // Normal.
                    while (!done && tryCount > 0)
                    {
                        // Note that this may throw deadlock exceptions so we're just going to have to try, try, try again!

                        try
                        {
                            foreach (int sId in db.TDFXes.Where(p => p.ID.Equals(FileID)).Select(p => p.SchoolID))
                            {
                                schoolId = sId;
                            }

                            await db.SaveChangesAsync();

                            done = true;
                        }
                        catch (SqlException)
                        {
                            // Just keep trying

                            tryCount--;
                        }
                    }
                }

                await SetFileStatusInternal(CurrentStatus.Normal, null);
            }
            catch (Exception ex)
            {
                // Any other exception is logged and leaves the file in Error status with a retry
                // message, while the lock is still released in finally.
                LogException(string.Format("An error occurred while depublishing: {0}\n{1}", ex.Message, ex.StackTrace));
                await SetFileStatusInternal(CurrentStatus.Error, "An error occurred, please retry depublishing");
            }
            finally
            {
                await FileManager.UnlockIntensiveProcessing();
            }
        }
        #endregion

        #region Unpublishing

        /// <summary>
        /// Uses only the first archive listed for this file. The setting key combines the archive
        /// group and the start date, so group 7 gives "TDFArchiveBlockingDate-7-" followed by eight
        /// digits, year first. Nothing is set when the file has no archive.
        /// </summary>
        protected override async Task PreRecycleInternal()
        {
            TDArchive archive = (await TDArchiveData.TD_ListForTDF(DataContainer.ID, null, null, UserContext)).FirstOrDefault();

            if (archive != null) await SettingsData.AddSetting(DataContainer.SchoolID, $"TDFArchiveBlockingDate-{archive.ArchiveGroupID}-{archive.StartDate:yyyyMMdd}", "true", UserContext);
        }

        /// <summary>
        /// Runs after a successful recycle: reprocesses linked organisers with (true, 0), then
        /// returns the status to Normal.
        /// </summary>
        protected override async Task PostRecycleInternal()
        {
            await ReprocessArchiveLinkedOrgansiers(true, 0);
            await SetFileStatusInternal(CurrentStatus.Normal, "...");
        }

        /// <summary>
        /// Removes the same key PreRecycleInternal added. It is rebuilt from the first listed
        /// archive, so it matches only while that archive's group and start date are unchanged.
        /// </summary>
        protected override async Task FinaliseRecycleInternal()
        {
            TDArchive archive = (await TDArchiveData.TD_ListForTDF(DataContainer.ID, null, null, UserContext)).FirstOrDefault();

            if (archive != null) await SettingsData.RemoveSetting(DataContainer.SchoolID, $"TDFArchiveBlockingDate-{archive.ArchiveGroupID}-{archive.StartDate:yyyyMMdd}", UserContext);
        }

        /// <summary>
        /// On a failed recycle, linked organisers are reset rather than reprocessed, and the status
        /// still returns to Normal.
        /// </summary>
        protected override async Task PostRecycleInternalFailed()
        {
            await ResetArchiveLinkedOrganisers(0);
            await SetFileStatusInternal(CurrentStatus.Normal, "...");
        }

        #endregion

        #region Publishing

        /// <summary>
        /// Same blocking setting as before a recycle, set before a restore.
        /// </summary>
        protected override async Task PreRestoreInternal()
        {
            TDArchive archive = (await TDArchiveData.TD_ListForTDF(DataContainer.ID, null, null, UserContext)).FirstOrDefault();

            if (archive != null) await SettingsData.AddSetting(DataContainer.SchoolID, $"TDFArchiveBlockingDate-{archive.ArchiveGroupID}-{archive.StartDate:yyyyMMdd}", "true", UserContext);
        }

        /// <summary>
        /// Runs after a successful restore, the same way as after a recycle.
        /// </summary>
        protected override async Task PostRestoreInternal()
        {
            await ReprocessArchiveLinkedOrgansiers(true, 0);
            await SetFileStatusInternal(CurrentStatus.Normal, "...");
        }

        /// <summary>
        /// Clears the restore's blocking setting, using the key built in PreRestoreInternal.
        /// </summary>
        protected override async Task FinaliseRestoreInternal()
        {
            TDArchive archive = (await TDArchiveData.TD_ListForTDF(DataContainer.ID, null, null, UserContext)).FirstOrDefault();

            if (archive != null) await SettingsData.RemoveSetting(DataContainer.SchoolID, $"TDFArchiveBlockingDate-{archive.ArchiveGroupID}-{archive.StartDate:yyyyMMdd}", UserContext);
        }

        /// <summary>
        /// On a failed restore, linked organisers are reset and the status returns to Normal.
        /// </summary>
        protected override async Task PostRestoreInternalFailed()
        {
            await ResetArchiveLinkedOrganisers(0);
            await SetFileStatusInternal(CurrentStatus.Normal, "...");
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Checks the target folder's quota first. A folder that is not published, recycled or
        /// archived is checked against the raw-file maximum; a published or archive folder is
        /// checked against the app-file maximum; a folder that is only recycled is checked against
        /// neither.
        /// </summary>
        public override async Task<TDF> New(int schoolId, int folderId, string fileName, string displayName, byte[] fileData, string fileHash,
                                            Guid? storageToken, TDS_SystemFileDetails.FileVersion fileVersion)
        {
            NORLAVEX_Folder publishFolder = await FolderData.GetFolder(folderId, UserContext);

            if (!publishFolder.Published && !publishFolder.Recycled && !publishFolder.Archive)
            {
                await SystemIO.EnsureWontExceedMaxRawFiles(schoolId, UserContext, 1);
            }
            else if (publishFolder.Published || publishFolder.Archive)
            {
                await SystemIO.EnsureWontExceedMaxAppFiles(schoolId, UserContext, 1);
            }

            CheckFileVersion(fileVersion);

            TDFX tdf;

            using (TDSContext db = new TDSContext())
            {
                // The row's FileData stays empty because the bytes live in the blob under
                // StorageToken. The version comes from the file name's extension when known,
                // otherwise from fileVersion, and the MD5 hash is computed here only when no hash
                // is passed in.
                tdf = new TDFX
                {
                    SchoolID = schoolId,
                    Name = fileName,
                    DisplayName = GetTargetName(0, displayName, folderId),
                    FileData = new byte[] { },
                    FolderID = folderId,
                    Status = (int)CurrentStatus.Processing,
                    StatusMessage = "Publishing Timetable Data...",
                    Version = (int)(GetExtensionVersion(System.IO.Path.GetExtension(fileName)) ?? fileVersion),
                    CreatedBy = UserContext,
                    CreatedOn = ZenvaFen.DatesAndTimes.Now,
                    EditedBy = UserContext,
                    EditedOn = ZenvaFen.DatesAndTimes.Now,
                    NeedsPublish = false,
                    PublishedBy = UserContext,
                    FileHash = fileHash ?? ZenvaFen.Security.Security.GenerateMD5Hash(fileData),
                    StorageToken = storageToken ?? Guid.NewGuid()
                };

                // The blob is uploaded only when no token was passed and there is data. A supplied
                // token means the data is already stored under that token.
                if (storageToken == null && fileData.Length > 0) StorageManagement.SetSchoolPermenantBlob(tdf.SchoolID, tdf.StorageToken.ToString(), fileData, await AzureStorage.GetConnString(tdf.SchoolID)).WaitAndUnwrapException();

                db.TDFXes.Add(tdf);

                bool saved = false;

                // Retries the save only while SQL Server reports error 1205, a deadlock victim,
                // with no limit on attempts; any other SQL error is rethrown.
                while (!saved)
                {
                    try
                    {
                        await db.SaveChangesAsync();
                        saved = true;
                    }
                    catch (SqlException ex)
                    {
                        if (ex.Number != 1205) throw;
                    }
                }
            }

            // Loads the saved row, now carrying its database ID, into this manager, and returns
            // that container.
            await SetFile(new TDF(tdf));

            return DataContainer;
        }

        // The hash the row held before new data was stored, kept until the publish block of an
        // update writes the data's Edit entry (an add stores the data before it flags the publish).
        private string heldHash;

        protected override async Task<TDF> UpdateInternal()
        {
            // The name, folder and publish state are kept on the row, as the DOF's update keeps
            // them, so a rename or move stays and each queued publish step goes on from the stage
            // the last one reached.
            using (TDSContext db = new TDSContext())
            {
                // When no row has this FileID, the first pass writes nothing.
                TDFX tdf = db.TDFXes.Where(p => p.ID.Equals(FileID)).FirstOrDefault();
                if (tdf != null)
                {
                    tdf.Name = DataContainer.Name;
                    tdf.DisplayName = DataContainer.DisplayName;
                    tdf.FolderID = DataContainer.FolderID;
                    tdf.Status = (int)DataContainer.Status;
                    tdf.StatusMessage = DataContainer.StatusMessage;
                    tdf.NeedsPublish = DataContainer.NeedsPublish;
                    tdf.PublishedBy = DataContainer.PublishedBy;
                    tdf.PublishStatus = (int?)DataContainer.PublishStatus;
                    tdf.RecycledBy = DataContainer.RecycledBy;
                    tdf.RecycledOn = DataContainer.RecycledOn;
                    // New data is stored under a new token, with its hash, the old blob going when no
                    // other file shares it (as the TDF's delete keeps a shared blob). A copy's data
                    // comes as the source's token alone. Only data and a token set on this manager
                    // since it was loaded (DataContainer.Data, the row as loaded) are written, so a
                    // manager loaded before another's overwrite (the worker's, saving its status as
                    // it publishes) leaves the overwrite's data.
                    if (DataContainer.FileData?.Length > 0 && tdf.FileHash != DataContainer.FileHash && DataContainer.FileHash != DataContainer.Data?.FileHash)
                    {
                        string connString = await AzureStorage.GetConnString(tdf.SchoolID);
                        // The old blob is deleted only if no other undeleted row uses the same
                        // token, as in DeleteInternal.
                        if (tdf.StorageToken != null && !db.TDFXes.Any(a => a.StorageToken == tdf.StorageToken && a.ID != tdf.ID && a.Deleted == false))
                            await StorageManagement.DeleteSchoolPermenantBlob(tdf.SchoolID, tdf.StorageToken.ToString(), connString);
                        DataContainer.StorageToken = Guid.NewGuid();
                        await StorageManagement.SetSchoolPermenantBlob(tdf.SchoolID, DataContainer.StorageToken.ToString(), DataContainer.FileData, connString);
                        heldHash = tdf.FileHash;
                        tdf.FileHash = DataContainer.FileHash;
                    }
                    if (DataContainer.StorageToken != DataContainer.Data?.StorageToken)
                        tdf.StorageToken = DataContainer.StorageToken;
                    await db.SaveChangesAsync();
                }
            }

            // The second pass opens a fresh context and rereads the row saved by the first pass.
            if (DataContainer.NeedsPublish)
            {
                using (TDSContext db = new TDSContext())
                {
                    TDFX tdf = db.TDFXes.Where(p => p.ID.Equals(FileID)).FirstOrDefault();

                    // The row is written only when the version, the hash the row held before the new
                    // data or the display name differs from the stored row. The attachment,
                    // cycle-length, V10 school and priority columns and the comms notification of
                    // the full form (TDFFileManager.FileOperations.Foreign.cs) have no place in this schema.
                    if (tdf != null &&
                        (tdf.Version != (int)DataContainer.Version ||
                         (heldHash ?? tdf.FileHash) != DataContainer.FileHash ||
                         tdf.DisplayName != DataContainer.DisplayName))
                    {
                        // A version implied by the display name's extension takes precedence over
                        // the container's version.
                        tdf.Version = (int)(GetExtensionVersion(System.IO.Path.GetExtension(DataContainer.DisplayName)) ?? DataContainer.Version);
                        tdf.FileHash = DataContainer.FileHash;
                        // Clearing heldHash makes the next update compare against the row's own
                        // hash again.
                        heldHash = null;

                        await db.SaveChangesAsync();

                        _logger.LogInformation("File {0} updated by user {1}", this.ToString(), this.UserContext);

                        // The Edit entry records the Name field with the same value as both old
                        // and new.
                        await Logging.Log.AddLog(Log.Operation.Edit, Log.DataType.TDF, tdf.ID, tdf.DisplayName, tdf.Name, "Name", tdf.Name, tdf.Name, this.UserContext);

                        // Returns a new TDF built from the saved row; when nothing differed, or
                        // the file is not flagged for publish, the unchanged DataContainer is
                        // returned below.
                        return new TDF(tdf);
                    }
                }
            }

            return DataContainer;
        }

        /// <summary>
        /// Deletes softly: the row stays, flagged Deleted and stamped with who recycled it and
        /// when.
        /// </summary>
        protected override async Task DeleteInternal()
        {
            using (TDSContext db = new TDSContext())
            {
                db.Database.SetCommandTimeout(300);

                TDFX tdf = db.TDFXes.Where(p => p.ID.Equals(FileID)).FirstOrDefault();

                if (tdf != null)
                {
                    // Keeps the blob when another undeleted row shares the token, such as a copy
                    // made from the source's token.
                    if (tdf.StorageToken != null && !db.TDFXes.Any(a => a.StorageToken == tdf.StorageToken && a.ID != tdf.ID && a.Deleted == false))
                    {
                        await StorageManagement.DeleteSchoolPermenantBlob(tdf.SchoolID, tdf.StorageToken.ToString(), await AzureStorage.GetConnString(tdf.SchoolID));
                    }
                    tdf.RecycledBy = UserContext;
                    tdf.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    tdf.Deleted = true;

                    await db.SaveChangesAsync();

                    // Writes a Delete log entry for the row after the save.
                    await Logging.Log.MultiLog(Log.Operation.Delete, Log.DataType.TDF, "ID", "{DisplayName}", "Name", "Name", new TDFX[] { tdf }, UserContext);
                }
            }
        }

        /// <summary>
        /// Recycles and then deletes the file. The archive is looked up before either step, and
        /// emails go out only when an archive exists.
        /// </summary>
        public async Task NotifiedRemoval()
        {
            TDArchive archive = (await TDArchiveData.TD_ListForTDF(DataContainer.ID, null, null, UserContext)).FirstOrDefault();

            try
            {
                await Recycle();
                await Delete();

                if (archive != null) await Emailing.SendGenericEmailTemplate("Timetable Removed Successfully", "Timetable Removed Successfully", "The removal of timetable " +
                                     DataContainer.DisplayName + " was successful.", UserContext, new DistributionType[] { DistributionType.Email, DistributionType.TDS });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error removing TDF {TDFID}", DataContainer.ID);

                if (archive != null) await Emailing.SendGenericEmailTemplate("Timetable Removal Failed", "Timetable Removal Failed", "The removal of timetable " +
                                      DataContainer.DisplayName + " has failed with the error: " + ex.Message, UserContext, new DistributionType[] { DistributionType.Email, DistributionType.TDS });

                // Rethrows after sending the failure email, so callers still see the original
                // exception.
                throw;
            }
        }

        /// <summary>
        /// Appends a counter until the display name is free in the folder, ignoring the row with
        /// fileId. "Week.tdf" becomes "Week (1).tdf", then "Week (2).tdf". Each try rebuilds from
        /// the original name, so suffixes never stack.
        /// </summary>
        private string GetTargetName(int fileId, string name, int folderId)
        {
            string result = name;
            int i = 0;
            bool avail = false;

            using (TDSContext db = new TDSContext())
            {
                while (!avail)
                {
                    bool exists = db.TDFXes.Where(p => p.FolderID.Equals(folderId) && !p.ID.Equals(fileId) && p.DisplayName.Equals(result)).Any();

                    if (exists)
                    {
                        i += 1;
                        result = string.Format("{0} ({1}){2}", System.IO.Path.GetFileNameWithoutExtension(name), i, System.IO.Path.GetExtension(name));
                    }
                    else
                    {
                        avail = true;
                    }
                }
            }

            return result;
        }

        #endregion 

        #region Publish Mangement

        /// <summary>
        /// Replaces newId's links so that it points to this file as its source and to this
        /// manager's folder as its source folder. The deletes are saved before the inserts, so at
        /// most one source row and one folder row remain for newId.
        /// </summary>
        protected override async Task AddPublishLink(int newId)
        {
            using (TDSContext db = new TDSContext())
            {
                db.PublishedTDFXSources.RemoveRange(db.PublishedTDFXSources.Where(p => p.PublishedID == newId));
                db.PublishedTDFXSourceFolders.RemoveRange(db.PublishedTDFXSourceFolders.Where(p => p.TDFXID == newId));

                await db.SaveChangesAsync();

                db.PublishedTDFXSources.Add(new PublishedTDFXSource { SourceID = FileID, PublishedID = newId });
                db.PublishedTDFXSourceFolders.Add(new PublishedTDFXSourceFolder { FolderID = Folder.ID, TDFXID = newId });

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Does nothing unless this file's folder is published; otherwise this file's source link
        /// is replaced with srcId.
        /// </summary>
        protected override async Task SetPublishSourceLink(int srcId)
        {
            if (!Folder.Published) return; // Nothing to do

            using (TDSContext db = new TDSContext())
            {
                db.PublishedTDFXSources.RemoveRange(db.PublishedTDFXSources.Where(p => p.PublishedID == FileID));

                await db.SaveChangesAsync();

                db.PublishedTDFXSources.Add(new PublishedTDFXSource { SourceID = srcId, PublishedID = FileID });

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Replaces this file's source-folder row with sourceFolderId, saving the delete before the
        /// insert.
        /// </summary>
        public async Task SetSourceFolder(int sourceFolderId)
        {
            using (TDSContext db = new TDSContext())
            {
                db.PublishedTDFXSourceFolders.RemoveRange(db.PublishedTDFXSourceFolders.Where(p => p.TDFXID == FileID));

                await db.SaveChangesAsync();

                db.PublishedTDFXSourceFolders.Add(new PublishedTDFXSourceFolder { FolderID = sourceFolderId, TDFXID = FileID });

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes both the source link and the source-folder link in which this file is the
        /// published copy.
        /// </summary>
        protected override async Task RemovePublishLinks()
        {
            using (TDSContext db = new TDSContext())
            {
                db.PublishedTDFXSources.RemoveRange(db.PublishedTDFXSources.Where(p => p.PublishedID == FileID));
                db.PublishedTDFXSourceFolders.RemoveRange(db.PublishedTDFXSourceFolders.Where(p => p.TDFXID == FileID));

                await db.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Follows this file's source link to the source row; null when the file has no link.
        /// </summary>
        public override async Task<TDF> FindPublishSource()
        {
            TDF result = null;

            using (TDSContext db = new TDSContext())
            {
                TDFX data = await db.PublishedTDFXSources.Where(p => p.PublishedID == FileID).Select(p => p.Source).FirstOrDefaultAsync();

                if (data != null) result = new TDF(data);
            }

            return result;
        }

        /// <summary>
        /// Follows this file's source-folder link to the folder row and wraps it; null when the
        /// file has no such link.
        /// </summary>
        public override async Task<NORLAVEX_Folder> FindPublishSourceFolder()
        {
            NORLAVEX_Folder result = null;

            using (TDSContext db = new TDSContext())
            {
                Folder data = await db.PublishedTDFXSourceFolders.Where(p => p.TDFXID == FileID).Select(p => p.Folder).FirstOrDefaultAsync();

                if (data != null) result = new NORLAVEX_Folder(data);
            }

            return result;
        }
        #endregion
        #endregion
    }
}
