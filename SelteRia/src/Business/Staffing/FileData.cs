/*
 * Reads and writes a school's staffing files (ST_File rows) in the primary database: counting,
 * listing, fetching, creating, editing, recycling, restoring and deleting them. Methods that touch
 * the database first call a DataAccessSecurity check for the school or for the file IDs. Each then
 * opens its own primary TDSContext and wraps the Primary.Model.ST_File entities in the ST_File
 * model. Single-item methods forward to the batch methods with a one-element collection, so
 * validation, logging and saving happen in one place. Adds, recycles, restores and deletes are
 * logged through Log.MultiLog, and edits through typed change sets.
 */
using AutoMapper;
using Azure.Messaging.ServiceBus;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Staffing;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using Primary = SelteRia.DBData.Primary;

namespace SelteRia.Business.Staffing
{
    public partial class FileData
    {
        /// <summary>
        /// Counts every file of the school, recycled or not, after the school access check.
        /// </summary>
        public static async Task<int> GetST_FileCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            int result = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await (from p in db.ST_Files
                                where p.SchoolID.Equals(schoolId)
                                select p).CountAsync();
            }
            return result;
        }

        /// <summary>
        /// notRecycled picks which side of the recycle bin is returned. The filter keeps rows where
        /// (RecycledOn != null) differs from notRecycled, so true returns rows with a null
        /// RecycledOn and false returns only recycled rows, never both.
        /// </summary>
        public static async Task<IEnumerable<ST_File>> GetST_File_List(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            List<ST_File> result = new List<ST_File>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (Primary.Model.ST_File item in await (from p in db.ST_Files
                                                              where p.SchoolID.Equals(schoolId) && ((p.RecycledOn != null) != notRecycled)
                                                              select p).ToArrayAsync())
                {
                    result.Add(new ST_File(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The access check runs on the file ID rather than on a school; null is returned when no
        /// row has that ID.
        /// </summary>
        public static async Task<ST_File> GetST_File(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(itemId, requestorId);
            ST_File result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                Primary.Model.ST_File query = await (from p in db.ST_Files
                                                     where p.ID.Equals(itemId)
                                                     select p).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new ST_File(query);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved wrapper in memory only, with no database call and no access check.
        /// Both the created and the edited stamps use the requestor and the current time.
        /// </summary>
        public static ST_File GetNewST_File(string name, int requestorId)
        {
            return new ST_File(new Primary.Model.ST_File
            {
                Name = name,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            });
        }

        /// <summary>
        /// Creates the new wrapper by name and inserts it through the batch path with no file type
        /// or file ID.
        /// </summary>
        public static async Task<ST_File> AddST_File(string name, int schoolId, int requestorId)
        {
            return await AddST_File(GetNewST_File(name, requestorId), schoolId, null, null, requestorId);
        }

        public static async Task<ST_File> AddST_File(ST_File item, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            // Wraps the item in a one-element collection and takes the single result back out.
            return (await AddST_Files([item], schoolId, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<ST_File>> AddST_Files(IEnumerable<ST_File> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<ST_File> result = new List<ST_File>();
            // An empty batch skips the access and quota checks and returns an empty list.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                // The quota is checked once for the whole batch size before any row is added.
                await SystemIO.EnsureWontExceedMaxAppFiles(schoolId, requestorId, items.Count());
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                // The timeout is 600 seconds, for large batches and the two saves below.
                db.Database.SetCommandTimeout(600);
                foreach (ST_File item in items)
                {
                    // Validation runs per item while entities are being tracked. A failure partway
                    // through throws before any save, and the context is disposed with nothing
                    // written.
                    if (item.ID > 0)
                        throw new InvalidInputException("An existing file cannot be added, it must be updated");
                    if (item.Name is null || item.Name.Length == 0)
                        throw new InvalidInputException("Files must have a name");
                    if (item.Name.Length > 200)
                        throw new InvalidInputException("File names may only be up to 200 characters long");
                    // Names must be unique within the school; this is checked with a database
                    // query.
                    if (await db.ST_Files.AnyAsync(a => a.Name == item.Name && a.SchoolID == schoolId))
                        throw new InvalidInputException("The given name is currently in use by another file, please enter a unique name.");
                    // Items without data get fresh created and edited stamps, while items that
                    // already carry data keep theirs.
                    if (!item.HasData)
                    {
                        item.CreatedOn = DatesAndTimes.Now;
                        item.CreatedBy = requestorId;
                        item.EditedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                    }
                    // The school comes from the argument and overrides whatever the item held.
                    item.SchoolID = schoolId;
                    // The item's own FileData entity is tracked, and the returned wrapper is built
                    // from that entity.
                    Primary.Model.ST_File data = item.FileData;
                    db.ST_Files.Add(data);
                    result.Add(new ST_File(data));
                }

                // Logging receives this context and runs before the first save.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.STFile, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                await db.SaveChangesAsync();

                foreach (ST_File item in result)
                {
                    // After the first save the IDs exist. Each wrapper is refreshed, its tracked
                    // entity is found by ID, and its Mode is copied onto the entity as an int,
                    // which the second save writes.
                    item.RefreshIDs();
                    Primary.Model.ST_File entry = db.ST_Files.Local.FirstOrDefault(a => a.ID == item.ID);
                    entry.Mode = (int)item.Mode;
                }
                await db.SaveChangesAsync();
            }
            return result;
        }

        public static async Task<ST_File> UpdateST_File(ST_File item, int requestorId)
        {
            return await UpdateST_File(item, null, null, requestorId);
        }

        public static async Task<ST_File> UpdateST_File(ST_File item, FileType? fileType, int? fileId, int requestorId)
        {
            return (await UpdateST_Files([item], fileType, fileId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<ST_File>> UpdateST_Files(IEnumerable<ST_File> items, FileType? fileType, int? fileId, int requestorId)
        {
            List<ST_File> result = new List<ST_File>();
            if (items.Any())
            {
                // Access is checked for all IDs at once, before any row is loaded.
                await DataAccessSecurity.CheckSTFileAccess(items.Select(p => p.ID).ToArray(), requestorId);
                using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                db.Database.SetCommandTimeout(600);
                TypedLogChangeSetCollection<ST_File> logs = new TypedLogChangeSetCollection<ST_File>();
                foreach (ST_File item in items)
                {
                    Primary.Model.ST_File dItem = await (from p in db.ST_Files
                                                         where p.ID.Equals(item.ID)
                                                         select p).FirstOrDefaultAsync();
                    // ID 0 marks an unsaved item, which must go through AddST_Files instead.
                    if (item.ID == 0)
                        throw new InvalidInputException("A new file day edit cannot be updated, it must be inserted");
                    if (item.Name is null || item.Name.Length == 0)
                        throw new InvalidInputException("Files must have a name");
                    if (item.Name.Length > 200)
                        throw new InvalidInputException("File names may only be up to 200 characters long");
                    // The name must be unique among the other files of the stored row's school.
                    // The row itself is excluded by ID, so keeping the same name passes.
                    if (await db.ST_Files.AnyAsync(a => a.Name == item.Name && a.SchoolID == dItem.SchoolID && a.ID != item.ID))
                        throw new InvalidInputException("The given name is currently in use by another file, please enter a unique name.");

                    // One change set per item, keyed by its ID and carrying the stored row's
                    // school. All of them are collected into logs for a single log call.
                    TypedLogChangeSet<ST_File> changeSet = new TypedLogChangeSet<ST_File>(item.ID, item.ID.ToString(), item.ID.ToString(), item, null, null, dItem.SchoolID);
                    logs.Add(changeSet);

                    changeSet.LoggedChange(dItem, item, nameof(item.Name));
                    // Mode is passed as its int value, the same form AddST_Files stores on the
                    // entity.
                    changeSet.LoggedChange(dItem, nameof(item.Mode), (int)item.Mode);
                    changeSet.LoggedChange(dItem, item, nameof(item.DefaultTeacherLoad));
                    changeSet.LoggedChange(dItem, item, nameof(item.DefaultSubjectLoad));
                    changeSet.LoggedChange(dItem, item, nameof(item.DefaultCodeScheme));
                    changeSet.LoggedChange(dItem, item, nameof(item.MinutesPerPeriodsLoad));
                    changeSet.LoggedChange(dItem, item, nameof(item.IsFileCopied));
                    // Edit stamps are set on the tracked row, and the wrapper returned is rebuilt
                    // from that row.
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;
                    result.Add(new ST_File(dItem));
                }

                // The change sets are logged through this context, with the optional file type and
                // file ID, before the save.
                await SelteRia.Logging.Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STFile, fileType, fileId, logs, requestorId, db);
                await db.SaveChangesAsync();
                foreach (ST_File item in items)
                {
                    // The stored procedure runs after the save, once per input item, with true as
                    // its flag.
                    await db.StoredProcedures.ST_EnsureStaffingSubjectClasses(item.ID, true);
                }
                foreach (ST_File item in result)
                {
                    item.RefreshIDs();
                }
            }
            return result;
        }

        public static async Task RecycleST_File(int itemId, int requestorId)
        {
            await RecycleST_Files([itemId], requestorId);
        }

        public static async Task RecycleST_Files(IEnumerable<int> itemIds, int requestorId)
        {
            // Requested IDs with no matching row are skipped without error.
            await DataAccessSecurity.CheckSTFileAccess(itemIds, requestorId);
            List<ST_File> items = new List<ST_File>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);
                foreach (Primary.Model.ST_File item in await (from p in db.ST_Files
                                                              where itemIds.Contains(p.ID)
                                                              select p).ToArrayAsync())
                {
                    items.Add(new ST_File(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                // All recycle stamps are written in one save.
                await db.SaveChangesAsync();
            }
            // Logging runs after the context is closed and without it, under the school of the
            // first file only. If no files were found, the school is null.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.STFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
        }

        public static async Task RestoreST_File(int itemId, int requestorId)
        {
            await RestoreST_Files([itemId], requestorId);
        }

        public static async Task RestoreST_Files(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(itemIds, requestorId);
            List<ST_File> items = new List<ST_File>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);
                // Counts restored files per school, so each school's quota is checked against the
                // number it will regain. For example, three files of school 5 and one of school 8
                // give {5: 3, 8: 1}.
                Dictionary<int, int> insertCounts = new Dictionary<int, int>();
                foreach (Primary.Model.ST_File item in await (from p in db.ST_Files
                                                              where itemIds.Contains(p.ID)
                                                              select p).ToArrayAsync())
                {
                    if (!insertCounts.ContainsKey(item.SchoolID))
                    {
                        insertCounts.Add(item.SchoolID, 0);
                    }
                    insertCounts[item.SchoolID]++;
                    items.Add(new ST_File(item));
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }

                foreach (KeyValuePair<int, int> school in insertCounts)
                {
                    // These checks run before SaveChangesAsync, so if one throws, no restore is
                    // saved.
                    await SystemIO.EnsureWontExceedMaxAppFiles(school.Key, requestorId, school.Value);
                }

                await db.SaveChangesAsync();
            }
            // As with recycling, the log uses only the first file's school and runs outside the
            // context.
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.STFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
        }

        public static async Task DeleteST_File(int itemId, int requestorId)
        {
            await DeleteST_Files([itemId], requestorId);
        }

        public static async Task DeleteST_Files(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(itemIds, requestorId);
            List<ST_File> items = new List<ST_File>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);
                Primary.Model.ST_File[] temp = await (from p in db.ST_Files
                                                      where itemIds.Contains(p.ID)
                                                      select p).ToArrayAsync();
                // If any selected file has a FileLocks entry, the whole batch is refused before
                // anything is removed.
                if (temp.SelectMany(a => a.FileLocks, (a, b) => b).Any())
                {
                    throw new Exception("Another user has this file open and it cannot be deleted");
                }
                foreach (Primary.Model.ST_File item in temp)
                {
                    // Wrappers are built before removal so the log after the save can still list
                    // the deleted files.
                    items.Add(new ST_File(item));
                }
                // All found rows are removed in a single save.
                db.ST_Files.RemoveRange(temp);
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.STFile, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId, items.FirstOrDefault()?.SchoolID);
        }
    }
}
