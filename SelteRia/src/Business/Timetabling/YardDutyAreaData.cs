/*
 * Provides create, read, update and delete for yard duty area rows, which belong to a timetable
 * file. Each reading or changing method first awaits a DataAccessSecurity check, then opens its
 * own TDSContext on the primary connection and wraps database rows in TT_YardDutyArea model
 * objects. The single-item add, update and delete methods forward to their batch forms. Add and
 * update validate every item and write their log before SaveChangesAsync, then call RefreshIds on
 * the results; delete saves first and logs afterwards.
 */
using AutoMapper;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen.Security.Errors;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using TT_YardDutyAreaData = SelteRia.DBData.Primary.Model;


namespace SelteRia.Business.Timetabling
{
    public class YardDutyAreaData
    {
        #region Yard Duty Areas

        public static async Task<int> GetTT_YardDutyAreaCount(int fileId, int requestorId)
        {
            // The access check is awaited before any query runs, so a refused caller never reaches
            // the database.
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.TT_YardDutyAreas.Where(p => p.TT_FileID == fileId).CountAsync();
            }

            return result;
        }

        // For looking up links (get names)
        public static async Task<IEnumerable<TT_YardDutyArea>> GetTT_YardDutyArea_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            List<TT_YardDutyArea> result = new List<TT_YardDutyArea>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Each entity row is wrapped in a model object; the caller gets an array in
                // database order.
                foreach (TT_YardDutyAreaData.TT_YardDutyArea row in await db.TT_YardDutyAreas.Where(p => p.TT_FileID == fileId).ToArrayAsync())
                {
                    result.Add(new TT_YardDutyArea(row));
                }
            }

            return result.ToArray();
        }

        // For looking up links (get names)
        public static async Task<IEnumerable<TT_YardDutyArea>> GetTT_YardDutyArea_List(IEnumerable<long> ids, int requestorId)
        {
            await DataAccessSecurity.CheckTTYardDutyAreaAccess(ids, requestorId);

            List<TT_YardDutyArea> result = new List<TT_YardDutyArea>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // IDs with no matching row are skipped, so the result can be shorter than the
                // input and is in database order, not input order.
                foreach (TT_YardDutyAreaData.TT_YardDutyArea row in await db.TT_YardDutyAreas.Where(p => ids.Contains(p.ID)).ToArrayAsync())
                {
                    result.Add(new TT_YardDutyArea(row));
                }
            }

            return result.ToArray();
        }

        public static async Task<TT_YardDutyArea?> GetTT_YardDutyArea(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTYardDutyAreaAccess(itemId, requestorId);

            TT_YardDutyArea? result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                TT_YardDutyAreaData.TT_YardDutyArea? query = await db.TT_YardDutyAreas
                    .Where(p => p.ID.Equals(itemId))
                    .FirstOrDefaultAsync();

                // With no row for the ID the method returns null instead of throwing.
                if (query != null)
                {
                    result = new TT_YardDutyArea(query);
                }
            }

            return result;
        }


        public static TT_YardDutyArea GetNewTT_YardDutyArea(string code, int requestorId)
        {
            return new TT_YardDutyArea(new TT_YardDutyAreaData.TT_YardDutyArea() { Code = code });
        }

        public static async Task<TT_YardDutyArea?> AddTT_YardDutyArea(TT_YardDutyArea item, int fileId, int schoolId, int requestorId)
        {
            // A one-item batch either throws or returns exactly one element, so FirstOrDefault
            // yields that element.
            return (await AddTT_YardDutyAreas(new[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_YardDutyArea>> AddTT_YardDutyAreas(IEnumerable<TT_YardDutyArea> items, int fileId, int schoolId, int requestorId)
        {
            List<TT_YardDutyArea> result = new List<TT_YardDutyArea>();

            // An empty batch returns an empty list without the access check or opening a context.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);


                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // EF Core reads the timeout in seconds, so each command may run for ten
                    // minutes.
                    db.Database.SetCommandTimeout(600);

                    foreach (TT_YardDutyArea item in items)
                    {
                        // New items must carry an ID of zero or less; a positive ID marks a stored
                        // row.
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing yard duty area cannot be added, it must be updated");

                        // This uniqueness check reads saved rows and the items added earlier in
                        // this batch. It runs before the null and
                        // length checks below.
                        if (await db.TT_YardDutyAreas.Where(a => a.Code == item.Code && a.TT_FileID == fileId).AnyAsync() || result.Any(r => r.Code == item.Code))
                            throw new InvalidInputException("The given code is currently in use by another yard duty area, please enter a unique name.");

                        // The code checks below run after the uniqueness check above.
                        if (item.Code == null || item.Code.Length == 0)
                            throw new InvalidInputException("Yard duty areas must have a code");

                        if (item.Code.Length > 15)
                            throw new InvalidInputException("Yard duty area codes may only be up to 15 characters long");

                        if (item.Name == null || item.Name.Length == 0)
                            throw new InvalidInputException("Yard duty areas must have a name");

                        if (item.Name.Length > 200)
                            throw new InvalidInputException("Yard duty area names may only be up to 200 characters long");

                        // The file comes from the parameter and overrides any FileID already on
                        // the item.
                        item.FileID = fileId;

                        // Order is one more than the highest Order among the file's saved rows:
                        // saved orders 1, 2 and 5 give 6, and a file with no saved rows starts at
                        // 1.
                        if (await db.TT_YardDutyAreas.Where(a => a.TT_FileID.Equals(fileId)).AnyAsync())
                            item.Order = await db.TT_YardDutyAreas.Where(a => a.TT_FileID.Equals(fileId)).Select(a => a.Order).MaxAsync() + 1;
                        else
                            item.Order = 1;

                        // The same entity instance is added to the context and wrapped for the
                        // result, which is why RefreshIds can run on the result after the save.
                        TT_YardDutyAreaData.TT_YardDutyArea data = item.Data;
                        db.TT_YardDutyAreas.Add(data);
                        result.Add(new TT_YardDutyArea(data));
                    }

                    // Logging happens before SaveChangesAsync and is handed the same context.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTYardDutyArea, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    // Keys the save assigns appear on the tracked rows only after
                    // SaveChangesAsync, so RefreshIds runs after it.
                    foreach (TT_YardDutyArea item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }

        public static async Task<TT_YardDutyArea?> UpdateTT_YardDutyArea(TT_YardDutyArea item, int requestorId)
        {
            // A one-item batch either throws or returns one element, so FirstOrDefault yields that
            // element.
            return (await UpdateTT_YardDutyAreas(new[] { item }, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_YardDutyArea>> UpdateTT_YardDutyAreas(IEnumerable<TT_YardDutyArea> items, int requestorId)
        {
            List<TT_YardDutyArea> result = new List<TT_YardDutyArea>();

            // An empty batch returns an empty list without the access check or opening a context.
            if (items.Any())
            {
                // All item IDs are checked in one call before any row is read.
                await DataAccessSecurity.CheckTTYardDutyAreaAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    TypedLogChangeSetCollection<TT_YardDutyArea> logs = new TypedLogChangeSetCollection<TT_YardDutyArea>();

                    foreach (TT_YardDutyArea item in items)
                    {
                        // The stored row is fetched before the ID check below, and its file ID
                        // scopes the uniqueness test.
                        TT_YardDutyAreaData.TT_YardDutyArea? dItem = await db.TT_YardDutyAreas
                            .Where(p => p.ID.Equals(item.ID))
                            .FirstOrDefaultAsync();

                        // Only an ID of exactly zero counts as new here.
                        if (item.ID == 0)
                            throw new InvalidInputException("A new yard duty area cannot be updated, it must be inserted");

                        // The test excludes the row being updated and covers only the stored row's
                        // file. For example, keeping an item's own code passes, but taking the
                        // code of another area in the same file throws.
                        if (db.TT_YardDutyAreas.Where(a => a.Code.Equals(item.Code) && a.TT_FileID.Equals(dItem.TT_FileID) && !a.ID.Equals(item.ID)).Any())
                            throw new InvalidInputException("The given code is currently in use by another yard duty area, please enter a unique name.");

                        if (item.Code == null || item.Code.Length == 0)
                            throw new InvalidInputException("Yard duty areas must have a code");

                        if (item.Code.Length > 15)
                            throw new InvalidInputException("Yard duty area codes may only be up to 15 characters long");

                        if (item.Name == null || item.Name.Length == 0)
                            throw new InvalidInputException("Yard duty areas must have a name");

                        if (item.Name.Length > 200)
                            throw new InvalidInputException("Yard duty area names may only be up to 200 characters long");

                        // The change set is keyed by the item ID, and the ID's text serves as both
                        // labels.
                        TypedLogChangeSet<TT_YardDutyArea> changeSet = new TypedLogChangeSet<TT_YardDutyArea>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);

                        // Only Code and Name are passed to LoggedChange; no other field is
                        // compared.
                        changeSet.LoggedChange(dItem, item, nameof(TT_YardDutyArea.Code));
                        changeSet.LoggedChange(dItem, item, nameof(TT_YardDutyArea.Name));

                        // The result wraps the tracked stored row, not the incoming item.
                        result.Add(new TT_YardDutyArea(dItem));
                    }

                    // The change sets are logged before SaveChangesAsync and are given the same
                    // context.
                    await Log.LogTypedChangeSet<TT_YardDutyArea>(Log.Operation.Edit, Log.DataType.TTYardDutyArea, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    foreach (TT_YardDutyArea item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }

        public static async Task DeleteTT_YardDutyArea(long itemId, int requestorId)
        {
            // Wraps the single ID in an array so the batch path does the work.
            await DeleteTT_YardDutyAreas(new long[]{ itemId }, requestorId);
        }

        public static async Task DeleteTT_YardDutyAreas(IEnumerable<long> itemIds, int requestorId)
        {
            // The check runs even for an empty ID list; the rest then removes nothing and logs an
            // empty array.
            await DataAccessSecurity.CheckTTYardDutyAreaAccess(itemIds, requestorId);

            List<TT_YardDutyArea> items = new List<TT_YardDutyArea>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);

                // IDs with no stored row are skipped without an error.
                foreach (TT_YardDutyAreaData.TT_YardDutyArea item in await db.TT_YardDutyAreas.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    // The wrapper is built before Remove, so the delete log still has each row's
                    // Name.
                    items.Add(new TT_YardDutyArea(item));
                    db.TT_YardDutyAreas.Remove(item);
                }

                await db.SaveChangesAsync();
            }

            // Logging runs after the save and after the context is disposed, without the db
            // argument; if SaveChangesAsync throws, nothing is logged.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTYardDutyArea, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }

        #endregion
    }
}
