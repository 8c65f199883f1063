/*
 * Reads, counts, adds and deletes roll class group records for a timetabling file, wrapping each
 * database entity in a model object that also carries its allocation and unavailability
 * collections. Each public method that touches the database first awaits an access check on the
 * file or the group IDs, then opens its own database context, so no context is shared between
 * calls. The single-item add, update and delete methods wrap their argument in a one-element
 * array, pass it to the batch method, and return the first result. Adds log through Log.MultiLog
 * before saving and refresh IDs afterwards, while deletes log only after the save has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Timetabling;
using SelteRia.Logging;
using ZenvaFen;
using SelteRia.DBData;
using static SelteRia.DBData.DataAccessFunctions;
using static SelteRia.Business.ImportExport;
using TT_RollClassGroup = SelteRia.Model.Timetabling.TT_RollClassGroup;

namespace SelteRia.Business.Timetabling
{
    /// <summary> 
    /// Business layer class to get, add, delete and update TT_RollClassGroup entities on the database (USING MSSQL)
    /// </summary>
    public partial class RollClassGroupData
    {
        /// <summary>
        /// Gets total quantity of Roll Class Groups available for a Timetabling File
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<int> GetTT_RollClassGroupCount(int fileId, int requestorId)
        {
            // The access check is awaited before the context is opened, so no query runs until it
            // has completed.
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int result = 0;

            using (NORLAVEXContext db = new NORLAVEXContext())
            {
                // CountAsync runs the count in the database rather than loading rows; a file with
                // no groups yields 0.
                result = await db.TT_RollClassGroups.Where(p => p.TT_FileID == fileId).CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Gets all Roll Class Groups available for a Timetabling File
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TT_RollClassGroup>> GetTT_RollClassGroup_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            List<TT_RollClassGroup> result = new List<TT_RollClassGroup>();

            using (NORLAVEXContext db = new NORLAVEXContext(NORLAVEXContext.ConnectionType.Primary, false, true))
            {
                // The two Include calls load both child collections in the same query, so the
                // constructor below receives them already populated.
                foreach (var item in await db.TT_RollClassGroups
                    .Include(a => a.TT_RollClassGroupAllocations)
                    .Include(a => a.TT_RollClassGroupUnavailables)
                    .Where(a => a.TT_FileID == fileId)
                    .ToArrayAsync())
                {
                    result.Add(new TT_RollClassGroup(item, item.TT_RollClassGroupAllocations, item.TT_RollClassGroupUnavailables));
                }
            }

            // The result is returned as an array copied from the list.
            return result.ToArray();
        }

        /// <summary>
        /// Gets a single Roll Class Group
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<TT_RollClassGroup?> GetTT_RollClassGroup(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTRollClassGroupAccess(itemId, requestorId);

            TT_RollClassGroup result = null;

            using (NORLAVEXContext db = new NORLAVEXContext())
            {
                SelteRia.DBData.Primary.Model.TT_RollClassGroup? item = await db.TT_RollClassGroups.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                // If no row has the given ID, the method returns null rather than throwing.
                if (item != null)
                {
                    result = new TT_RollClassGroup(item, item.TT_RollClassGroupAllocations, item.TT_RollClassGroupUnavailables);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a new TT_RollClassGroup object with default values
        /// </summary>
        /// <param name="code"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static TT_RollClassGroup GetNewTT_RollClassGroup(string code, int requestorId)
        {
            // Builds a blank entity with empty child arrays; nothing is read from or written to
            // the database.
            return new TT_RollClassGroup(new SelteRia.DBData.Primary.Model.TT_RollClassGroup(), Array.Empty<TT_RollClassGroupAllocation>(), Array.Empty<TT_RollClassGroupUnavailable>());
        }

        /// <summary>
        /// Adds a Roll Class Group
        /// </summary>
        /// <param name="item"></param>
        /// <param name="fileId"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<TT_RollClassGroup> AddTT_RollClassGroup(TT_RollClassGroup item, int fileId, int schoolId, int requestorId)
        {
            // The batch call receives exactly one item, and FirstOrDefault unwraps the single
            // wrapper it returns.
            return (await AddTT_RollClassGroups(new TT_RollClassGroup[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Adds the Roll Class Groups
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TT_RollClassGroup>> AddTT_RollClassGroups(IEnumerable<TT_RollClassGroup> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<TT_RollClassGroup>();

            // Empty input returns an empty list without running the access check or opening a
            // context.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (NORLAVEXContext db = new NORLAVEXContext())
                {
                    // A 600-second command timeout allows for large batches in one save.
                    db.Database.SetCommandTimeout(600);

                    foreach (TT_RollClassGroup item in items)
                    {
                        // Items that already have a positive ID are rejected, and the throw leaves
                        // the using block before SaveChangesAsync, so no item in the batch is
                        // saved.
                        if (item.ID > 0)
                        {
                            throw new Exception("An existing roll class group cannot be added, it must be updated");
                        }

                        // The file ID is overwritten on every item, so whatever file the caller
                        // set is replaced by fileId.
                        item.FileID = fileId;

                        SelteRia.DBData.Primary.Model.TT_RollClassGroup dItem = item.Data;
                        // CreatedOn and EditedOn come from two separate DateTime.Now calls and can
                        // differ by a tiny amount.
                        dItem.CreatedOn = DateTime.Now;
                        dItem.CreatedBy = requestorId;
                        dItem.EditedOn = DateTime.Now;
                        dItem.EditedBy = requestorId;
                        db.TT_RollClassGroups.Add(dItem);

                        // The wrapper holds the same entity instance that was added to the
                        // context, so values set on it during the save are visible through the
                        // wrapper.
                        result.Add(new TT_RollClassGroup(dItem, dItem.TT_RollClassGroupAllocations, dItem.TT_RollClassGroupUnavailables));
                    }

                    // Logging runs before the save and is given the same context as the inserts.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTRollClassGroup, newItemValue: "ID", keyComponentToExclude: "{ID}", logData: result.ToArray(), requestorId: requestorId, schoolId: schoolId, db: db);

                    await db.SaveChangesAsync();

                    foreach (TT_RollClassGroup item in result)
                    {
                        // RefreshIds is called only after SaveChangesAsync, once any keys the
                        // database assigns on insert are on the tracked entities.
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updates a Roll Class Group
        /// </summary>
        /// <param name="item"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<TT_RollClassGroup> UpdateTT_RollClassGroup(TT_RollClassGroup item, int requestorId)
        {
            // Like the add method, this wraps the item in a one-element array for the batch update
            // and returns the first result.
            return (await UpdateTT_RollClassGroups(new TT_RollClassGroup[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Deletes a Roll Class Group
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task DeleteTT_RollClassGroup(long itemId, int requestorId)
        {
            await DeleteTT_RollClassGroups(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Deletes Roll Class Groups
        /// </summary>
        /// <param name="itemIds"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task DeleteTT_RollClassGroups(IEnumerable<long> itemIds, int requestorId)
        {
            // Access is checked for the whole set of IDs in one call before any row is loaded.
            await DataAccessSecurity.CheckTTRollClassGroupAccess(itemIds, requestorId);

            List<TT_RollClassGroup> items = new List<TT_RollClassGroup>();

            using (NORLAVEXContext db = new NORLAVEXContext())
            {
                db.Database.SetCommandTimeout(600);

                // IDs with no matching row are skipped, and an ID repeated in itemIds still
                // matches only one row.
                var temp = await db.TT_RollClassGroups.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();

                foreach (var item in temp)
                {
                    // The wrappers get empty child arrays because the log only needs the group
                    // rows themselves.
                    items.Add(new TT_RollClassGroup(item, Array.Empty<TT_RollClassGroupAllocation>(), Array.Empty<TT_RollClassGroupUnavailable>()));
                }

                // RemoveRange only marks the rows as deleted; they are removed from the database
                // by the SaveChangesAsync that follows.
                db.TT_RollClassGroups.RemoveRange(temp);

                await db.SaveChangesAsync();
            }

            // Logging happens after the context is disposed and covers only the rows that were
            // found and deleted; unlike the add path, no context or schoolId is passed.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTRollClassGroup, keyComponent: "ID", keyComponentToExclude: "{ID}", oldItemValue: "ID", logData: items.ToArray(), requestorId: requestorId);
        }
    }
}
