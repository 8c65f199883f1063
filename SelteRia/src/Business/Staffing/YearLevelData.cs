/*
 * Reads and changes staff year levels stored in ST_YearLevels: counting, listing, fetching,
 * building, inserting, updating, recycling, restoring and deleting them. Each method that reaches
 * the database first runs a DataAccessSecurity check for the file or the year level IDs and then
 * opens its own Primary TDSContext, so calls share no context or tracked state. Single-item
 * methods wrap their argument in an array and delegate to the matching batch method. Insert,
 * update and delete all call CleanupST_YearLevelOrders, which renumbers the affected file's year
 * levels to a gapless 1..n Order sequence. Changes are recorded through Log.MultiLog or
 * Log.LogTypedChangeSet.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Staffing;
using ZenvaFen;
using ZenvaFen.Security.Errors;


namespace SelteRia.Business.Staffing
{
    public class YearLevelData
    {
        /// <summary>
        /// Returns the count of staff year levels in the given file 
        /// </summary>
        public static async Task<int> GetST_YearLevelCount(int fileId, int requestorId)
        {
            // The access check runs before any query, so a denied requestor gets no count at all;
            // recycled rows are included in the count.
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                return await db.ST_YearLevels.Where(p => p.ST_FileID.Equals(fileId)).CountAsync();
            }
        }

        /// <summary>
        /// Gets the list of staff year levels on the given file
        /// </summary>
        public static async Task<IEnumerable<ST_YearLevel>> GetST_YearLevel_List(int fileId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                // When notRecycled is true, rows with a RecycledBy value are dropped; when false,
                // the condition is always true and every row of the file is returned.
                return await db.ST_YearLevels.Where(syl => syl.ST_FileID == fileId && (!notRecycled || !syl.RecycledBy.HasValue)).Select(syl => new ST_YearLevel(syl)).ToArrayAsync();
            }
        }

        /// <summary>
        /// Gets a staff year level with the given ID
        /// </summary>
        public static async Task<ST_YearLevel?> GetST_YearLevel(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckSTYearLevelAccess(itemId, requestorId);
            ST_YearLevel? result = null;

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            // Returns null rather than throwing when no row has this ID, after the access check
            // has already passed.
            SelteRia.DBData.Primary.Model.ST_YearLevel? query = await db.ST_YearLevels.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
            if (query is not null)
            {
                result = new ST_YearLevel(query);
            }

            return result;
        }

        /// <summary>
        /// Gets a spoofed staff year level with default values and just the supplied code
        /// </summary>
        public static ST_YearLevel GetNewST_YearLevel(string code, int requestorId)
        {
            // ST_FileID is left at 0 and is set by AddST_YearLevels. Order int.MaxValue makes the
            // new item sort after every existing one in CleanupST_YearLevelOrders, so with
            // existing orders 1, 2, 3 it ends up as 4.
            return new ST_YearLevel()
            {
                ST_FileID = 0,
                Code = code,
                Order = int.MaxValue,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            };
        }

        /// <summary>
        /// Adds a new staff year level to the database with the given data
        /// </summary>
        public static async Task<ST_YearLevel?> AddST_YearLevel(string code, int fileId, int requestorId)
        {
            // The code is validated only inside AddST_YearLevels, not when the item is built here.
            return await AddST_YearLevel(GetNewST_YearLevel(code, requestorId), fileId, requestorId);
        }

        /// <summary>
        /// Inserts a staff year level into the database
        /// </summary>
        public static async Task<ST_YearLevel?> AddST_YearLevel(ST_YearLevel item, int fileId, int requestorId)
        {
            // Returns null if the batch insert produced nothing.
            return (await AddST_YearLevels(new[] { item }, fileId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Inserts a set of staff year levels into the database
        /// </summary>
        public static async Task<IEnumerable<ST_YearLevel>> AddST_YearLevels(IEnumerable<ST_YearLevel> items, int fileId, int requestorId)
        {
            var result = new List<ST_YearLevel>();

            // An empty batch returns an empty list without an access check or a database
            // connection.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
                using (TDSContext db = new(TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);
                    // If no file has this ID, the query yields the default 0 and that value is
                    // passed to the log.
                    var schoolId = await db.ST_Files.Where(a => a.ID == fileId).Select(a => a.SchoolID).FirstOrDefaultAsync();
                    foreach (ST_YearLevel item in items)
                    {
                        //do validity checks
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing year level cannot be added, it must be updated");

                        // Each item is saved before the next is checked, so a code repeated inside
                        // one batch passes for the first item and is rejected for the second.
                        // Items saved before a rejected one stay in the database.
                        if (await db.ST_YearLevels.AnyAsync(x => x.ST_FileID == fileId && x.Code == item.Code))
                            throw new InvalidInputException("the given code is currently in use by another year level, please enter a unique code.");

                        // This check runs after the uniqueness query, so an item with a null or
                        // empty code reaches that query before it is rejected here.
                        if (item.Code?.Length is null or 0)
                            throw new InvalidInputException("Year levels must have a code");

                        if (item.Code.Length > 15)
                            throw new InvalidInputException("Year level codes may only be up to 15 characters long");

                        // The created and edited stamps are only filled in when HasData is false;
                        // otherwise the item's own values are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // The target file always comes from the fileId argument, overriding
                        // whatever ST_FileID the item carried.
                        item.ST_FileID = fileId;

                        SelteRia.DBData.Primary.Model.ST_YearLevel data = item.Data;
                        db.ST_YearLevels.Add(data);

                        // Saving per item gives each row its database ID before it is wrapped into
                        // the result and before the next item's uniqueness query runs.
                        await db.SaveChangesAsync();
                        result.Add(new ST_YearLevel(data));
                    }
                    // The log entry is written through the same context and committed by the
                    // following save.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.STYearLevel, null, null, "ID", null, "{Code}", "Code", "Code", result.ToArray(), requestorId, schoolId, db);
                    // After this save, RefreshIDs is called on every result item so that their IDs
                    // can be passed to the order cleanup as the important IDs.
                    await db.SaveChangesAsync();

                    //since it's an insert, we need to get the new ids
                    foreach (var item in result)
                        item.RefreshIDs();



                    //Do sorting on all added items
                    await CleanupST_YearLevelOrders(fileId, requestorId, result.Select(x => x.ID).ToArray());
                }
            }

            // Holds one wrapper for each inserted item, in input order.
            return result;
        }

        /// <summary>
        /// Loads every year level of the file, recycled ones included, sorts them by Order and
        /// rewrites Order as 1..n. IDs in importantIds win ties, so an item just moved onto an
        /// occupied Order lands in front of the existing one.
        /// </summary>
        public static async Task CleanupST_YearLevelOrders(int fileId, int requestorId, IEnumerable<long>? importantIds = null)
        {
            await DataAccessSecurity.CheckSTFileAccess(fileId, requestorId);
            // A null argument becomes an empty array, so no row counts as important and ties are
            // settled only by the sort.
            importantIds = importantIds ?? new long[0];
            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            List<SelteRia.DBData.Primary.Model.ST_YearLevel> sortedYls = await db.ST_YearLevels.Where(x => x.ST_FileID == fileId).ToListAsync();
            // Example: A=1, B=2, C=3 with C updated to Order 2 and C important; the sort gives A,
            // C, B, and the loop below stores A=1, C=2, B=3. List.Sort is not stable, so two tied
            // rows of equal importance may come out in either order.
            sortedYls.Sort((x1, x2) =>
            {
                int r = x1.Order.CompareTo(x2.Order);
                if (r == 0)
                {
                    bool x1Important = importantIds.Contains(x1.ID);
                    bool x2Important = importantIds.Contains(x2.ID);
                    if (x1Important && !x2Important)
                        return -1;
                    else if (!x1Important && x2Important)
                        return 1;
                    else
                        return 0;
                }
                else
                    return r;
            });
            // Renumbering from 1 closes gaps, so after deleting the row with Order 2 from 1, 2, 3,
            // 4 the rest become 1, 2, 3.
            for (int i = 0; i < sortedYls.Count; i++)
            {
                sortedYls[i].Order = i + 1;
            }
            // Only rows whose Order actually changed produce updates when the tracked entities are
            // saved.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Updates the given staff year level in the database
        /// </summary>
        public static async Task<ST_YearLevel?> UpdateST_YearLevel(ST_YearLevel item, int requestorId)
        {
            return (await UpdateST_YearLevels(new[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updates the given staff year levels in the database
        /// </summary>
        public static async Task<IEnumerable<ST_YearLevel>> UpdateST_YearLevels(IEnumerable<ST_YearLevel> items, int requestorId)
        {
            var result = new List<ST_YearLevel>();

            if (items.Any())
            {
                // Access is checked for all IDs together before any item is looked at; an empty
                // batch skips this and returns an empty list.
                await DataAccessSecurity.CheckSTYearLevelAccess(items.Select(p => p.ID).ToArray(), requestorId);
                using (TDSContext db = new(TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);
                    var logs = new TypedLogChangeSetCollection<ST_YearLevel>();
                    foreach (ST_YearLevel item in items)
                    {
                        // ID 0 marks an item that was never inserted, and those must go through
                        // AddST_YearLevels.
                        if (item.ID == 0)
                            throw new InvalidInputException("A new year level cannot be updated, it must be inserted");

                        // The row being updated is excluded by ID, so keeping an item's own code
                        // does not count as a clash.
                        if (await db.ST_YearLevels.AnyAsync(x => x.ST_FileID == item.ST_FileID && x.Code == item.Code && x.ID != item.ID))
                            throw new InvalidInputException("the given code is currently in use by another year level, please enter a unique code.");

                        if (item.Code?.Length is null or 0)
                            throw new InvalidInputException("Year levels must have a code");

                        if (item.Code.Length > 15)
                            throw new InvalidInputException("Year level codes may only be up to 15 characters long");

                        // The school is looked up again for each item because one batch may span
                        // several files; a missing file gives a null school.
                        int? schoolId = (await db.ST_Files.Where(a => a.ID == item.ST_FileID).FirstOrDefaultAsync())?.SchoolID;
                        var changeSet = new TypedLogChangeSet<ST_YearLevel>(item.ID, item.Code.ToString(), item.Code.ToString(), item, null, null, schoolId);
                        logs.Add(changeSet);
                        // The stored row is loaded and tracked, so changes made to it are written
                        // by the save below.
                        var dItem = db.ST_YearLevels.Where(p => p.ID.Equals(item.ID)).FirstOrDefault();

                        // The stored row and the incoming item are handed to the change set for
                        // the Code and Order fields only.
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Order");

                        // The edit stamps are set on the stored row, not on the incoming item.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        result.Add(new ST_YearLevel(dItem));
                    }
                    // The log entries go into the same context as the edits, so both are written
                    // by one save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.STYearLevel, null, null, logs, requestorId, db);
                    try
                    {
                        // A concurrency failure is passed on to the caller unchanged.
                        await db.SaveChangesAsync();
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                        throw;
                    }

                    //Do sorting on added/changed items
                    foreach (var item in result)
                        item.RefreshIDs();
                    // Items are grouped by file so that each file is renumbered once, with its
                    // updated items winning Order ties.
                    foreach (var sortGroup in result.GroupBy(x => x.ST_FileID))
                        await CleanupST_YearLevelOrders(sortGroup.Key, requestorId, sortGroup.Select(x => x.ID).ToArray());
                }
            }

            return result;
        }

        /// <summary>
        /// Marks the given staff year level as being recycled, a user may restore it later if needed
        /// </summary>
        public static async Task RecycleST_YearLevel(long itemId, int requestorId)
        {
            // The ID is checked and recycled through the batch method.
            await RecycleST_YearLevels(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Marks the given staff year levels as being recycled, a user may restore it later if needed
        /// </summary>
        public static async Task RecycleST_YearLevels(IEnumerable<long> itemIds, int requestorId)
        {
            // IDs with no matching row are ignored by the query below.
            await DataAccessSecurity.CheckSTYearLevelAccess(itemIds, requestorId);
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);
                List<ST_YearLevel> items = [];
                // The wrappers are built from each row before the recycle stamps are set on it.
                foreach (var item in await db.ST_YearLevels.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    items.Add(new ST_YearLevel(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }

                // The school for the log is taken from the first item's file only.
                int schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().ST_FileID).Select(a => a.SchoolID).FirstOrDefaultAsync();
                await db.SaveChangesAsync();
                // Logging happens after the save and with no context argument, unlike the insert
                // path.
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.STYearLevel, null, null, "ID", "{Code}", "Code", "Code", items.ToArray(), requestorId, schoolId);
            }
        }

        /// <summary>
        /// Removes the recycled status from the given staff year level, re-enabling it
        /// </summary>
        public static async Task RestoreST_YearLevel(long itemId, int requestorId)
        {
            await RestoreST_YearLevels(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Removes the recycled status from the given staff year levels, re-enabling them
        /// </summary>
        public static async Task RestoreST_YearLevels(IEnumerable<long> itemIds, int requestorId)
        {
            // Restoring uses the same access check as recycling.
            await DataAccessSecurity.CheckSTYearLevelAccess(itemIds, requestorId);
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);
                List<ST_YearLevel> items = [];
                foreach (var item in await db.ST_YearLevels.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    items.Add(new ST_YearLevel(item));
                    // Clearing both recycle fields makes the row pass the notRecycled filter in
                    // GetST_YearLevel_List again.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                // The school for the log is taken from the first item's file only.
                int schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().ST_FileID).Select(a => a.SchoolID).FirstOrDefaultAsync();
                await db.SaveChangesAsync();
                await Log.MultiLog(Log.Operation.Restore, Log.DataType.STYearLevel, null, null, "ID", "{Code}", "Code", "Code", items.ToArray(), requestorId, schoolId);
            }
        }

        /// <summary>
        /// Deletes the given staff year level from the system. The system professional should likely do a full database backup before doing this.
        /// </summary>
        public static async Task DeleteST_YearLevel(int itemId, int requestorId)
        {
            // The int ID is widened to long for the batch method.
            await DeleteST_YearLevels(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Deletes the given staff year levels from the system. The system professional should likely do a full database backup before doing this.
        /// </summary>
        public static async Task DeleteST_YearLevels(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckSTYearLevelAccess(itemIds, requestorId);
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);
                List<ST_YearLevel> items = [];
                // Wrappers are built before removal, so the log still has each item's ID and Code
                // after the rows are gone.
                SelteRia.DBData.Primary.Model.ST_YearLevel[] temp = await db.ST_YearLevels.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (var item in temp)
                    items.Add(new ST_YearLevel(item));
                // The rows are only marked for removal here; they are deleted by the save below.
                db.ST_YearLevels.RemoveRange(temp);
                int schoolId = await db.ST_Files.Where(a => a.ID == items.FirstOrDefault().ST_FileID).Select(a => a.SchoolID).FirstOrDefaultAsync();
                // The save has to come before the cleanup, because the cleanup opens its own
                // context and would otherwise still load the deleted rows.
                await db.SaveChangesAsync();

                // Each affected file is renumbered once, with no important IDs, which closes the
                // gaps left by the deleted rows.
                foreach (var fileId in items.Select(x => x.ST_FileID).Distinct())
                    await CleanupST_YearLevelOrders(fileId, requestorId);

                // The delete is logged only after the save and the order cleanup have completed.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.STYearLevel, null, null, "ID", "{Code}", "Code", "Code", items.ToArray(), requestorId, schoolId);
            }
        }
    }
}
