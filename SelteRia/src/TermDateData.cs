/*
 * Data access for term date records belonging to one school: counting, listing, adding, updating
 * and deleting them, and relabelling range dates as UTC. Every database method opens its own
 * primary-connection TDSContext and disposes it when the method ends. Add and update first run an
 * access check, then validate the batch: each year must fall in a window around the current year,
 * and (Year, CampusID) must be unique within the batch and against stored rows. Only then do they
 * stamp audit fields, save and log. Update loads the stored rows with their range tree and merges
 * incoming ranges into it through UpdateRanges, which recurses into child ranges.
 */
using System.Collections;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;

namespace SelteRia
{
    /// <summary>
    /// Contains all of the data access methods for counting, adding, updating, listing and deleting term dates
    /// </summary>
    public class TermDateData
    {
        /// <summary>
        /// Counts all of the term dates for a school
        /// </summary>
        public static async Task<int> CountTermDates(int schoolId, int requestorId)
        {
            using TDSContext ctx = new(TDSContext.ConnectionType.Primary, false, true);
            // The school is reached through each term date's Campus navigation, so only term dates
            // whose campus has this SchoolID are counted.
            return await ctx.TermDates.CountAsync(a => a.Campus.SchoolID == schoolId);
        }

        /// <summary>
        /// Retrieves all of the term dates for a school
        /// </summary>
        public static async Task<IEnumerable<TermDates>> ListTermDates(int schoolId, int requestorId)
        {
            using TDSContext ctx = new(TDSContext.ConnectionType.Primary, false, true);

            // Only Ranges and their direct Children are loaded; deeper child levels are not
            // included in this query.
            return await ctx.TermDates
                .Include(a => a.Ranges).ThenInclude(a => a.Children!)
                .Where(a => a.Campus.SchoolID == schoolId)
                .ToArrayAsync();
        }

        /// <summary>
        /// Creates a new termDates in the database
        /// </summary>
        public static async Task<IEnumerable<TermDates>> AddTermDates(IEnumerable<TermDates> items, int schoolId, int requestorId)
        {
            // The campus access check runs before any validation or database read, so a failure
            // here stops the method before any query.
            await DataAccessSecurity.CheckCampusAccess(items.Select(a => a.CampusID), requestorId);

            using TDSContext ctx = new(TDSContext.ConnectionType.Primary, false, true);

            // Any positive ID marks a stored record, so a batch holding even one such item is
            // rejected whole.
            if (items.Any(a => a.ID > 0))
                throw new InvalidInputException("Existing records cannot be added, they must be updated");

            // With current local year N, only years N-7 through N+5 inclusive pass; N-8 or N+6
            // throws.
            if (items.Any(a => a.Year < DateTime.Now.Year - 7 || a.Year > DateTime.Now.Year + 5))
                throw new InvalidInputException("Term dates can only be entered for 5 years into the future and 7 years into the past");

            var years = items.Select(a => (a.Year, a.CampusID)).ToArray();
            // Duplicates are judged on the (Year, CampusID) pair, so two items for one campus in
            // the same year fail, while the same year on two campuses is allowed.
            if (years.GroupBy(a => a).Any(a => a.Count() > 1))
                throw new InvalidInputException("There can be only one term date definition per year");

            int[] campusIds = items.Select(a => a.CampusID).ToArray();
            // Every stored term date for the batch's campuses is loaded into memory and compared
            // pair by pair; a stored row with the same campus and year as any new item rejects the
            // batch.
            if ((await ctx.TermDates.Where(a => campusIds.Contains(a.CampusID)).ToArrayAsync()).Any(a => years.Any(b => b.CampusID == a.CampusID && b.Year == a.Year )))
                throw new InvalidInputException("There can be only one term date definition per year");

            foreach (var item in items)
            {
                //Set defaults
                item.CreatedBy = requestorId;
                // Creation and edit stamps both use the same requestor and UTC time, and the
                // recycle fields are cleared so new rows start active.
                item.CreatedOn = DateTime.UtcNow;
                item.EditedBy = requestorId;
                item.EditedOn = DateTime.UtcNow;
                item.RecycledBy = null;
                item.RecycledOn = null;
            }

            // The items are tracked as new entities and inserted by the save below.
            await ctx.TermDates.AddRangeAsync(items);

            await ctx.SaveChangesAsync();

            // Logging runs after the save so the logged IDs are the ones assigned on insert.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.TermDates, nameof(TermDates.ID), nameof(TermDates.Year), nameof(TermDates.Year), nameof(TermDates.Year), items, requestorId);

            return items;
        }

