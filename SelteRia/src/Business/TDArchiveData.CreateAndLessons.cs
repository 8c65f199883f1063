/*
 * Writes a weekly snapshot of a calendar into archive tables, and reads those snapshots back as
 * dates, calendars, class groups, lessons, events, markbooks and allocations. CreateTDArchive and
 * UpdateTDArchive first save an Archive_Calendar row and then link archived class groups, calendar
 * events, bell schedules and lesson rows to it through its ID. The readers filter those rows by
 * Archive_CalendarID, WeekStart and ArchiveDate, or through GetValidArchives, and most of them
 * check access before they query. Most readers wrap their work in a try block and return null,
 * false or an empty list when anything fails, including a failed access check. The event readers,
 * the allocation readers, the class group readers and GetFilteredTDArchive have no such block and
 * let exceptions reach the caller.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Users;

namespace SelteRia.Business;

public partial class TDArchiveData
{

    /// <summary>
    /// Builds the snapshot in a fixed order: the archive calendar, then class groups, then for each
    /// day its events, bell schedules and timetable lessons. The calendar row comes first because
    /// every child row takes its ID as Archive_CalendarID. If one child row fails to map or save,
    /// that row is skipped and the run carries on. includeMRCGs is passed on to the timetable
    /// query.
    /// </summary>
    public async static Task CreateTDArchive(int calendarId, int? weekMonday, DateTime? archiveDate = null, ProgressBarManager? progressBarManager = null, bool includeMRCGs = false, int currentUserId = 0, ITDSContextProvider? contextProvider = null)
    {

        // The provider, whether passed in or created here, is handed to each helper and to each
        // Update call below.
        if (contextProvider == null)
            contextProvider = new TDSContextProvider();
            

        // Access is checked before anything is read or written.
        await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);

        // The week is chosen by precedence: weekMonday wins over archiveDate, and archiveDate wins
        // over today. Here weekDate keeps any time of day that archiveDate carries, while
        // UpdateTDArchive strips it.
        DateTime weekDate = DateTime.Today;

        if (archiveDate != null)
        {
            weekDate = archiveDate.Value;
        }
        if (weekMonday != null)
            weekDate = new DateTime(weekMonday.Value);

        // The week is identified by its Sunday. The days_of_week lookup matches this Sunday
        // exactly, and the class group lookup uses the Monday of the same week.
        DateTime sundayDateForSelectedDate = weekDate.Date.ToSundayOfTheWeek().Value;

        using TDSContext context = contextProvider.CreateTDSContext();

        // The lesson planner is built once and reused for every day of the loop below.
        LessonPlanningData lessonPlanningData = new LessonPlanningData(weekDate, currentUserId, calendarId, contextProvider: contextProvider);

        ScheduleManager schMgr = new ScheduleManager(calendarId, userId: currentUserId, contextProvider: contextProvider);
        // These are the class groups that get archived for the week, one Archive_ClassGroup each.
        List<TDS_ClassGroup> classGroups = await schMgr.GetClassGroupsForPlanning(sundayDateForSelectedDate.ToMondayOfTheWeek().Value);

        // Managements are loaded once, so each class group can find its management name in memory
        // instead of querying again.
        List<TDS_Management> managements = await context.Managements.Where(x => x.Calendar_ID == calendarId).ToListAsync();

        FilterFinanceData fd = new FilterFinanceData { Calendar_ID = calendarId };

        // The teacher list is filtered only by calendar ID, with FilterFinanceData as the carrier.
        var validTeachers = await new DataManager(contextProvider: contextProvider).GetFilteredTeachersForCalendar(fd);

        // Only days_of_week rows whose WeekDate falls on the chosen Sunday are used. The calendar
        // row below reads the first of them.
        List<days_of_week> DOW = await context.Days_Of_Weeks.Where(x => x.Calendar_ID == calendarId && x.WeekDate.Date == sundayDateForSelectedDate).OrderBy(x => x.WeekDate).ToListAsync();

        // The live calendar is mapped into an archive calendar. ArchiveDate defaults to the
        // current time when archiveDate is null. WeekStart and WeekEnd come from the first
        // days_of_week row. With no such row, First throws and nothing is archived.
        Archive_Calendar ac = new Archive_Calendar(AutoMapperHelper.Mapper.Map<TDS_Calendar>(await context.Calendars.Where(x => x.ID == calendarId).FirstOrDefaultAsync())) { ArchiveDate = archiveDate == null ? DateTime.Now : archiveDate.Value, WeekStart = DOW.First().WeekStart.Value, WeekEnd = DOW.First().WeekEnd.Value };
        // The calendar record is updated and saved before any child row is built, because each
        // child reads ac.ID.
        await ac.Update(currentUserId, contextProvider: contextProvider);
        await ac.SaveAsync(false);


        // Class groups are archived in category order, then by name within each category.
        foreach (var cg in classGroups.OrderBy(x => x.ClassGroupCategory).ThenBy(x => x.ClassGroupName))
        {
            try
            {
                // A class group with no matching management gets an empty ManagementName rather
                // than null.
                TDS_Management m = managements.Where(x => x.ID == cg.ManagementID).FirstOrDefault();

                // Each archived group is flagged IsArchived and stamped with the same ArchiveDate
                // rule as the calendar: archiveDate, or now when it is null.
                Archive_ClassGroup acg = new Archive_ClassGroup(cg) { Archive_CalendarID = ac.ID, ManagementName = m != null ? m.ManagementName : string.Empty, IsArchived = true, ArchiveDate = archiveDate == null ? DateTime.Now : archiveDate.Value };
                await acg.Update(currentUserId, contextProvider: contextProvider);
                await acg.SaveAsync(false);
            }
            catch (Exception ex)
            {
                // A group whose archive row fails to build or save is skipped, and the remaining
                // groups are still archived.
                continue;
            }

        }

        // The list starts with teacher ID 0 and then adds each valid teacher's ID.
        // GetArchiveLessonForGroup treats TeacherID 0 as the rows it returns when includeTeacher
        // is false.
        List<int> teacherIds = [0];

        // When the teacher lookup returns null, only ID 0 is queried.
        if (validTeachers != null)
            teacherIds.AddRange(validTeachers.Select(x => x.ID));

        // These are the dates of the week that ends on the chosen Sunday, from Monday through
        // Sunday. The loop below walks them one at a time.
        List<DateTime> daysInWeek = new DateTimeHelper().GetWeekDatesForDate(sundayDateForSelectedDate, DayOfWeek.Monday, DayOfWeek.Sunday);






        // For each day the order is the same: events, then bell schedules, then the timetable. The
        // timetable step is reached only when the day has a bell schedule.
        foreach (var day in daysInWeek)
        {
            // The event range is that single day, with the end passed as day.Date.
            List<TDS_CalendarEvent> calendarItems = await new CalendarEventData(contextProvider: contextProvider).GetCalendarEvents(calendarId, currentUserId: currentUserId, startDate: day, endDate: day.Date, includeAllDetails: true);

            foreach (TDS_CalendarEvent evt in calendarItems)
            {
                try
                {
                    // Each child row is stamped with the Sunday of its own day's week, not the
                    // calendar row's ArchiveDate. All days of one run therefore share one stamp.
                    Archive_CalendarEvent archiveCalendarEvent = new Archive_CalendarEvent(evt) { Archive_CalendarID = ac.ID, ArchiveDate = day.ToSundayOfTheWeek().Value };
                    await archiveCalendarEvent.Update(currentUserId, contextProvider: contextProvider);
                    await archiveCalendarEvent.SaveAsync(false);
                }
                catch (Exception ex)
                {
                    // A failing event is skipped, and later events and the day's other steps still
                    // run.
                    continue;
                }
            }

            List<TDS_Bell_Schedule> bellSchedules = await new CalendarDateData(contextProvider: contextProvider).GetBellSchedule(currentUserId, calendarId, day);

            // A day with no bell schedule ends here. Its events are already archived, but none of
            // its lessons are.
            if (bellSchedules.Count == 0)
                continue;

            foreach (TDS_Bell_Schedule bellSchedule in bellSchedules)
            {
                try
                {
                    // Bell schedules get the same per-row Sunday stamp and skip-on-failure
                    // handling as events.
                    Archive_BellSchedule archiveBellSchedule = new Archive_BellSchedule(bellSchedule) { Archive_CalendarID = ac.ID, ArchiveDate = day.ToSundayOfTheWeek().Value };
                    await archiveBellSchedule.Update(currentUserId, contextProvider: contextProvider);
                    await archiveBellSchedule.SaveAsync(false);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }


            // The timetable is fetched for teacher 0 and every valid teacher, for this one day
            // only.
            List<DOW_Lesson> timetableCLS = await lessonPlanningData.GetTimetableForTeachersGroups(teacherIds, day, day, includeMRCGs);

            // A null or empty timetable skips the lesson step for this day.
            if (timetableCLS == null || timetableCLS.Count == 0) continue;

            // The lesson cycle is filled relative to archiveDate, or today, not relative to the
            // day being archived.
            timetableCLS = DateHelpers.Fill_ClassGroupLessonCycle(timetableCLS, archiveDate.GetValueOrDefault(DateTime.Today));

            foreach (var tt in timetableCLS)
            {

                try
                {
                    // When ToSundayOfTheWeek yields no value, the row is stamped with the day
                    // itself.
                    Archive_TD archiveTD = new Archive_TD(tt) { Archive_CalendarID = ac.ID, ArchiveDate = day.ToSundayOfTheWeek().GetValueOrDefault(day) };
                    await archiveTD.Update(currentUserId, contextProvider: contextProvider);
                    await archiveTD.SaveAsync(false);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
        }

        // The run ends with one bulk save on the context created at the start.
        DbContextBulkTransaction.BulkSaveChanges(context);
    }

    /// <summary>
    /// Repeats the steps of CreateTDArchive with a few differences. weekDate is stripped to its
    /// date. The managements, days_of_week and calendar reads go through the lesson planner's own
    /// context instead of a new one. The final bulk save runs on that same planner context. Each
    /// call still adds a new Archive_Calendar row and fresh child rows; existing archive rows are
    /// not looked up or changed here.
    /// </summary>
    public async static Task UpdateTDArchive(int calendarId, int? weekMonday, DateTime? archiveDate = null, ProgressBarManager? progressBarManager = null, bool includeMRCGs = false, int currentUserId = 0, ITDSContextProvider? contextProvider = null)
    {
        if (contextProvider == null)
            contextProvider = new TDSContextProvider();


        await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);

        DateTime weekDate = DateTime.Today;

        if (archiveDate != null)
        {
            // Unlike CreateTDArchive, the time of day is dropped here, so the lesson planner gets
            // a midnight date.
            weekDate = archiveDate.Value.Date;
        }
        if (weekMonday != null)
            weekDate = new DateTime(weekMonday.Value).Date;

        DateTime sundayDateForSelectedDate = weekDate.Date.ToSundayOfTheWeek().Value;


        LessonPlanningData lessonPlanningData = new LessonPlanningData(weekDate, currentUserId, calendarId, contextProvider: contextProvider);

        ScheduleManager schMgr = new ScheduleManager(calendarId, userId: currentUserId, contextProvider: contextProvider);
        List<TDS_ClassGroup> classGroups = await schMgr.GetClassGroupsForPlanning(sundayDateForSelectedDate.ToMondayOfTheWeek().Value);

        // The lesson planner's context serves every direct query in this method, so no separate
        // context is created.
        List<TDS_Management> managements = await lessonPlanningData._context.Managements.Where(x => x.Calendar_ID == calendarId).ToListAsync();

        FilterFinanceData fd = new FilterFinanceData { Calendar_ID = calendarId };

        var validTeachers = await new DataManager(contextProvider: contextProvider).GetFilteredTeachersForCalendar(fd);

        List<days_of_week> DOW = await lessonPlanningData._context.Days_Of_Weeks.Where(x => x.Calendar_ID == calendarId && x.WeekDate.Date == sundayDateForSelectedDate).OrderBy(x => x.WeekDate).ToListAsync();

        // The same rule applies as in CreateTDArchive: at least one days_of_week row for the
        // Sunday is needed, or First throws.
        Archive_Calendar ac = new Archive_Calendar(AutoMapperHelper.Mapper.Map<TDS_Calendar>(await lessonPlanningData._context.Calendars.Where(x => x.ID == calendarId).FirstOrDefaultAsync())) { ArchiveDate = archiveDate == null ? DateTime.Now : archiveDate.Value, WeekStart = DOW.First().WeekStart.Value, WeekEnd = DOW.First().WeekEnd.Value };
        await ac.Update(currentUserId, contextProvider: contextProvider);
        await ac.SaveAsync(false);


        foreach (var cg in classGroups.OrderBy(x => x.ClassGroupCategory).ThenBy(x => x.ClassGroupName))
        {
            try
            {
                TDS_Management m = managements.Where(x => x.ID == cg.ManagementID).FirstOrDefault();

                Archive_ClassGroup acg = new Archive_ClassGroup(cg) { Archive_CalendarID = ac.ID, ManagementName = m != null ? m.ManagementName : string.Empty, IsArchived = true, ArchiveDate = archiveDate == null ? DateTime.Now : archiveDate.Value };
                await acg.Update(currentUserId, contextProvider: contextProvider);
                await acg.SaveAsync(false);
            }
            catch (Exception ex)
            {
                continue;
            }

        }

        List<int> teacherIds = [0];

        if (validTeachers != null)
            teacherIds.AddRange(validTeachers.Select(x => x.ID));

        List<DateTime> daysInWeek = new DateTimeHelper().GetWeekDatesForDate(sundayDateForSelectedDate, DayOfWeek.Monday, DayOfWeek.Sunday);






        foreach (var day in daysInWeek)
        {
            List<TDS_CalendarEvent> calendarItems = await new CalendarEventData(contextProvider: contextProvider).GetCalendarEvents(calendarId, currentUserId: currentUserId, startDate: day, endDate: day.Date, includeAllDetails: true);

            foreach (TDS_CalendarEvent evt in calendarItems)
            {
                try
                {
                    Archive_CalendarEvent archiveCalendarEvent = new Archive_CalendarEvent(evt) { Archive_CalendarID = ac.ID, ArchiveDate = day.ToSundayOfTheWeek().Value };
                    await archiveCalendarEvent.Update(currentUserId, contextProvider: contextProvider);
                    await archiveCalendarEvent.SaveAsync(false);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }

            List<TDS_Bell_Schedule> bellSchedules = await new CalendarDateData(contextProvider: contextProvider).GetBellSchedule(currentUserId, calendarId, day);

            if (bellSchedules.Count == 0)
                continue;

            foreach (TDS_Bell_Schedule bellSchedule in bellSchedules)
            {
                try
                {
                    Archive_BellSchedule archiveBellSchedule = new Archive_BellSchedule(bellSchedule) { Archive_CalendarID = ac.ID, ArchiveDate = day.ToSundayOfTheWeek().Value };
                    await archiveBellSchedule.Update(currentUserId, contextProvider: contextProvider);
                    await archiveBellSchedule.SaveAsync(false);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }


            List<DOW_Lesson> timetableCLS = await lessonPlanningData.GetTimetableForTeachersGroups(teacherIds, day, day, includeMRCGs);

            if (timetableCLS == null || timetableCLS.Count == 0) continue;

            timetableCLS = DateHelpers.Fill_ClassGroupLessonCycle(timetableCLS, archiveDate.GetValueOrDefault(DateTime.Today));

            foreach (var tt in timetableCLS)
            {

                try
                {
                    Archive_TD archiveTD = new Archive_TD(tt) { Archive_CalendarID = ac.ID, ArchiveDate = day.ToSundayOfTheWeek().GetValueOrDefault(day) };
                    await archiveTD.Update(currentUserId, contextProvider: contextProvider);
                    await archiveTD.SaveAsync(false);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
        }

        // The bulk save runs on the planner's context, which is the one the queries above used.
        DbContextBulkTransaction.BulkSaveChanges(lessonPlanningData._context);
    }

    /// <summary>
    /// Finds the most recent archive calendar and then the archives that share its review period.
    /// The result holds the latest entry first and then up to 100 related entries. stampedOnly
    /// restricts both queries to stamped archives, and isByWeek restricts the first query to rows
    /// without ArchiveDate_Ticks, which the second query reports as IsWeek.
    /// </summary>
    public async static Task<List<ArchiveDate>?> GetLatestTDArchive(int calendarId, bool stampedOnly = false, bool isByWeek = false, int currentUserId = 0)
    {
        try
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);

            using TDSContext context = new TDSContext(); 
            // The last ordering, by ID descending, decides which row Take(1) keeps, so the latest
            // archive is the matching row with the highest ID.
            List<ArchiveDate> latest = await context.Archive_Calendars
            .Where(x => x.Calendar_ID == calendarId && (!stampedOnly || x.StampedAsArchive) && (!isByWeek || !x.ArchiveDate_Ticks.HasValue))
                .OrderBy(x => x.ArchiveDate)
                .Select(x => new ArchiveDate { ArchiveCalendarId = x.ID, ArchiveDate = x.ArchiveDate })
                .OrderByDescending(x => x.ArchiveCalendarId)
                .Take(1)
                .ToListAsync();

            if (latest != null && latest.Count > 0)
            {
                // An ArchiveDate of DateTime.MaxValue marks the archive as Current; any other date
                // marks it Historic.
                latest.Last().ReviewPeriod = latest.Last().ArchiveDate == DateTime.MaxValue ? "Current" : "Historic";

                // Related rows are of two kinds. Rows with ticks must share the year and month of
                // the latest ArchiveDate. Rows without ticks must fall after the latest
                // ArchiveDate and no later than its ToSundayOfTheWeek date. Example: a latest date
                // of 12 March takes every ticked row of that March, plus unticked rows dated after
                // 12 March up to that Sunday. Every related row inherits the latest row's
                // ReviewPeriod.
                latest.AddRange(await context.Archive_Calendars
            .Where(x => x.Calendar_ID == calendarId && (!stampedOnly || x.StampedAsArchive) &&
            ((x.ArchiveDate_Ticks != null && x.ArchiveDate_Year == latest.First().ArchiveDate.Year && x.ArchiveDate_Month == latest.First().ArchiveDate.Month) ||
            (x.ArchiveDate_Ticks == null && x.ArchiveDate.Date > latest.First().ArchiveDate && x.ArchiveDate.Date <= latest.First().ArchiveDate.Date.ToSundayOfTheWeek().Value)))
                .Select(x => new ArchiveDate { ArchiveCalendarId = x.ID, ArchiveDate = x.ArchiveDate, ReviewPeriod = latest.First().ReviewPeriod, Exists = true, IsInRange = true, ArchiveDate_Ticks = x.ArchiveDate_Ticks, IsWeek = !x.ArchiveDate_Ticks.HasValue })
                .OrderByDescending(x => x.ArchiveCalendarId)
                .Take(100)
                .ToListAsync());
            }

            // An empty result becomes null, so callers test for null rather than for an empty
            // list.
            return latest == null || latest.Count == 0 ? null : latest;
        }
        catch (Exception ex)
        {
            // Any failure, including a failed access check, also yields null.
            return null;
        }
    }

    /// <summary>
    /// Synchronous twin of GetLatestTDArchive with the same filters, ordering and result shape. It
    /// uses the synchronous access check and synchronous query calls.
    /// </summary>
    public static List<ArchiveDate>? GetLatestTDArchiveSync(int calendarId, bool stampedOnly = false, bool isByWeek = false, int currentUserId = 0)
    {
        try
        {
            DataAccessSecurity.CheckCalendarAccessSync(calendarId, currentUserId);

            using TDSContext context = new TDSContext(); 
            List<ArchiveDate> latest = context.Archive_Calendars
            .Where(x => x.Calendar_ID == calendarId && (!stampedOnly || x.StampedAsArchive) && (!isByWeek || x.ArchiveDate_Ticks == null))
                .OrderBy(x => x.ArchiveDate)
                .Select(x => new ArchiveDate { ArchiveCalendarId = x.ID, ArchiveDate = x.ArchiveDate })
                .OrderByDescending(x => x.ArchiveCalendarId)
                .Take(1)
                .ToList();

            if (latest != null && latest.Count > 0)
            {
                latest.Last().ReviewPeriod = latest.Last().ArchiveDate == DateTime.MaxValue ? "Current" : "Historic";

                latest.AddRange(
                    context.Archive_Calendars
            .Where(x => x.Calendar_ID == calendarId && (!stampedOnly || x.StampedAsArchive) &&
            ((x.ArchiveDate_Ticks != null && x.ArchiveDate_Year == latest.First().ArchiveDate.Year && x.ArchiveDate_Month == latest.First().ArchiveDate.Month) ||
            (x.ArchiveDate_Ticks == null && x.ArchiveDate.Date > latest.First().ArchiveDate && x.ArchiveDate.Date <= latest.First().ArchiveDate.Date.ToSundayOfTheWeek().Value)))
                .Select(x => new ArchiveDate { ArchiveCalendarId = x.ID, ArchiveDate = x.ArchiveDate, ReviewPeriod = latest.First().ReviewPeriod, Exists = true, IsInRange = true, ArchiveDate_Ticks = x.ArchiveDate_Ticks, IsWeek = !x.ArchiveDate_Ticks.HasValue }).OrderByDescending(x => x.ArchiveCalendarId)
                .Take(100)
                .ToList());
            }

            return latest == null || latest.Count == 0 ? null : latest;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Lists archive dates that fall in the window around currentDate bounded by its
    /// PreviousSunday(false) and NextSunday(false) dates, both ends included. Only the last date in
    /// ArchiveDate order gets a ReviewPeriod.
    /// </summary>
    public async static Task<List<ArchiveDate>?> GetTDArchiveDates(int calendarId, DateTime currentDate, bool stampedOnly = false, int currentUserId = 0)
    {
        try
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);

            using TDSContext context = new TDSContext(); 
            List<ArchiveDate> archided = await context.Archive_Calendars
            .Where(x => x.Calendar_ID == calendarId && (!stampedOnly || x.StampedAsArchive) && (x.ArchiveDate.Date >= currentDate.Date.PreviousSunday(false) && x.ArchiveDate.Date <= currentDate.Date.NextSunday(false)))
                .OrderBy(x => x.ArchiveDate)
                .Select(x => new ArchiveDate { ArchiveCalendarId = x.ID, ArchiveDate = x.ArchiveDate })
                .ToListAsync();

            if (archided != null && archided.Count > 0)
            {
                // Only the last entry is labelled: Current for DateTime.MaxValue, Historic
                // otherwise. Every other entry keeps the model's default.
                archided.Last().ReviewPeriod = archided.Last().ArchiveDate == DateTime.MaxValue ? "Current" : "Historic";
            }

            return archided == null || archided.Count == 0 ? null : archided;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Lists archive dates between bottom and top inclusive. Either bound may be null to leave that
    /// side open.
    /// </summary>
    public async static Task<List<ArchiveDate>?> GetTDArchiveDatesList(int calendarId, DateTime? top, DateTime? bottom, bool stampedOnly = false, int currentUserId = 0)
    {
        try
        {

            await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);


            using TDSContext context = new TDSContext(); 
            // A null bound falls back to the row's own date, so that comparison is always true.
            // Example: bottom null and top 30 June keep every row dated up to 30 June.
            List<ArchiveDate> archided = await context.Archive_Calendars
            .Where(x => x.Calendar_ID == calendarId && (!stampedOnly || x.StampedAsArchive) && ((x.ArchiveDate.Date >= bottom.GetValueOrDefault(x.ArchiveDate.Date) && x.ArchiveDate.Date <= top.GetValueOrDefault(x.ArchiveDate.Date))))
                .OrderBy(x => x.ArchiveDate)
                .Select(x => new ArchiveDate { ArchiveCalendarId = x.ID, ArchiveDate = x.ArchiveDate })
                .ToListAsync();

            if (archided != null && archided.Count > 0)
            {
                // The same rule applies as in GetTDArchiveDates: only the last entry gets Current
                // or Historic.
                archided.Last().ReviewPeriod = archided.Last().ArchiveDate == DateTime.MaxValue ? "Current" : "Historic";
            }

            return archided == null || archided.Count == 0 ? null : archided;
        }
        catch (Exception ex)
        {

            return null;
        }
    }

    /// <summary>
    /// Returns archived calendars for one review period, newest ID first. A selectedDate that has
    /// ticks matches rows with the same ticks; a selectedDate without ticks matches rows on the
    /// same calendar day. The database orders by ArchiveDate, and the list is then re-sorted in
    /// memory by ID descending.
    /// </summary>
    public async static Task<List<TDS_Calendar>?> GetCalendarsByReviewPeriod(int calendarId, ArchiveDate? selectedDate, bool stampedOnly = false)
    {
        try
        {
            using TDSContext context = new TDSContext(); 
            return (await context.Archive_Calendars
            .Where(x => x.SchoolID == calendarId && (!stampedOnly || x.StampedAsArchive) && (selectedDate.ArchiveDate_Ticks.HasValue && x.ArchiveDate_Ticks == selectedDate.ArchiveDate_Ticks || !selectedDate.ArchiveDate_Ticks.HasValue && x.ArchiveDate.Date == selectedDate.ArchiveDate.Date))
                .OrderBy(x => x.ArchiveDate)
                .Select(x => AutoMapperHelper.Mapper.Map<TDS_Calendar>(x.ConvertToCalendar()))
                .ToListAsync())
                .OrderByDescending(x => x.ID)
                .ToList();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }


    /// <summary>
    /// Returns the school's archived calendars dated from bottom to top inclusive, newest ID first.
    /// A null top means no upper bound.
    /// </summary>
    private async static Task<List<TDS_Calendar>> GetCalendarsInDateRange(int schoolId, DateTime bottom, DateTime? top, bool stampedOnly = false)
    {
        try
        {
            using TDSContext context = new TDSContext(); 
            // A null top becomes DateTime.MaxValue.Date, so the range runs to the end of time.
            var results = (await context.Archive_Calendars.Where(x => x.SchoolID == schoolId && (!stampedOnly || x.StampedAsArchive) && (x.ArchiveDate.Date >= bottom.Date && x.ArchiveDate.Date <= top.GetValueOrDefault(DateTime.MaxValue.Date)))
                .OrderBy(x => x.ArchiveDate)
                .Select(x => AutoMapperHelper.Mapper.Map<TDS_Calendar>(x.ConvertToCalendar()))
                .ToListAsync())
                .OrderByDescending(x => x.ID)
                .ToList();

            // When the range is empty, the fallback returns every archived calendar of the school,
            // but only if top was null. With a top given, the fallback condition is false and the
            // list comes back empty.
            if (results == null || results.Count == 0)
            {
                return
                    await context.Archive_Calendars.Where(x => x.SchoolID == schoolId && (!stampedOnly || x.StampedAsArchive) && top.GetValueOrDefault(DateTime.MaxValue).CompareTo(DateTime.MaxValue) == 0)
                        .Select(x => AutoMapperHelper.Mapper.Map<TDS_Calendar>(x.ConvertToCalendar())).ToListAsync();
            }

            return results;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns the raw archived class group entity after the group access check.
    /// GetArchivedClassGroup returns the model wrapper of the same row.
    /// </summary>
    public async static Task<Archive_ClassGroup?> GetArchivedGroup(int archivedGroupId, int? currentUserId = null)
    {
        try
        {
            await DataAccessSecurity.CheckArchivedClassGroupAccess(archivedGroupId, currentUserId);


            using TDSContext context = new TDSContext(); 
            return await context.Archive_ClassGroups.Where(x => x.ID == archivedGroupId).FirstOrDefaultAsync();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Lists teachers that have archived lesson rows in the archives GetValidArchives picks for
    /// this date. No Distinct is applied, so a teacher appears once per matching lesson row. The
    /// name comes from the HR record's person.
    /// </summary>
    public async static Task<List<IdName>?> GetArchivedTeachersForSchoolYear(int calendarId, DateTime date, int currentUserId)
    {
        try
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);

            using TDSContext context = new TDSContext(); 
            return await GetValidArchives(calendarId, date, context).Join(context.Archive_TDs, cal => cal.ID, td => td.Archive_CalendarID, (cal, td) => new { cal, td }).Join(context.Teachers, td => td.td.TeacherID, tch => tch.ID, (td, tch) => new { td, tch }).Join(context.HR_Records, ctch => ctch.tch.HRRecord_ID, hr => hr.ID, (ctch, hr) => new { ctch.td.cal, ctch.td.td, ctch.tch, hr }).Select(x => new IdName { Id = x.tch.ID, Name = x.hr.Person.Value.Value!.FullName }).ToListAsync();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Lists class groups stored under the archives GetValidArchives picks for this date.
    /// </summary>
    public async static Task<List<IdName>?> GetArchivedClassGroupsForSchoolYear(int calendarId, DateTime date, int currentUserId)
    {
        try
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);

            using TDSContext context = new TDSContext(); 
            return await GetValidArchives(calendarId, date, context).Join(context.Archive_ClassGroups, cal => cal.ID, cg => cg.Archive_CalendarID, (cal, cg) => new { cal, cg }).Select(x => new IdName { Id = x.cg.ID, Name = x.cg.ClassGroupName }).ToListAsync();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Runs the same join as GetArchivedTeachersForSchoolYear but fills only Name. The list is then
    /// passed through ModelHelper.CastQuery.
    /// </summary>
    public async static Task<List<IdName>?> GetArchivedUsers(int calendarId, DateTime date, int currentUserId)
    {
        try
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, currentUserId);

            using TDSContext context = new TDSContext(); 
            return ModelHelper.CastQuery<IdName>(await GetValidArchives(calendarId, date, context).Join(context.Archive_TDs, cal => cal.ID, td => td.Archive_CalendarID, (cal, td) => new { cal, td }).Join(context.Teachers, td => td.td.TeacherID, tch => tch.ID, (td, tch) => new { td, tch }).Join(context.HR_Records, ctch => ctch.tch.HRRecord_ID, hr => hr.ID, (ctch, hr) => new { ctch.td.cal, ctch.td.td, ctch.tch, hr }).Select(x => new IdName { Name = x.hr.Person.Value.Value!.FullName }).ToListAsync());
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the archived lessons linked to one archived lesson row, widened to related rows of
    /// the same teacher. The mode flags are tried in order: forPeriod, then forRollClass, then
    /// forMrcg; with none of them set, only the row itself is used. Every candidate is kept to the
    /// same archive calendar, the same WeekStart date and teacherId. A missing row, a failed access
    /// check or any error returns null.
    /// </summary>
    public async static Task<List<Model.TDArchive.Lesson>?> GetArchivedLessonsForTeacher(DateTime date, int teacherId, int archiveId, bool forPeriod, bool forRollClass, bool forMrcg, bool includeComposite, bool includeMRCGs, int currentUserId)
    {
        try
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(archiveId, currentUserId);

            using TDSContext context = new TDSContext();
            var archivedLesson = await context.Archive_TDs.Where(x => x.ID == archiveId).FirstOrDefaultAsync();

            // The seed row supplies the archive calendar, week, period, roll class and MRCG that
            // the candidate queries match against.
            if (archivedLesson == null)
                throw new Exception("Archive not found");

            LessonKey2<int, int, int, string, string, int, int, int>[]? lessonData = null;

            // forPeriod candidates share the seed's TimeframeOrderNo. forRollClass candidates
            // share its roll class, and forMrcg candidates share its MRCG.
            if (forPeriod)
            {
                lessonData = await context.Archive_TDs.Where(x => x.Archive_CalendarID == archivedLesson.Archive_CalendarID && x.WeekStart.Value.Date == archivedLesson.WeekStart.Value.Date && x.TeacherID == teacherId && x.TimeframeOrderNo == archivedLesson.TimeframeOrderNo)
                .Select(x => new LessonKey2<int, int, int, string, string, int, int, int> { ID = x.ID, MRCGID = x.MRCGID, RollClassCode = x.RollClassCode, Lesson_Name = x.Lesson_Name, Period = x.Period, TimeframeOrderNo = x.TimeframeOrderNo, TeacherID = x.TeacherID, GroupRowID = x.GroupRowID }).ToArrayAsync();
            }
            else if (forRollClass)
            {
                lessonData = await context.Archive_TDs.Where(x => x.Archive_CalendarID == archivedLesson.Archive_CalendarID && x.WeekStart.Value.Date == archivedLesson.WeekStart.Value.Date && x.TeacherID == teacherId && x.RollClassCode == archivedLesson.RollClassCode)
                .Select(x => new LessonKey2<int, int, int, string, string, int, int, int> { ID = x.ID, MRCGID = x.MRCGID, RollClassCode = x.RollClassCode, Lesson_Name = x.Lesson_Name, Period = x.Period, TimeframeOrderNo = x.TimeframeOrderNo, TeacherID = x.TeacherID, GroupRowID = x.GroupRowID }).ToArrayAsync();
            }
            else if (forMrcg)
            {
                lessonData = await context.Archive_TDs.Where(x => x.Archive_CalendarID == archivedLesson.Archive_CalendarID && x.WeekStart.Value.Date == archivedLesson.WeekStart.Value.Date && x.TeacherID == teacherId && x.MRCGID == archivedLesson.MRCGID)
                .Select(x => new LessonKey2<int, int, int, string, string, int, int, int> { ID = x.ID, MRCGID = x.MRCGID, RollClassCode = x.RollClassCode, Lesson_Name = x.Lesson_Name, Period = x.Period, TimeframeOrderNo = x.TimeframeOrderNo, TeacherID = x.TeacherID, GroupRowID = x.GroupRowID }).ToArrayAsync();
            }
            else
            {
                lessonData = await context.Archive_TDs.Where(x => x.Archive_CalendarID == archivedLesson.Archive_CalendarID && x.WeekStart.Value.Date == archivedLesson.WeekStart.Value.Date && x.TeacherID == teacherId && x.ID == archiveId)
                .Select(x => new LessonKey2<int, int, int, string, string, int, int, int> { ID = x.ID, MRCGID = x.MRCGID, RollClassCode = x.RollClassCode, Lesson_Name = x.Lesson_Name, Period = x.Period, TimeframeOrderNo = x.TimeframeOrderNo, TeacherID = x.TeacherID, GroupRowID = x.GroupRowID }).ToArrayAsync();
            }

            // Each archive row of the same calendar and week is joined on GroupRowID to the
            // Archive_Lessons stored under archiveId. This gives each row its
            // CancellationReasonID.
            var lessons = await context.Archive_TDs.Where(x => x.Archive_CalendarID == archivedLesson.Archive_CalendarID && x.WeekStart.Value.Date == archivedLesson.WeekStart.Value.Date)
            .Select(x => new LessonKey2<int, int, int, string, string, int, int, int> { ID = x.ID, MRCGID = x.MRCGID, RollClassCode = x.RollClassCode, Lesson_Name = x.Lesson_Name, Period = x.Period, TimeframeOrderNo = x.TimeframeOrderNo, TeacherID = x.TeacherID, GroupRowID = x.GroupRowID }).Join(context.Archive_Lessons.Where(x => x.Archive_TDID == archiveId), to => to.GroupRowID, an => an.GroupRowID, (to, an) => new Model.TDArchive.Lesson() { ArchiveTDID = archiveId, TimetableID = to.ID, TimeframeOrderNo = to.TimeframeOrderNo, GroupRowID = to.GroupRowID, CancellationReasonID = an.CancellationReasonID }).ToListAsync();

            // Each candidate a that has a lesson b is widened to every candidate c that shares its
            // ID or the mode's key: period, roll class (plus period when forPeriod is also set),
            // MRCG plus period, or period plus teacher when includeComposite is set. When
            // includeMRCGs is false and a mode flag is set, rows with a nonzero MRCGID are
            // dropped. Each c takes b's cancellation reason.
            return (from a in lessonData
                    join b in lessons on a.ID equals b.TimetableID
                    from c in lessonData
                    where (a.ID == c.ID || (forPeriod && !forRollClass && a.TimeframeOrderNo == c.TimeframeOrderNo || (forRollClass && a.RollClassCode == c.RollClassCode && (!forPeriod || a.TimeframeOrderNo == c.TimeframeOrderNo) || (forMrcg && a.MRCGID == c.MRCGID && a.TimeframeOrderNo == c.TimeframeOrderNo || includeComposite && a.TimeframeOrderNo == c.TimeframeOrderNo && a.TeacherID == c.TeacherID)))) && (!(!includeMRCGs && c.MRCGID != 0) || !(forPeriod || forRollClass || forMrcg))
                    select new Model.TDArchive.Lesson() { ArchiveTDID = archiveId, TimetableID = c.ID, TimeframeOrderNo = c.TimeframeOrderNo, GroupRowID = c.GroupRowID, CancellationReasonID = b.CancellationReasonID }).ToList();

        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns archived lesson rows for one archived class group and week. A row matches if it has
    /// the override period or roll class, or if its MRCGID or ID equals archivedGroupId. Failures,
    /// including a missing group, return null.
    /// </summary>
    public async static Task<List<Model.TDArchive.TDS_Archive_Lesson>?> GetArchiveLessonForGroup(DateTime date, int archivedGroupId, bool includeTeacher, bool includeComposite, int? periodOverride, int? rollGroupOverride, bool includeMRCGs, int currentUserId)
    {
        try
        {
            await DataAccessSecurity.CheckArchivedClassGroupAccess(archivedGroupId, currentUserId);

            using TDSContext context = new TDSContext();
            var archiveClassGroup = await context.Archive_ClassGroups.Where(x => x.ID == archivedGroupId).FirstOrDefaultAsync();

            if (archiveClassGroup == null)
                throw new Exception("Unable to find archived group");

            // WeekStart is compared by date only. includeTeacher false keeps only rows with
            // TeacherID 0; includeComposite false drops rows typed composite; includeMRCGs false
            // keeps only rows with MRCGID 0. An override applies only when it is non-null, so
            // GetValueOrDefault(-1) is never reached with null.
            return await context.Archive_TDs.Where(x => x.Archive_CalendarID == archiveClassGroup.Archive_CalendarID && x.WeekStart.Value.Date == date.Date && (((periodOverride != null && x.TimeframeOrderNo == periodOverride.GetValueOrDefault(-1)) || (rollGroupOverride != null && x.RollClassCode == rollGroupOverride.GetValueOrDefault(-1))) || x.MRCGID == archivedGroupId || x.ID == archivedGroupId) && (includeTeacher || x.TeacherID == 0) && (includeComposite || x.Lesson_Type != LessonType.composite.ToString()) && (includeMRCGs || x.MRCGID == 0))
                .Select(x => new TDS_Archive_Lesson(x)).ToListAsync();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a teacher's archived lesson rows for the week starting on date, plus rows that match
    /// an override period or roll class. Rows typed composite are dropped unless includeComposite
    /// is set.
    /// </summary>
    public async static Task<List<TDS_Archive_Lesson>?> GetArchiveLessonsForTeacher(DateTime date, int archivedTeacherId, bool includeComposite, int? periodOverride, int? rollGroupOverride, int currentUserId)
    {
        try
        {
            await DataAccessSecurity.CheckArchiveTeacherAccess(archivedTeacherId, currentUserId);

            using TDSContext context = new TDSContext();
            // Any one row of the teacher for this week identifies the archive calendar. The
            // WeekStart comparison here includes the time of day, unlike GetArchiveLessonForGroup.
            var archiveClassGroup = await context.Archive_TDs.Where(x => x.TeacherID == archivedTeacherId && x.WeekStart == date).FirstOrDefaultAsync();

            if (archiveClassGroup == null)
                throw new Exception("Unable to find archived group");

            return await context.Archive_TDs.Where(x => x.Archive_CalendarID == archiveClassGroup.Archive_CalendarID && x.WeekStart == date && (((periodOverride != null && x.TimeframeOrderNo == periodOverride.GetValueOrDefault(-1)) || (rollGroupOverride != null && x.RollClassCode == rollGroupOverride.GetValueOrDefault(-1))) || x.TeacherID == archivedTeacherId) && (includeComposite || x.Lesson_Type != LessonType.composite.ToString()))
                .Select(x => new TDS_Archive_Lesson(x)).ToListAsync();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns one archived lesson row after the lesson access check, or null when it is missing or
    /// when anything fails.
    /// </summary>
    public async static Task<TDS_Archive_Lesson?> GetArchiveLesson(int id, string? userId = null)
    {
        try
        {
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext(); 
            return await context.Archive_TDs.Where(x => x.ID == id).Select(x => new TDS_Archive_Lesson(x)).FirstOrDefaultAsync();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async static Task<Model.TDArchive.TDS_Attendance?> GetArchiveLessonAttendance(int id, string? userId = null)
    {
        try
        {
            // Check for access
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext();
            // The same id serves as the lesson ID for the access check and as the key of the
            // attendance row.
            var attendance = await context.Archive_Attendances.Where(x => x.ID == id).FirstOrDefaultAsync();
            return attendance == null ? null : new Model.TDArchive.TDS_Attendance(attendance);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async static Task<Model.TDArchive.TDS_LessonExemption?> GetArchiveLessonUnattendedReason(int id, string? userId = null)
    {
        try
        {
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext(); 
            // The same id also keys the lesson status row, which is returned as a lesson
            // exemption.
            var lessonStatus = await context.Archive_Lesson_Statuses.Where(x => x.ID == id).FirstOrDefaultAsync();
            return lessonStatus == null ? null : new Model.TDArchive.TDS_LessonExemption(lessonStatus);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async static Task<Model.TDArchive.TDS_Plan?> GetArchiveLessonPlan(int id, string? userId = null)
    {
        try
        {
            // Check for access
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext(); 
            // The same id is used for the access check and as the plan row key.
            var plan = await context.Archive_Plans.Where(x => x.ID == id).FirstOrDefaultAsync();
            return plan == null ? null : new Model.TDArchive.TDS_Plan(plan);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Picks one markbook of an archived lesson by position, starting at 0, in the order the query
    /// returns them.
    /// </summary>
    public async static Task<Model.TDArchive.TDS_Markbook?> GetArchiveLessonMarkbook(int id, int markbookNo = 0, string? userId = null)
    {
        try
        {
            // Check for access
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext(); 
            var markbooks = await context.Archive_MarkBooks.Where(x => x.Archive_TDID == id).ToListAsync();
            // With no markbooks, an empty TDS_Markbook is returned instead of null. A markbookNo
            // past the end throws inside the try, so the method returns null.
            return markbooks != null && markbooks.Count > 0 ? new Model.TDArchive.TDS_Markbook(markbooks[markbookNo]) : new TDS_Markbook();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the assessment columns of one markbook, chosen by position in the same way as
    /// GetArchiveLessonMarkbook.
    /// </summary>
    public async static Task<List<Model.TDArchive.TDS_MarkbookAssessment>?> GetArchiveLessonMarkbookAssessments(int id, int markbookNo, string? userId = null)
    {
        try
        {
            // Check for access
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext(); 
            var markbooks = await context.Archive_MarkBooks.Where(x => x.Archive_TDID == id).ToListAsync();
            // With no markbooks, the result is an empty list rather than null.
            return markbooks != null && markbooks.Count > 0 ? await context.Archive_MarkBookColumns.Where(x => x.Archive_MarkBookID == markbooks[markbookNo].ID).Select(x => new TDS_MarkbookAssessment(x)).ToListAsync() : new List<TDS_MarkbookAssessment>();
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async static Task<Model.TDArchive.TDS_MarkbookResult?> GetArchiveLessonMarkbookResult(int id, string? userId = null)
    {
        try
        {
            // Check for access
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext(); 
            // The same id is used for the access check and as the markbook result row key.
            var result = await context.Archive_MarkBookResults.Where(x => x.ID == id).FirstOrDefaultAsync();
            return result == null ? null : new Model.TDArchive.TDS_MarkbookResult(result);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Checks access against the filter's SchoolID, then resolves the archive calendar, maps it to
    /// a TDS_Calendar and lets the filter produce the data. There is no try block here, so errors
    /// reach the caller.
    /// </summary>
    public async static Task<FilteredData>? GetFilteredTDArchive(TDArchiveFilter filter, int archivedCalendarId, int currentUserId)
    {
        await DataAccessSecurity.CheckCalendarAccess(filter.SchoolID, currentUserId);

        return await filter.GetFilteredData(AutoMapperHelper.Mapper.Map<TDS_Calendar>(await GetCalendarByArchiveCalendarId(archivedCalendarId, currentUserId)));
    }

    public async static Task<Model.Archived_MyPrep?> GetArchiveTDMyPrep(int id, int currentUserId)
    {
        try
        {
            // The lesson access check takes the user ID as a string, so the int is converted here.
            await DataAccessSecurity.CheckLessonAccess(id, currentUserId.ToString());

            using TDSContext context = new TDSContext(); 
            var prep = await context.Archived_MyPreps.Where(x => x.ID == id).FirstOrDefaultAsync();
            return prep == null ? null : new Model.Archived_MyPrep(prep);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Reports whether the archive calendar that owns this archived lesson row is stamped. A
    /// missing row, a failed access check or any error yields false.
    /// </summary>
    public async static Task<bool> IsArchiveTDStampedAsArchive(int archiveTDId, int currentUserId)
    {
        try
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(archiveTDId, currentUserId);

            using TDSContext context = new TDSContext(); 
            var archiveTD = await context.Archive_TDs.Where(x => x.ID == archiveTDId).FirstOrDefaultAsync();
            if (archiveTD == null) throw new Exception("Archive not found");
            return await context.Archive_Calendars.Where(x => x.ID == archiveTD.Archive_CalendarID).AnyAsync(x => x.StampedAsArchive);
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Access is checked in two stages. The caller must first be signed in, and after the event is
    /// loaded they also need access to the school of its archive calendar.
    /// </summary>
    public async static Task<TDS_Event?> GetArchiveTDEvent(int id, int currentUserId)
    {
        TDS_Event? tdsEvent = null;

        await DataAccessSecurity.CheckSignedIn();

        using TDSContext context = new TDSContext(); 
        var eventData = await context.Archive_CalendarEvents.Where(x => x.ID == id).FirstOrDefaultAsync();

        // A missing event returns null before the school check runs.
        if (eventData == null)
            return null;

        // FirstAsync throws if the event's archive calendar row does not exist.
        await DataAccessSecurity.CheckSchoolAccess(await context.Archive_Calendars.Where(x => x.ID == eventData.Archive_CalendarID).Select(x => x.SchoolID).FirstAsync(), currentUserId);

        tdsEvent = new TDS_Event(eventData);

        return tdsEvent;
    }

    /// <summary>
    /// Returns archived events on one calendar day. Each optional filter narrows the result, and
    /// null skips it. The class group filter also passes events that apply to all class groups.
    /// Management and teacher are matched against the first element of their ID arrays. Only the
    /// signed-in check is made.
    /// </summary>
    public async static Task<List<TDS_Event>?> GetArchiveTDEvents(DateTime date, int? classGroupId = null, int? managementId = null, int? teacherId = null)
    {
        List<TDS_Event>? tdsEvents = null;

        await DataAccessSecurity.CheckSignedIn();

        using TDSContext context = new TDSContext(); 
        tdsEvents = await context.Archive_CalendarEvents
            .Where(x => x.Date.Date.CompareTo(date.Date) == 0 && (classGroupId == null || x.Archive_ClassGroupID == classGroupId || x.DoesApplyToAllClassGroups) && (managementId == null || x.Management_ID[0] == managementId) && (teacherId == null || x.Teacher_ID[0] == teacherId))
            .Select(x => new TDS_Event(x))
            .ToListAsync();

        return tdsEvents;
    }

    /// <summary>
    /// Covers additionalDays whole days starting at date, with the end left out. Example: 10 March
    /// with additionalDays 3 returns events dated 10, 11 and 12 March, and additionalDays 0 returns
    /// none. Empty or null ID arrays fail their filter rather than throw.
    /// </summary>
    public async static Task<List<TDS_Event>?> GetArchiveTDEventsForRange(DateTime date, int additionalDays, int? classGroupId = null, int? managementId = null, int? teacherId = null)
    {
        List<TDS_Event>? tdsEvents = null;

        await DataAccessSecurity.CheckSignedIn();

        using TDSContext context = new TDSContext();
        tdsEvents = await context.Archive_CalendarEvents
            .Where(x =>
                x.Date.Date >= date.Date &&
                x.Date.Date < date.AddDays(additionalDays).Date &&
                (classGroupId == null || x.Archive_ClassGroupID == classGroupId || x.DoesApplyToAllClassGroups) &&
                (managementId == null || (x.Management_ID != null && x.Management_ID.Length > 0 && x.Management_ID[0] == managementId)) &&
                (teacherId == null || (x.Teacher_ID != null && x.Teacher_ID.Length > 0 && x.Teacher_ID[0] == teacherId)))
            .OrderBy(x => x.Date)
            .Select(x => new TDS_Event(x))
            .ToListAsync();

        return tdsEvents;
    }

    /// <summary>
    /// Same as GetArchiveTDEventsForRange, except both ends of the range are included. Example: 10
    /// to 12 March returns events on all three days.
    /// </summary>
    public async static Task<List<TDS_Event>?> GetArchiveTDEventsForDateRange(DateTime startDate, DateTime endDate, int? classGroupId = null, int? managementId = null, int? teacherId = null)
    {
        List<TDS_Event>? tdsEvents = null;

        await DataAccessSecurity.CheckSignedIn();

        using TDSContext context = new TDSContext();
        tdsEvents = await context.Archive_CalendarEvents
            .Where(x =>
                x.Date.Date >= startDate.Date &&
                x.Date.Date <= endDate.Date &&
                (classGroupId == null || x.Archive_ClassGroupID == classGroupId || x.DoesApplyToAllClassGroups) &&
                (managementId == null || (x.Management_ID != null && x.Management_ID.Length > 0 && x.Management_ID[0] == managementId)) &&
                (teacherId == null || (x.Teacher_ID != null && x.Teacher_ID.Length > 0 && x.Teacher_ID[0] == teacherId)))
            .OrderBy(x => x.Date)
            .Select(x => new TDS_Event(x))
            .ToListAsync();

        return tdsEvents;
    }

    /// <summary>
    /// Today or a future date returns the school's live calendars. A past date returns archived
    /// calendars over a range chosen by where the date sits in the school year. Any error gives an
    /// empty list.
    /// </summary>
    public async static Task<List<TDS_Calendar>?> GetArchivedCalendars(int selectedSchoolId, DateTime selectedDate, bool stampedOnly = false)
    {
        try
        {
            using TDSContext context = new TDSContext(); 
            // CompareTo of 0 or less means selectedDate is today or later.
            if (DateTime.Now.Date.CompareTo(selectedDate.Date) <= 0)
            {
                return new List<TDS_Calendar>(await context.Calendars
                    .Where(x => x.School_ID == selectedSchoolId)
                    .Select(x => AutoMapperHelper.Mapper.Map<TDS_Calendar>(x))
                    .ToListAsync());
            }
            else
            {
                if (selectedDate.IsFirstDateOfSchoolYear())
                {
                    var previousYearDate = selectedDate.PreviousYear();

                    // PreviousYear returns a nullable value, so a null result leaves top null and
                    // the range has no upper bound.
                    return await GetCalendarsInDateRange(selectedSchoolId, selectedDate, previousYearDate?.NextYear());
                }
                else if (selectedDate.IsLastDateOfSchoolYear())
                {
                    var nextYearDate = selectedDate.NextYear();

                    return await GetCalendarsInDateRange(selectedSchoolId, selectedDate, nextYearDate);
                }
                else
                {
                    var year = selectedDate.Year;
                    var month = selectedDate.Date.Month;

                    // For any other past date, the range is its calendar month. Example: 15 March
                    // 2023 gives 1 March to 31 March 2023.
                    return await GetCalendarsInDateRange(selectedSchoolId, new DateTime(year, month, 1), new DateTime(year, month, 1).AddMonths(1).AddDays(-1));
                }
            }
        }
        catch (Exception ex)
        {
            return new List<TDS_Calendar>();
        }
    }

    /// <summary>
    /// The same id is used for the lesson access check and as the link row key.
    /// </summary>
    public async static Task<Model.TDArchive.TDS_Link?> GetArchiveLessonLink(int id, string? userId = null)
    {
        try
        {
            // Check for access
            await DataAccessSecurity.CheckLessonAccess(id, userId);

            using TDSContext context = new TDSContext();
            var link = await context.Archive_Links.Where(x => x.ID == id).FirstOrDefaultAsync();
            return link == null ? null : new Model.TDArchive.TDS_Link(link);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the model wrapper of an archived class group, or null when it is missing or anything
    /// fails.
    /// </summary>
    public async static Task<Model.TDArchive.TDS_ClassGroup?> GetArchivedClassGroup(int archivedGroupId, int? currentUserId = null)
    {
        try
        {
            await DataAccessSecurity.CheckArchivedClassGroupAccess(archivedGroupId, currentUserId);

            using TDSContext context = new TDSContext(); 
            var classGroup = await context.Archive_ClassGroups.Where(x => x.ID == archivedGroupId).FirstOrDefaultAsync();
            return classGroup == null ? null : new Model.TDArchive.TDS_ClassGroup(classGroup);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Pages through the allocations of the archives GetValidArchives picks for this date. Ordering
    /// by ID keeps page boundaries stable. Pages start at 0. Example: page 2 with pageSize 50 skips
    /// 100 rows and returns the next 50.
    /// </summary>
    public async static Task<IEnumerable<TDS_AllocationsArchive>?> GetArchivedAllocations(int calendarId, DateTime date, int page, int pageSize, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

        var result = new List<TDS_AllocationsArchive>();

        using TDSContext context = new TDSContext();
        var query = from p in context.Archive_Allocations
                    join q in GetValidArchives(calendarId, date, context) on p.Archive_TDID equals q.ID
                    orderby p.ID
                    select p;

        foreach (var data in await query.Skip(page * pageSize).Take(pageSize).ToListAsync())
        {
            result.Add(new TDS_AllocationsArchive(data));
        }

        return result;
    }


    /// <summary>
    /// Unpaged form of GetArchivedAllocations: it returns every matching allocation in ID order.
    /// </summary>
    public async static Task<IEnumerable<TDS_AllocationsArchive>?> GetArchivedAllocations(int calendarId, DateTime date, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

        var result = new List<TDS_AllocationsArchive>();

        using TDSContext context = new TDSContext();
        var query = (
                from p in context.Archive_Allocations
                join q in GetValidArchives(calendarId, date, context) on p.Archive_TDID equals q.ID
                orderby p.ID
                select p).ToListAsync();

        foreach (var data in await query)
        {
            result.Add(new TDS_AllocationsArchive(data));
        }

        return result;
    }

    /// <summary>
    /// Pages through the archived class groups of the archives GetValidArchives picks for this
    /// date. Paging works as in GetArchivedAllocations: page 1 with pageSize 20 returns rows 21 to
    /// 40 in ID order.
    /// </summary>
    public async static Task<IEnumerable<TDS_ClassGroupsArchive>?> GetArchivedClassGroups(int calendarId, DateTime date, int page, int pageSize, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

        TDS_ClassGroupsArchive[] result;

        using TDSContext context = new TDSContext();
        var query = from p in context.Archive_ClassGroups
                    join q in GetValidArchives(calendarId, date, context) on p.Archive_CalendarID equals q.ID
                    orderby p.ID
                    select new TDS_ClassGroupsArchive(p);

        result = await query.Skip(page * pageSize).Take(pageSize).ToArrayAsync();

        return result;
    }

    /// <summary>
    /// Unpaged form of GetArchivedClassGroups, in ID order.
    /// </summary>
    public async static Task<IEnumerable<TDS_ClassGroupsArchive>?> GetArchivedClassGroups(int calendarId, DateTime date, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

        var result = new List<TDS_ClassGroupsArchive>();

        using TDSContext context = new TDSContext();
        var query = from p in context.Archive_ClassGroups
                    join q in GetValidArchives(calendarId, date, context) on p.Archive_CalendarID equals q.ID
                    orderby p.ID
                    select p;

        // The query is enumerated synchronously while the context is still open.
        foreach (var data in query)
        {
            result.Add(new TDS_ClassGroupsArchive(data));
        }

        return result;
    }
}
