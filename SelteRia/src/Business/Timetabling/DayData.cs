/*
 * Provides read, create, update and delete operations for timetable days, converting between
 * database entities and TT_Day model objects. Each method that touches the database awaits a
 * DataAccessSecurity check first, then opens its own short-lived TDSContext, so no context or
 * tracked state is shared between calls. The single-item add, update and delete methods wrap their
 * item in a one-element array and call the batch version. The batch add and update validate items
 * one by one and call SaveChangesAsync once after the loop, so an exception on any item leaves
 * that context unsaved. Add and update pass the open context to the logging call before saving,
 * while delete logs after its save without passing a context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Model.Timetabling;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.Timetabling
{
    public class DayData
    {
        /// <summary>
        /// The access check is awaited before any query runs, and CountAsync counts in the database
        /// without loading rows; a file with no days gives 0.
        /// </summary>
        public static async Task<int> GetTT_DayCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int result = 0;
            using (var db = new TDSContext())
            {
                result = await db.TT_Days.Where(p => p.TT_FileID == fileId).CountAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<TT_Day>> GetTT_Days_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            List<TT_Day> result = new List<TT_Day>();
            using (var db = new TDSContext())
            {
                // Rows are loaded as an array and each is wrapped in a TT_Day model; a file with
                // no days returns an empty array.
                foreach (var item in await db.TT_Days.Where(p => p.TT_FileID == fileId).ToArrayAsync())
                {
                    result.Add(new TT_Day(item));
                }
            }
            return result.ToArray();
        }

        public static async Task<TT_Day> GetTT_Day(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTDayAccess(itemId, requestorId);

            TT_Day result = null;
            using (var db = new TDSContext())
            {
                // When no row has this ID the method returns null instead of throwing.
                var query = await db.TT_Days.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new TT_Day(query);
                }
            }
            return result;
        }

        /// <summary>
        /// Not an async call as there is no DB access here.
        /// </summary>
        /// <param name="name"></param>
        public static TT_Day GetNewTT_Day(string name, int requestorId)
        {
            // Only Name is set on the new entity, and it is not added to any context, so nothing
            // reaches the database until the object is passed to AddTT_Day.
            return new TT_Day(new DBData.Primary.Model.TT_Day() { Name = name });
        }

        /// <summary>
        /// Add a specific day.
        /// </summary>
        /// <param name="item">Day object to add.</param>
        /// <param name="requestorId">The requestor attempting to add the object.</param>
        /// <returns>The newly created day</returns>
        public static async Task<TT_Day> AddTT_Day(TT_Day item, int fileId, int schoolId, int requestorId)
        {
            // AddTT_Days returns one day per input, so FirstOrDefault yields the day just added.
            return (await AddTT_Days(new TT_Day[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Add a list of specific days.
        /// </summary>
        /// <param name="items">Enumerable of Day objects to add</param>
        /// <param name="fileId">Id of the file being affected.</param>
        /// <param name="requestorId">The requestor attempting to add the object.</param>
        /// <returns>The newly created days</returns>
        public static async Task<IEnumerable<TT_Day>> AddTT_Days(IEnumerable<TT_Day> items, int fileId, int schoolId, int requestorId)
        {
            List<TT_Day> result = new List<TT_Day>();
            // An empty input returns an empty list without running the access check or opening a
            // context.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (var db = new TDSContext())
                {
                    // Raises the command timeout to 600 seconds for this context, which covers the
                    // per-item queries and the final save.
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in items)
                    {
                        // A positive ID marks a row that already exists, so such items must go
                        // through UpdateTT_Days instead.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing day cannot be added, it must be updated");
                        }
                        // The uniqueness check looks at days already stored in this file and at
                        // the days added earlier in this batch.
                        if (result.Any(r => r.Code == item.Code) || await db.TT_Days.Where(a => a.Code == item.Code && a.TT_FileID == fileId).AnyAsync())
                        {
                            throw new InvalidInputException("The given code is currently in use by another day, please enter a unique name.");
                        }

                        // Code must be 1 to 30 characters long; for example, a 31-character code
                        // throws here even if the uniqueness check above passed.
                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new InvalidInputException("Days must have a code");
                        }
                        else if (item.Code.Length > 30)
                        {
                            throw new InvalidInputException("Day codes may only be up to 30 characters long");
                        }

                        // Name must be 1 to 60 characters long, matching the limit enforced in
                        // UpdateTT_Days.
                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Days must have a name");
                        }
                        else if (item.Name.Length > 60)
                        {
                            throw new InvalidInputException("Day names may only be up to 60 characters long");
                        }

                        // A caller-supplied Key is kept; only an empty Guid is replaced with a new
                        // one.
                        if(item.Key == Guid.Empty)
                        {
                            item.Key = Guid.NewGuid();
                        }

                        // The fileId argument always overwrites whatever FileID the item carried,
                        // so every day in the batch lands in the file that passed the access
                        // check.
                        item.FileID = fileId;

                        // The returned model wraps this same entity instance, so the RefreshIds
                        // calls after the save work on the objects that were inserted.
                        var dItem = item.Data;
                        db.TT_Days.Add(dItem);

                        result.Add(new TT_Day(dItem));
                    }

                    // Logging runs with the same context before SaveChangesAsync, so the log call
                    // gets the batch and the context before the save.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTDay, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    // The single save happens only after every item passed validation; a throw on,
                    // say, the third item leaves the first two added to the context but never
                    // saved.
                    await db.SaveChangesAsync();

                    foreach (var item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Update a specific day.
        /// </summary>
        /// <param name="item">Day object to update</param>
        /// <param name="requestorId">The requestor attempting to update the object.</param>
        /// <returns>The updated day</returns>
        public static async Task<TT_Day> UpdateTT_Day(TT_Day item, int requestorId)
        {
            return (await UpdateTT_Days(new TT_Day[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Update a list of specific days.
        /// </summary>
        /// <param name="items">Enumerable of Day objects to update</param>
        /// <param name="requestorId">The requestor attempting to update the object.</param>
        /// <returns>The updated days</returns>
        public static async Task<IEnumerable<TT_Day>> UpdateTT_Days(IEnumerable<TT_Day> items, int requestorId)
        {
            List<TT_Day> result = new List<TT_Day>();
            // As with adding, an empty input returns an empty list without an access check or a
            // context.
            if (items.Any())
            {
                // All IDs are checked in one call before any row is read.
                await DataAccessSecurity.CheckTTDayAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext())
                {
                    db.Database.SetCommandTimeout(600);

                    TypedLogChangeSetCollection<TT_Day> logs = new TypedLogChangeSetCollection<TT_Day>();
                    foreach (var item in items)
                    {
                        // The stored row is loaded before the ID checks, and its TT_FileID scopes
                        // the uniqueness query below.
                        var dItem = await db.TT_Days.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new day cannot be updated, it must be inserted");
                        }
                        // Uniqueness is checked only within the day's own file and excludes the
                        // day itself, so saving a day with its unchanged code passes.
                        if (await db.TT_Days.Where(a => a.Code == item.Code && a.TT_FileID == dItem.TT_FileID && a.ID != item.ID).AnyAsync())
                        {
                            throw new InvalidInputException("The given code is currently in use by another day, please enter a unique name.");
                        }

                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new InvalidInputException("Days must have a code");
                        }
                        else if (item.Code.Length > 30)
                        {
                            throw new InvalidInputException("Day codes may only be up to 30 characters long");
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Days must have a name");
                        }
                        else if (item.Name.Length > 60)
                        {
                            throw new InvalidInputException("Day names may only be up to 60 characters long");
                        }

                        // Each day gets its own change set, keyed by its ID, with the ID string
                        // used for both labels.
                        var log = new TypedLogChangeSet<TT_Day>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(log);

                        // Code and Name are the only fields this method passes to LoggedChange,
                        // and no other assignment to the stored entity appears here.
                        log.LoggedChange(dItem, item, nameof(item.Code));
                        log.LoggedChange(dItem, item, nameof(item.Name));

                        // The result wraps the tracked entity dItem rather than the caller's item.
                        result.Add(new TT_Day(dItem));
                    }

                    await Log.LogTypedChangeSet<TT_Day>(Log.Operation.Edit, Log.DataType.TTDay, null, null, logs, requestorId, db);

                    // Changes for every item are saved together after validation and logging.
                    await db.SaveChangesAsync();

                    foreach (var item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Delete a specific day.
        /// </summary>
        /// <param name="itemId">Id of the day to be deleted</param>
        /// <param name="requestorId">The requestor attempting to delete the object.</param>
        public static async Task DeleteTT_Day(long itemId, int requestorId)
        {
            await DeleteTT_Days(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Delete a list of specific days.
        /// </summary>
        /// <param name="itemIds">Enumerable of Ids to be deleted</param>
        /// <param name="requestorId">The requestor attempting to delete the object.</param>
        public static async Task DeleteTT_Days(IEnumerable<long> itemIds, int requestorId)
        {
            // The access check covers every requested ID before anything is loaded.
            await DataAccessSecurity.CheckTTDayAccess(itemIds, requestorId);
            List<TT_Day> items = new List<TT_Day>();

            using (var db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);
                // Contains matches only IDs that exist; missing IDs are skipped without error.
                var temp = await db.TT_Days.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (var item in temp)
                {
                    // Copies are taken before removal so the log written after the save still has
                    // each day's ID and name.
                    items.Add(new TT_Day(item));
                }

                // All matched rows are removed in one save.
                db.TT_Days.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // Logging happens after the save and is given no context, so the log call runs only
            // once the rows have been deleted.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTDay, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