        /// <summary>
        /// Updates a termDates in the database
        /// </summary>
        public static async Task<IEnumerable<TermDates>> UpdateTermDates(IEnumerable<TermDates> items, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckTermDatesAccess(items.Select(a => a.ID), requestorId);

            TypedLogChangeSetCollection<TermDates> changes = new();

            using TDSContext ctx = new(TDSContext.ConnectionType.Primary, false, true);

            // Only an ID of exactly zero counts as new here.
            if (items.Any(a => a.ID == 0))
                throw new InvalidInputException("New records cannot be updated, they must be added");

            if (items.Any(a => a.Year < DateTime.Now.Year - 7 || a.Year > DateTime.Now.Year + 5))
                throw new InvalidInputException("Term dates can only be entered for 5 years into the future and 7 years into the past");

            var years = items.Select(a => (a.Year, a.CampusID, a.ID)).ToArray();
            // The grouping ignores ID, so two items for one campus and year fail even when they
            // have different IDs.
            if (years.GroupBy(a => (a.Year, a.CampusID)).Any(a => a.Count() > 1))
                throw new InvalidInputException("There can be only one term date definition per year");

            int[] campusIds = items.Select(a => a.CampusID).ToArray();
            // A stored row conflicts only when its ID differs from the incoming item's. An item
            // whose year is unchanged therefore does not clash with its own stored row.
            if ((await ctx.TermDates.Where(a => campusIds.Contains(a.CampusID)).ToArrayAsync()).Any(a => years.Any(b => b.CampusID == a.CampusID && b.Year == a.Year && b.ID != a.ID )))
                throw new InvalidInputException("There can be only one term date definition per year");

            int[] ids = items.Select(a => a.ID).ToArray();

            // Stored rows are limited to this school, so an incoming ID from another school finds
            // no match below and is skipped.
            TermDates[] dbItems = await ctx.TermDates
                .Include(a => a.Ranges).ThenInclude(a => a.Children!)
                .Where(a => a.Campus.SchoolID == schoolId && ids.Contains(a.ID))
                .ToArrayAsync();

            foreach (TermDates item in items)
            {
                TermDates? dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                if (dbItem == null)
                    continue;

                // Only Year is compared for the change log. Range edits change the stored rows but
                // add no entry of their own here.
                TypedLogChangeSet<TermDates> logChanges = new(item.ID, item.Year.ToString(), item.ID.ToString(), parent: item);
                //Log all changes
                logChanges.LoggedChange(dbItem, item, nameof(TermDates.Year));

                //Set defaults
                item.EditedBy = requestorId;
                item.EditedOn = DateTime.UtcNow;
                item.RecycledBy = null;
                item.RecycledOn = null;

                //Recursively update the ranges
                foreach (TermDateRange range in item.Ranges)
                {
                    // An incoming range with ID 0, or one with no matching stored ID, is attached
                    // as a new child of the stored term date.
                    TermDateRange? dbRange = dbItem.Ranges.FirstOrDefault(a => a.ID == range.ID && a.ID != 0);
                    if (dbRange != null) UpdateRanges(range, dbRange);
                    else dbItem.Ranges.Add(range);
                }

                //delete orphaned ranges
                TermDateRange[] deletes = dbItem.Ranges.ToArray();
                // The loop runs over a copy because ranges are removed from dbItem.Ranges while it
                // iterates. Ranges added just above have matching IDs in item.Ranges and are kept.
                for (int i = 0; i < deletes.Length; i++)
                {
                    TermDateRange range = deletes[i];
                    //delete if not in updated
                    if (!item.Ranges.Any(a => a.ID == range.ID))
                        dbItem.Ranges.Remove(range);
                }

                //Add to the logged changes
                changes.Add(logChanges);
            }

            //Log changes (changes may not be made - may be only sub-updates)
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TermDates, changes, requestorId, ctx);

