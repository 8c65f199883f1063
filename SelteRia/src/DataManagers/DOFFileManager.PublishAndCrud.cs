/*
 * Publishes a daily-organiser file into the database one stage per call, and covers the file
 * record's create, update, delete and export. PublishInternal reads the stored publish status,
 * imports the one section that status names, and stores the next status. A background caller must
 * keep invoking it until the status reaches Normal. RemovePublishAction resets the status to the
 * start and queues a publish message so that the chain runs again. New, UpdateInternal and
 * DeleteInternal keep the database row and its storage blob in step: the row's FileData stays
 * empty, and the bytes live under StorageToken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.IOMapping;
using static SelteRia.Model.Stateful;
using SelteRia.Model.TDArchive;
using static SelteRia.Model.TDS_SystemFileDetails;
using ZenvaFen;
using ZenvaFen.Azure;
using ZenvaFen.Security;
using LoadAdjustment = SelteRia.Model.IOMapping.LoadAdjustment;
using TeacherAbsence = SelteRia.Model.IOMapping.TeacherAbsence;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<SelteRia.Model.DOF, DOFFileReaderWriter>
    {
        #region File publishing internalised

        /// <summary>
        /// Each call runs exactly one stage and then records the next one, so each case is a step
        /// in a fixed chain from WaitingForBackground to Normal. PublishStatus must hold a value
        /// when this runs, because its Value is read directly.
        /// </summary>
        protected override async Task PublishInternal(DOFFileReaderWriter readerWriter)
        {
            // The calendar is fetched again on every call because each stage runs in its own call,
            // and every import below is keyed by calendar.ID.
            Calendar calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);

            switch (DataContainer.PublishStatus.Value)
            {
                // The first step imports nothing; it only moves the status on, so the real work
                // starts on the next call.
                case CurrentStatus.WaitingForBackground:
                    await SetFileStatus(CurrentStatus.PublishingSettings, "...");
                    break;
                case CurrentStatus.PublishingSettings:
                    await ProcessImportSettings(calendar.ID, readerWriter.ReadSettings(), true);
                    await SetFileStatus(CurrentStatus.PublishingCycleDates, "...");
                    break;
                case CurrentStatus.PublishingCycleDates:
                    // The default cycle start date and the lesson digest come after the cycle-day
                    // import in the same step, so both see the newly imported days.
                    await ProcessImportCalendarDayEdit(readerWriter.ReadCycleDates(), calendar.ID);
                    await CalendarDayEditData.AddDefaultCycleStartDate(calendar.ID, UserContext);
                    await BuildLessonDigest(calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingAbsenceReason, "...");
                    break;
                case CurrentStatus.PublishingAbsenceReason:
                    await ProcessImportAbsenceReasons(readerWriter.ReadAbsenceReasons(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingCancelReason, "...");
                    break;

                case CurrentStatus.PublishingCancelReason:
                    await ProcessImportCancelReasons(readerWriter.ReadCancelReasons(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingAvailabilityReason, "...");
                    break;

                case CurrentStatus.PublishingAvailabilityReason:
                    await ProcessImportAvailabilityReasons(readerWriter.ReadRoomAvailabilityReasons(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingBulletins, "...");
                    break;

                case CurrentStatus.PublishingBulletins:
                    await ProcessImportBulletins(readerWriter.ReadBulletins(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingEmergencyTeachers, "...");
                    break;

                case CurrentStatus.PublishingEmergencyTeachers:
                    // The emergency-teacher ID lookup exists only as a local variable, so
                    // availability must be imported in this same step to use it.
                    var emTeacherIdLookup = await ProcessImportEmergencyTeachers(readerWriter.ReadEmergencyTeachers(), calendar.ID);
                    await ProcessImportEmTeachersAvailablility(readerWriter.ReadDates(), emTeacherIdLookup, calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingTeacher, "...");
                    break;

                case CurrentStatus.PublishingTeacher:
                    await ProcessImportDailyTeachers(readerWriter.ReadTeachers(), readerWriter.ReadTeacherArchives(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingUnsupervisedClasses, "...");
                    break;

                case CurrentStatus.PublishingUnsupervisedClasses:
                    await ProcessImportUnsupervisedClasses(readerWriter.ReadUnsupervisedClasses(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingLessonCancellation, "...");
                    break;

                case CurrentStatus.PublishingLessonCancellation:
                    // Reason lookups are not kept between calls, so each stage that needs one
                    // rebuilds it from the file's reason list before it imports.
                    await ProcessImportLessonCancellations(readerWriter.ReadDates(), await GetCancellationReasonLookup(readerWriter.ReadCancelReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingYDCancellation, "...");
                    break;

                case CurrentStatus.PublishingYDCancellation:
                    await ProcessImportYardDutyCancellations(readerWriter.ReadDates(), await GetCancellationReasonLookup(readerWriter.ReadCancelReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivity, "...");
                    break;

                case CurrentStatus.PublishingActivity:
                    // Activities need all three reason lookups. Each lookup is rebuilt from the
                    // file here, because the reason sections were imported in earlier calls.
                    await ProcessImportActivities(readerWriter.ReadActivities(),
                            await GetAbsenceReasonLookup(readerWriter.ReadAbsenceReasons()),
                            await GetCancellationReasonLookup(readerWriter.ReadCancelReasons()),
                            await GetAvailabilityReasonLookup(readerWriter.ReadRoomAvailabilityReasons()),
                            calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityDay, "...");
                    break;

                case CurrentStatus.PublishingActivityDay:
                    await ProcessImportActivityDay(readerWriter.ReadActivityDays(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityPeriod, "...");
                    break;

                case CurrentStatus.PublishingActivityPeriod:
                    // Periods and yard duties are imported together as one timeframe stage.
                    await ProcessImportActivityTimeframe(readerWriter.ReadActivityPeriods(), readerWriter.ReadActivityYardDuties(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityRollClass, "...");
                    break;

                case CurrentStatus.PublishingActivityRollClass:
                    await ProcessImportActivityRollClass(readerWriter.ReadActivityRollClasses(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityRoom, "...");
                    break;

                case CurrentStatus.PublishingActivityRoom:
                    await ProcessImportActivityRoom(readerWriter.ReadActivityRooms(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityTeacher, "...");
                    break;


                case CurrentStatus.PublishingActivityTeacher:
                    await ProcessImportActivityTeacher(readerWriter.ReadActivityTeachers(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityTeacherRoomLink, "...");
                    break;

                case CurrentStatus.PublishingActivityTeacherRoomLink:
                    await ProcessImportActivityTeacherRoomLink(readerWriter.ReadActivityTeacherRoomLinks(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityStudent, "...");
                    break;

                case CurrentStatus.PublishingActivityStudent:
                    // The student import reads the teacher-room links a second time; the links
                    // were imported in the previous stage.
                    await ProcessImportActivityStudent(readerWriter.ReadActivityStudents(), readerWriter.ReadActivityTeacherRoomLinks(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityProcess, "...");
                    break;

                case CurrentStatus.PublishingActivityProcess:
                    // This runs only after every activity sub-section (day, period, roll class,
                    // room, teacher, link, student) has been imported in an earlier call.
                    await FinaliseDOActivityImport(calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingNotices, "...");
                    break;

                case CurrentStatus.PublishingNotices:
                    await ProcessImportNotices(readerWriter.ReadNotices(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingLoadAdjust, "...");
                    break;

                case CurrentStatus.PublishingLoadAdjust:
                    // This stage and several that follow each read the file's whole dated data
                    // again and pass it to their own import.
                    await ProcessImportLoadAdjustments(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingAttendanceChange, "...");
                    break;

                case CurrentStatus.PublishingAttendanceChange:
                    await ProcessImportAttendanceChanges(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingTeacherAbsence, "...");
                    break;

                case CurrentStatus.PublishingTeacherAbsence:
                    await ProcessImportTeacherAbsences(readerWriter.ReadDates(), await GetAbsenceReasonLookup(readerWriter.ReadAbsenceReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingTeacherReplacement, "...");
                    break;

                case CurrentStatus.PublishingTeacherReplacement:
                    await ProcessImportTeacherReplacements(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingRoomAvailability, "...");
                    break;

                case CurrentStatus.PublishingRoomAvailability:
                    await ProcessImportRoomAvailabilities(readerWriter.ReadDates(), await GetAvailabilityReasonLookup(readerWriter.ReadRoomAvailabilityReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingRoomEdits, "...");
                    break;

                case CurrentStatus.PublishingRoomEdits:
                    // Room edits have no table in this schema (their import stands in DataFileManager.LessonChangeImport.Foreign.cs).
                    await SetFileStatus(CurrentStatus.PublishingRoomReplacement, "...");
                    break;

                case CurrentStatus.PublishingRoomReplacement:
                    await ProcessImportRoomReplacements(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingCleanup, "...");
                    break;

                // DAILY ORGANISER CLEANUP
                case CurrentStatus.PublishingCleanup:
                    // The cleanup step ends the chain; once the status is Normal, another call
                    // falls to the default case and restarts at WaitingForBackground.
                    await FinaliseDOImport(calendar.ID);
                    
                    await SetFileStatus(CurrentStatus.Normal, "...");
                    break;

                default:
                    // Any status not listed, Normal included, sends the file back to the start of
                    // the chain.
                    await SetFileStatus(CurrentStatus.WaitingForBackground, "...");
                    break;
            }
        }

        /// <summary>
        /// Resets the stored row to the first stage and queues a publish message for it. When no
        /// row matches FileID, nothing is saved and no message is sent.
        /// </summary>
        public override async Task RemovePublishAction()
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var file = await db.DOFs.FirstOrDefaultAsync(p => p.ID.Equals(FileID));

                if (file is not null)
                {
                    file.PublishStatus = (int)CurrentStatus.WaitingForBackground;
                    file.StatusMessage = "Waiting to Start import...";

                    // The reset status is saved before the message goes out, so the worker that
                    // picks up the message reads WaitingForBackground.
                    await db.SaveChangesAsync();

                    // Queued on the publishing queue in the same "Publish:{database}:{FileType}:{FileID}"
                    // form as DataFileManager's requeue.
                    string dbName;
                    // The queue message names the school's database, which comes from the
                    // authentication store by SchoolID. FirstAsync throws if no school matches.
                    using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext()) dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == file.SchoolID)).Database;
                    // The queue name comes from the ServiceBusQueue_Publishing setting, with an
                    // empty string as its fallback, and the message is stamped with the current
                    // UTC time.
                    await Business.ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing", ""), $"Publish:{dbName}:{FileType}:{FileID}", DateTime.UtcNow, _logger);
                }
            }
        }

        /// <summary>
        /// CurrentDate stays set on the manager after this call, and passing null clears it before
        /// base Get runs.
        /// </summary>
        public async Task <byte[]> Get(DateTime? currentDate = null)
        {
            CurrentDate = currentDate;
            return await base.Get();
        }


        /// <summary>
        /// Export is only allowed once publishing is finished (a null publish status), as for TDF. It returns
        /// the file as stored: writing the sections back from the database needs the daily-organiser writer
        /// forms this product lacks (the section export stands in DOFFileManager.PublishAndCrud.Foreign.cs).
        /// </summary>
        protected override async Task<byte[]> Export(DOFFileReaderWriter readerWriter)
        {
            if (DataContainer == null)
                throw new Exception("Error: Unable to restore DOF file DBData.Primary.Model.");
            if (DataContainer.PublishStatus != null)
                throw new Exception("File data cannot be exported prior to publish completion");
            return await GetFileData();
        }

        /// <summary>
        /// Runs under the intensive-processing lock, which the finally block releases whether the
        /// body succeeds or throws. A caught error is logged and leaves the file in Error status;
        /// otherwise the status ends as Normal.
        /// </summary>
        protected override async Task DepublishInternal()
        {
            Exception exception = null;
            bool done = false;
            // Allows at most five passes of the loop below, and each SqlException uses up one
            // pass.
            int tryCount = 5;
            int schoolId = 0;

            // The Processing status is set before the try, so a failure here is not logged by the
            // handler below and the lock has not yet been taken.
            await SetFileStatusInternal(CurrentStatus.Processing, "Depublishing Daily Organiser ..");

            try
            {
                try
                {
                    await FileManager.LockIntensiveProcessing();

                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Each command may run for up to 300 seconds before it times out.
                        db.Database.SetCommandTimeout(300);
                        while (!done && tryCount > 0) // Retry for deadlock
                        {
                            try
                            {
                                // If the query returns no row, schoolId stays 0; if it returns
                                // several, the last one wins.
                                foreach (int sId in db.DOFs.Where(p => p.ID.Equals(FileID)).Select(p => p.SchoolID))
                                {
                                    schoolId = sId;
                                };
                                await db.SaveChangesAsync();
                                done = true;
                            }
                            catch (SqlException)
                            {
                                // After the fifth SqlException, tryCount reaches 0 and the loop
                                // ends with done still false; execution then goes on to set
                                // Normal.
                                tryCount--;
                            }
                        }
                    }

                    await SetFileStatusInternal(CurrentStatus.Normal, "...");
                }
                catch (Exception ex)
                {
                    // The exception is kept so that logging and the Error status run after the
                    // try, with the full message and stack trace.
                    exception = ex;
                }
                if (exception is not null)
                {
                    LogException(string.Format("An error occurred while depublishing: {0}\n{1}", exception.Message, exception.StackTrace));
                    await SetFileStatusInternal(CurrentStatus.Error, "An error occurred, please retry depublishing");
                }
            }
            finally
            {
                await FileManager.UnlockIntensiveProcessing();
            }
        }

        #endregion
        #region CRUD

        /// <summary>
        /// Creates the row with unique display name, empty FileData and blob-backed bytes, then
        /// loads it as the manager's container. The quota checked depends on the folder. A plain
        /// folder counts against raw files. A published or archive folder counts against app files.
        /// A folder that is only recycled checks neither.
        /// </summary>
        public override async Task<SelteRia.Model.DOF> New(
            int schoolId, 
            int folderId, 
            string fileName, 
            string displayName,
            byte[] fileData, 
            string fileHash,
            Guid? storageToken,
            FileVersion fileVersion)
        {
            NORLAVEX_Folder folder = await Business.FolderData.GetFolder(folderId, UserContext);

            if (!folder.Published && !folder.Recycled && !folder.Archive)
            {
                await Business.SystemIO.EnsureWontExceedMaxRawFiles(schoolId, UserContext, 1);
            }
            else if (folder.Published || folder.Archive)
            {
                await Business.SystemIO.EnsureWontExceedMaxAppFiles(schoolId, UserContext, 1);
            }

            // A rejected version throws here, before any blob is uploaded or row is added.
            CheckFileVersion(fileVersion);

            SelteRia.DBData.Primary.Model.DOF file;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Version comes from the file name's extension when that yields one, and
                // fileVersion is the fallback. The hash is computed from fileData only when the
                // caller passes none.
                file = new SelteRia.DBData.Primary.Model.DOF()
                {
                    SchoolID = schoolId,
                    Name = fileName,
                    // For dupe files we serialize the displayname so we need to be unique
                    DisplayName = GetTargetName(0, displayName, folderId),
                    FileData = new byte[] { },
                    FolderID = folderId,
                    Status = (int)CurrentStatus.Processing,
                    StatusMessage = "Publishing Daily Organiser Data...",
                    Version = (int)(GetExtensionVersion(System.IO.Path.GetExtension(fileName)) ?? fileVersion),
                    CreatedBy = UserContext,
                    CreatedOn = ZenvaFen.DatesAndTimes.Now,
                    EditedBy = UserContext,
                    EditedOn = ZenvaFen.DatesAndTimes.Now,
                    NeedsPublish = false,
                    PublishedBy = UserContext,
                    FileHash = fileHash ?? Security.GenerateMD5Hash(fileData),
                    StorageToken = storageToken ?? Guid.NewGuid()
                };

                // A caller-supplied token is used as given and nothing is uploaded. Empty data
                // with no token gets a new token but no blob.
                if (!storageToken.HasValue && fileData.Length > 0)
                {
                    // The blob is written before the row is saved, so a save that fails for a
                    // reason other than deadlock leaves the blob in storage.
                    await StorageManagement.SetSchoolPermenantBlob(file.SchoolID, file.StorageToken.ToString(), fileData, await Business.AzureStorage.GetConnString(file.SchoolID));
                }

                db.DOFs.Add(file);

                bool saved = false;
                while (!saved)
                {
                    try
                    {
                        await db.SaveChangesAsync();
                        saved = true;
                    }
                    catch (SqlException ex)
                    {
                        // SQL Server error 1205 is the deadlock-victim error, and the save is
                        // simply tried again. Every other SqlException propagates to the caller.
                        if (ex.Number == 1205)
                        {
                            // Retry on Dead Lock
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }

            // DataContainer is rebuilt from the saved entity, so the returned object carries the
            // database-assigned ID.
            await SetFile(new SelteRia.Model.DOF(file));

            return DataContainer;
        }

        /// <summary>
        /// Subscribers learn of the change from the change log written after the save. The final
        /// return reloads the file by ID (and its data from storage), so it reflects what was saved.
        /// </summary>
        protected override async Task<SelteRia.Model.DOF?> UpdateInternal()
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Below helped with timeout and throttling
                db.Database.SetCommandTimeout(300);
                // The command timeout is already raised above because the save below may wait on
                // locks held by the publishing worker.
                var file = await db.DOFs.FirstOrDefaultAsync(p => p.ID.Equals(DataContainer.ID)); // No Readonly as may need updating

                if (file is not null)
                {
                    // Subscribers hear of the change through the change log written below, which
                    // this product's subscriptions read (Message_Center form: DOFFileManager.PublishAndCrud.Foreign.cs).

                    string name = file.Name;
                    // The old name is kept so the change log below can record it as the previous
                    // value.
                    file.Name = DataContainer.Name;
                    file.DisplayName = DataContainer.DisplayName;
                    // A file opened without its data keeps the stored data.
                    file.FileData = DataContainer.FileData ?? file.FileData;
                    // New data is stored as the TDF's update stores it: under a new token, with its
                    // hash, the old blob going when no other file shares it; every load reads the blob.
                    // Only data and a token set on this manager since it was loaded are written, so a
                    // manager loaded before another's overwrite (the worker's, saving its status as it
                    // publishes) leaves the overwrite's data.
                    if (DataContainer.FileData?.Length > 0 && file.FileHash != DataContainer.FileHash && DataContainer.FileHash != loadedRow?.FileHash)
                    {
                        // Runs only for new bytes. For example, if the file was loaded with hash A
                        // and the row still holds A, a container hash of B triggers the upload. A
                        // container hash still at A skips it.
                        string connString = await Business.AzureStorage.GetConnString(file.SchoolID);
                        // The old blob is deleted only when no other non-deleted DOF row uses the
                        // same token, so copies that share a blob keep it.
                        if (file.StorageToken != null && !db.DOFs.Any(a => a.StorageToken == file.StorageToken && a.ID != file.ID && a.Deleted == false))
                            await StorageManagement.DeleteSchoolPermenantBlob(file.SchoolID, file.StorageToken.ToString(), connString);
                        // The new bytes get a fresh token instead of overwriting the old blob.
                        DataContainer.StorageToken = Guid.NewGuid();
                        await StorageManagement.SetSchoolPermenantBlob(file.SchoolID, DataContainer.StorageToken.ToString(), DataContainer.FileData, connString);
                    }
                    // Say the manager loaded token T1 and the worker has since saved T2. If this
                    // manager still holds T1, it matches loadedRow, so the row keeps T2.
                    if (DataContainer.StorageToken != loadedRow?.StorageToken)
                        file.StorageToken = DataContainer.StorageToken;
                    if (DataContainer.FileHash != loadedRow?.FileHash)
                        file.FileHash = DataContainer.FileHash;
                    file.FolderID = DataContainer.FolderID;
                    file.NeedsPublish = DataContainer.NeedsPublish;
                    file.Status = (int)DataContainer.Status;
                    file.StatusMessage = DataContainer.StatusMessage;
                    file.PublishStatus = (int?)DataContainer.PublishStatus;
                    file.RecycledBy = DataContainer.RecycledBy;
                    file.RecycledOn = DataContainer.RecycledOn;
                    file.EditedBy = UserContext;
                    file.EditedOn = ZenvaFen.DatesAndTimes.Now;

                    bool updated = false;
                    while (!updated)
                    {
                        try
                        {
                            await db.SaveChangesAsync();
                            updated = true;
                        }
                        catch (DbUpdateConcurrencyException ex)
                        {
                            // An error whose message mentions the provider failing to open is
                            // rethrown to the caller.
                            if(ex.Message.Contains("The underlying provider failed on Open"))
                            {
                                throw;
                            }
                            else
                            {
                                db.ChangeTracker.Clear();
                            }
                        }
                    }

                    // The log entry records the name change, with the old and new names, even when
                    // the two are the same.
                    await Log.AddLog(Log.Operation.Edit, Log.DataType.DOF, file.ID, file.DisplayName, file.Name, "Name", name, file.Name, UserContext);
                }

                // The container is reloaded even when no row matched, so the caller sees the
                // stored state either way.
                return await LoadDataContainer();
            }
        }

        /// <summary>
        /// Deletes softly: the row stays, flagged Deleted and stamped with who recycled it and
        /// when, and a delete entry is logged. The blob is removed first, and only when no other
        /// non-deleted row shares its token.
        /// </summary>
        protected override async Task DeleteInternal()
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(300);
                SelteRia.DBData.Primary.Model.DOF file = await db.DOFs.FirstOrDefaultAsync(p => p.ID.Equals(FileID));

                if (file is not null)
                {
                    // A row without a storage token skips blob deletion and is still flagged.
                    if (file.StorageToken.HasValue && !db.DOFs.Any(a => a.StorageToken == file.StorageToken && a.ID != file.ID && !a.Deleted))
                    {
                        await StorageManagement.DeleteSchoolPermenantBlob(file.SchoolID, file.StorageToken.ToString(), await Business.AzureStorage.GetConnString(file.SchoolID));
                    }

                    file.RecycledBy = UserContext;
                    file.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    file.Deleted = true;

                    await db.SaveChangesAsync();

                    await Log.MultiLog(Log.Operation.Delete, Log.DataType.DOF, "ID", "{DisplayName}", "Name", "Name", new SelteRia.DBData.Primary.Model.DOF[] { file }, UserContext);
                }
            }
        }
        #endregion
        #region Helper functions

        /// <summary>
        /// Finds a display name not yet used by another DOF in the folder; fileId 0 excludes only a
        /// row whose ID is 0. For example, if "Week.dof" and "Week (1).dof" are both taken, this
        /// returns "Week (2).dof". Each candidate is built from the original name, not from the
        /// previous candidate, and each one costs a database query.
        /// </summary>
        private string GetTargetName(int fileId, string name, int folderId)
        {
            string targetName = name;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                int nameCounter = 0;
                bool found = false;

                while (!found)
                {
                    bool foundWithName = db.DOFs.Where(p => p.FolderID.Equals(folderId) && !p.ID.Equals(fileId) && p.DisplayName.Equals(targetName)).Any();

                    if (foundWithName)
                    {
                        nameCounter += 1;

                        // The counter goes between the base name and the extension, so the
                        // extension stays last.
                        targetName = string.Format("{0} ({1}){2}", System.IO.Path.GetFileNameWithoutExtension(name), nameCounter, System.IO.Path.GetExtension(name));
                    }
                    else
                    {
                        found = true;
                    }
                }
            }

            return targetName;
        }

        /// <summary>
        /// Changes the items in place, dividing each Count by ten. With an integer Count, 25
        /// becomes 2, because integer division drops the remainder.
        /// </summary>
        private void ConvertLoadAdjust(IEnumerable<LoadAdjustment> items)
        {
            foreach (var item in items)
            {
                item.Count = item.Count / 10;
            }
        }

        #endregion
    }
}
