/*
 * Provides the data operations for timetable year levels that belong to a timetable file:
 * counting, listing, fetching, in-memory creation, adding, updating and deleting. Each method that
 * reads or writes opens its own primary TDSContext, so no context or state is shared between
 * calls, and it runs a DataAccessSecurity check before touching the context. Add and update check
 * each item's code (unique, non-empty, at most 15 characters), have the change logged through the
 * same context, then save and call RefreshIds on the returned wrappers. Deletion removes ids in
 * pages of 2000, saves once, and logs afterwards.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using TT_YearLevel_DM = SelteRia.DBData.Primary.Model.TT_YearLevel;

namespace SelteRia.Business.Timetabling;

public class YearLevelData
{
    /// <summary>
    /// Count the TT_YearLevels in the database
    /// </summary>
    public static async Task<int> GetTT_YearLevelCount(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
        int result = 0;
        using (TDSContext db = new(TDSContext.ConnectionType.Primary))
        {
            // Only rows whose TT_FileID matches are counted, so a file with no year levels gives
            // 0.
            result = await db.TT_YearLevels.Where(p => p.TT_FileID == fileId).CountAsync();
        }
        return result;
    }

    /// <summary>
    /// Retrieves the list of TT_YearLevel for the given file from the database
    /// </summary>
    /// <returns>List of TT_YearLevel</returns>
    public static async Task<IEnumerable<TT_YearLevel>> GetTT_YearLevel_List(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
        List<TT_YearLevel> result = [];
        using (TDSContext db = new(TDSContext.ConnectionType.Primary))
        {
            // Rows are loaded in full by ToArrayAsync, and each one is wrapped in a TT_YearLevel
            // before the context is disposed.
            foreach (var item in await db.TT_YearLevels.Where(p => p.TT_FileID == fileId).ToArrayAsync())
            {
                result.Add(new TT_YearLevel(item));
            }
        }
        return result.ToArray();
    }

    public static async Task<TT_YearLevel?> GetTT_YearLevel(int itemId, int requestorId)
    {
        await DataAccessSecurity.CheckTTYearLevelAccess(itemId, requestorId);
        TT_YearLevel? result = null;
        using (TDSContext db = new(TDSContext.ConnectionType.Primary))
        {
            // FirstOrDefaultAsync yields null when no row has this id, so the method returns null
            // rather than throwing.
            var query = await db.TT_YearLevels.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
            if (query != null)
            {
                result = new TT_YearLevel(query);
            }
        }
        return result;
    }

    /// <summary>
    /// Create a new TT_YearLevel
    /// </summary>
    public static TT_YearLevel GetNewTT_YearLevel(string code, int requestorId)
    {
        // Nothing is written to the database here. The file id and audit fields are set, and an
        // empty key is replaced, when the item is passed to AddTT_YearLevels.
        return new TT_YearLevel(new()
        {
            Code = code,
        });
    }

    /// <summary>
    /// Adds a new year level to the DB, using the data from the TT_YearLevel item.
    /// </summary>
    public static async Task<TT_YearLevel?> AddTT_YearLevel(TT_YearLevel item, int fileId, int schoolId, int requestorId)
    {
        // Routing a single item through the batch method means it gets the same validation,
        // logging and save.
        return (await AddTT_YearLevels([item], fileId, schoolId, requestorId)).FirstOrDefault();
    }

    /// <summary>
    /// Add multiple year levels to the DB using the provided list of TT_YearLevel items
    /// </summary>
    public static async Task<IEnumerable<TT_YearLevel>> AddTT_YearLevels(IEnumerable<TT_YearLevel> items, int fileId, int schoolId, int requestorId)
    {
        List<TT_YearLevel> result = [];
        // Empty input returns an empty list without an access check or a context.
        if (items.Any())
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            db.Database.SetCommandTimeout(600);
            foreach (TT_YearLevel item in items)
            {
                // A positive ID marks a row that already exists, so it must go through
                // UpdateTT_YearLevels instead.
                if (item.ID > 0)
                {
                    throw new InvalidInputException("An existing year level cannot be added, it must be updated");
                }
                //validate unique key
                if (db.TT_YearLevels.Where(a => a.Code == item.Code && a.TT_FileID == fileId).Any() || result.Any(r => r.Code == item.Code))
                {
                    throw new InvalidInputException("The given code is currently in use by another year level, please enter a unique name.");
                }
                if (item.Code == null || item.Code.Length == 0)
                {
                    throw new InvalidInputException("Year levels must have a code");
                }
                // A code of 15 characters is accepted and one of 16 is rejected. Any throw in this
                // loop leaves the context unsaved, so nothing from the batch is stored.
                if (item.Code.Length > 15)
                {
                    throw new InvalidInputException("Year level codes may only be up to 15 characters long");
                }
                // A key supplied by the caller is kept; only an empty key gets a new Guid.
                if (item.Key == Guid.Empty)
                {
                    item.Key = Guid.NewGuid();
                }
                item.FileID = fileId;
                item.CreatedOn = DatesAndTimes.Now;
                item.CreatedBy = requestorId;
                item.EditedOn = DatesAndTimes.Now;
                item.EditedBy = requestorId;
                // The underlying entity is what gets tracked and saved, and the returned wrapper
                // is built over that same entity.
                var data = item.Data;
                _ = db.TT_YearLevels.Add(data);
                result.Add(new TT_YearLevel(data));
            }
            // The log call receives the same context before SaveChangesAsync, and RefreshIds runs
            // on the wrappers only once the save has completed.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.TTYearLevel, null, null, "ID", null, "{ID}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
            await db.SaveChangesAsync();
            foreach (TT_YearLevel item in result)
            {
                item.RefreshIds();
            }
        }
        return result;
    }

    /// <summary>
    /// Updates a year level in the database to the values in the TT_YearLevel item
    /// </summary>
    public static async Task<TT_YearLevel?> UpdateTT_YearLevel(TT_YearLevel item, int requestorId)
    {
        return (await UpdateTT_YearLevels([item], requestorId)).FirstOrDefault();
    }

    public static async Task<IEnumerable<TT_YearLevel>> UpdateTT_YearLevels(IEnumerable<TT_YearLevel> items, int requestorId)
    {
        List<TT_YearLevel> result = [];
        if (items.Any())
        {
            // Access is checked for all ids in a single call before any row is loaded.
            await DataAccessSecurity.CheckTTYearLevelAccess(items.Select(p => p.ID).ToArray(), requestorId);
            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            db.Database.SetCommandTimeout(600);
            TypedLogChangeSetCollection<TT_YearLevel> logs = [];
            foreach (TT_YearLevel item in items)
            {
                // Single throws when no stored row has this ID, so an unknown ID fails here.
                TT_YearLevel_DM? dItem = db.TT_YearLevels.Where(p => p.ID.Equals(item.ID)).Take(1).Single();
                if (item.ID == 0)
                {
                    throw new InvalidInputException("A new year level cannot be updated, it must be inserted");
                }
                //validate unique key
                if (db.TT_YearLevels.Where(a => a.Code == item.Code && a.TT_FileID == dItem.TT_FileID && a.ID != item.ID).Any())
                {
                    throw new InvalidInputException("The given code is currently in use by another year level, please enter a unique name.");
                }
                if (item.Code == null || item.Code.Length == 0)
                {
                    throw new InvalidInputException("Year levels must have a code");
                }
                if (item.Code.Length > 15)
                {
                    throw new InvalidInputException("Year level codes may only be up to 15 characters long");
                }
                //now make the changes
                TypedLogChangeSet<TT_YearLevel> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                logs.Add(changeSet);
                // Only the Code property is passed to LoggedChange, and the result wraps dItem,
                // the tracked entity.
                changeSet.LoggedChange(dItem, item, nameof(TT_YearLevel.Code));
                result.Add(new TT_YearLevel(dItem));
            }
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTYearLevel, null, null, logs, requestorId, db);
            await db.SaveChangesAsync();
            foreach (TT_YearLevel item in result)
            {
                item.RefreshIds();
            }
        }
        return result;
    }

    /// <summary>
    /// Removes a TT_YearLevel from the database.
    /// </summary>
    public static async Task DeleteTT_YearLevel(long itemId, int requestorId)
    {
        await DeleteTT_YearLevels([itemId], requestorId);
    }

    /// <summary>
    /// Removes a set of TT_YearLevels from the database.
    /// </summary>
    public static async Task DeleteTT_YearLevels(IEnumerable<long> itemIds, int requestorId)
    {
        // Access to every id is checked up front, before any page is loaded.
        await DataAccessSecurity.CheckTTYearLevelAccess(itemIds, requestorId);
        int page = 0;
        int count = itemIds.Count();
        List<TT_YearLevel> items = [];
        using (TDSContext db = new(TDSContext.ConnectionType.Primary))
        {
            db.Database.SetCommandTimeout(600);
            // Each pass takes the next 2000 ids. For example, 4500 ids give pages 0, 1 and 2 with
            // 2000, 2000 and 500 ids, after which count drops to -1500 and the loop ends.
            while (count > 0)
            {
                IEnumerable<TT_YearLevel_DM> temp;
                long[] tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                // Ids with no matching row are skipped without error.
                temp = db.TT_YearLevels.Where(p => tempIds.Contains(p.ID));
                // Each row is wrapped before removal so its values are still available for the
                // log.
                foreach (TT_YearLevel_DM? item in temp)
                {
                    items.Add(new TT_YearLevel(item));
                }
                db.TT_YearLevels.RemoveRange(temp);
                count -= 2000;
                page++;
            }
            // Removals from every page are written in a single save.
            await db.SaveChangesAsync();
        }
        // The log runs after the context is disposed and gets no context argument, so it is only
        // reached once the save has succeeded.
        await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTYearLevel, null, null, "ID", "{ID}", "ID", "ID", items.ToArray(), requestorId);
    }
}