            // The change set is logged with the same context before this save, which persists the
            // range merge held on the tracked stored rows.
            await ctx.SaveChangesAsync();

            return items;
        }

        /// <summary>
        /// Fixes up a term dates client geographies
        /// </summary>
        public static void SetTermGeography(IEnumerable<TermDates> terms)
        {
            foreach (TermDates term in terms)
            {
                SetRangeGeography(term.Ranges);
            }
        }

        /// <summary>
        /// Recurses through Children until a null list. SpecifyKind only relabels each value as
        /// UTC; the clock time itself is not shifted.
        /// </summary>
        public static void SetRangeGeography(IEnumerable<TermDateRange> ranges)
        {
            foreach (TermDateRange child in ranges)
            {
                child.StartDate = DateTime.SpecifyKind(child.StartDate, DateTimeKind.Utc);
                child.EndDate = DateTime.SpecifyKind(child.EndDate, DateTimeKind.Utc);

                if (child.Children != null)
                    SetRangeGeography(child.Children);
            }
        }

        /// <summary>
        /// Updates an existing range
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void UpdateRanges(TermDateRange source, TermDateRange target)
        {
            // Only the two dates are copied onto the stored range; other fields of the incoming
            // range are ignored.
            target.StartDate = source.StartDate;
            target.EndDate = source.EndDate;

            // If either side has a null Children list, no child merging or removal happens at this
            // level.
            if (source.Children != null && target.Children != null)
            {
                foreach (TermDateRange range in source.Children)
                {
                    TermDateRange? dbRange = target.Children.FirstOrDefault(a => a.ID == range.ID && a.ID != 0);
                    if (dbRange != null)
                        UpdateRanges(range, dbRange);
                    else
                        target.Children.Add(range);
                }

                //delete orphaned ranges
                TermDateRange[] deletes = target.Children.ToArray();
                // A snapshot is iterated for the same reason as in UpdateTermDates: removing from
                // target.Children while enumerating it directly would fail.
                for (int i = 0; i < deletes.Length; i++)
                {
                    TermDateRange range = deletes[i];
                    //delete if not in updated
                    if (!source.Children.Any(a => a.ID == range.ID))
                        target.Children.Remove(range);
                }
            }
        }

        /// <summary>
        /// Deletes one or more records from the database
        /// </summary>
        public static async Task DeleteTermDates(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            //Ensure that these are not read only records or otherwise pre-setup for this district
            await DataAccessSecurity.CheckTermDatesAccess(itemIds, requestorId);

            // Declared outside the using block so the loaded rows can still be logged after the
            // context is disposed.
            IEnumerable<TermDates> dbItems;
            using (TDSContext ctx = new(TDSContext.ConnectionType.Primary, false, true))
            {
                // Ranges are loaded six child levels deep so that the removal sees those
                // descendants as tracked entities; levels below that are not loaded.
                dbItems = await ctx.TermDates
                    .Include(a => a.Ranges).ThenInclude(a => a.Children!).ThenInclude(a => a.Children!).ThenInclude(a => a.Children!).ThenInclude(a => a.Children!).ThenInclude(a => a.Children!)
                    .Where(a => a.Campus.SchoolID == schoolId && itemIds.Contains(a.ID))
                    .ToArrayAsync();

                //Remove from the DB
                ctx.TermDates.RemoveRange(dbItems);
                await ctx.SaveChangesAsync();
            }

            // The deleted rows are logged from the objects still held in memory, after the save
            // has already removed them.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TermDates, nameof(TermDates.ID), nameof(TermDates.Year), nameof(TermDates.Year), nameof(TermDates.Year), dbItems, requestorId);

        }
    }
}
