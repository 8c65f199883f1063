using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// This is for when someone clicks on a day in the timetable/calendar.
    /// </summary>
    public class TimetableDayData
    {
        /// <summary>
        /// Gets one specific archive day, bypassing the potential for archives to have multiple days with the same date
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        /// <exception cref="CodeException"></exception>
        public static async Task<ArchiveDay> GetTimetableArchiveDay_FromDate(int calendarId, DateTime date, int requestorId)
        {
            var dates = await GetDatesAndTimetableArchiveDays_FromCalendar(calendarId, requestorId);
            // The indexer throws KeyNotFoundException when the date has no calendar day or no
            // matching archive day; the lookup also needs the time part of the date to match the
            // stored Date exactly.
            return dates[date];
        }

        /// <summary>
        /// Gets a dictionary of one archive day, per calendar date (as archives can have multiple days with the same date)
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="requestorId"></param>
        /// <param name="updateCalendarDays"></param>
        /// <returns></returns>
        /// <exception cref="CodeException"></exception>
        public static async Task<Dictionary<DateTime, ArchiveDay>> GetDatesAndTimetableArchiveDays_FromCalendar(int calendarId, int requestorId, bool updateCalendarDays = true)
        {
            // The access check runs before any query, so a refused requester never opens a
            // connection.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
                
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // The updateCalendarDays parameter is not read anywhere in this method.
            var joinedDays = await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId)
                .Join(db.Archive_Day,
                cday => cday.Archive_TDID,
                aday => aday.Archive_TDID,
                (cdays, adays) => new { cdays, adays })
                .Where(a => a.cdays.DayOrderNo == a.adays.Order)
                .ToArrayAsync();

            // Joining on Archive_TDID and matching the day order number pairs each calendar date
            // with the archive day of that order; First keeps one should a date's group still
            // hold several archive days.
            var dayMappings = joinedDays
                .GroupBy(a => a.cdays.Date, a => a.adays)
                .Select(g => new
                {
                    Date = g.Key.Date,
                    Day = g.ToList().First()
                });

            // Dates are already unique after grouping, so ToDictionary cannot throw on a duplicate
            // key; each ArchiveDay is copied into a new object so the result holds no entities
            // from the disposed context.
            return dayMappings.ToDictionary(a => a.Date, b => new ArchiveDay()
            {
                Code = b.Day.Code,
                Order = b.Day.Order,
                Name = b.Day.Name,
                Archive_TDID = b.Day.Archive_TDID,
                ID = b.Day.ID,

            });

        }



		public static async Task<IEnumerable<CalendarDay>> GetCalendarDays(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // Returns every calendar day, with no ordering; an unknown calendar gives an empty
            // array.
            return await db.DO_CalendarDays.Where(a =>
                    a.CalendarID == calendarId
                )
                .Select(a => new CalendarDay
                {
                    CalendarID = a.CalendarID,
                    ArchiveID = a.Archive_TDID,
                    Date = a.Date,
                    CycleStart = a.CycleStart,
                    CycleEnd = a.CycleEnd,
                    DayOrderNo = a.DayOrderNo,
                    DayCode = a.DayCode,
                }).ToArrayAsync();
                
        }


    }
}
