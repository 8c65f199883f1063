/*
 * Reads, creates, edits, recycles, restores and deletes WP_File records for a school through
 * TDSContext, wrapping each stored row in a WP_File model. Each method that reaches the database
 * first runs a DataAccessSecurity check for the school or the file IDs. Single-item methods
 * forward to their batch versions. Batch writes share one shape: open a context with a 600-second
 * command timeout, stage every change, then save once. Adds and edits log through the same context
 * before saving; recycle, restore and delete log after the save, once the context is disposed.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using static SelteRia.Business.ImportExport;
using static SelteRia.Logging.Log;

namespace SelteRia.Business.WebPreferences
{
    public partial class FileData
    {
        public static async Task<int> GetWP_FileCount(int schoolId, WP_File.FileMode mode, int requestorId, Guid authenticationSession)
        {
            // The count comes from the full list returned by GetCM_File_List, so it costs the same
            // as fetching the list.
            return await GetCM_File_List(schoolId, mode, requestorId, authenticationSession).ContinueWith((task) =>
            {
                return task.Result.Count();
            });
        }
        public static async Task<IEnumerable<WP_File>> GetWP_File_List(int schoolId, WP_File.FileMode mode, int requestorId, Guid authenticationSession)
        {
            // ToArray runs the deferred projection from GetCM_File_List once, so callers get a
            // fixed array rather than a sequence that builds new WP_File objects on each
            // enumeration.
            return (await GetCM_File_List(schoolId, mode, requestorId, authenticationSession)).ToArray();
        }
        /// <summary>
        /// School access is checked before the stored procedure runs, and the mode is passed to it
        /// as its int value. The returned Select is deferred, so each WP_File is built only when
        /// the caller enumerates, after the context here has been disposed.
        /// </summary>
        public static async Task<IEnumerable<WP_File>> GetCM_File_List(int schoolId, WP_File.FileMode mode, int requestorId, Guid authenticationSession)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                return (await db.StoredProcedures.WP_FileList(schoolId, (int)mode, requestorId, authenticationSession)).Select(a =>
                {
                    return new WP_File(a);
                });
            }
        }
        /// <summary>
        /// Returns exactly what GetCM_File_List returns; no lighter query is made here.
        /// </summary>
        public static async Task<IEnumerable<WP_File>> GetCM_File_ListLight(int schoolId, WP_File.FileMode mode, int requestorId, Guid authenticationSession)
        {
            return await GetCM_File_List(schoolId, mode, requestorId, authenticationSession);
        }
        /// <summary>
        /// Returns null when no row has itemId. The file access check runs before any lookup.
        /// </summary>
        public static async Task<WP_File?> GetWP_File(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(itemId, requestorId);

            WP_File? result = null;
            using (var db = new TDSContext())
            {
                var query = db.WP_Files.Where(p => p.ID == itemId);
                // CountAsync and FirstAsync are two separate queries. The count guards FirstAsync,
                // which would throw on an empty result.
                if (await query.CountAsync() > 0)
                {
                    result = new WP_File(await query.FirstAsync(), 0);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds an unsaved file with default instruction texts, limits of 1 and flags set.
        /// Nothing touches the database, and no ID is set on the entity.
        /// </summary>
        public static WP_File GetNewWP_File(string name, int requestorId)
        {
            return new WP_File(
                new SelteRia.DBData.Primary.Model.WP_File()
                {
                    Name = name,
                    AdditionalInstructions = "",
                    SelectionInstructions = "<ol><li>If a subject is important for you, then select it before any less important subjects.</li><li>The number of classes to be run in a subject will depend upon the number of students who select that subject in their preferences.</li><li>If the school decides not to run a subject that you have selected, then it may be replaced by one of your reserve subjects.</li></ol>",
                    ReceiptInstructions = "<p>Once you have submitted your selections, your Student Portal will display a link to the receipt, which you can view and/or download to PDF.</p>",
                    OfflineInstructions = "Your Student Group is not currently accepting preferences. Please check with your school regarding your online date.",
                    MinUnitCutoff = 1,
                    MaxUnitCutoff = 1,
                    MaxSubmissions = 1,
                    SubgridName = "Semester",
                    Status = true,
                    ReloadPreferences = true,
                    CalculateUnitTotal = true,
                    DisplayDescription = true,
                    MaintainOrder = true,
                    DisplayCompleted = true,
                    SubjectDisplayMode = 0,
                    CreatedBy = requestorId,
                    EditedBy = requestorId,
                    CreatedOn = ZenvaFen.DatesAndTimes.Now,
                    EditedOn = ZenvaFen.DatesAndTimes.Now
                },
                0
                );
        }
        /// <summary>
        /// Saves a new file named name with the defaults from GetNewWP_File. An active file with
        /// the same name in the school makes AddWP_Files throw InvalidInputException.
        /// </summary>
        public static async Task<WP_File> AddWP_File(string name, int schoolId, int requestorId)
        {
            return await AddWP_File(GetNewWP_File(name, requestorId), schoolId, null, null, requestorId);
        }
        public static async Task<WP_File> AddWP_File(WP_File item, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            return (await AddWP_Files(new WP_File[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }
        public static async Task<IEnumerable<WP_File>> AddWP_Files(IEnumerable<WP_File> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<WP_File>();
            // An empty batch returns an empty list without an access check or any database work.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new TDSContext())
                {
                    db.Database.SetCommandTimeout(600);
                    foreach (var item in items)
                    {
                        // Only new files are accepted. A positive ID throws before
                        // SaveChangesAsync is reached, so no file from the batch is saved.
                        if (item.ID > 0)
                        {
                            throw new Exception("An existing file cannot be added, it must be updated");
                        }
                        // Names must be unique per school among files without RecycledOn, so the
                        // name of a recycled file can be used again.
                        if (db.WP_Files.Where(a => a.Name == item.Name && a.SchoolID == schoolId && !a.RecycledOn.HasValue).Any())
                        {
                            throw new InvalidInputException("The student group name must be unique.");
                        }
                        // Audit stamps are set only when HasData is false; otherwise the item
                        // keeps its own created and edited values.
                        if (!item.HasData)
                        {
                            item.CreatedOn = ZenvaFen.DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = ZenvaFen.DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // SchoolID is always taken from the argument, replacing any value the item
                        // carried, before FileData supplies the entity to add.
                        item.SchoolID = schoolId;
                        var data = item.FileData;
                        db.WP_Files.Add(data);
                        result.Add(new WP_File(data, 0));
                    }
                    // The log call receives this context and runs before SaveChangesAsync.
                    await Log.MultiLog(Operation.Add, DataType.WPFile, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    // RefreshIDs runs only after the save, once the added rows have their keys.
                    foreach (var item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }
        public static async Task<WP_File> UpdateWP_File(WP_File item, int requestorId)
        {
            return await UpdateWP_File(item, null, null, requestorId);
        }
        public static async Task<WP_File> UpdateWP_File(WP_File item, FileType? fileType, int? fileId, int requestorId)
        {
            return (await UpdateWP_Files(new WP_File[] { item }, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// fileType and fileId are used here only for the change log. An empty batch returns an
        /// empty array. Access is checked for all IDs in one call.
        /// </summary>
        public static async Task<IEnumerable<WP_File>> UpdateWP_Files(IEnumerable<WP_File> items, FileType? fileType, int? fileId, int requestorId)
        {
            IEnumerable<WP_File> result = Array.Empty<WP_File>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckWPFileAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext())
                {
                    db.Database.SetCommandTimeout(600);
                    var logs = new TypedLogChangeSetCollection<WP_File>();
                    foreach (var item in items.ToList())
                    {
                        // Unsaved files with ID 0 are rejected. The exception leaves every earlier
                        // change in the batch unsaved.
                        if (item.ID == 0) throw new Exception("A new student group cannot be updated, it must be inserted");

                        var dItem = await db.WP_Files.FirstOrDefaultAsync(a => a.ID == item.ID);
                        // The name must be unique among the school's other active files. The
                        // school comes from the stored row, not from the item.
                        if (await db.WP_Files.AnyAsync(a => a.Name == item.Name && a.SchoolID==dItem.SchoolID && a.ID != item.ID && !a.RecycledOn.HasValue))
                            throw new InvalidInputException("The student group name must be unique.");

                        // Bit 2 of SignatureRequiredMode is tested on the stored row and on the
                        // incoming item. For example, 1 to 3 turns the bit on (1&2 = 0, 3&2 = 2)
                        // and triggers the update, while 3 to 1 or 2 to 2 does not. The test reads
                        // dItem, so it belongs ahead of the LoggedChange calls that are handed
                        // dItem.
                        if ((dItem.SignatureRequiredMode & 2) == 0 && (item.SignatureRequiredMode & 2) == 2)
                        {
                            // Students in this file whose ConfirmationRequired is false or null
                            // are set to true. They are saved together with the file in the same
                            // SaveChangesAsync.
                            foreach (var dbStudent in await db.WP_Students.Where(p => p.WP_FileID.Equals(item.ID) && !(p.ConfirmationRequired ?? false)).ToArrayAsync())
                            {
                                dbStudent.ConfirmationRequired = true;
                            }

                        }

                        // Each file gets one change set keyed by its ID. The sets are collected in
                        // logs and written once after the loop.
                        var changeSet = new TypedLogChangeSet<WP_File>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);

                        // Null instruction texts become empty strings before comparison, so the
                        // value compared and logged is "" rather than null.
                        item.AdditionalInstructions ??= "";
                        item.SelectionInstructions ??= "";
                        item.ReceiptInstructions ??= "";
                        item.OfflineInstructions ??= "";
                        // Mode goes through the overload that takes an explicit value, cast to
                        // int. The other properties are matched by name between dItem and item.
                        changeSet.LoggedChange(dItem, "Mode", (int)item.Mode);
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Name");
                        changeSet.LoggedChange(dItem, item, "SubgridName");
                        changeSet.LoggedChange(dItem, item, "MinUnitCutoff");
                        changeSet.LoggedChange(dItem, item, "MaxUnitCutoff");
                        changeSet.LoggedChange(dItem, item, "MaxSubmissions");
                        changeSet.LoggedChange(dItem, item, "SubjectDisplayMode");
                        changeSet.LoggedChange(dItem, item, "SignatureRequiredMode");
                        changeSet.LoggedChange(dItem, item, "AllowPrereqBreach");
                        changeSet.LoggedChange(dItem, item, "AllowGenderBreach");
                        changeSet.LoggedChange(dItem, item, "AllowUnitCtBreach");
                        changeSet.LoggedChange(dItem, item, "AllowMinPrfBreach");
                        changeSet.LoggedChange(dItem, item, "EnableGrouping");
                        changeSet.LoggedChange(dItem, item, "MaintainOrder");
                        changeSet.LoggedChange(dItem, item, "DisplayGroupTitle");
                        changeSet.LoggedChange(dItem, item, "CalculateUnitTotal");
                        changeSet.LoggedChange(dItem, item, "DisplayDescription");
                        changeSet.LoggedChange(dItem, item, "DisplayCompleted");
                        changeSet.LoggedChange(dItem, item, "UseSubjectValues");
                        changeSet.LoggedChange(dItem, item, "ViewInstructions");
                        changeSet.LoggedChange(dItem, item, "ManagerOverride");
                        changeSet.LoggedChange(dItem, item, "Status");
                        changeSet.LoggedChange(dItem, item, "SelectionInstructions");
                        changeSet.LoggedChange(dItem, item, "AdditionalInstructions");
                        changeSet.LoggedChange(dItem, item, "ReceiptInstructions");
                        changeSet.LoggedChange(dItem, item, "OfflineInstructions");
                        changeSet.LoggedChange(dItem, item, "ReloadPreferences");
                        // Edit stamps are set on every stored row in the batch, whether or not any
                        // field differed.
                        dItem.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                    }
                    // The change log receives this context and is written before the save.
                    await Log.LogTypedChangeSet(Operation.Edit, DataType.WPFile, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    // The first item's mode drives the projection for every returned file. The
                    // fallback to PreferencesManager applies only if that first item is null,
                    // since the Any check above excludes an empty batch.
                    var mode = items.FirstOrDefault()?.Mode ?? WP_File.FileMode.PreferencesManager;
                    var ids = items.Select(a => a.ID);
                    // The result is re-read after the save, so it holds stored values. It comes
                    // back in whatever order the query returns, not necessarily the order of
                    // items.
                    result = await db.WP_Files.Where(a => ids.Contains(a.ID)).Select(WP_File.Projection(mode)).ToArrayAsync();
                }
            }
            return result;
        }
        public static async Task RecycleWP_File(int itemId, int requestorId)
        {
            await RecycleWP_Files(new int[] { itemId }, requestorId);
        }
        /// <summary>
        /// Soft delete: rows stay in the table but get RecycledOn and RecycledBy, which takes them
        /// out of the name checks in AddWP_Files and UpdateWP_Files.
        /// </summary>
        public static async Task RecycleWP_Files(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(itemIds, requestorId);

            var page = 0;
            var count = itemIds.Count();
            var items = new List<WP_File>();
            using (TDSContext db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);
                // IDs are handled in pages of at most 2000 per query. For example, 4500 IDs take
                // 2000, 2000 and 500 as count falls 4500, 2500, 500, -1500 and the loop stops.
                while (count > 0)
                {
                    var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                    // IDs with no matching row are skipped without error.
                    foreach (var item in db.WP_Files.Where(p => tempIds.Contains(p.ID)))
                    {
                        // The model passed to the log is built before the recycle stamps are set.
                        items.Add(new WP_File(item, 0));
                        item.RecycledOn = DatesAndTimes.Now;
                        item.RecycledBy = requestorId;
                    }
                    count -= 2000;
                    page++;
                }
                // All pages are saved together in one SaveChangesAsync.
                await db.SaveChangesAsync();
            }
            // Logging runs after the context is disposed and without it, so it happens only when
            // the save did not throw.
            await Log.MultiLog(Operation.Recycle, DataType.WPFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
        public static async Task RestoreWP_File(int itemId, int requestorId)
        {
            await RestoreWP_Files(new int[] { itemId }, requestorId);
        }
        /// <summary>
        /// Clears both recycle fields, using the same 2000-ID paging, single save and
        /// log-after-save order as RecycleWP_Files.
        /// </summary>
        public static async Task RestoreWP_Files(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(itemIds, requestorId);

            var page = 0;
            var count = itemIds.Count();
            var items = new List<WP_File>();
            using (TDSContext db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);
                while (count > 0)
                {
                    var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                    foreach (var item in db.WP_Files.Where(p => tempIds.Contains(p.ID)))
                    {
                        items.Add(new WP_File(item, 0));
                        item.RecycledOn = null;
                        item.RecycledBy = null;
                    }
                    count -= 2000;
                    page++;
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Operation.Restore, DataType.WPFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
        public static async Task DeleteWP_File(int itemId, int requestorId)
        {
            await DeleteWP_Files(new int[] { itemId }, requestorId);
        }
        /// <summary>
        /// Removes rows permanently, using the same 2000-ID paging as the recycle path.
        /// </summary>
        public static async Task DeleteWP_Files(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(itemIds, requestorId);

            var page = 0;
            var count = itemIds.Count();
            var items = new List<WP_File>();
            using (TDSContext db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);
                while (count > 0)
                {
                    var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                    // temp is a query, so it runs once in the loop below to build the log models
                    // and again inside RemoveRange.
                    var temp = db.WP_Files.Where(p => tempIds.Contains(p.ID));
                    // The logged copies carry only the ID, code, name and audit fields, because
                    // the rows no longer exist after the save.
                    foreach (var item in temp)
                        items.Add(new WP_File() { ID = item.ID, Code = item.Code, Name = item.Name, CreatedBy = item.CreatedBy, CreatedOn = item.CreatedOn, EditedBy = item.EditedBy, EditedOn = item.EditedOn, RecycledBy = item.RecycledBy, RecycledOn = item.RecycledOn });
                    db.WP_Files.RemoveRange(temp);
                    count -= 2000;
                    page++;
                }
                // Nothing is removed from the database until this single save.
                await db.SaveChangesAsync();
            }
            // Logged after the save and without the context, so a failed save leaves no delete
            // entry.
            await Log.MultiLog(Operation.Delete, DataType.WPFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
