/*
 * Reads, counts, adds, updates and deletes timetable periods in the primary database, wrapping
 * each stored row in a TT_Period model. Every method that reads, writes or deletes rows first
 * awaits a DataAccessSecurity check, by file or by period ID, and then opens its own short-lived
 * TDSContext. Writes work in batches: the single-item methods call their list versions. Adds and
 * updates validate each item, log the change and then call SaveChangesAsync once. Deletes save
 * first and log afterwards.
 */
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen.Security.Errors;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;

namespace SelteRia.Business.Timetabling
{
    /// <summary>
    /// A class that can be used to interact with periods in the database
    /// </summary>
    public class PeriodData
    {
        #region Properties
        #endregion Properties

        #region Lifecycle
        #endregion Lifecycle

        #region Static methods

        /// <summary>
        /// Count how many periods exist in a file
        /// </summary>
        /// <param name="fileId">The ID of the file to count periods from</param>
        /// <param name="requestorId">The ID of the account making the request</param>
        public static async Task<int> GetTT_PeriodCount(int fileId, int requestorId)
        {
            // The access check is awaited before the context is opened, so the count only runs
            // once the check completes.
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
            int result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // CountAsync counts the rows in the database without loading them.
                result = await db.TT_Periods.Where(p => p.TT_FileID == fileId).CountAsync();
            }

            return result;
        }

