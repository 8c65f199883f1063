/*
 * Reads and writes a school's organisation units, which form trees of units with member people,
 * using a new TDSContext for each call. Listing and updating load each root unit with six levels
 * of child units and the members at every level. Adding and updating validate names and stamp the
 * school ID over the whole incoming tree. Updating also checks access first, then merges each
 * incoming tree into the stored one, adding and removing members and child units and collecting
 * per-unit change sets for the log. Deleting checks access, removes the matching units and logs
 * them after the save.
 */
using static SelteRia.Business.ImportExport;
using ITfoxtec.Identity.Saml2;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using static SelteRia.Logging.Log;

namespace SelteRia.Business
{
    public class OrganisationUnitData
    {
        public static async Task<int> CountOrganisationUnit(int schoolId, int requestorId)
        {
            using (var db = new DBData.Primary.TDSContext())
            {
                return await db.OrganisationUnits.CountAsync(a => a.SchoolID == schoolId);
            }
        }


        /// <summary>
        /// Returns only root units (ParentID null). Descendants arrive through Children, loaded
        /// down to six levels below the root, each level with its Members; units deeper than that
        /// are not loaded.
        /// </summary>
        public static async Task<IEnumerable<OrganisationUnit>> ListOrganisationUnit(int schoolId, int requestorId)
        {
            using (var db = new DBData.Primary.TDSContext())
            {
                return await db.OrganisationUnits
                    .Include(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Where(a => a.SchoolID == schoolId && a.ParentID == null).ToArrayAsync();
            }
        }

        public static async Task<IEnumerable<OrganisationUnit>> AddOrganisationUnit(IEnumerable<OrganisationUnit> items, int schoolId, int requestorId)
        {
            using (var ctx = new DBData.Primary.TDSContext())
            {
                // An ID above zero marks a stored row. Only the top-level items are checked here,
                // not their Children.
                if (items.Any(a => a.ID > 0))
                    throw new InvalidInputException("Existing records cannot be added, they must be updated");

                if (items.Any(a => a.Name.Length < 3))
                    throw new InvalidInputException("Each organisation unit must have a name with at least 3 characters");

                // Duplicates are judged only within this batch, by exact Name plus ParentID. Two
                // "North" units with ParentID null are rejected, while "North" under parent 5 and
                // "North" with no parent are allowed.
                if (items.GroupBy(a => new { a.Name, a.ParentID }).Any(a => a.Count() > 1))
                    throw new InvalidInputException("Each campus must have a unique name");

                // Stamps the school on every descendant too, since AddRangeAsync inserts the whole
                // reachable graph of children and members.
                foreach (var item in items)
                    PrepareInsertionUnits(item, schoolId);

                await ctx.OrganisationUnits.AddRangeAsync(items);
                await ctx.SaveChangesAsync();
            }

            // Logging runs after the save and receives the same item objects that were just saved.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.OrganisationUnit, "ID", "Name", "Name", "Name", items, requestorId);
            return items;
        }

        /// <summary>
        /// Walks the tree depth-first with no depth limit. A null Children collection ends that
        /// branch.
        /// </summary>
        static void PrepareInsertionUnits(OrganisationUnit parent, int schoolId)
        {
            parent.SchoolID = schoolId;
            if (parent.Children != null)
            {
                foreach (var c in parent.Children)
                    PrepareInsertionUnits(c, schoolId);
            }
        }

        public static async Task<IEnumerable<OrganisationUnit>> UpdateOrganisationUnit(IEnumerable<OrganisationUnit> items, int schoolId, int requestorId)
        {
            // Access is checked on the top-level IDs before any validation or loading.
            await DataAccessSecurity.CheckOrganisationUnitAccess(items.Select(a => a.ID), requestorId);
            var logs = new TypedLogChangeSetCollection<OrganisationUnit>();
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");

                if (items.Any(a => a.Name.Length < 3))
                    throw new InvalidInputException("Each organisation unit must have a name with at least 3 characters");

                if (items.GroupBy(a => new { a.Name, a.ParentID }).Any(a => a.Count() > 1))
                    throw new InvalidInputException("Each campus must have a unique name");

                // New children attached during the merge keep this school ID; RecurseUnits also
                // copies the parent's SchoolID onto them.
                foreach (var item in items)
                    PrepareInsertionUnits(item, schoolId);

                var ids = items.Select(a => a.ID).ToArray();
                // Only stored roots of this school whose IDs were sent are loaded, with the same
                // six-level include depth as ListOrganisationUnit.
                var dbItems = await ctx.OrganisationUnits
                    .Include(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Include(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Children).ThenInclude(a => a.Members)
                    .Where(a => a.SchoolID == schoolId && ids.Contains(a.ID) && a.ParentID == null).ToArrayAsync();

                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // An incoming item that is not a stored root of this school is skipped without
                    // error and makes no change.
                    if (dbItem == null)
                        continue;

                    RecurseUnits(item, dbItem, logs);
                }

                // Change sets are gathered during the merge, so they are logged after it and
                // before SaveChangesAsync writes the merged tree.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.OrganisationUnit, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
            // Returns the incoming objects, not the tracked stored entities.
            return items;
        }

        /// <summary>
        /// Parent is the incoming unit and match is its stored counterpart. The stored side is
        /// edited in place so the tracking context saves the differences, and the method recurses
        /// into children that exist on both sides.
        /// </summary>
        static void RecurseUnits(OrganisationUnit parent, OrganisationUnit match, TypedLogChangeSetCollection<OrganisationUnit> logs)
        {
            // One change set per matched unit (the top-level one too), comparing the stored values
            // with the incoming ones.
            var log = new TypedLogChangeSet<OrganisationUnit>(parent.ID, parent.Name, parent.ID.ToString(), parent);
            log.LoggedChange(match, parent, "Name");
            log.LoggedChange(match, parent, "Type");
            logs.Add(log);

            // Members are matched by PersonID. With stored {1,2} and incoming {2,3}, this loop
            // adds 3, and the next loop removes 1, leaving {2,3}.
            foreach (var person in parent.Members)
            {
                var pFound = match.Members.FirstOrDefault(a => a.PersonID == person.PersonID);
                if (pFound == null)
                    match.Members.Add(person);
            }
            // Copy, since members are removed while iterating; removal compares by PersonID only.
            foreach (var person in match.Members.ToArray())
            {
                var pFound = parent.Members.FirstOrDefault(a => a.PersonID == person.PersonID);
                if (pFound == null)
                    match.Members.Remove(person);
            }

            // A stored child is kept only if the incoming unit lists a child with the same
            // positive ID; every other stored child is removed from the collection.
            foreach (var unit in match.Children.ToArray())
            {
                var found = parent.Children.FirstOrDefault(a => a.ID == unit.ID && unit.ID > 0);
                if (found == null)
                    match.Children.Remove(unit);
            }

            // An incoming child with ID 0, or with an ID this stored unit does not have, is
            // attached as new under this unit. A matching child is merged recursively.
            foreach (var unit in parent.Children)
            {
                var found = match.Children.FirstOrDefault(a => a.ID == unit.ID && unit.ID > 0);
                if (found == null)
                {
                    unit.SchoolID = parent.SchoolID;
                    match.Children.Add(unit);
                }
                else
                {
                    RecurseUnits(unit, found, logs);
                }
            }
        }

        public static async Task DeleteOrganisationUnit(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckOrganisationUnitAccess(itemIds, requestorId);

            IEnumerable<OrganisationUnit> dbItems;
            using (var ctx = new DBData.Primary.TDSContext())
            {
                // IDs that are outside this school or do not exist are ignored, and an empty list
                // removes nothing.
                dbItems = await ctx.OrganisationUnits.Where(a => a.SchoolID == schoolId && itemIds.Contains(a.ID)).ToArrayAsync();
                ctx.OrganisationUnits.RemoveRange(dbItems);
                await ctx.SaveChangesAsync();
            }

            // Logs the entities as they were loaded, after they have been removed.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.OrganisationUnit, "ID", "Name", "Name", "Name", dbItems, requestorId);
        }
    }
}
