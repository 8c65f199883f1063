using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Timeframes Count.
        /// </summary>
        /// <param name="tdArchiveId">ID of TDArchive.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>Returns item count</returns>
        public static async Task<int> Timeframes_Count(int tdArchiveId, int userId)
        {
            // The access check is awaited before the context is opened, so no query runs for a
            // failed check.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = db.Archive_Timeframes
                    .Where(p =>
                    p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.Id).Count();
            }
            return result;
        }

        /// <summary>
        /// Single Timeframe
        /// </summary>
        /// <param name="itemId">ID of Timeframe.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>Returns new item or null if item does not exist</returns>
        public static async Task<TimeframeArchive> Timeframe_Single(int itemId, int userId)
        {
            TimeframeArchive result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The archive ID is read from the timeframe itself before the access check. An
                // unknown itemId gives archive ID 0 to the check.
                var archiveId = db.Archive_Timeframes.Where(a => a.Id.Equals(itemId)).Select(a => a.Archive_TDID).FirstOrDefault();
                await DataAccessSecurity.CheckTDArchivesAccessAsync(archiveId, userId);

                result = await db.Archive_Timeframes
                    .Where(p => p.Id.Equals(itemId))
                    .OrderBy(p => p.Id)
                    .Take(1)
                    .Select(TimeframeArchive.LoadData)
                    .FirstOrDefaultAsync();
            }

            return result;
        }

        /// <summary>
        /// Timeframes List.
        /// </summary>
        /// <param name="tdArchiveId">ID of TD Master.</param>
        /// <param name="page">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>List of Timeframes</returns>
        public static async Task<IEnumerable<TimeframeArchive>> Timeframe_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            TimeframeArchive[] result = new TimeframeArchive[0];
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.Archive_Timeframes
                    .Where(a => a.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(a => a.Id)
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .Select(TimeframeArchive.LoadData)
                    .ToArrayAsync();
            }

            return result;
        }

        /// <summary>
        /// Timeframes List.
        /// </summary>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="date">Current Date</param>
        /// <param name="page">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>List of Timeframes</returns>
        public static async Task<IEnumerable<TimeframeArchive>> Timeframes_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // Access is checked against the calendar, not the archive that the date later resolves
            // to.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<TimeframeArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_CalendarDay[] calDays = await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId).OrderBy(a => a.Date).ToArrayAsync();
                // Falls back to the calendar's first loaded day when no day is on or before the
                // date. First throws if the calendar has no days at all.
                DO_CalendarDay calDay = calDays.LastOrDefault(a => a.Date <= date) ?? calDays.First();
                var timeframes = await db.Archive_Timeframes
                    .Where(a => a.Archive_TDID == calDay.Archive_TDID)
                    .OrderBy(a => a.Id)
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .Select(TimeframeArchive.LoadData)
                    .ToListAsync();

                result.AddRange(timeframes);
            }

            return result;
        }

        /// <summary>
        /// Timeframes List.
        /// </summary>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="userId">User ID.</param>
        /// <param name="pageIndex">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <returns>List of Timeframes</returns>
        public static async Task<IEnumerable<TimeframeArchive>> Timeframes_ListForCalendar(int calendarId, int userId, int? pageIndex = null, int? pageSize = null)
        {
            // Loads every archive of the calendar, then pages in memory. Paging applies only when
            // both pageIndex and pageSize are given. Otherwise the full flattened list is
            // returned.
            var dictionary = await Timeframes_ListForCalendar(calendarId, userId);
            var timeframes = dictionary.Values.SelectMany(a => a);
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Zero-based page: pageIndex 2 with pageSize 20 skips 40 items and returns up to
                // 20.
                return timeframes.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);
            }
            return timeframes;
        }


        /// <summary>
        /// Timeframes List.
        /// </summary>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>List of Timeframes</returns>
        public static async Task<Dictionary<DateTime, IEnumerable<TimeframeArchive>>> Timeframes_ListForCalendar(int calendarId, int userId)
        {
            var result = new Dictionary<DateTime, IEnumerable<TimeframeArchive>>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Each archive the calendar's days use, keyed by archive ID with the first day it
                // is used on.
                var archiveIds = await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId).GroupBy(a => a.Archive_TDID).Select(g => new { Archive_TDID = g.Key, Date = g.Min(a => a.Date) }).ToDictionaryAsync(a => a.Archive_TDID, a=> a.Date);

                foreach (var archiveId in archiveIds.Keys)
                {

                    // Access is checked per archive rather than per calendar, so one archive the
                    // user may not see stops the whole call.
                    await DataAccessSecurity.CheckTDArchivesAccessAsync(archiveId, userId);

                    var timeframeQuery = db.Archive_Timeframes.Where(t => t.Archive_TDID == archiveId);

                    if (archiveIds.TryGetValue(archiveId, out DateTime date))
                    {
                        // Adding by date throws if two archives carry the same date.
                        result.Add(date, await timeframeQuery.Select(TimeframeArchive.LoadData).ToListAsync());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Timeframes List for Archive.
        /// </summary>
        /// <param name="archiveId">ID of Archive.</param>
        /// <param name="page">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>List of Timeframes</returns>
        public static async Task<IEnumerable<TimeframeArchive>> Timeframes_ListForArchive(int archiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(archiveId, userId);

            var result = new List<TimeframeArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var timeframes = await db.Archive_Timeframes
                    .Where(a => a.Archive_TDID == archiveId)
                    .OrderBy(a => a.Id)
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .Select(TimeframeArchive.LoadData)
                    .ToListAsync();

                result.AddRange(timeframes);
            }

            return result;
        }

        /// <summary>
        /// Timeframes Translate DayPeriod Codes.
        /// </summary>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="date">Archive Date.</param>
        /// <param name="dayCode">Current Day Code.</param>
        /// <param name="periodCode">Current Period Code.</param>
        /// <param name="sessionNo">Current Session No.</param>
        /// <param name="isYardDuty">Is Yard Duty.</param>
        /// <returns>Timeframe Order No of translated code.</returns>
        public static async Task<int> Timeframes_TranslateDayPeriodCodes(int calendarId, DateTime date, string dayCode, string periodCode, int sessionNo, bool isYardDuty)
        {
            int orderNo = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The latest calendar day on or before the date decides the archive. With no such
                // day, archiveId is 0, no timeframes load and the result is 0.
                var archiveId = db.DO_CalendarDays.Where(a => a.CalendarID == calendarId && a.Date <= date).OrderByDescending(a => a.Date).Select(a => a.Archive_TDID).FirstOrDefault();

                var timeframes = await db.Archive_Timeframes.Where(a => a.Archive_TDID == archiveId).Select(TimeframeArchive.LoadData).ToArrayAsync();

                // The date and calendar are passed on only to match the overload's signature.
                // Matching uses the loaded timeframes alone.
                orderNo = Timeframes_TranslateDayPeriodCodes(calendarId, timeframes, date, dayCode, periodCode, sessionNo, isYardDuty);
            }

            return orderNo;
        }

        /// <summary>
        /// Timeframes Translate DayPeriod Codes.
        /// </summary>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="timeframes">Current Timeframes</param>
        /// <param name="date">Archive Date.</param>
        /// <param name="dayCode">Current Day Code.</param>
        /// <param name="periodCode">Current Period Code.</param>
        /// <param name="sessionNo">Current Session No.</param>
        /// <param name="isYardDuty">Is Yard Duty.</param>
        /// <returns>Timeframe Order No of translated code.</returns>
        public static int Timeframes_TranslateDayPeriodCodes(int calendarId, IEnumerable<TimeframeArchive> timeframes, DateTime date, string dayCode, string periodCode, int sessionNo, bool isYardDuty)
        {
            var orderNo = 0;

            // A null sequence yields 0, the same value as "no match".
            if (timeframes != null)
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    orderNo = timeframes.Where(p =>
                    {
                        // For yard duties the day, period and session number must all match. For
                        // periods only the day and period codes are compared. Timeframes lacking
                        // the relevant part never match.
                        return (isYardDuty) && (p.YardDutySession != null) && p.YardDutySession.DayCode.Equals(dayCode) && p.YardDutySession.PeriodCode.Equals(periodCode) && p.YardDutySession.SessionNo.Equals(sessionNo)
                            || (!isYardDuty) && (p.Period != null) && p.Period.DayCode.Equals(dayCode) && p.Period.Code.Equals(periodCode);
                    }).Select(p => p.Order).FirstOrDefault();
                }
            }

            return orderNo;
        }

        /// <summary>
        /// Timeframes Translate Day YardDutySession Codes.
        /// </summary>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="date">Archive Date.</param>
        /// <param name="dayCode">Day Code.</param>
        /// <param name="yardDutySessionCode">yard Duty Session Code.</param>
        /// <param name="sessionNo">Session No.</param>
        /// <param name="precedes">Day before for Nav Keys.</param>
        /// <returns>Timeframe Order No of translated code.</returns>
        public static async Task<int> Timeframes_TranslateDayYardDutySessionCodes(int calendarId, DateTime date, string dayCode, string yardDutySessionCode, int sessionNo, bool precedes)
        {
            int orderNo = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Picks the same archive as the day/period translation: the latest calendar day on
                // or before the date, or archive 0 when none exists.
                var archiveId = db.DO_CalendarDays.Where(a => a.CalendarID == calendarId && a.Date <= date).OrderByDescending(a => a.Date).Select(a => a.Archive_TDID).FirstOrDefault();

                orderNo = db.Archive_Timeframes.Where(p => p.Archive_TDID == archiveId)
                    .Select(p => new { p, p.YardDutySession })
                    .Where(p => p.YardDutySession != null
                    && p.YardDutySession.Period.Day.Code.Equals(dayCode)
                    && p.YardDutySession.Period.Code.Equals(yardDutySessionCode)
                    && p.YardDutySession.SessionNo.Equals(sessionNo))
                    .OrderBy(p => p.p.Order).Select(p => precedes ? p.p.Order - 1 : p.p.Order).FirstOrDefault();
            }

            return orderNo;
        }

        /// <summary>
        /// TimetableEdits Count.
        /// </summary>
        /// <returns>Returns item count</returns>
        /// <param name="tdArchiveId">ID of TDArchive.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<int> TimetableEdits_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = db.Archive_TimetableEdits
                    .Where(p =>
                    p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID).Count();
            }
            return result;
        }

        /// <summary>
        /// Single TimetableEdits
        /// </summary>
        /// <returns>Returns new item or null if item does not exist</returns>
        /// <param name="itemId">ID of TD_TimetableEdits.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<TDS_TimetableEditsArchive> TimetableEdits_Single(int itemId, int userId)
        {
            // The check takes the edit's own ID, not an archive ID, so it must resolve the owning
            // archive itself.
            await DataAccessSecurity.CheckTimetableEditsArchiveAccess(itemId, userId);

            TDS_TimetableEditsArchive result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The loop body runs at most once, so the result stays null when the item does not
                // exist.
                foreach (var tDTimetableEdit in db.Archive_TimetableEdits
                    .Where(p => p.ID.Equals(itemId))
                    .OrderBy(p => p.ID)
                    .Take(1))
                {
                    result = new TDS_TimetableEditsArchive(tDTimetableEdit);
                }
            }

            return result;
        }

        /// <summary>
        /// TimetableEdits Lis.
        /// </summary>
        /// <returns>List of TimetableEdits</returns>
        /// <param name="tdArchiveId">ID of TD Master.</param>
        /// <param name="page">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<IEnumerable<TDS_TimetableEditsArchive>> TimetableEdits_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = new List<TDS_TimetableEditsArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in db.Archive_TimetableEdits
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    result.Add(new TDS_TimetableEditsArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// TimetableEdits Lis.
        /// </summary>
        /// <returns>List of TimetableEdits</returns>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="date">Current Date</param>
        /// <param name="page">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<IEnumerable<TDS_TimetableEditsArchive>> TimetableEdits_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<TDS_TimetableEditsArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The latest calendar day on or before the date selects the archive. If there is
                // none, the list is returned empty.
                var archiveD = db.DO_CalendarDays.Where(d => d.CalendarID.Equals(calendarId) && d.Date <= date).OrderByDescending(d => d.Date).FirstOrDefault(d => d.CalendarID.Equals(calendarId));
                if (archiveD == null) return result;

                foreach (var item in db.Archive_TimetableEdits
                    .Where(p => p.Archive_TDID.Equals(archiveD.Archive_TDID))
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    result.Add(new TDS_TimetableEditsArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// UnscheduledDuties Count.
        /// </summary>
        /// <returns>Returns item count</returns>
        /// <param name="tdArchiveId">ID of TDArchive.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<int> UnscheduledDuties_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = db.Archive_UnscheduledDuties
                    .Where(p =>
                    p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID).Count();
            }
            return result;
        }

        /// <summary>
        /// Single UnscheduledDuties
        /// </summary>
        /// <returns>Returns new item or null if item does not exist</returns>
        /// <param name="itemId">ID of TD_UnscheduledDuties.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<TDS_UnscheduledDutiesArchive> UnscheduledDuties_Single(int itemId, int userId)
        {
            // The check takes the duty's own ID, so it must resolve the owning archive itself.
            await DataAccessSecurity.CheckUnscheduledDutiesArchiveAccess(itemId, userId);

            TDS_UnscheduledDutiesArchive result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // At most one row. Without a match the result is null.
                foreach (var tDUnscheduledDuty in db.Archive_UnscheduledDuties
                    .Where(p => p.ID.Equals(itemId))
                    .OrderBy(p => p.ID)
                    .Take(1))
                {
                    result = new TDS_UnscheduledDutiesArchive(tDUnscheduledDuty);
                }
            }

            return result;
        }

        /// <summary>
        /// UnscheduledDuties Lis.
        /// </summary>
        /// <returns>List of UnscheduledDuties</returns>
        /// <param name="tdArchiveId">ID of TD Master.</param>
        /// <param name="page">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> UnscheduledDuties_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = new List<TDS_UnscheduledDutiesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in db.Archive_UnscheduledDuties
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    result.Add(new TDS_UnscheduledDutiesArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// UnscheduledDuties Lis.
        /// </summary>
        /// <returns>List of UnscheduledDuties</returns>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="date">Current Date</param>
        /// <param name="userId">User ID.</param>
        public static async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> UnscheduledDuties_ListForCalendar(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<TDS_UnscheduledDutiesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Selects the archive the same way as the paged overload but returns all of its
                // duties, with no paging.
                var archiveD = db.DO_CalendarDays.Where(d => d.CalendarID.Equals(calendarId) && d.Date <= date).OrderByDescending(d => d.Date).FirstOrDefault(d => d.CalendarID.Equals(calendarId));
                if (archiveD == null) return result;

                foreach (var item in await db.Archive_UnscheduledDuties
                    .Where(p => p.Archive_TDID.Equals(archiveD.Archive_TDID))
                    .OrderBy(p => p.ID).Select(p => new TDS_UnscheduledDutiesArchive(p)).ToArrayAsync())
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// UnscheduledDuties Lis.
        /// </summary>
        /// <returns>List of UnscheduledDuties</returns>
        /// <param name="calendarId">ID of Calendar.</param>
        /// <param name="date">Current Date</param>
        /// <param name="page">Starting Page.</param>
        /// <param name="pageSize">Page Size.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> UnscheduledDuties_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<TDS_UnscheduledDutiesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Returns the list empty the same way when the calendar has no day on or before
                // the date.
                var archiveD = db.DO_CalendarDays.Where(d => d.CalendarID.Equals(calendarId) && d.Date <= date).OrderByDescending(d => d.Date).FirstOrDefault(d => d.CalendarID.Equals(calendarId));
                if (archiveD == null) return result;

                foreach (var item in db.Archive_UnscheduledDuties
                    .Where(p => p.Archive_TDID.Equals(archiveD.Archive_TDID))
                    .OrderBy(p => p.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    result.Add(new TDS_UnscheduledDutiesArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// YardDuties Count.
        /// </summary>
        /// <returns>Returns item count</returns>
        /// <param name="tdArchiveId">ID of TDArchive.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<int> YardDuties_Count(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = db.Archive_YardDuties
                    .Where(p =>
                    p.Archive_TDID.Equals(tdArchiveId))
                    .OrderBy(p => p.ID).Count();
            }
            return result;
        }

        /// <summary>
        /// Single YardDuties
        /// </summary>
        /// <returns>Returns new item or null if item does not exist</returns>
        /// <param name="itemId">ID of TD_YardDuties.</param>
        /// <param name="userId">User ID.</param>
        public static async Task<TDS_YardDutiesArchive> YardDuties_Single(int itemId, int userId)
        {
            // The check takes the yard duty's own ID, so it must resolve the owning archive
            // itself.
            await DataAccessSecurity.CheckYardDutiesArchiveAccess(itemId, userId);

            TDS_YardDutiesArchive result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // At most one row. Without a match the result is null.
                foreach (var tDYardDuty in db.Archive_YardDuties
                    .Where(p => p.ID.Equals(itemId))
                    .OrderBy(p => p.ID)
                    .Take(1))
                {
                    result = new TDS_YardDutiesArchive(tDYardDuty);
                }
            }

            return result;
        }
    }
}