        public static async Task<IEnumerable<TT_Period>> GetTT_Periods_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
            var result = new List<TT_Period>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                    var periods = await db.TT_Periods
                        .Where(p => p.TT_FileID == fileId).ToArrayAsync();
                    // Each stored row is wrapped in its own TT_Period model, so callers get models
                    // rather than database entities.
                    foreach (var item in periods)
                    {
                        result.Add(new TT_Period(item));
                    }
            }

            return result.ToArray();
        }

        public static async Task<TT_Period?> GetTT_Period(int itemId, int requestorId)
        {
            // Access is checked by period ID here, not by file, because the caller only has the
            // item ID.
            await DataAccessSecurity.CheckTTPeriodAccess(itemId, requestorId);
            TT_Period? result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                var query = await db.TT_Periods
                    .Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
                // When no row has the ID, the method returns null rather than throwing.
                if (query != null)
                {
                    result = new TT_Period(query);
                }
            }

            return result;
        }

        public static TT_Period? GetNewTT_Period(string name, int requestorId)
        {
            // Touches no database and only sets Name, so the result still needs a code before
            // AddTT_Periods will accept it.
            return new TT_Period(new DBData.Primary.Model.TT_Period() { Name = name });
        }

        public static async Task<TT_Period?> AddTT_Period(TT_Period item, int fileId, int schoolId, int requestorId)
        {
            // The single item is wrapped in a one-element collection, and the first returned model
            // is taken from the batch result.
            return (await AddTT_Periods([item], fileId, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_Period>> AddTT_Periods(IEnumerable<TT_Period> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<TT_Period>();
            // Empty input skips the access check and the context and returns an empty list.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The timeout is 600 seconds per command, to allow for large batches.
                    db.Database.SetCommandTimeout(600);
                    foreach (var item in items)
                    {
                        // New items must have ID 0. Code must also be unique per day, checked
                        // against earlier items in this batch (via result) and against stored
                        // rows. For example, two new items both coded P1 on the same day: the
                        // second one throws.
                        if (item.ID > 0) throw new InvalidInputException("An existing period cannot be added, it must be updated");
                        //name validation
                        if (result.Any(a => a.Code == item.Code && a.DayID == item.DayID) || await db.TT_Periods.Where(a => a.Code == item.Code && a.TT_DayID == item.DayID).AnyAsync())
                            throw new InvalidInputException("The given code is currently in use by another period, please enter a unique name.");

                        // Limits are a non-empty code of at most 50 characters and a non-empty
                        // name of at most 200.
                        if (item.Code is null || item.Code.Length == 0) throw new InvalidInputException("Periods must have a code");
                        if (item.Code.Length > 50) throw new InvalidInputException("Period codes may only be up to 50 characters long");

                        if (item.Name is null || item.Name.Length == 0) throw new InvalidInputException("Periods must have a name");
                        if (item.Name.Length > 200) throw new InvalidInputException("Period names may only be up to 200 characters long");

                        // Keys are only generated when missing, so a key the caller supplies is
                        // kept. FileID is always overwritten with the fileId argument.
                        if (item.Key == Guid.Empty) { item.Key = Guid.NewGuid(); }
                        item.FileID = fileId;

                        // The entity added to the context is the same one that is wrapped in
                        // result, so the wrapper shares the row the save writes to.
                        var dbItem = item.Data;
                        db.TT_Periods.Add(dbItem);
                        result.Add(new TT_Period(dbItem));
                    }
                    // Logging runs before the save and is given the same context.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTPeriod, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                    // If any item throws before this point, nothing from the batch is saved.
                    await db.SaveChangesAsync();
                    // RefreshIds runs only after the save, on every returned model.
                    foreach (var item in result) { item.RefreshIds(); }
                }
            }
            return result;
        }

        public static async Task<TT_Period?> UpdateTT_Period(TT_Period item, int requestorId)
        {
            return (await UpdateTT_Periods([item], requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_Period>> UpdateTT_Periods(IEnumerable<TT_Period> items, int requestorId)
        {
            var result = new List<TT_Period>();
            // Empty input returns an empty list without an access check.
            if (items.Any())
            {
                // All IDs are checked for access in one call before any row is loaded.
                await DataAccessSecurity.CheckTTPeriodAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    var logs = new TypedLogChangeSetCollection<TT_Period>();

                    foreach (var item in items)
                    {
                        // Loads the stored row, so changes can be compared against the current
                        // values and the code check can use the stored day.
                        var dItem = await db.TT_Periods.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new period cannot be updated, it must be inserted");
                        }

                        // The code must be unique among the other periods on the stored row's day.
                        // The row's own ID is excluded, so keeping the same code passes.
                        if (await db.TT_Periods.Where(a => a.Code == item.Code && a.TT_DayID == dItem.TT_DayID && a.ID != item.ID).AnyAsync())
                            throw new InvalidInputException("The given code is currently in use by another period, please enter a unique name.");

                        if (item.Code is null || item.Code.Length == 0) throw new InvalidInputException("Periods must have a code");
                        if (item.Code.Length > 50) throw new InvalidInputException("Period codes may only be up to 50 characters long");

                        if (item.Name is null || item.Name.Length == 0) throw new InvalidInputException("Periods must have a name");
                        if (item.Name.Length > 200) throw new InvalidInputException("Period names may only be up to 200 characters long");

                        // Each item gets one change set, keyed and labelled by its ID, collected
                        // into logs for a single logging call.
                        var changeSet = new TypedLogChangeSet<TT_Period>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);
                        #region Logging
                        // Only these eight fields are compared for the log.
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.Code));
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.Name));
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.Load));
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.Doubles));
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.Triples));
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.Quadruples));
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.StartTime));
                        changeSet.LoggedChange(dItem, item, nameof(TT_Period.EndTime));

                        #endregion Logging

                        // The returned model wraps the stored row, not the incoming item.
                        result.Add(new TT_Period(dItem));
                    }
                    // The edit log is written through the same context before the save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTPeriod, null, null, logs, requestorId, db);
                    await db.SaveChangesAsync();
                    foreach (var item in result) { item.RefreshIds(); }
                }
            }
            return result;
        }

        public static async Task DeleteTT_Period(long itemId, int requestorId)
        {
            await DeleteTT_Periods([itemId], requestorId);
        }

        public static async Task DeleteTT_Periods(IEnumerable<long> itemIds, int requestorId)
        {
            // Unlike add and update, the access check runs even when itemIds is empty.
            await DataAccessSecurity.CheckTTPeriodAccess(itemIds, requestorId);

            var items = new List<TT_Period>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);
                // IDs with no matching row are left out, with no error.
                var temp = await db.TT_Periods.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (var item in temp)
                {
                    // Models are captured before removal so the log still has each name and ID.
                    items.Add(new TT_Period(item));
                }
                db.TT_Periods.RemoveRange(temp);
                await db.SaveChangesAsync();
            }
            // Logging happens after the save and after the context is disposed, so no context is
            // passed in.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTPeriod, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
        #endregion Static methods
    }
}
