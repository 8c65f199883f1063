/*
 * Reads, creates, updates and deletes the roll class groups of a timetable file, each with its
 * period allocations and unavailable periods, wrapping database rows in the TT_RollClassGroup
 * model. Each public method checks access through DataAccessSecurity before touching data and
 * opens its own TDSContext, disposed before returning. Single-item add, update and delete forward
 * to their batch versions. Add and update stage all changes, write the log through the same
 * context, save once, then call RefreshIds on the returned models. Updates also rebuild course
 * instances of courses linked to the group when allocations change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using TT_RollClassGroup = SelteRia.Model.Timetabling.TT_RollClassGroup;

namespace SelteRia.Business.Timetabling
{
    public class RollClassGroupData
    {
        /// <summary>
        /// Checks file-level access, then counts the file's group rows in the database without
        /// loading any of them.
        /// </summary>
        public static async Task<int> GetTT_RollClassGroupCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            var result = 0;

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                result = await db.TT_RollClassGroups.Where(p => p.TT_FileID == fileId).CountAsync();
            }

            return result;
        }


        /// <summary>
        /// Loads every group of the file with both child collections included, using a no-tracking
        /// context since rows are only read; the array is empty when the file has no groups.
        /// </summary>
        public static async Task<IEnumerable<TT_RollClassGroup>> GetTT_RollClassGroup_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            var result = new List<TT_RollClassGroup>();

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, noTracking: true))
            {
                foreach (var item in await
                    db.TT_RollClassGroups.Include(a => a.TT_RollClassGroupAllocations)
                     .Include(a => a.TT_RollClassGroupUnavailables)
                     .Where(a => a.TT_FileID == fileId).ToArrayAsync())
                {
                    result.Add(new TT_RollClassGroup(item, item.TT_RollClassGroupAllocations, item.TT_RollClassGroupUnavailables));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Access is checked per group rather than per file; returns null when no row has the given
        /// ID.
        /// </summary>
        public static async Task<TT_RollClassGroup> GetTT_RollClassGroup(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTRollClassGroupAccess(itemId, requestorId);

            TT_RollClassGroup result = null;

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                var item = await db.TT_RollClassGroups
                    .Include(a => a.TT_RollClassGroupAllocations)
                    .Include(a => a.TT_RollClassGroupUnavailables)
                    .Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                if (item != null)
                {
                    result = new TT_RollClassGroup(item, item.TT_RollClassGroupAllocations, item.TT_RollClassGroupUnavailables);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an unsaved model around an empty database row and empty child arrays; nothing is
        /// read or written.
        /// </summary>
        public static TT_RollClassGroup GetNewTT_RollClassGroup(string code, int requestorId)
        {
            return new TT_RollClassGroup(new DBData.Primary.Model.TT_RollClassGroup(), new TT_RollClassGroupAllocation[0], new TT_RollClassGroupUnavailable[0]);
        }

        /// <summary>
        /// Wraps the item in a one-element array for the batch add and returns its first result, or
        /// null if the batch returned nothing.
        /// </summary>
        public static async Task<TT_RollClassGroup> AddTT_RollClassGroup(TT_RollClassGroup item, int fileId, int schoolId, int requestorId)
        {
            return (await AddTT_RollClassGroups(new[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_RollClassGroup>> AddTT_RollClassGroups(IEnumerable<TT_RollClassGroup> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<TT_RollClassGroup>();

            // An empty sequence skips the access check and the database entirely and returns an
            // empty list.
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    // Raises the command timeout to 600 seconds so large batches are not cut off.
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in items)
                    {
                        // Throwing here aborts the whole batch before SaveChangesAsync, so rows
                        // already added to the context are never written.
                        if (item.ID > 0) throw new Exception("An existing roll class group cannot be added, it must be updated");

                        // The item's file ID is overwritten with the target file regardless of
                        // what it held before.
                        item.FileID = fileId;

                        // Created and edited stamps both get the current time and the requestor;
                        // EF Core's Add also tracks any entities reachable from the row.
                        var data = item.Data;
                        data.CreatedOn = DateTime.Now;
                        data.CreatedBy = requestorId;
                        data.EditedOn = DateTime.Now;
                        data.EditedBy = requestorId;

                        db.TT_RollClassGroups.Add(data);
                        result.Add(new TT_RollClassGroup(data, data.TT_RollClassGroupAllocations, data.TT_RollClassGroupUnavailables));
                    }

                    // The log is written through the same context before the save, so log entries
                    // and new rows are committed by one SaveChangesAsync.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTRollClassGroup, null, null, "ID", null, "{ID}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();

                    // RefreshIds is called only after the save, once the database has assigned
                    // keys to the inserted rows.
                    foreach (var item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }
        public static async Task<TT_RollClassGroup> UpdateTT_RollClassGroup(TT_RollClassGroup item, int requestorId)
        {
            return (await UpdateTT_RollClassGroups(new[] { item }, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_RollClassGroup>> UpdateTT_RollClassGroups(IEnumerable<TT_RollClassGroup> items, int requestorId)
        {
            var result = new List<TT_RollClassGroup>();

            if (items.Any())
            {
                // Access is checked for all incoming IDs at once, before any row is loaded.
                await DataAccessSecurity.CheckTTRollClassGroupAccess(items.Select((p) => p.ID).ToArray(), requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    db.Database.SetCommandTimeout(600);

                    var typedChangeSets = new TypedLogChangeSetCollection<TT_RollClassGroup>();

                    foreach (var item in items)
                    {
                        // Each group is loaded tracked with both child collections, so edits made
                        // to dItem are written by the final SaveChangesAsync.
                        var dItem = await db.TT_RollClassGroups
                            .Include(a => a.TT_RollClassGroupAllocations)
                            .Include(a => a.TT_RollClassGroupUnavailables)
                            .Where(p => p.ID == item.ID).FirstOrDefaultAsync();

                        // An ID of 0 marks a new group; throwing aborts the whole batch with
                        // nothing saved.
                        if (item.ID == 0) throw new Exception("A new roll class group cannot be updated, it must be inserted");
                        // One change set per group; each LoggedChange call is given the stored
                        // row, the inbound model and one of the seven property names.
                        var change = new TypedLogChangeSet<TT_RollClassGroup>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                        typedChangeSets.Add(change);

                        change.LoggedChange(dItem, item, nameof(TT_RollClassGroup.ColourCode));
                        change.LoggedChange(dItem, item, nameof(TT_RollClassGroup.Periods));
                        change.LoggedChange(dItem, item, nameof(TT_RollClassGroup.Doubles));
                        change.LoggedChange(dItem, item, nameof(TT_RollClassGroup.Triples));
                        change.LoggedChange(dItem, item, nameof(TT_RollClassGroup.Quadruples));
                        change.LoggedChange(dItem, item, nameof(TT_RollClassGroup.Load));
                        change.LoggedChange(dItem, item, nameof(TT_RollClassGroup.Block));

                        // Unavailables are reconciled in three steps: stored rows whose period
                        // appears inbound take the inbound reason, inbound entries with LinkID 0
                        // become new rows with reason "Unavailable", and stored rows whose ID is
                        // not among inbound LinkIDs are deleted. Example: stored rows 5 (period 1)
                        // and 6 (period 2), inbound {LinkID 5, period 1} and {LinkID 0, period 3}:
                        // row 5 takes the inbound reason, a period-3 row is added, row 6 is
                        // removed.
                        var unavailableLinkIds = item.Unavailables.Select((a) => a.LinkID).ToArray();

                        // The snapshot is taken before additions, so the join and the removal pass
                        // scan only rows that were already stored.
                        var existingUnavailables = dItem.TT_RollClassGroupUnavailables.ToArray();
                        foreach (var a in existingUnavailables.Join(item.Unavailables, (a) => a.TT_PeriodID, (b) => b.PeriodID, (a, b) => new { Exitsing = a, Inbound = b }))
                        {
                            a.Exitsing.Reason = a.Inbound.Reason;
                        }
                        foreach (var a in item.Unavailables.Where((a) => a.LinkID == 0))
                        {
                            var add = new TT_RollClassGroupUnavailable()
                            {
                                TT_FileID = item.FileID,
                                TT_PeriodID = a.PeriodID,
                                TT_RollClassGroup = dItem,
                                Reason = "Unavailable",
                            };
                            // The row goes into both the DbSet and the navigation collection, so
                            // it is inserted and also appears in the returned model.
                            db.TT_RollClassGroupUnavailables.Add(add);
                            dItem.TT_RollClassGroupUnavailables.Add(add);
                        }
                        var removalUnavailables = existingUnavailables.Where((a) => a.TT_RollClassGroupID == item.ID && !unavailableLinkIds.Contains(a.ID));
                        // The lazy query enumerates the snapshot array, not the navigation
                        // collection, so removing from the collection inside this loop does not
                        // disturb enumeration.
                        foreach (var a in removalUnavailables)
                        {
                            db.TT_RollClassGroupUnavailables.Remove(a);
                            dItem.TT_RollClassGroupUnavailables.Remove(a);
                        }

                        // Set when allocations are added or removed; it gates the course-instance
                        // rebuild below.
                        var addedAllocations = false;

                        // Allocations are matched by period, not by link ID: inbound periods not
                        // yet stored get new rows with fresh Guid keys and stamps, and stored rows
                        // whose period is absent inbound are dropped from the navigation
                        // collection.
                        var allocationPeriodIds = item.Allocations.Select((a) => a.PeriodID).ToArray();
                        var existingAllocationIds = dItem.TT_RollClassGroupAllocations.Select((a) => a.TT_PeriodID).ToArray();
                        foreach (var a in item.Allocations.Where((a) => !existingAllocationIds.Contains(a.PeriodID)))
                        {
                            var add = new TT_RollClassGroupAllocation
                            {
                                Key = Guid.NewGuid(),
                                TT_FileID = item.FileID,
                                TT_PeriodID = a.PeriodID,
                                TT_RollClassGroup = dItem,
                                Blocking = a.Blocking,
                                Manual = a.Manual,
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = requestorId,
                                EditedOn = DatesAndTimes.Now,
                                EditedBy = requestorId
                            };
                            db.TT_RollClassGroupAllocations.Add(add);
                            dItem.TT_RollClassGroupAllocations.Add(add);
                            addedAllocations = true;
                        }
                        // ToArray materialises the removal list first, since removing from a
                        // collection while enumerating it would throw.
                        var removalAllocations = dItem.TT_RollClassGroupAllocations.Where((a) => a.TT_RollClassGroupID == item.ID && !allocationPeriodIds.Contains(a.TT_PeriodID)).ToArray();
                        foreach (var a in removalAllocations)
                        {
                            dItem.TT_RollClassGroupAllocations.Remove(a);
                        }
                        addedAllocations = addedAllocations || removalAllocations.Any();

                        // remove any over allocated
                        foreach (var c in dItem.TT_RollClassGroupAllocations.GroupBy((a) => a.TT_PeriodID).Where((b) => b.Count() > 1).Select((b) => b.ToArray()))
                        {
                            // The first row of each duplicated period is kept and the rest removed
                            // from both set and collection; three rows for one period leave one.
                            var removals = c.Skip(1);
                            foreach (var a in removals)
                            {
                                db.TT_RollClassGroupAllocations.Remove(a);
                                dItem.TT_RollClassGroupAllocations.Remove(a);
                            }
                        }

                        if (addedAllocations) // than load any existing course instances and restore them
                        {
                            // Each course tied to this group has its instances made to mirror the
                            // inbound allocation periods: an instance is added for every
                            // allocation period the course lacks. Example: allocations on periods
                            // 1 and 2 and a course with instances on 2 and 3 give one new instance
                            // on period 1.
                            var existingCourseInstances = await db.TT_Courses.Where(a => a.TT_RollClassGroupID == dItem.ID).Select(a => new { Course = a, Instances = a.TT_CourseInstances }).ToArrayAsync();
                            db.TT_CourseInstances.AddRange(item.Allocations.SelectMany(
                                a => existingCourseInstances,
                                (a, b) => new { a, b })
                                .Where(a => !a.b.Instances.Select(c => c.TT_PeriodID).Contains(a.a.PeriodID))
                                .Select(a => new TT_CourseInstance()
                                {
                                    Key = Guid.NewGuid(),
                                    TT_FileID = item.FileID,
                                    TT_CourseID = a.b.Course.ID,
                                    TT_PeriodID = a.a.PeriodID,
                                    CreatedOn = DatesAndTimes.Now,
                                    CreatedBy = requestorId,
                                    EditedOn = DatesAndTimes.Now,
                                    EditedBy = requestorId
                                })
                                );

                            // GroupJoin with DefaultIfEmpty acts as a left join; instances with no
                            // matching allocation period (c is null) are removed, so in the
                            // example above the period-3 instance goes.
                            db.TT_CourseInstances.RemoveRange(
                                existingCourseInstances
                                    .SelectMany(a => a.Instances, (a, b) => new { a, b })
                                    .GroupJoin(item.Allocations, a => a.b.TT_PeriodID, c => c.PeriodID, (a, c2) => new { a, c2 })
                                    .SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => new { a, c })
                                    .Where(a => a.c == null)
                                    .Select(a => a.a.a.b)
                            );
                        }

                        // The returned model wraps the tracked row and its reconciled collections,
                        // so RefreshIds after the save works on those same entities.
                        result.Add(new TT_RollClassGroup(dItem, dItem.TT_RollClassGroupAllocations, dItem.TT_RollClassGroupUnavailables));
                    }

                    // Change sets are logged through the same context before the save so the log
                    // and the edits commit together.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTRollClassGroup, null, null, typedChangeSets, requestorId, db);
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
        /// Forwards a single ID to the batch delete.
        /// </summary>
        public static async Task DeleteTT_RollClassGroup(long itemId, int requestorId)
        {
            await DeleteTT_RollClassGroups(new[] { itemId }, requestorId);
        }

        public static async Task DeleteTT_RollClassGroups(IEnumerable<long> itemIds, int requestorId)
        {
            // Unlike add and update, access is checked even when the sequence is empty.
            await DataAccessSecurity.CheckTTRollClassGroupAccess(itemIds, requestorId);

            var items = new List<TT_RollClassGroup>();

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);

                // IDs with no stored row are ignored; models get empty child arrays and carry only
                // the group row for logging.
                var temp = await db.TT_RollClassGroups.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                foreach (var item in temp)
                {
                    items.Add(new TT_RollClassGroup(item, new TT_RollClassGroupAllocation[0], new TT_RollClassGroupUnavailable[0]));
                }

                db.TT_RollClassGroups.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // Logging runs after the context is disposed and the save has completed, so a failure
            // here leaves the deletion committed.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTRollClassGroup, null, null, "ID", "{ID}", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
