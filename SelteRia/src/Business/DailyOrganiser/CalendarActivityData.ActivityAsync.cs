/*
 * Reads calendar activity rows through five GetActivityAsync overloads and turns each row into a
 * CalendarActivity. Each overload awaits DataAccessSecurity.CheckCalendarAccess for the requestor
 * before any query runs. It then opens its own TDSContext on the primary connection, inner-joins
 * activities to calendars on CalendarID, filters, and fully materialises the results before the
 * context is disposed. The overloads differ only in their filter: one calendar, a set of
 * calendars, activities covering a given day, activities inside a date window, or one calendar's
 * activities of a given type.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarActivityData
    {
        /// <summary>
        /// Returns every activity of one calendar; the inner join also drops activities whose
        /// CalendarID has no matching calendar row.
        /// </summary>
        public async Task<IEnumerable<CalendarActivity>> GetActivityAsync(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var calendarActivities = new List<CalendarActivity>();
            using (var _context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var acts = await _context.DO_CalendarActivities
                    .Join(_context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(a => a.q.Id == calendarId)
                    .Select(a => a.p).ToArrayAsync();
                // Rows are wrapped in CalendarActivity only after ToArrayAsync has loaded them, so
                // the constructor runs in memory and not in SQL.
                foreach (var item in acts)
                    calendarActivities.Add(new CalendarActivity(item));
            }
            return calendarActivities.ToArray();
        }
        public async Task<IEnumerable<CalendarActivity>> GetActivityAsync(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            var calendarActivities = new List<CalendarActivity>();
            using (var _context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var acts = await _context.DO_CalendarActivities
                    .Join(_context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(a => calendarIds.Contains(a.p.CalendarID))
                    .Select(a => a.p).ToArrayAsync();
                foreach (var item in acts)
                    calendarActivities.Add(new CalendarActivity(item));
            }
            return calendarActivities.ToArray();
        }
        /// <summary>
        /// Matches activities whose span covers the given day, comparing date parts only; an
        /// activity from the 3rd at 22:00 to the 5th at 01:00 matches a date on the 3rd, 4th or
        /// 5th.
        /// </summary>
        public async Task<IEnumerable<CalendarActivity>> GetActivityAsync(int[] calendarIds, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            var calendarActivities = new List<CalendarActivity>();
            using (var _context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var acts = await _context.DO_CalendarActivities
                    .Join(_context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(a => calendarIds.Contains(a.q.Id))
                    .Where(a => a.p.StartDate.Date <= date.Date && a.p.EndDate.Date >= date.Date)
                    .Select(a => a.p).ToArrayAsync();
                foreach (var item in acts)
                    calendarActivities.Add(new CalendarActivity(item));
            }
            return [.. calendarActivities];
        }
        public async Task<IEnumerable<CalendarActivity>> GetActivityAsync(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            // Returns an empty result without checking access or querying when endDate, including
            // its time of day, is earlier than the local current time.
            if(endDate < DateTime.Now) return [];
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            CalendarActivity[] calendarActivities;
            using (var _context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                calendarActivities = await _context.DO_CalendarActivities
                    .Join(_context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(a => calendarIds.Contains(a.q.Id))
                    .Where(a => a.p.StartDate.Date >= startDate.Date && a.p.EndDate.Date <= endDate.Date)
                    .Select(a => new CalendarActivity(a.p)).ToArrayAsync();
            }
            return calendarActivities;
        }
        public async Task<IEnumerable<CalendarActivity>> GetActivityAsync(int calendarId, int type, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            CalendarActivity[] calendarActivities;
            using (var _context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                calendarActivities = await _context.DO_CalendarActivities
                    .Join(_context.DO_Calendars, p => p.CalendarID, q => q.Id, (p, q) => new { p, q })
                    .Where(a => a.p.CalendarID == calendarId && a.p.Type == type)
                    .Select(a => new CalendarActivity(a.p)).ToArrayAsync();
            }
            return calendarActivities;
        }
    }
}
