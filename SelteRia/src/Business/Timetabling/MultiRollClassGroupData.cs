/*
 * Provides static async create, read, update and delete operations for multi roll class groups in
 * a timetabling file, each stored as one group row plus link rows that tie it to roll class
 * groups. Read and delete methods run a DataAccessSecurity check first, and add and update do so
 * when given at least one item; each call opens and disposes its own TDSContext, so no state is
 * shared between calls. Single-item add, update and delete forward to their list versions. Add and
 * update check code and name lengths and that every roll class group ID belongs to the file. Add
 * saves twice: first to get the new keys, then to insert link rows that point at those keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business.Timetabling
{
    /// <summary>
    /// Controls creation, read, update, and deletion operations performed on multi roll class groups.
    /// </summary>
    public class MultiRollClassGroupData
    {
        /// <summary>
        /// Gets the count of MRCG items in a given file.
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<int> GetTT_MultiRollClassGroupCount(int fileId, int requestorId)
        {
            // Access is checked against the file as a whole, before any query runs.
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int result = 0;
            using (var db = new DBData.Primary.TDSContext())
            {
                // The count runs in the database, so no rows are loaded; a file with no groups
                // gives 0.
                result = await db.TT_MultiRollClassGroups.Where(p => p.TT_FileID == fileId).CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Gets all MRCGs for a given file.
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.Timetabling.TT_MultiRollClassGroup>> GetTT_MultiRollClassGroup_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            var result = new List<Model.Timetabling.TT_MultiRollClassGroup>();
            using (var db = new DBData.Primary.TDSContext())
            {
                // Both tables are filtered by file and loaded fully into memory, so the join below
                // runs client-side rather than in SQL.
                var mrcgs = await db.TT_MultiRollClassGroups.Where(a => a.TT_FileID == fileId).ToArrayAsync();
                var rcgs = await db.TT_RollClassGroupMultiRollClassGroups.Where(a => a.TT_FileID == fileId).ToArrayAsync();

                // This is a left outer join: link rows are grouped by group ID, and GroupJoin with
                // DefaultIfEmpty keeps groups that have no links, giving them null
                // RollClassGroups. Example: groups 5 and 7 with links (5,a) and (5,b) yield 5 with
                // [a,b] and 7 with null.
                foreach (var item in mrcgs.GroupJoin(rcgs.GroupBy(a => a.TT_MultiRollClassGroupID).Select(b => new { TT_MultiRollClassGroupID = b.Key, RollClassGroups = b }), a => a.ID, b => b.TT_MultiRollClassGroupID, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { MultiRollClassGroup = a.a, RollClassGroups = b?.RollClassGroups }))
                {
                    // A group with no links gets an empty array instead of null, so the model is
                    // always built with a link collection.
                    result.Add(new Model.Timetabling.TT_MultiRollClassGroup(item.MultiRollClassGroup, item.RollClassGroups?.ToArray() ?? new TT_RollClassGroupMultiRollClassGroup[] { }));
                }
            }

            return result.ToArray();
        }


        /// <summary>
        /// Gets a single MRCG by its ID.
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Model.Timetabling.TT_MultiRollClassGroup?> GetTT_MultiRollClassGroup(int itemId, int requestorId)
        {
            // Unlike the list and count methods, access is checked for the item itself, not for a
            // file.
            await DataAccessSecurity.CheckTTMultiRollClassGroupAccess(itemId, requestorId);

            Model.Timetabling.TT_MultiRollClassGroup? result = null;
            using (var db = new DBData.Primary.TDSContext())
            {
                var item = await db.TT_MultiRollClassGroups.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                // When no row has this ID, the method returns null and no model is built.
                if (item != null)
                {
                    result = new Model.Timetabling.TT_MultiRollClassGroup(item, item.TT_RollClassGroupMultiRollClassGroups);
                }
            }

            return result;
        }

        public static Model.Timetabling.TT_MultiRollClassGroup GetNewTT_MultiRollClassGroup(string code, int requestorId)
        {
            // Builds an unsaved model around an empty entity with no links; nothing is checked or
            // written to the database.
            return new Model.Timetabling.TT_MultiRollClassGroup(new DBData.Primary.Model.TT_MultiRollClassGroup { }, new TT_RollClassGroupMultiRollClassGroup[0]);
        }

        /// <summary>
        /// Add a new MRCG to database.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="fileId"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Model.Timetabling.TT_MultiRollClassGroup> AddTT_MultiRollClassGroup(Model.Timetabling.TT_MultiRollClassGroup item, int fileId, int schoolId, int requestorId)
        {
            // The list version is given one item, so its first result is the saved group.
            return (await AddTT_MultiRollClassGroups(new Model.Timetabling.TT_MultiRollClassGroup[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Add a new MRCG to database.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.Timetabling.TT_MultiRollClassGroup>> AddTT_MultiRollClassGroups(IEnumerable<Model.Timetabling.TT_MultiRollClassGroup> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<Model.Timetabling.TT_MultiRollClassGroup>();

            // With no items, the method returns an empty list without running the access check or
            // opening a context.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (var db = new DBData.Primary.TDSContext())
                {
                    db.Database.SetCommandTimeout(600); // Seconds, i.e. 10 mins

                    foreach (var item in items)
                    {
                        // An ID above zero marks a group that is already stored.
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing MRCG cannot be added, it must be updated");

                        // Only roll class groups in this file match, so the row count equals the
                        // ID count only when every ID is valid and distinct. Example: IDs {3,4,9},
                        // with 9 in another file, match 2 rows against 3 IDs and are rejected;
                        // {3,3} matches 1 row against 2 IDs and is rejected too.
                        var rcgs = await db.TT_RollClassGroups.Where(x => x.TT_FileID == fileId && item.RollClassGroupIDs.Contains(x.ID)).ToArrayAsync();
                        if (!rcgs.Count().Equals(item.RollClassGroupIDs.Count()))
                            throw new InvalidInputException("MRCG contains invalid roll class IDs");

                        // Codes must be 1 to 6 characters and names 1 to 60. Any exception in this
                        // loop happens before the first save, so no item in the batch is written.
                        if ((item.Code is null) || (item.Code.Length == 0))
                            throw new InvalidInputException("MRCGs must have a code");
                        if (item.Code.Length > 6)
                            throw new InvalidInputException("MRCG codes may only be up to 6 characters long");
                        if ((item.Name is null) || (item.Name.Length == 0))
                            throw new InvalidInputException("MRCGs must have a name");
                        if (item.Name.Length > 60)
                            throw new InvalidInputException("MRCG names may only be up to 60 characters long");

                        // The fileId parameter overrides any file ID the caller put on the model.
                        item.FileID = fileId;

                        var data = item.Data;
                        // DefaultCode is the first matched roll class group's roll class code, a
                        // space, then its block, for example "7A 2"; with no roll class groups it
                        // falls back to the group's own code.
                        data.DefaultCode = rcgs.Count() > 0 ? $"{rcgs.First().TT_RollClass.Code} {rcgs.First().Block}" : item.Code;
                        // Created and edited stamps are set to the same local time and the same
                        // requestor.
                        data.CreatedOn = DateTime.Now;
                        data.CreatedBy = requestorId;
                        data.EditedOn = DateTime.Now;
                        data.EditedBy = requestorId;

                        // The row is only queued for insert here; its key is assigned by the first
                        // save below.
                        db.TT_MultiRollClassGroups.Add(data);

                        // The new group has no links yet: it keeps the submitted roll class
                        // groups, which are linked below once it has its key.
                        result.Add(new Model.Timetabling.TT_MultiRollClassGroup(data, data.TT_RollClassGroupMultiRollClassGroups) { RollClassGroupIDs = item.RollClassGroupIDs });
                    }

                    // log multiple insert
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTMultiRollClassGroup, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    // commit
                    await db.SaveChangesAsync();

                    // Refresh new IDs
                    foreach (var item in result)
                    {
                        // After the save the generated keys are known, so the model's IDs are
                        // refreshed before the link rows use item.ID.
                        item.RefreshIds();

                        // One link row is created for each submitted roll class group ID; AddRange
                        // enumerates the lazy Select.
                        var newRcgLinks = item.RollClassGroupIDs.Select(rcgid => new DBData.Primary.Model.TT_RollClassGroupMultiRollClassGroup
                        {
                            TT_FileID = item.FileID,
                            TT_RollClassGroupID = rcgid,
                            TT_MultiRollClassGroupID = item.ID,
                        });
                        db.TT_RollClassGroupMultiRollClassGroups.AddRange(newRcgLinks);
                    }

                    // commit
                    await db.SaveChangesAsync();
                }
            }

            // Holds one model per input item in input order, or is empty when no items were given.
            return result;
        }

        /// <summary>
        /// Updates an existing MRCG in the database.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<Model.Timetabling.TT_MultiRollClassGroup> UpdateTT_MultiRollClassGroup(Model.Timetabling.TT_MultiRollClassGroup item, int requestorId)
        {
            // The list version is given one item, so its first result is the updated group.
            return (await UpdateTT_MultiRollClassGroups(new Model.Timetabling.TT_MultiRollClassGroup[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updates an existing MRCG in the database.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.Timetabling.TT_MultiRollClassGroup>> UpdateTT_MultiRollClassGroups(IEnumerable<Model.Timetabling.TT_MultiRollClassGroup> items, int requestorId)
        {
            var result = new List<Model.Timetabling.TT_MultiRollClassGroup>();

            // With no items, nothing is checked or opened and an empty list is returned.
            if (items.Any())
            {
                // Access is checked for all item IDs in one call before any item is handled.
                await DataAccessSecurity.CheckTTMultiRollClassGroupAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new DBData.Primary.TDSContext())
                {
                    db.Database.SetCommandTimeout(600); // Seconds, i.e. 10 mins

                    var logs = new TypedLogChangeSetCollection<Model.Timetabling.TT_MultiRollClassGroup>();

                    foreach (var item in items)
                    {
                        // An ID of zero marks a group that has never been saved.
                        if (item.ID == 0)
                            throw new InvalidInputException("A new roll class group cannot be updated, it must be inserted");

                        if ((item.Code is null) || (item.Code.Length == 0))
                            throw new InvalidInputException("MRCGs must have a code");
                        if (item.Code.Length > 6)
                            throw new InvalidInputException("MRCG codes may only be up to 6 characters long");
                        if ((item.Name is null) || (item.Name.Length == 0))
                            throw new InvalidInputException("MRCGs must have a name");
                        if (item.Name.Length > 60)
                            throw new InvalidInputException("MRCG names may only be up to 60 characters long");

                        // The stored row is loaded and tracked by the context, so the edit stamp
                        // set on it below is written by the save.
                        var dItem = await db.TT_MultiRollClassGroups.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();
                        // The file ID comes from the stored row, not from the submitted model, so
                        // validation and the new links use the group's existing file.
                        var itemFileId = dItem.TT_FileID;

                        // The same count-match rule as in add applies, so IDs that are duplicated
                        // or belong to another file are rejected.
                        var rcgCount = await db.TT_RollClassGroups.Where(x => x.TT_FileID == itemFileId && item.RollClassGroupIDs.Contains(x.ID)).CountAsync();
                        if (!rcgCount.Equals(item.RollClassGroupIDs.Count()))
                            throw new InvalidInputException("MRCG contains invalid roll class IDs");

                        // One change set per item, keyed by the item ID, is collected and logged
                        // for the whole batch.
                        TypedLogChangeSet<Model.Timetabling.TT_MultiRollClassGroup> changeSet = new TypedLogChangeSet<Model.Timetabling.TT_MultiRollClassGroup>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);
                        // Code, DefaultCode and Name are the fields compared between the stored
                        // row and the submitted model.
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "DefaultCode");
                        changeSet.LoggedChange(dItem, item, "Name");

                        // Only the edit stamp is updated; CreatedOn and CreatedBy keep their
                        // stored values.
                        dItem.EditedOn = DateTime.Now;
                        dItem.EditedBy = requestorId;


                        // Links are replaced as a whole: every existing link row for this group is
                        // removed.
                        var oldRcgLinks = await db.TT_RollClassGroupMultiRollClassGroups.Where(x => x.TT_MultiRollClassGroupID == item.ID).ToArrayAsync();
                        db.TT_RollClassGroupMultiRollClassGroups.RemoveRange(oldRcgLinks);


                        // New link rows are built from the submitted IDs, so an empty ID list
                        // leaves the group with no links once saved.
                        var newRcgLinks = item.RollClassGroupIDs.Select(rcgid => new DBData.Primary.Model.TT_RollClassGroupMultiRollClassGroup{
                            TT_FileID = itemFileId,
                            TT_RollClassGroupID = rcgid,
                            TT_MultiRollClassGroupID = item.ID,
                        });
                        db.TT_RollClassGroupMultiRollClassGroups.AddRange(newRcgLinks);

                        // The result is built from the tracked row and the new links before the
                        // save commits them.
                        result.Add(new Model.Timetabling.TT_MultiRollClassGroup(dItem, newRcgLinks.ToArray()));
                    }

                    // log edits
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTMultiRollClassGroup, null, null, logs, requestorId, db);

                    // commit
                    await db.SaveChangesAsync();

                    // Refresh new IDs
                    foreach (var item in result)
                    {
                        // Keys generated by the save are copied back into the returned models.
                        item.RefreshIds();
                    }
                }
            }

            // Holds one model per input item, or is empty when no items were given.
            return result;
        }

        /// <summary>
        /// Deletes a MRCG entity
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task DeleteTT_MultiRollClassGroup(long itemId, int requestorId)
        {
            // The single ID is wrapped in an array so it goes through the same check, delete and
            // log path as a batch.
            await DeleteTT_MultiRollClassGroups(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Deletes a list of MRCG entities
        /// </summary>
        /// <param name="itemIds"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task DeleteTT_MultiRollClassGroups(IEnumerable<long> itemIds, int requestorId)
        {
            // Access is checked for all requested IDs before the context is opened.
            await DataAccessSecurity.CheckTTMultiRollClassGroupAccess(itemIds, requestorId);
            var items = new List<Model.Timetabling.TT_MultiRollClassGroup>();

            using (var db = new DBData.Primary.TDSContext())
            {
                db.Database.SetCommandTimeout(600); // Seconds, i.e. 10 mins

                // IDs with no matching row are skipped, and repeated IDs load the row once.
                DBData.Primary.Model.TT_MultiRollClassGroup[] temp = await db.TT_MultiRollClassGroups.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (var item in temp)
                {
                    // These models carry no links and are used only for the deletion log after the
                    // context is disposed.
                    items.Add(new Model.Timetabling.TT_MultiRollClassGroup(item, new TT_RollClassGroupMultiRollClassGroup[0]));
                }

                // All matched group rows are removed in the one save that follows.
                db.TT_MultiRollClassGroups.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // log deletions after delete succeeds
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTMultiRollClassGroup, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
