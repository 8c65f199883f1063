/*
 * Stores and reads web-preference rules for a file, together with each rule's child, parent and
 * group link rows, in the TDSContext database. Most operations first await a DataAccessSecurity
 * check on the file or on the rule IDs, then open their own short-lived TDSContext, so no state is
 * shared between calls. Single-item methods wrap the batch versions by passing a one-element
 * array. Adds and edits hand their log entries to Log with the open context before
 * SaveChangesAsync; recycle, restore and delete save first and then log snapshots taken before the
 * rows were changed.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using WP_Rule = SelteRia.Model.WebPreferences.WP_Rule;

namespace SelteRia.Business.WebPreferences
{
    /// <summary>
    /// Static entry points only; every method builds its own context, so callers can use them in
    /// any order without setup.
    /// </summary>
    public class RuleData
    {
        /// <summary>
        /// Counts every rule row for the file, recycled or not, because no RecycledOn filter is
        /// applied.
        /// </summary>
        public static async Task<int> GetWP_RuleCount(int fileId, int requestorId)
        {
            // The access check runs before any query, so a denied caller never reaches the
            // database.
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            int result = 0;

            using (var db = new TDSContext())
            {
                result = await db.WP_Rules.Where(p => p.WP_FileID.Equals(fileId)).CountAsync();
            }

            return result;
        }
        public static async Task<IEnumerable<WP_Rule>> GetWP_Rule_List(int fileId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            var result = new List<WP_Rule>();

            using (var db = new TDSContext())
            {
                // The flag selects one side only: notRecycled true keeps rows with no RecycledOn,
                // false keeps only recycled rows. Child, parent and group rows are filtered on
                // their own RecycledOn, not on their rule's.
                var ruleData = await db.WP_Rules.Where(a => a.WP_FileID.Equals(fileId) && a.RecycledOn.HasValue != notRecycled).ToArrayAsync();
                // Link rows are grouped per rule ID here, so each rule later matches at most one
                // group and the joins below cannot multiply rule rows.
                var ruleChildData = (await db.WP_RuleChildren.Where(a => a.WP_FileID.Equals(fileId) && a.RecycledOn.HasValue != notRecycled).ToArrayAsync()).GroupBy(a => a.WP_RuleID).Select(c => new { WP_RuleID = c.Key, Children = c.ToArray() }).ToArray();
                var ruleParntData = (await db.WP_RuleParents.Where(a => a.WP_FileID.Equals(fileId) && a.RecycledOn.HasValue != notRecycled).ToArrayAsync()).GroupBy(a => a.WP_RuleID).Select(c => new { WP_RuleID = c.Key, Parents = c.ToArray() }).ToArray();
                var ruleGroupData = (await db.WP_RuleGroups.Where(a => a.WP_FileID.Equals(fileId) && a.RecycledOn.HasValue != notRecycled).ToArrayAsync()).GroupBy(a => a.WP_RuleID).Select(c => new { WP_RuleID = c.Key, Groups = c.ToArray() }).ToArray();

                // Three left joins chained through GroupJoin and DefaultIfEmpty attach the grouped
                // children, parents and groups to each rule. Since each grouped set has one entry
                // per rule ID, a rule yields exactly one output row; a rule with no links of a
                // kind gets null for that kind.
                var data = ruleData.GroupJoin(ruleChildData, a => a.ID, b => b.WP_RuleID,(a, b) => new { a, b2 = b }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a.a, b }).GroupJoin(ruleParntData, b => b.a.ID, c => c.WP_RuleID, (a, c2) => new { a, c2 }).SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => new { a.a, c }).GroupJoin(ruleGroupData, c => c.a.a.ID, d => d.WP_RuleID, (a, d2) => new { a, d2 }).SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => new { WP_Rule = a.a.a.a, Children = a.a.a.b, Parents = a.a.c, Groups = d });

                foreach (var item in data)
                {
                    // Null group entries from the left joins become empty arrays, so each returned
                    // rule has non-null Children, Parents and Groups.
                    result.Add(new WP_Rule(item.WP_Rule, item.Children?.Children ?? new WP_RuleChild[0], item.Parents?.Parents ?? new WP_RuleParent[0], item.Groups?.Groups ?? new WP_RuleGroup[0]));
                }
            }

            // The list is copied to an array before returning, so callers cannot add to it through
            // a List cast.
            return result.ToArray();
        }
        /// <summary>
        /// Returns null when no rule has that ID. Unlike the list method, this issues no queries
        /// for child, parent or group rows.
        /// </summary>
        public static async Task<WP_Rule?> GetWP_Rule(long itemId, int requestorId)
        {
            // Access is checked per rule here rather than per file.
            await DataAccessSecurity.CheckWPRuleAccess(itemId, requestorId);

            WP_Rule? result = null;

            using (var db = new TDSContext())
            {
                var query = await db.WP_Rules.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new WP_Rule(query);
                }
            }

            return result;
        }
        /// <summary>
        /// Builds an unsaved rule with FileID 0 and both created and edited stamps set to the
        /// requestor and the current time; AddWP_Rules later overwrites FileID.
        /// </summary>
        public static WP_Rule GetNewWP_Rule(string name, int requestorId)
        {
            return new WP_Rule() { FileID = 0, Type = 0, Name = name, Description = "", Logic = null, Bidirectional = false, ExcludeReserves = false, IncludeCompleted = false, CreatedBy = requestorId, EditedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedOn = DatesAndTimes.Now };
        }
        public static async Task<WP_Rule?> AddWP_Rule(string name, int fileId, int schoolId, int requestorId)
        {
            return await AddWP_Rule(GetNewWP_Rule(name, requestorId), fileId, schoolId, requestorId);
        }
        public static async Task<WP_Rule?> AddWP_Rule(WP_Rule item, int fileId, int schoolId, int requestorId)
        {
            // The batch call returns one entry per input item, so FirstOrDefault yields the saved
            // copy of this item.
            return (await AddWP_Rules(new WP_Rule[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// With an empty input the method returns an empty list at once, with no access check and
        /// no context opened.
        /// </summary>
        public static async Task<IEnumerable<WP_Rule>> AddWP_Rules(IEnumerable<WP_Rule> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<WP_Rule>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

                using (var db = new TDSContext())
                {
                    // Batches may contain many rules and link rows, so the command timeout is
                    // raised to 600 seconds.
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in items)
                    {
                        // Names must be 3 to 200 characters long. A throw here leaves earlier
                        // items tracked but never saved, because SaveChangesAsync runs only after
                        // the loop and the context is disposed on the way out.
                        if (item.Name == null || item.Name.Length < 3)
                        {
                            throw new InvalidInputException("Subject rules must have a name of 3 characters or more");
                        }
                        else if (item.Name.Length > 200)
                        {
                            throw new InvalidInputException("Subject rule names may only be up to 200 characters long");
                        }

                        // Only items without existing data get fresh created and edited stamps;
                        // items that already carry data keep theirs.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // The target file always wins over whatever FileID the item carried.
                        item.FileID = fileId;

                        var data = item.Data;
                        // The entity is added without an ID. Link rows point to it through the
                        // WP_Rule navigation, so the database-generated rule ID reaches them on
                        // save.
                        db.WP_Rules.Add(data);

                        if (item.Children != null)
                        {
                            foreach (var subItem in item.Children)
                            {
                                // Link entries with ItemID 0 or less are skipped, so placeholder
                                // rows in the input are dropped silently.
                                if (subItem.ItemID > 0)
                                {
                                    db.WP_RuleChildren.Add(new WP_RuleChild() { WP_FileID = item.FileID, WP_Rule = data, WP_SubjectID = subItem.ItemID, Subgrid = subItem.Subgrid, Score = subItem.Score, CreatedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedBy = requestorId, EditedOn = DatesAndTimes.Now });
                                }
                            }
                        }
                        if (item.Parents != null)
                        {
                            foreach (var subItem in item.Parents)
                            {
                                if (subItem.ItemID > 0)
                                {
                                    db.WP_RuleParents.Add(new WP_RuleParent() { WP_FileID = item.FileID, WP_Rule = data, WP_SubjectID = subItem.ItemID, Subgrid = subItem.Subgrid, CreatedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedBy = requestorId, EditedOn = DatesAndTimes.Now });
                                }
                            }
                        }
                        if (item.Groups != null)
                        {
                            foreach (var subItem in item.Groups)
                            {
                                if (subItem.ItemID > 0)
                                {
                                    db.WP_RuleGroups.Add(new WP_RuleGroup() { WP_FileID = item.FileID, WP_Rule = data, WP_GroupID = subItem.ItemID, CreatedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedBy = requestorId, EditedOn = DatesAndTimes.Now });
                                }
                            }
                        }

                        result.Add(item);
                    }

                    // Logging runs before the save and receives the same context.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.WPRule, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    // One SaveChangesAsync writes every rule and link row of the batch together.
                    await db.SaveChangesAsync();

                    // The result is rebuilt from each item's Data after the save, then RefreshIDs
                    // is called on every rebuilt rule.
                    result.Clear();
                    foreach (var item in items)
                    {
                        result.Add(new WP_Rule(item.Data));
                    }
                    foreach (var item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }

            return result;
        }
        public static async Task<WP_Rule> UpdateWP_Rule(WP_Rule item, int requestorId)
        {
            return (await UpdateWP_Rules(new WP_Rule[] { item }, requestorId)).FirstOrDefault();
        }
        public static async Task<IEnumerable<WP_Rule>> UpdateWP_Rules(IEnumerable<WP_Rule> items, int requestorId)
        {
            // Empty input skips the access check and the context, and the input is returned
            // unchanged.
            if (items.Any())
            {
                // Access is checked for all rule IDs at once before any row is read.
                await DataAccessSecurity.CheckWPRuleAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext())
                {
                    db.Database.SetCommandTimeout(600);

                    var logs = new TypedLogChangeSetCollection<WP_Rule>();

                    foreach (var item in items)
                    {
                        if (item.Name == null || item.Name.Length < 3)
                        {
                            throw new InvalidInputException("Subject rules must have a name of 3 characters or more");
                        }
                        else if (item.Name.Length > 200)
                        {
                            throw new InvalidInputException("Subject rule names may only be up to 200 characters long");
                        }

                        // Each rule is reloaded by ID so its stored values can be compared with
                        // the incoming ones in the change set.
                        var dbData = await db.WP_Rules.Where(a => a.ID.Equals(item.ID)).FirstOrDefaultAsync();
                        var changeSet = new TypedLogChangeSet<WP_Rule>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        logs.Add(changeSet);

                        //Logging
                        changeSet.LoggedChange(dbData, item, nameof(item.Type));
                        // Each LoggedChange call compares one named property between the stored
                        // row and the incoming item.
                        changeSet.LoggedChange(dbData, item, nameof(item.Name));
                        changeSet.LoggedChange(dbData, item, nameof(item.Description));
                        changeSet.LoggedChange(dbData, item, nameof(item.Logic));
                        changeSet.LoggedChange(dbData, item, nameof(item.Bidirectional));
                        changeSet.LoggedChange(dbData, item, nameof(item.ExcludeReserves));
                        changeSet.LoggedChange(dbData, item, nameof(item.IncludeCompleted));
                        changeSet.LoggedChange(dbData, item, nameof(item.Minimum));
                        changeSet.LoggedChange(dbData, item, nameof(item.Maximum));

                        // The edit stamp goes on the stored row, not on the incoming item.
                        dbData.EditedBy = requestorId;
                        dbData.EditedOn = DatesAndTimes.Now;

                        // LinkID holds the ID of an existing child row, or 0 for a new one. The
                        // collected IDs decide which stored rows survive.
                        var childIds = item.Children.Select(a => a.LinkID).ToArray();
                        var existingChildren = await db.WP_RuleChildren.Where(a => a.WP_RuleID.Equals(item.ID)).ToArrayAsync();
                        // Stored rows are matched to incoming entries by row ID = LinkID and take
                        // their subject, subgrid and score.
                        foreach (var subItem in existingChildren.Join(item.Children, a => a.ID, b => b.LinkID, (a, b) => new { a, b }))
                        {
                            //Edited
                            subItem.a.WP_SubjectID = subItem.b.ItemID;
                            subItem.a.Subgrid = subItem.b.Subgrid;
                            subItem.a.Score = subItem.b.Score;
                        }
                        // Entries with LinkID 0 become new rows, but only when ItemID is positive.
                        foreach (var subItem in item.Children.Where(a => a.LinkID == 0))
                        {
                            //New
                            if (subItem.ItemID > 0)
                            {
                                db.WP_RuleChildren.Add(new WP_RuleChild() { WP_FileID = dbData.WP_FileID, WP_Rule = dbData, WP_SubjectID = subItem.ItemID, Subgrid = subItem.Subgrid, Score = subItem.Score, CreatedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedBy = requestorId, EditedOn = DatesAndTimes.Now });
                            }
                        }
                        // Removes stored rows whose ID is not among the incoming LinkIDs. Rows
                        // added just above are not yet in the database, so this query cannot
                        // return them. Example: stored IDs 5, 6, 7 with incoming LinkIDs 5 and 0
                        // edits row 5, adds one row and removes rows 6 and 7.
                        db.WP_RuleChildren.RemoveRange(await db.WP_RuleChildren.Where(a => a.WP_RuleID.Equals(item.ID) && !childIds.Contains(a.ID)).ToArrayAsync());

                        // Parents follow the same edit, add, remove pattern as children, without a
                        // score.
                        var parentIds = item.Parents.Select(a => a.LinkID).ToArray();
                        var existingParents = await db.WP_RuleParents.Where(a => a.WP_RuleID.Equals(item.ID)).ToArrayAsync();
                        foreach (var subItem in existingParents.Join(item.Parents, a => a.ID, b => b.LinkID, (a, b) => new { a, b }))
                        {
                            //Edited
                            subItem.a.WP_SubjectID = subItem.b.ItemID;
                            subItem.a.Subgrid = subItem.b.Subgrid;
                        }
                        foreach (var subItem in item.Parents.Where(a => a.LinkID == 0))
                        {
                            //New
                            if (subItem.ItemID > 0)
                            {
                                db.WP_RuleParents.Add(new WP_RuleParent() { WP_FileID = dbData.WP_FileID, WP_Rule = dbData, WP_SubjectID = subItem.ItemID, Subgrid = subItem.Subgrid, CreatedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedBy = requestorId, EditedOn = DatesAndTimes.Now });
                            }
                        }
                        db.WP_RuleParents.RemoveRange(await db.WP_RuleParents.Where(a => a.WP_RuleID.Equals(item.ID) && !parentIds.Contains(a.ID)).ToArrayAsync());

                        // Groups follow the same pattern, and only the group ID is updated.
                        var groupIds = item.Groups.Select(a => a.LinkID).ToArray();
                        var existingGroups = await db.WP_RuleGroups.Where(a => a.WP_RuleID.Equals(item.ID)).ToArrayAsync();
                        foreach (var subItem in existingGroups.Join(item.Groups, a => a.ID, b => b.LinkID, (a, b) => new { a, b }))
                        {
                            //Edited
                            subItem.a.WP_GroupID = subItem.b.ItemID;
                        }
                        foreach (var subItem in item.Groups.Where(a => a.LinkID == 0))
                        {
                            //New
                            if (subItem.ItemID > 0)
                            {
                                db.WP_RuleGroups.Add(new WP_RuleGroup() { WP_FileID = dbData.WP_FileID, WP_Rule = dbData, WP_GroupID = subItem.ItemID, CreatedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedBy = requestorId, EditedOn = DatesAndTimes.Now });
                            }
                        }
                        db.WP_RuleGroups.RemoveRange(await db.WP_RuleGroups.Where(a => a.WP_RuleID.Equals(item.ID) && !groupIds.Contains(a.ID)).ToArrayAsync());
                    }

                    // Logs the collected change sets with the open context, before the single save
                    // for the whole batch.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.WPRule, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }

            // Returns the caller's items as given, not rows reread from the database.
            return items;
        }
        public static async Task RecycleWP_Rule(long itemId, int requestorId)
        {
            await RecycleWP_Rules(new long[] { itemId }, requestorId);
        }
        public static async Task RecycleWP_Rules(IEnumerable<long> itemIds, int requestorId)
        {
            // Access is checked before the context opens. IDs with no matching row are skipped
            // without error.
            await DataAccessSecurity.CheckWPRuleAccess(itemIds, requestorId);

            var items = new List<WP_Rule>();

            using (var db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);

                foreach (var item in await db.WP_Rules.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    // The snapshot for the log is taken before RecycledOn is set, so the log sees
                    // the rule as it was.
                    items.Add(new WP_Rule(item));

                    // Recycling only stamps RecycledOn and RecycledBy. The row and its links
                    // remain, and GetWP_Rule_List with notRecycled false returns it.
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // Logged after the context is disposed, without passing a context, so the log write is
            // separate from the save above.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPRule, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
        public static async Task RestoreWP_Rule(long itemId, int requestorId)
        {
            await RestoreWP_Rules(new long[] { itemId }, requestorId);
        }
        public static async Task RestoreWP_Rules(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPRuleAccess(itemIds, requestorId);

            var items = new List<WP_Rule>();

            using (var db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);

                foreach (var item in await db.WP_Rules.Where(p => itemIds.Contains(p.ID)).ToArrayAsync())
                {
                    items.Add(new WP_Rule(item));

                    // Clearing both recycle fields makes the rule match the notRecycled filter
                    // again. Link rows keep whatever recycle state they have.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }

            // Like recycling, the log is written after the save and outside the context.
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPRule, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
        public static async Task DeleteWP_Rule(long itemId, int requestorId)
        {
            await DeleteWP_Rules(new long[] { itemId }, requestorId);
        }
        public static async Task DeleteWP_Rules(IEnumerable<long> itemIds, int requestorId)
        {
            // Deletion is permanent, unlike recycling, and checks access to every listed rule
            // first.
            await DataAccessSecurity.CheckWPRuleAccess(itemIds, requestorId);

            var items = new List<WP_Rule>();

            using (var db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);

                var files = new List<int>();
                var temp = await db.WP_Rules.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (var item in temp)
                {
                    if (!files.Contains(item.WP_FileID))
                    {
                        files.Add(item.WP_FileID);
                    }

                    // Snapshots are taken before removal, since the rows are gone once the save
                    // runs.
                    items.Add(new WP_Rule(item));
                }

                // Each rule's child, parent and group rows are removed with it, so none is left
                // referring to a deleted rule.
                db.WP_RuleChildren.RemoveRange(temp.SelectMany(a => a.WP_RuleChildren));
                db.WP_RuleParents.RemoveRange(temp.SelectMany(a => a.WP_RuleParents));
                db.WP_RuleGroups.RemoveRange(temp.SelectMany(a => a.WP_RuleGroups));
                db.WP_Rules.RemoveRange(temp);

                // Links and rules are deleted in one SaveChangesAsync.
                await db.SaveChangesAsync();
            }

            // Logs the deleted rules from the snapshots taken before removal.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPRule, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
