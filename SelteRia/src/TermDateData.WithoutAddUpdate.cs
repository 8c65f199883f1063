/*
 * Reads, normalizes, merges and deletes term date records, always scoped to a school through each
 * record's campus. Each database method opens its own primary context inside a using block, so
 * entities it returns are no longer tracked once it ends. ListTermDates loads ranges for
 * SetTermGeography and SetRangeGeography to mark as UTC, UpdateRanges merges an incoming range
 * tree into a loaded one, and DeleteTermDates checks access, removes records and then logs them.
 */
namespace SelteRia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.EntityFrameworkCore;
    using SelteRia;
    using SelteRia.Business;
    using SelteRia.DBData.Primary;
    using SelteRia.DBData.Primary.Model;
    using SelteRia.Logging;
    using SelteRia.SortingAndFiltering;

    /// <summary>
    /// Term Dates Data Class
    /// </summary>
    public class TermDateData
    {
        /// <summary>
        /// Count the number of term dates
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<int> CountTermDates(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // The school filter goes through the Campus navigation, so a term date with no
                // campus is never counted.
                return await ctx.TermDates.CountAsync(a => a.Campus.SchoolID == schoolId);
            }
        }
        /// <summary>
        /// List the term dates
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TermDates>> ListTermDates(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Only ranges and their direct children are requested here, so deeper levels
                // reaching SetRangeGeography may have null Children, which it skips.
                return (await ctx.TermDates.Include(a => a.Ranges).ThenInclude(a=>a.Children).Where(a => a.Campus.SchoolID == schoolId).ToArrayAsync());
            }
        }
        /// <summary>
        ///     Set the time zone for TermDates dates
        /// </summary>
        /// <param name="terms">
        ///     TermDates to set
        /// </param>
        public static void SetTermGeography(IEnumerable<TermDates> terms)
        {
            foreach (TermDates term in terms)
                SetRangeGeography(term.Ranges);
        }

        /// <summary>
        ///     Set the time zone for ranges
        /// </summary>
        /// <param name="ranges">
        ///     Term ranges
        /// </param>
        public static void SetRangeGeography(IEnumerable<TermDateRange> ranges)
        {
            foreach (TermDateRange term in ranges)
            {
                // SpecifyKind changes only the Kind flag, not the ticks: 09:00 with Unspecified
                // kind becomes 09:00 UTC, with no time zone conversion.
                term.StartDate = DateTime.SpecifyKind(term.StartDate, DateTimeKind.Utc);
                term.EndDate = DateTime.SpecifyKind(term.EndDate, DateTimeKind.Utc);
                // Recursion walks the whole child tree and stops at any null child collection.
                if (term.Children != null)
                    SetRangeGeography(term.Children);
            }
        }
        /// <summary>
        /// Recursive Update Function for Term Ranges
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static void UpdateRanges(TermDateRange source, TermDateRange target)
        {
            target.StartDate = source.StartDate;   
            target.EndDate = source.EndDate;   
            // If either side has null children, only the dates are copied and the target's
            // children stay untouched.
            if (source.Children != null && target.Children != null)
            {
                foreach (var range in source.Children)
                {
                    // An ID of 0 never matches, so a new range (ID 0) is added as-is; a nonzero ID
                    // with no match in the target is also added.
                    TermDateRange? dbRange = target.Children.FirstOrDefault(a => a.ID == range.ID && a.ID != 0);
                    if (dbRange != null)
                        UpdateRanges(range, dbRange);
                    else
                        target.Children.Add(range);
                }
                // ToArray takes a snapshot so removing items does not change the collection being
                // enumerated; target children whose ID is absent from the source are dropped.
                foreach (var range in target.Children.ToArray())
                    if (!source.Children.Any(a => a.ID == range.ID))
                        target.Children.Remove(range);
            }
        }
        /// <summary>
        /// Delete term Dates
        /// </summary>
        /// <param name="itemIds"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task DeleteTermDates(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            // Access is checked before anything is loaded, so the delete only proceeds once this
            // call completes.
            await DataAccessSecurity.CheckTermDatesAccess(itemIds, requestorId);
            IEnumerable<TermDates> dbItems;
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // Five levels of children are included so the whole range tree is loaded and
                // tracked when the parent is removed; the school filter also skips IDs that belong
                // to another school.
                dbItems = await ctx.TermDates.Include(a=>a.Ranges).ThenInclude(a=>a.Children).ThenInclude(a=>a.Children).ThenInclude(a=>a.Children).ThenInclude(a=>a.Children).ThenInclude(a=>a.Children).Where(a => a.Campus.SchoolID == schoolId  && itemIds.Contains(a.ID)).ToArrayAsync();
                ctx.TermDates.RemoveRange(dbItems);
                await ctx.SaveChangesAsync();
            }
            // Logging runs after the context is disposed, using only the deleted entities already
            // in memory, with Year passed for all three name fields.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TermDates, nameof(TermDates.ID), nameof(TermDates.Year), nameof(TermDates.Year), nameof(TermDates.Year), dbItems, requestorId);
        }
    }
}
