/*
 * Reads calendar-scoped records from the primary database for a data-file manager and writes the
 * current data file's calendar header back. Each reader opens its own TDSContext, filters by a
 * calendar id and applies a fixed sort. It materializes the rows to an array before the context is
 * disposed, and some readers wrap the rows in model types. Join-based readers combine allocation
 * link tables with the rows they point to. The save path takes the manager's DataFile, maps its
 * header fields onto a new database entity, persists it through the context, and tags the change
 * log with the resulting calendar id.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using DO_Calendar = SelteRia.DBData.Primary.Model.DO_Calendar;
using DO_CalendarActivityDay = SelteRia.DBData.Primary.Model.DO_CalendarActivityDay;
using DO_CalendarActivityTimeframe = SelteRia.DBData.Primary.Model.DO_CalendarActivityTimeframe;
using DO_CalendarActivityRollClass = SelteRia.DBData.Primary.Model.DO_CalendarActivityRollClass;
using DO_CalendarActivityRoom = SelteRia.DBData.Primary.Model.DO_CalendarActivityRoom;
using DO_CalendarActivityStudent = SelteRia.DBData.Primary.Model.DO_CalendarActivityStudent;
using DO_CalendarActivityTeacherRoomLink = SelteRia.DBData.Primary.Model.DO_CalendarActivityTeacherRoomLink;
using DO_CalendarActivityTeacher = SelteRia.DBData.Primary.Model.DO_CalendarActivityTeacher;
using DO_TeacherReplacement = SelteRia.DBData.Primary.Model.DO_TeacherReplacement;
using SelteRia.Data;
using DO_EmergencyTeacherAvailability = SelteRia.DBData.Primary.Model.DO_EmergencyTeacherAvailability;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers;

public partial class DOFFileManager : DataFileManager<DOF, DOFFileReaderWriter>
{
    /// <summary>
    /// Returns the days in date order; a calendar id with no rows yields an empty array rather than
    /// an error.
    /// </summary>
    public async Task<IEnumerable<DO_CalendarActivityDay>> GetDBCalendarActivityDaysByCalendarID(int calendarId)
    {
        DO_CalendarActivityDay[] days;

        // The array is fully materialized before the await using block disposes the context, so
        // callers can enumerate it afterwards.
        await using (TDSContext context = new TDSContext())
            days = await context.CalendarActivityDays
                .Where(x => x.CalendarID == calendarId)
                .OrderBy(x => x.Date)
                .ToArrayAsync();

        return days;
    }

    /// <summary>
    /// Only timeframes whose yard-duty flag equals isYardDuty are returned, sorted by week, then
    /// day, then period, so a caller can walk them in timetable order.
    /// </summary>
    public async Task<IEnumerable<DO_CalendarActivityTimeframe>> GetDBCalendarActivityTimeframesByCalendarID_IsYardDuty(int calendarId, bool isYardDuty)
    {
        DO_CalendarActivityTimeframe[] timeframes;

        await using (TDSContext context = new TDSContext())
            timeframes = await context.CalendarActivityTimeframes
                .Where(x => x.CalendarID == calendarId && x.IsYardDuty == isYardDuty)
                .OrderBy(x => x.Week)
                .ThenBy(x => x.Day)
                .ThenBy(x => x.Period)
                .ToArrayAsync();

        return timeframes;
    }

    public async Task<IEnumerable<DO_CalendarActivityRollClass>> GetDBCalendarActivityRollClassesByCalendarID(int calendarId)
    {
        DO_CalendarActivityRollClass[] rollClasses;

        await using (TDSContext context = new TDSContext())
            rollClasses = await context.CalendarActivityRollClasses
                .Where(x => x.CalendarID == calendarId)
                .OrderBy(x => x.RollClassCode)
                .ToArrayAsync();

        return rollClasses;
    }

    public async Task<IEnumerable<DO_CalendarActivityRoom>> GetDBCalendarActivityRoomsByCalendarID(int calendarId)
    {
        DO_CalendarActivityRoom[] rooms;

        await using (TDSContext context = new TDSContext())
            rooms = await context.CalendarActivityRooms
                .Where(x => x.CalendarID == calendarId)
                .OrderBy(x => x.RoomCode)
                .ToArrayAsync();

        return rooms;
    }

    /// <summary>
    /// Students and teachers here are sorted by SystemCode and teacher-room links by
    /// TeacherSystemCode, so each list comes back in code order.
    /// </summary>
    public async Task<IEnumerable<DO_CalendarActivityStudent>> GetDBCalendarActivityStudentsByCalendarID(int calendarId)
    {
        DO_CalendarActivityStudent[] students;

        await using (TDSContext context = new TDSContext())
            students = await context.CalendarActivityStudents
                .Where(x => x.CalendarID == calendarId)
                .OrderBy(x => x.SystemCode)
                .ToArrayAsync();

        return students;
    }

    public async Task<IEnumerable<DO_CalendarActivityTeacherRoomLink>> GetDBCalendarActivityTeacherRoomLinksByCalendarID(int calendarId)
    {
        DO_CalendarActivityTeacherRoomLink[] links;

        await using (TDSContext context = new TDSContext())
            links = await context.CalendarActivityTeacherRoomLinks
                .Where(x => x.CalendarID == calendarId)
                .OrderBy(x => x.TeacherSystemCode)
                .ToArrayAsync();

        return links;
    }

    public async Task<IEnumerable<DO_CalendarActivityTeacher>> GetDBCalendarActivityTeachersByCalendarID(int calendarId)
    {
        DO_CalendarActivityTeacher[] teachers;

        await using (TDSContext context = new TDSContext())
            teachers = await context.CalendarActivityTeachers
                .Where(x => x.CalendarID == calendarId)
                .OrderBy(x => x.SystemCode)
                .ToArrayAsync();

        return teachers;
    }

    #region DO_EmergencyTeacherAvailability 
    /// <summary>
    /// Unlike the readers above, calendarId is matched against the calendar's Publicid, and the
    /// availabilities are then filtered by that calendar's internal Id.
    /// </summary>
    public async Task<IEnumerable<DO_EmergencyTeacherAvailability>> GetEmergencyTeacherAvailabilitiesByCalendarId_IsYardDuty(int calendarId, bool isYardDuty)
    {
        DO_EmergencyTeacherAvailability[] emergencyTeacherAvailabilities;
        DO_Calendar calendar;

        await using (TDSContext context = new TDSContext())
        {
            // FirstAsync throws InvalidOperationException when no calendar has this Publicid, so
            // an unknown id fails here instead of returning an empty list; AsNoTracking keeps the
            // calendar out of the context's change tracker.
            calendar = await context.Calendars
                .Where(x => x.Publicid == calendarId)
                .AsNoTracking()
                .FirstAsync();

            emergencyTeacherAvailabilities = await context.EmergencyTeacherAvailabilities
                .Where(x => x.CalendarId == calendar.Id && x.IsYardDuty == isYardDuty)
                .ToArrayAsync();
        }

        // ReverseTransformIDs runs after the context is disposed, using the loaded calendar; the
        // rows keep database order because no OrderBy is applied.
        foreach (var eta in emergencyTeacherAvailabilities)
            eta.ReverseTransformIDs(calendar);

        return emergencyTeacherAvailabilities;
    }
    #endregion

    /// <summary>
    /// Rows are sorted by surname then first name in the database, and that order carries into the
    /// wrapped result.
    /// </summary>
    public async Task<IEnumerable<TDS_Teacher>> GetTeachersByCalendarID(int calendarId)
    {
        TeacherDataSet[] teacherDataSets;

        await using (TDSContext context = new TDSContext())
            teacherDataSets = await context.Teachers
                .Where(x => x.CalendarID == calendarId)
                .OrderBy(x => x.Surname)
                .ThenBy(x => x.Firstname)
                .ToArrayAsync();

        // Each TeacherDataSet is wrapped one-to-one in a TDS_Teacher at the same index.
        TDS_Teacher[] teachers = new TDS_Teacher[teacherDataSets.Length];

        for (int t = 0; t < teacherDataSets.Length; t++)
            teachers[t] = new TDS_Teacher(teacherDataSets[t]);

        return teachers;
    }

    public async Task<IEnumerable<RoomEdit>> GetRoomEditsByCalendarId(int calendarId)
    {
        using TDSContext context = new TDSContext();

        // The using declaration disposes the context when the method returns, after the query has
        // completed; rows are sorted by the code of their related Room.
        RoomEdit[] roomEdits = await context.CalendarEditRooms
            .Where(x => x.CalendarID == calendarId)
            .OrderBy(r => r.Room.Code)
            .ToArrayAsync();

        return roomEdits;
    }

    public async Task<IEnumerable<RoomReplacement>> GetRoomReplacementsByCalendarId(int calendarId)
    {
        using TDSContext context = new TDSContext();

        // Inner joins drop any allocation link whose replacement or availability row is missing.
        // The query runs in the database, and RoomReplacement objects are then built in memory
        // from each replacement and availability pair, already sorted by RoomClassCode.
        RoomReplacement[] roomReplacements = (await (from rp in context.CalendarAllocationRoomReplacements.Where(rp => rp.CalendarID == calendarId)
                                                     join ro in context.RoomReplacements on rp.RoomReplacementID equals ro.Id
                                                     join at in context.RoomAvailabilities on rp.RoomAvailabilityID equals at.Id
                                                     orderby at.RoomClassCode
                                                     select new { ro, at })
            .ToArrayAsync())
            .Select(x => new RoomReplacement(x.ro, x.at))
            .ToArray();

        return roomReplacements;
    }

    public async Task<Dictionary<int, Guid>> GetCalendarAllocationTeacherReplacementGuidsByCalendarID(int calendarId)
    {
        using TDSContext context = new TDSContext();

        // Replacements linked to the calendar are sorted by session date and then period, and that
        // order fixes the numbering below.
        DO_TeacherReplacement[] ctrs = (await (from gr in context.CalendarAllocationTeacherReplacements.Where(tr => tr.CalendarID == calendarId)
                                               join ro in context.TeacherReplacements on gr.TeacherReplacementID equals ro.Id
                                               orderby ro.SessionDate, ro.Period
                                               select new { ro })
            .ToArrayAsync())
            .Select(x => x.ro)
            .ToArray();

        // Keys are 1-based positions in the sorted list, so three replacements give keys 1, 2 and
        // 3 mapped to their GUIDs. Keys cannot collide because they come from indices, and a
        // calendar with no replacements gives an empty dictionary.
        return ctrs.Select((ctr, i) => new { i, ctr })
            .ToDictionary(x => x.i + 1, x => x.ctr.GUID);
    }

    public async Task<IEnumerable<PeriodReplacementLookup>> GetPeriodReplacementEditsByCalendarId_IsYardDuty(int calendarId, bool isYardDuty)
    {
        using TDSContext context = new TDSContext();

        PeriodReplacementLookup[] prls;
        
        // Both joins are left joins through into and DefaultIfEmpty, so every matching period
        // replacement line is kept, and trlje or traje is null when no replacement line or absence
        // matches. The Include calls load each replacement line's TeacherAbsence and Session along
        // with it.
        var ctprs = await (from prl in context.CalendarTeacherPeriodReplacementLines.Where(prl => prl.CalendarID == calendarId && prl.IsYardDuty == isYardDuty)
                                    join trl in context.TeacherReplacementLines.Include(x => x.TeacherAbsence).Include(x => x.Session) on (int?)prl.TeacherReplacementLineID equals trl.Id into joinTRL
                                    from trlje in joinTRL.DefaultIfEmpty()
                                    join tra in context.TeacherAbsences on prl.TeacherReplacementTeacherAbsenceID equals tra.ReferenceID into joinTRA
                                    from traje in joinTRA.DefaultIfEmpty()
                                    select new { prl, trlje, traje })
            .ToArrayAsync();

        // Sorting happens in memory on the built lookups; a null Date or Period is treated as the
        // minimum DateTime or zero, so such entries sort ahead of the others.
        prls = ctprs.Select(ctpr => new PeriodReplacementLookup(ctpr.prl, ctpr.trlje, ctpr.traje))
            .OrderBy(x => x.Date ?? default(DateTime))
            .ThenBy(x => x.Period ?? default(int))
            .ToArray();

        return prls;
    }

    #region InsertOrUpdateCalendar
    /// <summary>
    /// Persists the current DataFile's calendar header and returns that same DataFile object, not
    /// the saved database entity.
    /// </summary>
    public async Task<DOF> InsertOrUpdateCalendar()
    {
        DOF calendarDataFile = DataFile;

        // Without a loaded data file there is nothing to save, so the call fails before any
        // context is opened.
        if (calendarDataFile == null)
            throw new InvalidOperationException("Data file cannot be null.");

        // The change set is handed to the context so that changes made through it are recorded,
        // and it receives the calendar id once the save completes.
        LogChangeSet logChangeSet = new LogChangeSet(true);

        await using TDSContext context = new TDSContext(logChangeSet);

        SelteRia.DBData.Primary.Model.DOF calendarEntity;

        string name = calendarDataFile.Name;
        string guid = calendarDataFile.GUID;
        bool isActiveTimetableView = calendarDataFile.IsActiveTimetableView;
        string calviewID = calendarDataFile.CalViewId;
        string calendarViewDate = calendarDataFile.CalViewDate;
        int institutionID = calendarDataFile.InstitutionID;
        string institution = calendarDataFile.Institution;
        byte[] logo = calendarDataFile.Logo;
        string logoType = calendarDataFile.ContentType;

        // analysePeriodCollection runs on the file's periods and period times before the header
        // entity is built and saved.
        analysePeriodCollection(calendarDataFile.Periods, calendarDataFile.PeriodTimes);

        // Only the header fields listed here are copied; the Logo array is shared by reference
        // with the data file rather than duplicated.
        SelteRia.DBData.Primary.Model.DOF entity = new SelteRia.DBData.Primary.Model.DOF()
        {
            Name = name,
            GUID = guid,
            IsActiveTimetableView = isActiveTimetableView,
            CalViewId = calviewID,
            CalViewDate = calendarViewDate,
            InstitutionID = institutionID,
            Institution = institution,
            Logo = logo,
            ContentType = logoType
        };

        // The context chooses between insert and update and returns the entity; SaveChangesAsync
        // must follow for the change to reach the database.
        calendarEntity = await context.InsertOrUpdateCalendar(entity);
        await context.SaveChangesAsync();

        // The Id is read after SaveChangesAsync, so the change set gets the Id of the saved
        // calendar, including one that was just inserted.
        logChangeSet.SetCalendarID(calendarEntity.Id);

        return calendarDataFile;
    }
    #endregion
}
