/*
 * Builds, for one calendar, a list of calendar days, each carrying that day's daily-organiser
 * changes. GetDailyDates awaits a series of loaders one after another, and each loader opens its
 * own primary TDSContext and reads rows by calendar ID. It then hands each calendar day from
 * GetDates the rows whose Date equals that day's date. When the calendar is not
 * CalendarManager.CurrentCalendarID, the replacement, emergency and room loaders also check rows
 * against a group timetable fetched through CalendariumClient and drop rows that fail the check.
 * Teacher replacement IDs are mapped to Guids that are newly generated on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers;

public partial class DOFFileManager : DataFileManager<Model.DOF, DOFFileReaderWriter>
{
    /// <summary>
    /// Calendar days come from GetDates, and each list is filled by matching row Date against the
    /// day's date with its time part removed. Rows whose date has no calendar day in dateInfo do
    /// not appear anywhere in the result. For example, if 10 lesson cancellations are loaded and 4
    /// fall on a given day, that day's entry holds those 4.
    /// </summary>
    public async Task<IEnumerable<TDS_DailyDate>> GetDailyDates(int calendarId)
    {
        var result = new List<TDS_DailyDate>();
        // The loaders are awaited in sequence, so each one's database and Calendarium requests
        // finish before the next loader starts.
        var dateInfo = await GetDates(calendarId);
        var lessonCancellations = await GetLessonCancellations(calendarId);
        var yardDutyCancellations = await GetYardDutyCancellations(calendarId);
        var loadAdjustments = await GetLoadAdjustments(calendarId);
        var attendanceChanges = await GetAttendanceChanges(calendarId);
        var roomAvailabilities = await GetRoomAvailabilities(calendarId);
        var teacherAbsences = await GetTeacherAbsences(calendarId);
        // GetTeacherReplacements is called twice with opposite flags, so its database query and
        // Calendarium requests run once for periods and once for yard duty.
        var periodReplacements = await GetTeacherReplacements(calendarId, false);
        var yardDutyReplacements = await GetTeacherReplacements(calendarId, true);
        var roomReplacements = await GetRoomReplacements(calendarId);
        var roomEdits = await GetRoomEdits(calendarId);
        var emergencyAvailables = await GetEmergencyTeacherAvailables(calendarId, false);
        var emergencyYardDutyAvailables = await GetEmergencyTeacherAvailables(calendarId, true);

        // One TDS_DailyDate is built per calendar day row, in the order the DO_CalendarDays query
        // returned them, since no ordering is applied.
        foreach (var date in dateInfo)
        {
            result.Add(new TDS_DailyDate
            {
                Date = date.Date.Date,
                DayCode = date.DayCode,
                DayOrderNo = date.DayOrderNo,
                LessionCancellations = lessonCancellations.Where(p => p.Date == date.Date.Date).ToList(),
                YardDutyCancellations = yardDutyCancellations.Where(p => p.Date == date.Date.Date).ToList(),
                LoadAdjustments = loadAdjustments.Where(p => p.Date == date.Date.Date).ToList(),
                AttendanceChanges = attendanceChanges.Where(p => p.Date == date.Date.Date).ToList(),
                RoomAvailabilities = roomAvailabilities.Where(p => p.Date == date.Date.Date).ToList(),
                TeacherAbsences = teacherAbsences.Where(p => p.Date == date.Date.Date).ToList(),
                PeriodReplacements = periodReplacements.Where(p => p.Date == date.Date.Date).ToList(),
                YardDutyReplacements = yardDutyReplacements.Where(p => p.Date == date.Date.Date).ToList(),
                RoomReplacements = roomReplacements.Where(p => p.Date == date.Date.Date).ToList(),
                RoomEdits = roomEdits.Where(p => p.Date == date.Date.Date).ToList(),
                EmergencyTeacherAvailables =
                    emergencyAvailables.Where(a => a.Date == date.Date.Date).ToList(),
                EmergencyTeacherYardDutyAvailable =
                    emergencyYardDutyAvailables.Where(a => a.Date == date.Date.Date).ToList()
            });
        }

        return result;
    }

    /// <summary>
    /// Unions the dates from six tables, which also removes duplicates: lesson cancellations,
    /// yard-duty cancellations, load adjustments, attendance changes, room availabilities and
    /// teacher absences. A day whose only changes are replacements, room edits or emergency
    /// availabilities gets an entry only when it equals CurrentDate.
    /// </summary>
    private async Task<IEnumerable<DO_CalendarDay>> GetDates(int calendarId)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        // The union runs as a single query and is materialised here, so the later Contains filter
        // works on an in-memory array of dates.
        var dates = await db.DO_LessonCancellations.Where(p => p.CalendarID.Equals(calendarId)).Select(p => p.Date)
            .Union(db.DO_YardDutyCancellations.Where(p => p.CalendarID.Equals(calendarId)).Select(p => p.Date))
            .Union(db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId)).Select(p => p.Date))
            .Union(db.DO_StudentAttendanceChanges.Where(p => p.CalendarID.Equals(calendarId)).Select(p => p.Date))
            .Union(db.DO_RoomAvailabilities.Where(p => p.CalendarID.Equals(calendarId)).Select(p => p.Date))
            .Union(db.DO_TeacherAbsences.Where(p => p.CalendarID.Equals(calendarId)).Select(p => p.Date)).ToArrayAsync();
        // SetDOCalendarDays is awaited to completion before DO_CalendarDays is queried for this
        // calendar.
        await CalendarDaysData.SetDOCalendarDays(calendarId);
        // A calendar day is kept if its date appears in the unioned change dates, or if
        // CurrentDate has a value equal to it, even when that day has no changes.
        return await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId && 
                                                   (dates.Contains(a.Date) || (CurrentDate.HasValue && CurrentDate == a.Date)))
            .ToArrayAsync();
    }

    /// <summary>
    /// Like the other simple loaders, this one disposes its context when the method returns, and
    /// the empty-array initial value is always replaced by the query result.
    /// </summary>
    private async Task<IEnumerable<DO_LessonCancellation>> GetLessonCancellations(int calendarId)
    {
        var result = Array.Empty<DO_LessonCancellation>();
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        result = await db.DO_LessonCancellations.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();

        return result;
    }

    private async Task<IEnumerable<DO_YardDutyCancellation>> GetYardDutyCancellations(int calendarId)
    {
        var result = Array.Empty<DO_YardDutyCancellation>();
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        result = await db.DO_YardDutyCancellations.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();

        return result;
    }

    private async Task<IEnumerable<DO_LoadAdjustment>> GetLoadAdjustments(int calendarId)
    {
        var result = Array.Empty<DO_LoadAdjustment>();
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        result = await db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();

        return result;
    }

    private async Task<IEnumerable<DO_StudentAttendanceChange>> GetAttendanceChanges(int calendarId)
    {
        var result = Array.Empty<DO_StudentAttendanceChange>();
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        result = await db.DO_StudentAttendanceChanges.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();

        return result;
    }

    /// <summary>
    /// Leaves out rows with RoomAvailabilityReasonID 1 and rows linked to a calendar activity room,
    /// so only the remaining availabilities reach the daily dates.
    /// </summary>
    private async Task<IEnumerable<DO_RoomAvailability>> GetRoomAvailabilities(int calendarId)
    {
        var result = Array.Empty<DO_RoomAvailability>();
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        result = await db.DO_RoomAvailabilities.Where(p => p.CalendarID.Equals(calendarId) && p.RoomAvailabilityReasonID != 1 && p.CalendarActivityRoomID == null).ToArrayAsync();

        return result;
    }

    /// <summary>
    /// Leaves out absences linked to a calendar activity teacher and those flagged Obsolete.
    /// </summary>
    private async Task<IEnumerable<DO_TeacherAbsence>> GetTeacherAbsences(int calendarId)
    {
        
        var result = Array.Empty<DO_TeacherAbsence>();
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        result = await db.DO_TeacherAbsences
            .Where(p => p.CalendarID.Equals(calendarId) && !p.CalendarActivityTeacherID.HasValue && !p.Obsolete).ToArrayAsync();

        return result;
    }

    /// <summary>
    /// Returns one lookup per session where both the period's and the session's IsYardDuty equal
    /// the flag. Periods and sessions are loaded eagerly with Include, so the nested loops run in
    /// memory.
    /// </summary>
    public async Task<IEnumerable<PeriodReplacementLookup>> GetTeacherReplacements(int calendarId, bool isYardDuty)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        var replacements = await db.DO_TeacherReplacements.Where(p => p.CalendarID.Equals(calendarId))
            .Include(p => p.DO_TeacherReplacementPeriods).ThenInclude(p => p.DO_TeacherReplacementSessions).ToArrayAsync();
        var result = new List<PeriodReplacementLookup>();
        // Collects the absent teacher IDs and the reference teacher IDs, as stored, to narrow the
        // timetable entries fetched below.
        var teacherIds = replacements.Select(p => p.TeacherID)
            .Union(replacements.SelectMany(p => p.DO_TeacherReplacementPeriods.Select(p => p.ReferenceTeacherID)))
            .Distinct();

        var calendariumClient = new CalendariumClient();
        var calendariumApp = new CalendariumApplicationManager().GetApplication();
        var calendars = await calendariumClient.Calendars();
        // First throws InvalidOperationException if Calendarium returns no calendar with this ID.
        var calendar = calendars.First(c => c.CalendarId == calendarId);
        var isCurrentCalendar = calendarId == new CalendarManager().CurrentCalendarID;
        var calendariumTimetable = new GroupTimetable("", 0, calendarId, new Guid(calendar.CalendarGuid), 0, 0);
        // Keeps only timetable entries whose StaffIdentifier, after EnDeCrypt, is among
        // teacherIds, and keeps one entry per decoded identifier.
        var timetableStudents = (await calendariumClient.GroupTimetableStudents(calendariumApp, calendariumTimetable))
            .Where(a => teacherIds.Contains(TDSCrypto.EnDeCrypt(a.StaffIdentifier)))
            .DistinctBy(a => TDSCrypto.EnDeCrypt(a.StaffIdentifier))
            .ToArray();
        var staff = new StaffManager().GetStaff();
        // The lookup is keyed by TeacherReplacementID from a separate query on the same table. The
        // indexer below throws KeyNotFoundException for any replacement ID it lacks.
        IDictionary<int, Guid> teacherReplacementIdLookup = await GetTeacherReplacementIdLookup(calendarId);

        foreach (var replacement in replacements)
        {
            foreach (var replacementPeriod in replacement.DO_TeacherReplacementPeriods)
            {
                if (replacementPeriod.IsYardDuty != isYardDuty) continue;

                foreach (var replacementSession in replacementPeriod.DO_TeacherReplacementSessions)
                {
                    if (replacementSession.IsYardDuty != isYardDuty) continue;

                    // For a calendar that is not current, a group timetable is requested once per
                    // session processed. The session is kept only if that timetable has a session
                    // on the replacement's date with the same period number.
                    if (!isCurrentCalendar)
                    {
                        var timetableStudent = timetableStudents.FirstOrDefault(a =>
                            TDSCrypto.EnDeCrypt(a.StaffIdentifier) == TDSCrypto.EnDeCrypt(replacement.TeacherID));

                        var timetable = await calendariumClient.GroupTimetable(calendariumApp, timetableStudent);
                        var period = timetable.Sessions.FirstOrDefault(a =>
                            a.StartDateTime.Value.Date.Equals(replacement.Date.Date) && a.Period.Equals(replacementPeriod.PeriodNo));

                        if (period == null) continue;
                    }
                    
                    // The absent teacher must appear in the staff list. Both codes are compared
                    // after EnDeCrypt, and the list is scanned linearly for every session.
                    var teacher = staff.FirstOrDefault(s => TDSCrypto.EnDeCrypt(s.StaffCode) == TDSCrypto.EnDeCrypt(replacement.TeacherID));
                    if (teacher == null) continue;

                    // A null or empty reference teacher passes this check. Any other value must
                    // match a staff code after EnDeCrypt, otherwise the session is skipped.
                    bool referenceTeacherExists = string.IsNullOrEmpty(replacementPeriod.ReferenceTeacherID) ||
                                   staff.Any(s =>
                                       TDSCrypto.EnDeCrypt(s.StaffCode) == TDSCrypto.EnDeCrypt(replacementPeriod.ReferenceTeacherID));

                    if (!referenceTeacherExists) continue;

                    result.Add(new PeriodReplacementLookup
                    {
                        TeacherReplacementID = teacherReplacementIdLookup[replacement.TeacherReplacementID],
                        Date = replacement.Date,
                        PeriodNo = replacementPeriod.PeriodNo,
                        SessionNo = replacementSession.SessionNo,
                        ReferenceTeacherCode = replacementPeriod.ReferenceTeacherID,
                        Precedes = replacementSession.Precedes,
                    });
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Pairs each absence with the replacements that share its date, period, session, Precedes and
    /// teacher code. The anonymous key types must match exactly, which is why PeriodNo is cast to
    /// int? and ReferenceTeacherCode is renamed TeacherCode.
    /// </summary>
    public IEnumerable<YardDutyReplacement> MergeAbsencesWithReplacements(IEnumerable<TeacherAbsence> absences, 
        IEnumerable<YardDutyReplacement> replacements)
    {
        // DefaultIfEmpty yields a null for an absence with no match, and the absences themselves
        // are not returned. For example, 3 absences where the first matches 2 replacements give 4
        // items: those 2 replacements and 2 nulls.
        return absences.GroupJoin(
                replacements,
                a => new { a.Date, a.PeriodNo, a.SessionNo, a.Precedes, a.TeacherCode },
                b => new { b.Date, PeriodNo = (int?)b.PeriodNo, b.SessionNo, b.Precedes, TeacherCode = b.ReferenceTeacherCode },
                (a, b2) => new { a, b2 }
            ).SelectMany(a => a.b2.DefaultIfEmpty()).ToArray();
    }

    /// <summary>
    /// Loads every availability for the calendar and filters by yard duty in memory. Rows also go
    /// through the same timetable-session check as teacher replacements when the calendar is not
    /// current.
    /// </summary>
    public async Task<IEnumerable<DO_EmergencyTeacherAvailability>> GetEmergencyTeacherAvailables(int calendarId, bool isYardDuty)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        var result = await db.DO_EmergencyTeacherAvailabilities.Where(a => a.CalendarID == calendarId)
            .ToListAsync();

        var calendariumClient = new CalendariumClient();
        var calendariumApp = new CalendariumApplicationManager().GetApplication();
        var calendars = await calendariumClient.Calendars();
        var calendar = calendars.First(c => c.CalendarId == calendarId);
        var isCurrentCalendar = calendarId == new CalendarManager().CurrentCalendarID;
        var calendariumTimetable = new GroupTimetable("", 0, calendarId, new Guid(calendar.CalendarGuid), 0, 0);
        // Unlike the teacher replacement path, timetable entries are not narrowed to known
        // teachers here, only de-duplicated by decoded staff identifier.
        var timetableStudents = (await calendariumClient.GroupTimetableStudents(calendariumApp, calendariumTimetable))
            .DistinctBy(a => TDSCrypto.EnDeCrypt(a.StaffIdentifier))
            .ToArray();

        var filtered = new List<DO_EmergencyTeacherAvailability>();

        foreach (var emergencyTeacherAvailable in result)
        {
            // This compares each row's yard-duty flag with the requested one. Only rows that pass
            // the checks are returned.
            if (emergencyTeacherAvailable.IsYardDuty != isYardDuty) continue;

            if (!isCurrentCalendar)
            {
                var timetableStudent = timetableStudents.FirstOrDefault(a =>
                    TDSCrypto.EnDeCrypt(a.StaffIdentifier) == TDSCrypto.EnDeCrypt(emergencyTeacherAvailable.TeacherCode));

                // One timetable request is made per row that passes the yard-duty check on a
                // non-current calendar.
                var timetable = await calendariumClient.GroupTimetable(calendariumApp, timetableStudent);
                // The session's date part is compared with the row's Date as stored, so a row
                // whose Date carries a time part finds no session and is skipped.
                var period = timetable.Sessions.FirstOrDefault(a =>
                    a.StartDateTime.Value.Date.Equals(emergencyTeacherAvailable.Date) && a.Period.Equals(emergencyTeacherAvailable.PeriodNo));

                if (period == null) continue;
            }

            filtered.Add(emergencyTeacherAvailable);
        }

        return filtered;
    }

    /// <summary>
    /// Gives each replacement ID of the calendar a fresh random Guid. Repeated calls therefore
    /// produce different IDs for the same replacement, and Add throws if a key repeats.
    /// </summary>
    public async Task<Dictionary<int, Guid>> GetTeacherReplacementIdLookup(int calendarId)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        var replacements = await db.DO_TeacherReplacements.Where(p => p.CalendarID.Equals(calendarId)).ToListAsync();
        var result = new Dictionary<int, Guid>();

        foreach (var item in replacements)
        {
            result.Add(item.TeacherReplacementID, Guid.NewGuid());
        }

        return result;
    }

    /// <summary>
    /// Produces one RoomReplacement per period of each replacement that is not tied to a calendar
    /// activity room. Room IDs are converted to codes through RoomManager's lookup.
    /// </summary>
    public async Task<IEnumerable<RoomReplacement>> GetRoomReplacements(int calendarId)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        var replacements = await db.DO_RoomReplacements.Where(p => p.CalendarID.Equals(calendarId))
            .Include(p => p.DO_RoomReplacementPeriods).ToArrayAsync();
        var result = new List<RoomReplacement>();
        var roomLookup = new RoomManager().GetRoomLookup();
        var isCurrentCalendar = calendarId == new CalendarManager().CurrentCalendarID;

        var timetableRooms = new HashSet<string>();

        // For a calendar that is not current, the allowed room codes are the strings
        // Without(Code.Regex) gives for each session of the timetable belonging to
        // CurrentCalendarStaffID. Replacements for rooms outside that set are skipped.
        if (!isCurrentCalendar)
        {
            var calendariumClient = new CalendariumClient();
            var calendariumApp = new CalendariumApplicationManager().GetApplication();
            var calendars = await calendariumClient.Calendars();
            var calendar = calendars.First(c => c.CalendarId == calendarId);
            var calendariumTimetable = new GroupTimetable("", 0, calendarId, new Guid(calendar.CalendarGuid), 0, 0);
            var calendariumTimetableStudents =
                (await calendariumClient.GroupTimetableStudents(calendariumApp, calendariumTimetable)).ToArray();
            var timetableStudent = calendariumTimetableStudents.FirstOrDefault(a =>
                TDSCrypto.EnDeCrypt(a.StaffIdentifier) == new CalendarManager().CurrentCalendarStaffID);
            var timetable = await calendariumClient.GroupTimetable(calendariumApp, timetableStudent);
            var sessions = timetable.Sessions;

            timetableRooms = sessions.Select(a => a.Without(Code.Regex)).ToHashSet();
        }

        foreach (var replacement in replacements)
        {
            if(replacement.CalendarActivityRoomID.HasValue) continue;
            foreach (var period in replacement.DO_RoomReplacementPeriods)
            {
                // This check depends only on the replacement's room, so for a room outside the set
                // every one of its periods is skipped.
                if (!isCurrentCalendar && !timetableRooms.Contains(roomLookup[replacement.RoomID].RoomCode)) continue;

                // A period with no RoomID produces an entry without ReferenceRoom. Otherwise the
                // reference room's code is looked up and included.
                if (string.IsNullOrEmpty(period.RoomID))
                {
                    result.Add(new RoomReplacement
                    {
                        Date = replacement.Date,
                        TeacherID = "",
                        RoomCode = roomLookup[replacement.RoomID].RoomCode,
                        PeriodNo = period.Period,
                    });
                    continue;
                }

                result.Add(new RoomReplacement
                {
                    Date = replacement.Date,
                    TeacherID = "",
                    RoomCode = roomLookup[replacement.RoomID].RoomCode,
                    PeriodNo = period.Period,
                    ReferenceRoom = roomLookup[period.RoomID].RoomCode
                });
            }
        }

        return result;
    }

    /// <summary>
    /// Turns each room edit row into a RoomEdit with the room's code, period and comment. For a
    /// non-current calendar, the same timetable room filter as room replacements is applied.
    /// </summary>
    public async Task<IEnumerable<RoomEdit>> GetRoomEdits(int calendarId)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        var roomEdits = await db.DO_RoomEdits.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();
        var result = new List<RoomEdit>();
        var roomLookup = new RoomManager().GetRoomLookup();
        var timetableRooms = new HashSet<string>();
        var isCurrentCalendar = calendarId == new CalendarManager().CurrentCalendarID;
        if (!isCurrentCalendar)
        {
            var calendariumClient = new CalendariumClient();
            var calendariumApp = new CalendariumApplicationManager().GetApplication();
            var calendars = await calendariumClient.Calendars();
            var calendar = calendars.First(c => c.CalendarId == calendarId);
            var calendariumTimetable = new GroupTimetable("", 0, calendarId, new Guid(calendar.CalendarGuid), 0, 0);
            var calendariumTimetableStudents =
                (await calendariumClient.GroupTimetableStudents(calendariumApp, calendariumTimetable)).ToArray();
            var timetableStudent = calendariumTimetableStudents.FirstOrDefault(a =>
                TDSCrypto.EnDeCrypt(a.StaffIdentifier) == new CalendarManager().CurrentCalendarStaffID);
            var timetable = await calendariumClient.GroupTimetable(calendariumApp, timetableStudent);
            var sessions = timetable.Sessions;

            timetableRooms = sessions.Select(a => a.Without(Code.Regex)).ToHashSet();
        }

        foreach (var roomEdit in roomEdits)
        {
            // Edits whose room code is not among the timetable rooms are dropped, and on the
            // current calendar every edit is kept.
            if (!isCurrentCalendar && !timetableRooms.Contains(roomLookup[roomEdit.RoomID].RoomCode)) continue;

            result.Add(new RoomEdit
            {
                Date = roomEdit.Date,
                TeacherID = "",
                RoomCode = roomLookup[roomEdit.RoomID].RoomCode,
                PeriodNo = roomEdit.Period,
                Comment = roomEdit.Comment
            });
        }

        return result;
    }
}
