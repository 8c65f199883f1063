/*
 * Maps each date of a calendar to the archived timetable day that falls on it, and lists the
 * calendar's stored day rows. Both public queries check the requestor's calendar access before
 * reading anything. The date map can first regenerate the calendar's day rows and then joins them
 * to archived days. The single-date lookup is built on that map.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business.DailyOrganiser
{
    public class TimetableDayData
    {
        public static async Task<ArchiveDay> GetTimetableArchiveDay_FromDate(int calendarId, DateTime date, int requestorId)
        {
            var dictionary = await GetDatesAndTimetableArchiveDays_FromCalendar(calendarId, requestorId);

            // The whole calendar map is built on every call, with regeneration on by default, and
            // the indexer throws KeyNotFoundException when the date has no matched archive day.
            return dictionary[date];
        }

        public static async Task<Dictionary<DateTime, ArchiveDay>> GetDatesAndTimetableArchiveDays_FromCalendar(int calendarId, int requestorId, bool updateCalendarDays = true)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            var dictionary = new Dictionary<DateTime, ArchiveDay>();

            // Regeneration runs before the query so that the join below reads the rows just
            // produced.
            if (updateCalendarDays)
                await CalendarDaysData.SetDOCalendarDays(calendarId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The join key is the pair of archive timetable ID and day order, with the
                // calendar row's DayOrderNo matched to the archive day's Order.
                var calendarDayIntersects = await db.DO_CalendarDays.Join(db.Archive_Days, a => new { a.Archive_TDID, a.DayOrderNo }, b => new { b.Archive_TDID, DayOrderNo = b.Order }, (a, b) => new { a, b }).Where(a => a.a.CalendarID == calendarId).OrderBy(a => a.a.Date).ToArrayAsync();

                // Grouping by date keeps one archive day per date, taking the first match, so
                // ToDictionary gets no duplicate keys. Keys are stored as the date part only.
                dictionary = calendarDayIntersects.GroupBy(a => a.a.Date, a => a.b).Select(g => new { Date = g.Key.Date, Day = g.ToList().First() }).ToDictionary(a => a.Date, b => new ArchiveDay
                {
                    Code = b.Day.Code,
                    Order = b.Day.Order,
                    Name = b.Day.Name,
                    Archive_TDID = b.Day.Archive_TDID,
                    ID = b.Day.ID
                });
            }

            return dictionary;
        }

        public static async Task<IEnumerable<CalendarDay>> GetCalendarDays(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Unlike the date map, this query never regenerates rows and returns them as
                // currently stored.
                return await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId).Select(a => new CalendarDay
                {
                    CalendarID = a.CalendarID,
                    ArchiveID = a.Archive_TDID,
                    Date = a.Date,
                    CycleStart = a.CycleStart,
                    CycleEnd = a.CycleEnd,
                    DayOrderNo = a.DayOrderNo,
                    DayCode = a.DayCode
                }).ToArrayAsync();
            }
        }
    }
}
