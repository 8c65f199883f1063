/*
 * Returns one page of archived timetable rows for a calendar as they stood on a snapshot date.
 * Each method first awaits the calendar access check and then opens a primary TDSContext. It joins
 * Archive_Timetables to the archives that GetValidArchives yields for that date, orders the rows
 * by ID, pages them and wraps each row in a TDS_TimetablesArchive. The three methods differ only
 * in how they choose the day: GetDayCode derives it from the date, the caller passes it in, or no
 * day filter is applied.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Page numbers start at zero, because the rows skipped are page * pageSize. For example,
        /// page 2 with pageSize 20 skips 40 rows and returns rows 41 to 60 in ID order. A pageSize
        /// of 0 yields an empty list.
        /// </summary>
        public static async Task<IEnumerable<TDS_TimetablesArchive>> GetArchivedTimetables(
            int calendarId, 
            DateTime date, 
            int page, 
            int pageSize, 
            int userId)
        {
            // Check user access
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var timetables = new List<TDS_TimetablesArchive>();
            // The day code comes from the same calendar and date as the archive lookup, so the day
            // filter matches the snapshot date's own day.
            var dayCode = await GetDayCode(calendarId, date, userId);
            
            // The context is disposed at the end of this block, so every row must be read from the
            // database before the method returns.
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Get valid archives for the snapshot date
                var validArchives = GetValidArchives(calendarId, date, context, false);
                
                // Join timetables with valid archives and filter by day
                var query = from timetable in context.Archive_Timetables
                           join archive in validArchives on timetable.Archive_TDID equals archive.ID
                           where timetable.Period.Day.Code == dayCode
                           orderby timetable.ID
                           select new { timetable, archive };
                
                // Apply paging and get timetables
                var pagedResults = query
                    .Select(x => x.timetable)
                    .Skip(page * pageSize)
                    .Take(pageSize);
                
                // pagedResults is still a deferred query, and enumerating it here runs that query
                // against the open context. Moving this loop out of the using block would make it
                // read from a disposed context.
                foreach (var timetable in pagedResults)
                {
                    timetables.Add(new TDS_TimetablesArchive(timetable));
                }
            }
            
            return timetables;
        }

        /// <summary>
        /// Works like GetArchivedTimetables, except that the caller supplies dayCode directly.
        /// Nothing here checks that this code belongs to the day of the given date.
        /// </summary>
        public static async Task<IEnumerable<TDS_TimetablesArchive>> GetArchivedTimetablesPageable(
            int calendarId, 
            DateTime date, 
            int page, 
            int pageSize, 
            string dayCode, 
            int userId)
        {
            // Check user access
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var timetables = new List<TDS_TimetablesArchive>();
            
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Get valid archives for the snapshot date
                var validArchives = GetValidArchives(calendarId, date, context, false);
                
                // Join timetables with valid archives and filter by day
                var query = from timetable in context.Archive_Timetables
                           join archive in validArchives on timetable.Archive_TDID equals archive.ID
                           where timetable.Period.Day.Code == dayCode
                           orderby timetable.ID
                           select new { timetable, archive };
                
                // Apply paging and get timetables
                var pagedResults = query
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .Select(x => x.timetable)
                    .ToList();
                
                // ToList has already run the query. Applying Skip and Take before Select returns
                // the same rows as projecting first, because the projection changes neither the
                // order nor the count.
                foreach (var timetable in pagedResults)
                {
                    timetables.Add(new TDS_TimetablesArchive(timetable));
                }
            }
            
            return timetables;
        }

        /// <summary>
        /// This variant has no day filter, so a page can hold rows from any day that belongs to the
        /// valid archives.
        /// </summary>
        public static async Task<IEnumerable<TDS_TimetablesArchive>> GetArchivedTimetablesPageableAllDays(
            int calendarId, 
            DateTime date, 
            int page, 
            int pageSize, 
            int userId)
        {
            // Check user access
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var timetables = new List<TDS_TimetablesArchive>();
            
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Get valid archives for the snapshot date
                var validArchives = GetValidArchives(calendarId, date, context, false);
                
                // Join timetables with valid archives (no day filtering)
                var query = from timetable in context.Archive_Timetables
                           join archive in validArchives on timetable.Archive_TDID equals archive.ID
                           orderby timetable.ID
                           select new { timetable, archive };
                
                // Apply paging and get timetables
                var pagedResults = query
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .Select(x => x.timetable)
                    .ToList();
                
                foreach (var timetable in pagedResults)
                {
                    timetables.Add(new TDS_TimetablesArchive(timetable));
                }
            }
            
            // When the page falls past the last matching row, the method returns an empty list
            // rather than null.
            return timetables;
        }
    }
}
