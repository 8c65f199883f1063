/*
 * Reads archived timetable data (year levels, timetable rows, days and lessons) by archive,
 * school, teacher or calendar date. It also builds a weekday layout of timetable days and a full
 * data bundle for a date. Most reads open their own TDSContext and call a DataAccessSecurity
 * check. They copy entity rows into archive model objects inside the using block, before the
 * context is disposed. Calendar-and-date reads first look for a single archive through
 * GetArchiveId. When none is found, they fall back to ArchivesForDateRange, which picks the
 * archives in effect over a range, each running until the next one starts. Paged queries are
 * zero-based and ordered by row ID, so pages stay stable between calls.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using ZenvaFen.Extensions;

namespace SelteRia.Business;

public partial class TDArchiveData
{
    /// <summary>
    /// Returns one zero-based page of the archive's year levels in ID order. Page 1 with pageSize
    /// 20 skips 20 rows and returns rows 21 to 40. The archive access check runs before any row is
    /// read.
    /// </summary>
    public async static Task<IEnumerable<TDS_YearLevelArchive>> YearLevels_List(int tdArchiveId, int page, int pageSize, int userId)
    {
        await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

        List<TDS_YearLevelArchive> result = new List<TDS_YearLevelArchive>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = db.Archive_YearLevels
                                 .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                 .OrderBy(p => p.ID)
                                 .Skip(page * pageSize)
                                 .Take(pageSize);

            // The query runs only as it is enumerated here, so the loop must finish inside the
            // using block before the context is disposed.
            foreach (var item in items)
            {
                result.Add(new TDS_YearLevelArchive(item));
            }
        }

        return result;
    }

    /// <summary>
    /// When no single archive is found for the date, the fallback reads the archives in effect on
    /// that one day through ArchivesForDateRange. The paging array leaves position 0 empty and
    /// carries page and pageSize at positions 1 and 2. The fallback checks calendar access, while
    /// the direct path checks archive access.
    /// </summary>
    public static async Task<IEnumerable<TDS_YearLevelArchive>> YearLevels_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
    {
        int? archiveId = await GetArchiveId(calendarId, date);

        if (archiveId == null)
        {
            return await YearLevels_ListForDateRange(calendarId, date, date, userId, new int?[] { null, page, pageSize });
        }
        else
        {
            return await YearLevels_List(archiveId.Value, page, pageSize, userId);
        }
    }

    /// <summary>
    /// Counts the archive's timetable rows after the archive access check; the OrderBy does not
    /// change the count.
    /// </summary>
    public async static Task<int> Timetables_Count(int tdArchiveId, int userId)
    {
        await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
        int result = 0;
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            result = db.Archive_Timetables
                                 .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                 .OrderBy(p => p.ID).Count();
        }
        return result;
    }

    /// <summary>
    /// Counts timetable rows across every archive whose SchoolID matches, reached through the
    /// Archive_TD navigation, so rows from all of the school's archives are included.
    /// </summary>
    public async static Task<int> Timetables_Count_ForSchool(int schoolId, int userId)
    {
        int result = 0;
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            result = db.Archive_Timetables
                                 .Where(p => p.Archive_TD.SchoolID.Equals(schoolId))
                                 .Count();
        }
        return result;
    }

    /// <summary>
    /// Returns null when no row has the ID. Take(1) means the loop assigns the result at most once.
    /// </summary>
    public async static Task<TDS_TimetablesArchive?> Timetables_Single(int itemId, int userId)
    {
        await DataAccessSecurity.CheckTimetablesArchiveAccess(itemId, userId);

        TDS_TimetablesArchive? result = null;

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = db.Archive_Timetables
                                 .Where(p => p.ID.Equals(itemId))
                                 .OrderBy(p => p.ID)
                                 .Take(1);

            foreach (var item in items)
            {
                result = new TDS_TimetablesArchive(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Paging applies only when both page and pageSize have values. If either is null, every row of
    /// the archive is returned in ID order.
    /// </summary>
    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_List(int tdArchiveId, int? page, int? pageSize, int userId)
    {
        await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

        List<TDS_TimetablesArchive> result = new List<TDS_TimetablesArchive>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var query = db.Archive_Timetables
                                 .Where(p => p.Archive_TDID.Equals(tdArchiveId));

            if (page.HasValue && pageSize.HasValue)
                query = query.OrderBy(d => d.ID).Skip(page.Value * pageSize.Value).Take(pageSize.Value);
            else
                query = query.OrderBy(d => d.ID);

            foreach (var item in query)
            {
                result.Add(new TDS_TimetablesArchive(item));
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the same paging rule as Timetables_List, but over the rows of every archive belonging
    /// to the school.
    /// </summary>
    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_List_ForSchool(int schoolId, int userId, int? page = null, int? pageSize = null)
    {
        List<TDS_TimetablesArchive> result = new List<TDS_TimetablesArchive>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = db.Archive_Timetables
                .Where(p => p.Archive_TD.SchoolID.Equals(schoolId));

            if (page.HasValue && pageSize.HasValue)
                items = items.OrderBy(d => d.ID).Skip(page.Value * pageSize.Value).Take(pageSize.Value);
            else
                items = items.OrderBy(d => d.ID);


            foreach (var item in items)
            {
                result.Add(new TDS_TimetablesArchive(item));
            }
        }

        return result;
    }

    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_List_ForDay(int tdArchiveId, string dayCode, int page, int pageSize, int userId)
    {
        // Days_List is called with null page and pageSize. The first day whose Code equals dayCode
        // under a case-sensitive == comparison is used.
        var daysList = await Days_List(tdArchiveId, null, null, userId);
        var day = daysList.FirstOrDefault(d => d.Code == dayCode);

        // initialise the results list
        List<TDS_TimetablesArchive> result = new List<TDS_TimetablesArchive>();

        // A missing day raises ItemNotFoundException before the archive access check or any
        // timetable query runs.
        if (day == null)
            throw new ItemNotFoundException("Day is not found for archiveId: " + tdArchiveId + " and dayCode: " + dayCode);
        else
        {
            // Continue only if the day is found
            int dayArchiveId = day.ID;

            // Access check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // A row belongs to the day when the DayID of its period is the ID of the found
                // day.
                var archiveQuery = db.Archive_Timetables
                                                .Where(p => p.Archive_TDID.Equals(tdArchiveId)
                                                            && p.Period.DayID.Equals(dayArchiveId));

                // ToArray runs the query inside the using block, so the loop then works on rows
                // already in memory.
                foreach (var item in archiveQuery.OrderBy(a => a.ID).Skip(page * pageSize).Take(pageSize).ToArray())
                {
                    result.Add(new TDS_TimetablesArchive(item));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// When GetArchiveId finds no archive, the result is the first value of the dictionary from the
    /// one-day date-range lookup, or an empty list when that dictionary has no entries. When an
    /// archive is found, its access check runs first, then one ID-ordered page of its rows is read.
    /// </summary>
    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
    {
        int? archiveId = await GetArchiveId(calendarId, date);

        // initialise the results list
        List<TDS_TimetablesArchive> result = new List<TDS_TimetablesArchive>();

        if (!archiveId.HasValue)
        {
            var response = await Timetables_ListForDateRange(calendarId, date, date, userId, new int?[] { null, page, pageSize });
            if (response != null && response.Count() > 0)
                return response.First().Value;
        }
        else
        {
            // Access check
            await DataAccessSecurity.CheckTDArchivesAccessAsync(archiveId.Value, userId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                var query = db.Archive_Timetables.Where(a => a.Archive_TDID.Equals(archiveId.Value))
                .OrderBy(a => a.ID)
                .Skip(page * pageSize)
                .Take(pageSize);

                foreach (var item in query.ToArray())
                {
                    result.Add(new TDS_TimetablesArchive(item));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Builds one list of rows per valid archive of the calendar, keyed by the archive's StartDate.
    /// If two archives share a StartDate, the first one met keeps the key; the later one's rows are
    /// still read but not stored.
    /// </summary>
    public async static Task<Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>>> Timetables_ListForCalendar(int calendarId, int userId)
    {
        // Access check
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

        // initialise the results list
        Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>> result = new Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>>();

        // Reference list to hold resultset
        List<TDS_TimetablesArchive> collections = new List<TDS_TimetablesArchive>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // Timeout raised because iterating over historic archives of a large calendar can take long
            db.Database.SetCommandTimeout(300);

            var allValidArchives = await GetValidArchivesAll(calendarId, db);

            foreach (var archive in allValidArchives)
            {
                // A fresh list for each archive keeps the dictionary values separate; sharing one
                // list would put every archive's rows under every key.
                collections = new List<TDS_TimetablesArchive>();

                foreach (var item in db.Archive_Timetables.Where(a => a.Archive_TDID.Equals(archive.ID)).OrderBy(a => a.ID).ToArray())
                {
                    collections.Add(new TDS_TimetablesArchive(item));
                }

                if (!result.ContainsKey(archive.StartDate))
                {
                    result.Add(archive.StartDate, collections);
                }
            }
        }

        return result;
    }

    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_ListForTeacher(int teacherId, int page, int pageSize, int userId)
    {
        // teacherId is an archived teacher; its lessons are the timetable rows it teaches.
        await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);

        // initialise the results list
        List<TDS_TimetablesArchive> result = new List<TDS_TimetablesArchive>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {

            // Rows are matched on TeacherID alone, so matching lessons from every archive are
            // returned, one ID-ordered page at a time.
            var query = db.Archive_Timetables.Where(a => a.TeacherID == teacherId)
                .OrderBy(a => a.ID)
                .Skip(page * pageSize)
                .Take(pageSize);

            foreach (var item in query.ToArray())
            {
                result.Add(new TDS_TimetablesArchive(item));
            }
        }

        return result;
    }

    /// <summary>
    /// Takes the same two paths as the paged Timetables_ListForCalendar. The branch with a found
    /// archive makes no access call of its own; only the date-range fallback checks calendar
    /// access.
    /// </summary>
    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_ListForCalendarAll(int calendarId, DateTime date, int page, int pageSize, int userId)
    {
        int? archiveId = await GetArchiveId(calendarId, date);

        // initialise the results list
        List<TDS_TimetablesArchive> result = new List<TDS_TimetablesArchive>();

        if (archiveId == null)
        {
            var response = await Timetables_ListForDateRange(calendarId, date, date, userId, new int?[] { null, page, pageSize });
            if (response != null && response.Count() > 0)
                return response.First().Value;
        }
        else
        {//if the arhive contains the date


            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_Timetables.Where(a => a.Archive_TDID.Equals(archiveId.Value))
                .OrderBy(a => a.ID)
                .Skip(page * pageSize)
                .Take(pageSize);

                foreach (var item in query.ToArray())
                {
                    result.Add(new TDS_TimetablesArchive(item));
                }
            }
        }

        return result;
    }

    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_ListForCalendar(int calendarId, DateTime date, int dayId, int userId)
    {
        // Page 0 with pageSize int.MaxValue becomes Skip(0).Take(int.MaxValue), so every row for
        // the date is fetched. The product 0 times int.MaxValue cannot overflow. Access checks
        // happen inside that call.
        var allForDate = await Timetables_ListForCalendar(calendarId, date, 0, int.MaxValue, userId);

        // A lesson is on the day its period belongs to.
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
        // The period IDs are loaded into a hash set. The returned Where is evaluated lazily after
        // this method returns, so it needs no open context, and each row is tested in constant
        // time.
        HashSet<int> periodIds = (await db.Archive_Periods.Where(p => p.DayID == dayId).Select(p => p.ID).ToArrayAsync()).ToHashSet();
        return allForDate.Where(a => periodIds.Contains(a.PeriodID));
    }

    public async static Task<IEnumerable<TDS_TimetablesArchive>> Timetables_ListForCalendarAndDay(int calendarId, DateTime date, string dayCode, int page, int pageSize, int userId)
    {
        // The archive is looked up before the calendar access check runs. In the fallback path
        // dayCode is not applied, so the first archive's page of rows is returned without a day
        // filter.
        int? archiveId = await GetArchiveId(calendarId, date);

        // Access check
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

        // initialise the results list
        List<TDS_TimetablesArchive> result = new List<TDS_TimetablesArchive>();

        if (archiveId == null)
        {
            var response = await Timetables_ListForDateRange(calendarId, date, date, userId, new int?[] { null, page, pageSize});
            if(response != null && response.Count() > 0)
                return response.First().Value;
        }
        else
        {
            // Days_List gets the found archive ID with no paging, and the first day with a
            // matching Code is used. If none matches, ItemNotFoundException is raised before any
            // timetable rows are read.
            TDS_DaysArchive? day = (await Days_List(archiveId.Value, null, null, userId)).FirstOrDefault(d => d.Code == dayCode);
            if (day == null)
                throw new ItemNotFoundException("Day is not found for archiveId: " + archiveId + " and dayCode: " + dayCode);
            else
            {
                // Continue only if the day is found
                int dayArchiveId = day.ID;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    var query = db.Archive_Timetables.Where(a => a.Archive_TDID.Equals(archiveId.Value) && a.Period.DayID.Equals(dayArchiveId))
                                                     .OrderBy(a => a.ID)
                                                     .Skip(page * pageSize)
                                                     .Take(pageSize);

                    foreach (var item in query.ToArray())
                    {
                        result.Add(new TDS_TimetablesArchive(item));
                    }
                }

            }

        }

        return result;
    }

    public async static Task<IEnumerable<Lesson>> GetLessons(int archiveId, int dayId, IEnumerable<Lesson>? linkedLessons, bool forPeriod, bool forRollClass, bool forMrcg, bool includeMRCGs, bool includeComposite)
    {
        List<Lesson> lessons = new List<Lesson>();

        using (TDSContext db = new TDSContext())
        {
            // Packs the five flags as bits: forPeriod 1, forRollClass 2, forMrcg 4, includeMRCGs 8
            // and includeComposite 16. So forPeriod with includeMRCGs gives 9, and values run from
            // 0 to 31. Every lesson built here carries that same number.
            int timetableID =
                ((forPeriod) ? 1 : 0) +
                ((forRollClass) ? 2 : 0) +
                ((forMrcg) ? 4 : 0) +
                ((includeMRCGs) ? 8 : 0) +
                ((includeComposite) ? 16 : 0);
            
            // The join is an inner join on PeriodID. A row whose period has no timeframe yields no
            // lesson, and a period with two timeframes yields two lessons for the same row.
            if (linkedLessons == null)
            {
                // The day's lessons are the archived timetable rows in the periods of that day,
                // placed at the timeframe that holds each period.
                lessons = await db.Archive_Timetables.Where(t => t.Archive_TDID == archiveId && t.Period.DayID == dayId)
                    .Join(db.Archive_Timeframes, t => t.PeriodID, f => f.PeriodId, (t, f) => new Lesson { ArchiveTDID = archiveId, TimetableID = timetableID, GroupRowID = t.GroupRowID, TimeframeOrderNo = f.Order })
                    .ToListAsync();
            }
            else
            {
                // A supplied linkedLessons is copied and returned as it is, with no query and no
                // use of the flags.
                lessons = linkedLessons.ToList();
            }
        }

        return lessons;
    }

    /// <summary>
    /// Pairs the calendar's distinct timetable days, in Order, with the calendar's used weekdays in
    /// sequence, starting on Monday of week 1.
    /// </summary>
    public async static Task<SelteRia.Model.TimetableDayDetailCollection> GetTimetableDaysOfWeek(Calendar calendar, int requestorId)
    {
        SelteRia.Model.TimetableDayDetailCollection result = new SelteRia.Model.TimetableDayDetailCollection();

        // Distinct timetable days as (code, name, order)
        List<Tuple<string, string, int>> distinctDays = new List<Tuple<string, string, int>>();

        // Only page 0 with size 50 is requested, so at most the first 50 days of the archive group
        // take part.
        var days = await Days_ListForGroup(calendar.ArchiveGroupID, 0, 50, requestorId);

        foreach (var item in days.OrderBy(p => p.Order))
        {
            var dayItem = new Tuple<string, string, int>(item.Code, item.Name, item.Order);
            // Tuple uses value equality, so days repeated across archives with the same code, name
            // and order collapse into one entry.
            if (!distinctDays.Contains(dayItem))
            {
                distinctDays.Add(dayItem);
            }
        }

        int index = 0;
        int dayIndex = 1;
        int weekIndex = 1;
        // runCount counts every weekday step, used or not, and caps the walk below.
        int runCount = 0;

        // Walk the week days of the calendar until every timetable day has been placed
        while (index < distinctDays.Count && runCount < distinctDays.Count * 3)
        {
            // dayIndex follows DayOfWeek numbering, where Sunday is 0 and Monday is 1, so
            // Enum.GetName yields names such as Monday.
            string? dayName = Enum.GetName(typeof(DayOfWeek), dayIndex);
            // Reads the calendar's bool property named Use plus the weekday name, for example
            // UseMonday. A missing property or a non-bool value throws here.
            bool dayInUse = (bool)calendar.GetType().GetProperty("Use" + dayName)!.GetValue(calendar, new object[0])!;

            if (dayInUse)
            {
                var timetableDay = index < distinctDays.Count ? distinctDays[index] : null;

                // ID and TDArchiveID come from the first entry in days with the same code and
                // order as the placed tuple.
                result.Add(new SelteRia.Model.TimetableDayDetail
                {
                    Code = timetableDay != null ? timetableDay.Item1 : string.Empty,
                    TimetableName = timetableDay != null ? timetableDay.Item2 : string.Empty,
                    Name = dayName,
                    Index = timetableDay != null ? timetableDay.Item3 : -1,
                    DayOfWeek = (DayOfWeek)dayIndex,
                    WeekIndex = weekIndex,
                    ID = timetableDay != null
                        ? days.Where(p => p.Code.Equals(timetableDay.Item1) && p.Order.Equals(timetableDay.Item3)).Select(p => p.ID).FirstOrDefault()
                        : -1,
                    TDArchiveID = timetableDay != null
                        ? days.Where(p => p.Code.Equals(timetableDay.Item1) && p.Order.Equals(timetableDay.Item3)).Select(p => p.TDArchiveID).FirstOrDefault()
                        : -1
                });

                index++;
            }

            // After Saturday (6) the walk wraps to Sunday (0) and increments weekIndex, so Sunday
            // opens a new week. Ten timetable days on a Monday-to-Friday calendar fill Monday to
            // Friday of week 1, skip Saturday and Sunday, then fill Monday to Friday of week 2 by
            // step 12.
            if (dayIndex < 6)
            {
                dayIndex++;
            }
            else
            {
                weekIndex++;
                dayIndex = 0;
            }

            // The walk stops after three steps per timetable day even if some days are not yet
            // placed. With five days and only Saturday in use, the cap is 15 steps; Saturday comes
            // at steps 6 and 13, so only two days are placed.
            runCount++;
        }

        return result;
    }

    public async static Task<string?> GetDayCode(int calendarId, DateTime date, int requestorId)
    {
        var data = await SelteRia.Business.DailyOrganiser.TimetableDayData.GetDatesAndTimetableArchiveDays_FromCalendar(calendarId, requestorId, true);

        // The date must equal a key of the calendar's date map exactly, time of day included;
        // otherwise the result is null.
        return data.ContainsKey(date) ? data[date].Code : null;
    }

    public async static Task<int> GetDayID(int calendarId, DateTime date, int requestorId)
    {
        var data = await SelteRia.Business.DailyOrganiser.TimetableDayData.GetDatesAndTimetableArchiveDays_FromCalendar(calendarId, requestorId, true);

        // Uses the same exact-key lookup as GetDayCode, returning 0 instead of null when the date
        // is absent.
        return data.ContainsKey(date) ? data[date].ID : 0;
    }

    public async static Task<BaseArchiveData> GetBaseArchiveData(int calendarId, DateTime selectedDate, int requestorId)
    {
        var calendar = await SelteRia.Business.DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);
        
        BaseArchiveData result = new BaseArchiveData();
        // Teachers are imported for the calendar and date before the bundle is read.
        await SelteRia.Business.DailyOrganiser.CalendarData.ImportTeachersForCalendar(calendarId, selectedDate, requestorId);
        
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var archives = await GetValidArchivesAll(calendarId, db);
            // The previous archive is the latest one starting on or before the selected date, and
            // it sets StartDate. The next archive is the earliest one starting after it, and
            // EndDate is the day before its start, so a next start on day 20 gives day 19. Either
            // date stays at its default when no such archive exists.
            var prevArchive = archives.Where(a => a.StartDate.Date <= selectedDate).OrderByDescending(a => a.StartDate).FirstOrDefault();
            var nextArchive = archives.Where(a => a.StartDate.Date > selectedDate).OrderBy(a => a.StartDate).FirstOrDefault();

            if (prevArchive != null)
            {
                result.StartDate = prevArchive.StartDate;
            }
            if (nextArchive != null)
            {
                result.EndDate = nextArchive.StartDate.AddDays(-1);
            }

            // The stored procedure returns the whole bundle for the calendar and date. Each list
            // is taken from it by type while the context is still open.
            var data = await db.StoredProcedures.PTD_DataBundle(calendarId, selectedDate);

            result.Days = data.GetResult<SelteRia.Model.TDArchive.TDS_DaysArchive>();
            result.Periods = data.GetResult<SelteRia.Model.TDArchive.TDS_PeriodsArchive>();
            result.Timetables = data.GetResult<SelteRia.Model.TDArchive.TDS_TimetablesArchive>();
            result.Classes = data.GetResult<SelteRia.Model.TDArchive.TDS_ClassesArchive>();
            result.Courses = data.GetResult<SelteRia.Model.TDArchive.TDS_CoursesArchive>();
            result.ClassGroups = data.GetResult<SelteRia.Model.TDArchive.TDS_ClassGroupsArchive>();
            result.RollClasses = data.GetResult<SelteRia.Model.TDArchive.TDS_RollClassesArchive>();
            result.Rooms = data.GetResult<SelteRia.Model.TDArchive.TDS_RoomsArchive>();
            result.Meetings = data.GetResult<SelteRia.Model.TDArchive.TDS_MeetingsArchive>();
            result.MeetingAllocations = data.GetResult<SelteRia.Model.TDArchive.TDS_MeetingAllocationsArchive>();
            result.YardDutySessions = data.GetResult<SelteRia.Model.TDArchive.TDS_YardDutySessionsArchive>();
            result.YardDutyAreas = data.GetResult<SelteRia.Model.TDArchive.TDS_YardDutyAreasArchive>();
            result.MRCGs = data.GetResult<SelteRia.Model.TDArchive.TDS_MRCGArchive>();
            result.MRCGClassGroups = data.GetResult<SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive>();
            result.RoomUnavailables = data.GetResult<SelteRia.Model.TDArchive.TDS_RoomUnavailablesArchive>();
            result.TeacherUnavailables = data.GetResult<SelteRia.Model.TDArchive.TDS_TeacherUnavailablesArchive>();
            result.TeacherYardDutyAreaUnavailables = data.GetResult<SelteRia.Model.TDArchive.TDS_YardDutyAreaUnavailablesArchive>();
            result.StudentLessons = data.GetResult<SelteRia.Model.TDArchive.TDS_StudentLessonsArchive>();
            result.TimetableEdits = data.GetResult<SelteRia.Model.TDArchive.TDS_TimetableEditsArchive>();
            result.MeetingTeachers = data.GetResult<SelteRia.Model.TDArchive.TDS_MeetingTeachersArchive>();
            result.Faculties = data.GetResult<SelteRia.Model.TDArchive.TDS_FacultiesArchive>();
            result.FacultyGroups = data.GetResult<SelteRia.Model.TDArchive.TDS_FacultyGroupsArchive>();
        }

        return result;
    }

    /// <summary>
    /// The ID of the calendar's archive in effect on the date, or null when none is.
    /// </summary>
    private static async Task<int?> GetArchiveId(int calendarId, DateTime date)
    {
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
        // Opens its own context for this one lookup, so callers need not hold one.
        return (await GetValidArchive(calendarId, date, db))?.ID;
    }

    /// <summary>
    /// The calendar's archives in effect on any day from start to end, earliest first; each runs
    /// until the next archive's start.
    /// </summary>
    private static async Task<List<Archive_TD>> ArchivesForDateRange(int calendarId, DateTime start, DateTime end, TDSContext db)
    {
        // Archives are ordered by StartDate, then ID. One is kept when it starts on or before end
        // and the next archive, if any, starts after start. With archives starting on days 1, 10
        // and 20 and a range of day 12 to day 12, only the day-10 archive is kept. When two
        // archives share a start day on or before the range start, only the higher ID is kept.
        List<Archive_TD> archives = await GetValidArchives(calendarId, db).OrderBy(a => a.StartDate).ThenBy(a => a.ID).ToListAsync();
        return archives.Where((a, i) => a.StartDate.Date <= end.Date && (i + 1 == archives.Count || archives[i + 1].StartDate.Date > start.Date)).ToList();
    }

    /// <summary>
    /// Year levels of every archive in effect between the dates; paging holds page and page size
    /// at positions 1 and 2 when given.
    /// </summary>
    private static async Task<IEnumerable<TDS_YearLevelArchive>> YearLevels_ListForDateRange(int calendarId, DateTime start, DateTime end, int userId, int?[] paging)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
        // Paging spans the combined rows of all archives in range, so one page can mix archives.
        // Position 0 of the paging array is not read, and an array shorter than three disables
        // paging.
        List<int> archiveIds = (await ArchivesForDateRange(calendarId, start, end, db)).Select(a => a.ID).ToList();
        IQueryable<Archive_YearLevel> items = db.Archive_YearLevels.Where(p => archiveIds.Contains(p.Archive_TDID)).OrderBy(p => p.ID);
        if (paging.Length > 2 && paging[1].HasValue && paging[2].HasValue) items = items.Skip(paging[1].Value * paging[2].Value).Take(paging[2].Value);
        return (await items.ToArrayAsync()).Select(a => new TDS_YearLevelArchive(a)).ToArray();
    }

    /// <summary>
    /// Timetable rows of each archive in effect between the dates, keyed by archive start; paging
    /// holds page and page size at positions 1 and 2 when given.
    /// </summary>
    private static async Task<Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>>> Timetables_ListForDateRange(int calendarId, DateTime start, DateTime end, int userId, int?[] paging)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
        Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>> result = new Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>>();
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
        foreach (Archive_TD archive in await ArchivesForDateRange(calendarId, start, end, db))
        {
            IQueryable<Archive_Timetable> items = db.Archive_Timetables.Where(a => a.Archive_TDID == archive.ID).OrderBy(a => a.ID);
            if (paging.Length > 2 && paging[1].HasValue && paging[2].HasValue) items = items.Skip(paging[1].Value * paging[2].Value).Take(paging[2].Value);
            // Paging here applies to each archive separately. TryAdd keeps the first archive for a
            // repeated StartDate, and ToArrayAsync reads the rows before the context is disposed.
            result.TryAdd(archive.StartDate, (await items.ToArrayAsync()).Select(a => new TDS_TimetablesArchive(a)).ToArray());
        }
        return result;
    }
}
