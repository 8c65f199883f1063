/*
 * Publishing and cleanup work on school databases: it collects publishing activity across
 * databases, restarts a stalled publish by flagging the file and queueing a message, deletes
 * rooms, reads per-school settings keys to tell whether a publish is running or waiting, and runs
 * batched stored-procedure cleanups. The archive, recycle and restore loops take the
 * intensive-processing lock first and release it in a finally block. They skip all work while the
 * school's settings show a publish in progress. They keep calling their procedure until a batch
 * reports zero rows or a settings key shows a publish waiting. CopyFileItemsToSource runs the
 * access checks for every file type before copying anything.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SelteRia.Model;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using System;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary.SPModels;
using DOF = SelteRia.DBData.Primary.Model.DOF;
using ZenvaFen.Settings;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Each callback run by SchoolData.RunEachDB calls the publishing-activity procedure and
        /// appends its mapped rows to one shared list, so the result combines the rows from every
        /// run.
        /// </summary>
        public static async Task<IEnumerable<ActivitySummaryEntry_Publishing>> GetActivitySummary_Publishing(ILogger logger = null)
        {
            var result = new List<ActivitySummaryEntry_Publishing>();

            await SchoolData.RunEachDB(async () =>
            {
                // A new context with the Primary connection type is opened and disposed inside
                // each callback.
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    GetSystemActivity_PublishingResult[] data = await db.StoredProcedures.CORE_GetSystemActivity_Publishing();
                    // The numeric Type is cast straight to SystemFileType. SpecifyKind only labels
                    // EditedOn as UTC and does not shift the clock value.
                    result.AddRange(data.Select(a => new ActivitySummaryEntry_Publishing
                    {
                        ID = a.ID,
                        Type = (TDS_SystemFileDetails.SystemFileType)a.Type,
                        SchoolID = a.SchoolID,
                        School = a.School,
                        FileName = a.FileName,
                        Status = a.Status,
                        PublishStatus = a.PublishStatus,
                        StatusMessage = a.StatusMessage,
                        LastActivity = DateTime.SpecifyKind(a.EditedOn, DateTimeKind.Utc)
                    }));
                }
            }, logger);

            return result;
        }

        /// <summary>
        /// FirstAsync throws when no school has this ID. The school's Database name then chooses
        /// the TDSContext and also goes into the queue message.
        /// </summary>
        public static async Task RestartPublish(int schoolId, TDS_SystemFileDetails.SystemFileType fileType, Int64 fileId)
        {
            using (var ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                string dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;

                using (var db = new DBData.Primary.TDSContext(dbName))
                {

                    // editMinutes stays 0 for any file type other than the three handled, so such
                    // a call always hits the wait check below and throws with 5 minutes remaining.
                    double editMinutes = 0;
                    object fileData = null;
                    switch (fileType)
                    {
                        case TDS_SystemFileDetails.SystemFileType.TimetableFile:
                            var tdFile = db.TDFXes.FirstOrDefault(a => a.ID == fileId && a.RecycledOn == null && a.Deleted == false);
                            // Floor rounds the elapsed time since the last edit down to whole
                            // minutes. For example, 4 minutes 50 seconds counts as 4.
                            editMinutes = Math.Floor((DateTime.UtcNow - tdFile.EditedOn).TotalMinutes);
                            fileData = tdFile;
                            break;
                        case TDS_SystemFileDetails.SystemFileType.StudentOptionsFile:
                            var soFile = db.SOFXes.FirstOrDefault(a => a.ID == fileId && a.RecycledOn == null && a.Deleted == false);
                            editMinutes = Math.Floor((DateTime.UtcNow - soFile.EditedOn).TotalMinutes);
                            fileData = soFile;
                            break;
                        case TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile:
                            var doFile = db.DOFs.FirstOrDefault(a => a.ID == fileId && a.RecycledOn == null && a.Deleted == false);
                            editMinutes = Math.Floor((DateTime.UtcNow - doFile.EditedOn).TotalMinutes);
                            fileData = doFile;
                            break;
                    }
                    // A file edited 2.7 minutes ago floors to 2, giving remaining 3 and "3
                    // minutes". At 4.x minutes it floors to 4, giving remaining 1 and "1 minute"
                    // with no suffix.
                    if (editMinutes < 5)
                    {
                        var remaining = 5 - editMinutes;
                        var suffix = remaining == 1 ? "" : "s";
                        throw new InvalidOperationException($"This file may still be in the process of being published, please wait another {remaining} minute{suffix} before attempting to restart it.");
                    }

                    // Setting NeedsPublish and refreshing EditedOn also restarts the five-minute
                    // window, so a second restart straight away is refused.
                    switch (fileType)
                    {
                        case TDS_SystemFileDetails.SystemFileType.TimetableFile:
                            ((TDFX)fileData).NeedsPublish = true;
                            ((TDFX)fileData).EditedOn = DatesAndTimes.Now;
                            break;
                        case TDS_SystemFileDetails.SystemFileType.StudentOptionsFile:
                            ((SOFX)fileData).NeedsPublish = true;
                            ((SOFX)fileData).EditedOn = DatesAndTimes.Now;
                            break;
                        case TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile:
                            ((DOF)fileData).NeedsPublish = true;
                            ((DOF)fileData).EditedOn = DatesAndTimes.Now;
                            break;
                    }

                    // The flag and timestamp are saved before the message is queued, so the
                    // database already holds them once the message is sent.
                    await db.SaveChangesAsync();

                    switch (fileType)
                    {
                        case TDS_SystemFileDetails.SystemFileType.TimetableFile:
                            // The queue name comes from the "ServiceBusQueue_Publishing" setting
                            // and defaults to empty. The message reads
                            // "Publish:{database}:TDF:{id}", and Wait blocks until the send task
                            // finishes.
                            Business.ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + dbName + ":TDF:" + fileId).Wait();
                            break;
                        case TDS_SystemFileDetails.SystemFileType.StudentOptionsFile:
                            // Same message format, with the SOF tag for student options files.
                            Business.ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + dbName + ":SOF:" + fileId).Wait();
                            break;
                        case TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile:
                            // Same message format, with the DOF tag for daily organiser files.
                            Business.ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing", ""), "Publish:" + dbName + ":DOF:" + fileId).Wait();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The IDs are handled in pages of 2000, so each query's Contains list holds at most 2000
        /// values. Every page's matches are marked for removal, and all of them are committed in
        /// one save at the end.
        /// </summary>
        internal static async Task RemoveTDSRooms(int[] roomIds)
        {
            var page = 0;
            var count = roomIds.Count();
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // With 4500 IDs, count goes 4500, 2500, 500, -1500, which gives pages of 2000,
                // 2000 and 500. An empty array skips the loop, and the save has nothing to write.
                while (count > 0)
                {
                    var tempIds = roomIds.Skip(page * 2000).Take(2000).ToArray();
                    db.TDSRooms.RemoveRange(db.TDSRooms.Where(p => tempIds.Contains(p.RoomID)));
                    count = count - 2000;
                    page++;
                }
                await db.SaveChangesAsync();
            }
        }
        internal static async Task RemoveTDSRoom(int roomId)
        {
            // A room ID of 0 is ignored, and no context is opened for it.
            if (roomId != 0)
            {
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    db.TDSRooms.RemoveRange(db.TDSRooms.Where(p => p.RoomID.Equals(roomId)));
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any settings key for the school contains "Publishing". The match
        /// is a case-sensitive substring test, so a key such as "PublishWaiting" does not match.
        /// </summary>
        public static async Task<bool> IsPublishing(int schoolId, int requestorId)
        {
            var settings = await (SettingsData.GetSettings(schoolId, requestorId));

            foreach (var set in settings[schoolId])
            {
                if (set.Key.Contains("Publishing"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as IsPublishing, but for the "PublishWaiting" substring. The batch loops use
        /// it as their early stop signal.
        /// </summary>
        public static async Task<bool> IsPublishWaiting(int schoolId, int requestorId)
        {
            var settings = await (SettingsData.GetSettings(schoolId, requestorId));

            foreach (var set in settings[schoolId])
            {
                if (set.Key.Contains("PublishWaiting"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads settings with school 0 and requestor 1. The result is grouped by school, and every
        /// key holding either publish marker is removed under requestor 1, clearing the flags that
        /// IsPublishing and IsPublishWaiting read.
        /// </summary>
        public static async Task CleaupPublishSettings()
        {
            var settings = await (SettingsData.GetSettings(0, 1));

            foreach (var schoolSet in settings)
            {
                foreach (var set in schoolSet.Value)
                {
                    if (set.Key.Contains("Publishing") || set.Key.Contains("PublishWaiting"))
                    {
                        await SettingsData.RemoveSetting(schoolSet.Key, set.Key, 1);
                    }
                }
            }
        }

        public static async Task ArchiveCleanup(int schoolId, int requestorId, ILogger logger = null)
        {
            try
            {
                // The lock is taken before the publishing check, and the finally block releases it
                // whether the cleanup finishes, is skipped or throws.
                await DataManagers.FileManager.LockIntensiveProcessing();
                logger?.LogInformation("Lock Intensive Processing finished");
            
                if (!await IsPublishing(schoolId, requestorId))
                {
                    // Starts at 0 only so it can be assigned inside the do loop. The body always
                    // runs at least once when no publish is in progress.
                    int resultCount = 0;
                    do
                    {
                        using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                        {
                            // Allows each procedure call up to 1200 seconds. Every batch gets a
                            // fresh context, so tracked state does not build up between calls.
                            db.Database.SetCommandTimeout(1200);
                            logger?.LogInformation($"SP CORE_ArchiveCleanup start {schoolId}");
                            resultCount = await db.StoredProcedures.CORE_ArchiveCleanup(schoolId, requestorId);
                            logger?.LogInformation($"SP CORE_ArchiveCleanup finished {schoolId}");
                            // Pauses 10 ms between batches that removed something.
                            if (resultCount > 0) System.Threading.Thread.Sleep(10);
                        }

                    } while (resultCount > 0 && !await IsPublishWaiting(schoolId, requestorId));
                }

            }
            finally
            {
                logger?.LogInformation("UnLock Intensive Processing started");
                await DataManagers.FileManager.UnlockIntensiveProcessing();
                logger?.LogInformation("UnLock Intensive Processing finished");
            }
        }

        /// <summary>
        /// Runs two phases under one stopwatch. Each phase checks the elapsed minutes only before
        /// starting a batch, so a batch already running can go past 29 minutes. This method takes
        /// no lock and does not check the publishing flags. The logger is used without a null
        /// check, so it must be supplied.
        /// </summary>
        public static async Task UnifiedLinkedItemCleanup(int schoolId, int requestorId, ILogger logger)
        {
            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            try
            {
                // Seeded at 1 so the first procedure call happens.
                int resultCount = 1;
                while (resultCount > 0 && timer.Elapsed.Minutes < 29)
                { 
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(1200);
                    resultCount = await db.StoredProcedures.CORE_LinkedItemDelete(schoolId, requestorId);
                    logger.LogInformation($"Processed removal of {resultCount} records");
                    if (resultCount > 0) System.Threading.Thread.Sleep(10);

                }
                }
                // Reset to 1 so the second phase runs even though the first ended on 0.
                resultCount = 1;
                while (resultCount > 0 && timer.Elapsed.Minutes < 29)
                {
                    using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                    {
                        // Takes up to 10 IDs of students flagged IsDeleted and uses them as Person
                        // IDs for the deletion below.
                        int[] pIds = await db.Students.Where(p => p.IsDeleted.Equals(true)).Select(p => p.PersonID).Take(10).ToArrayAsync();

                        resultCount = pIds.Length;
                        if (resultCount > 0) {
                            // The matching People rows are loaded, removed and saved as one batch
                            // of at most 10.
                            db.People.RemoveRange(await db.People.Where(a => pIds.Contains(a.ID)).ToArrayAsync());
                            await db.SaveChangesAsync();
                            logger.LogInformation($"Processed removal of {resultCount} person records");
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Only the message is logged before the exception is rethrown to the caller.
                logger.LogError(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Same locked, publish-aware batch loop as ArchiveCleanup, but calling the recycle
        /// procedure. Any exception is logged and then swallowed, so callers cannot tell a failed
        /// run from a finished one.
        /// </summary>
        public static async Task UnifiedLinkedItemRecycle(int schoolId, int requestorId)
        {
            try
            {
                await DataManagers.FileManager.LockIntensiveProcessing();
                if (!await IsPublishing(schoolId, requestorId))
                {
                    int resultCount = 0;
                    do
                    {
                        using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                        {
                            db.Database.SetCommandTimeout(1200);
                            resultCount = await db.StoredProcedures.CORE_LinkedItemRecycle(schoolId, requestorId);
                            if (resultCount > 0)
                            {
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                    } while (resultCount > 0 && !await IsPublishWaiting(schoolId, requestorId));
                }
            }
            catch (Exception ex)
            {
                // The inner try ignores any failure of LogError itself, so the finally block can
                // still release the lock.
                try
                {
                    LogError(string.Format("An error occurred while recycling linked items: {0}\n{1}", ex.Message, ex.StackTrace));
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                await DataManagers.FileManager.UnlockIntensiveProcessing();
            }
        }
        /// <summary>
        /// Same structure as UnifiedLinkedItemRecycle but calling the restore procedure. Errors are
        /// likewise logged and not rethrown, and the lock is released in finally.
        /// </summary>
        public static async Task UnifiedLinkedItemRestore(int schoolId, int requestorId)
        {
            try
            {
                await DataManagers.FileManager.LockIntensiveProcessing();
                if (!await IsPublishing(schoolId, requestorId))
                {
                    int resultCount = 0;
                    do
                    {
                        using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                        {
                            db.Database.SetCommandTimeout(1200);
                            resultCount = await db.StoredProcedures.CORE_LinkedItemRestore(schoolId, requestorId);
                            if (resultCount > 0)
                            {
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                    } while (resultCount > 0 && !await IsPublishWaiting(schoolId, requestorId));
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // A failure of LogError itself is ignored here too, so the unlock still runs.
                    LogError(string.Format("An error occurred while recycling linked items: {0}\n{1}", ex.Message, ex.StackTrace));
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                await DataManagers.FileManager.UnlockIntensiveProcessing();
            }
        }

        /// <summary>
        /// The items are enumerated once for each of the four access checks and again in the copy
        /// loop, so a lazily built sequence is evaluated five times.
        /// </summary>
        public static async Task<IEnumerable<TDS_SystemFileDetails>> CopyFileItemsToSource(IEnumerable<TDS_SystemFileDetails> items, int requestorId, Guid authenticationSession, ILogger logger)
        {
            //all these will throw errors if the requestor doesn't have access
            await DataAccessSecurity.CheckListForTDFX(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.TimetableFile)).Select(p => p.FileId).ToArray(), requestorId);
            // Each check is given only the IDs of its own file type. An empty array is passed when
            // no item has that type.
            await DataAccessSecurity.CheckSOFAccess(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.StudentOptionsFile)).Select(p => p.FileId).ToArray(), requestorId);
            await DataAccessSecurity.RestrictDofAccessAsync(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile)).Select(p => p.FileId).ToArray(), requestorId);
            await DataAccessSecurity.CheckFolderAccess(items.Where(p => p.FileType.Equals(TDS_SystemFileDetails.SystemFileType.Folder)).Select(p => p.FileId).ToArray(), requestorId);

            // Collects only the items whose copy succeeded. The result is returned as an array.
            List<TDS_SystemFileDetails> result = new();

            foreach (var item in items)
            {
                // Each file is disposed after its copy attempt. A null from GetFile skips the item
                // quietly instead of failing.
                using (var file = DataManagers.FileManager.GetFile(item.FileType, item.FileId, requestorId, authenticationSession, logger))
                {
                    if (file is not null)
                    {
                        // An item counts as copied only when CopyToSource returns a non-null
                        // value. Otherwise it is left out of the result without any error.
                        if (await file.CopyToSource() != null)
                        { 
                            result.Add(item);
                        }
                    }
                }
            }
            return result.ToArray();
        }
    }
}
