/*
 * Turns each stored daily record into its file form by handing each child collection to that
 * type's own Map, together with archive lookups for timeframes, periods, yard duties, rooms,
 * classes and timetables. The single-day Map builds one Daily_Date. The first list overload
 * applies one shared set of lookups to every day. The second list overload holds several versions
 * of each lookup keyed by date: for each day it uses LookupKey to pick the version in force on
 * that date, then calls the single-day Map. No state is kept between calls, so the overloads can
 * be called in any order.
 */
using static SelteRia.Model.TDS_SystemFileDetails;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping;

using Teacher = SelteRia.DBData.Primary.Model.Teacher;

/// <summary>
/// All the changes recorded for a single day. Date is an OLE Automation serial, and DateString uses
/// the dd/MM/yyyy format.
/// </summary>
public class Daily_Date
{
    /// <summary>
    /// Filled from the record's date through ToOADate, so the time of day shows up as the
    /// fractional part of the serial.
    /// </summary>
    public double Date { get; set; }
    /// <summary>
    /// Formatted with the current culture's date separator, because "/" in a .NET custom format
    /// string is the culture's separator and not a literal slash.
    /// </summary>
    public string DateString { get; set; }
    /// <summary>
    /// Copied as-is from the record's DayCode; no lookup against dayLookup is done for it.
    /// </summary>
    public string Day { get; set; }
    public Guid? TimetableID { get; set; }
    /// <summary>
    /// Holds the result of EmergencyTeacherAvailable.Map for this day, built from the day's date
    /// and both the emergency teacher and the teacher lookups.
    /// </summary>
    public IEnumerable<EmergencyTeacherAvailable> EmergencyTeacherAvailables { get; set; }
    public IEnumerable<EmergencyTeacherYardDutyAvailable> EmergencyTeacherYardDutyAvailables { get; set; }
    public IEnumerable<LessonCancellation> LessonCancellations { get; set; }
    public IEnumerable<YardDutyCancellation> YardDutyCancellations { get; set; }
    public IEnumerable<LoadAdjustment> LoadAdjustments { get; set; }
    public IEnumerable<PeriodReplacement> PeriodReplacements { get; set; }
    /// <summary>
    /// Built without the day's date, so these entries are resolved only against the timeframe,
    /// period, yard-duty and reason-id lookups.
    /// </summary>
    public IEnumerable<RoomAvailability> RoomAvailables { get; set; }
    public IEnumerable<RoomEdit> RoomEdits { get; set; }
    public IEnumerable<RoomReplacement> RoomReplacements { get; set; }
    public IEnumerable<TeacherAbsence> TeacherAbsences { get; set; }
    public IEnumerable<YardDutyReplacement> YardDutyReplacements { get; set; }
    /// <summary>
    /// Filled from the record's AttendanceChanges by AttendanceChange.Map, using the timeframe,
    /// period, timetable and class lookups.
    /// </summary>
    public IEnumerable<AttendanceChange> AttendenceChanges { get; set; }

    /// <summary>
    /// Each child collection is mapped against the archive lookups supplied for this day.
    /// TimetableID is always left null.
    /// </summary>
    public static Daily_Date Map
    (
        TDS_DailyDate data,
        IEnumerable<TDS_DaysArchive> dayLookup,
        IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup,
        IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,
        IEnumerable<TDS_YardDutyAreasArchive> yardAreaLookup,
        IEnumerable<TDS_TimetablesArchive> timetableLookup,
        IEnumerable<TDS_ClassesArchive> classLookup,
        IEnumerable<TDS_RollClassesArchive> rollClassLookup,
        IEnumerable<TDS_RoomsArchive> roomLookup,
        IEnumerable<DO_EmergencyTeacher> emergencyTeacherLookup,
        IEnumerable<Teacher> teacherLookup,
        Dictionary<Guid, DO_CancellationReason> cancelReasonLookup,
        Dictionary<Guid, int> roomAvailabilityReasonIdLookup,
        Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonLookup,
        FileVersion version
    )
    {
        // RoomAvailables and RoomEdits take no date; the other child maps receive the day's date.
        return new Daily_Date()
        {
            Date = data.Date.ToOADate(),
            DateString = data.Date.ToString("dd/MM/yyyy"),
            Day = data.DayCode,
            TimetableID = null,
            AttendenceChanges = AttendanceChange.Map(data.Date, data.AttendanceChanges, timeframeLookup, periodLookup, timetableLookup, classLookup),
            EmergencyTeacherAvailables = EmergencyTeacherAvailable.Map
            (
                data.Date,
                data.EmergencyTeacherAvailables,
                dayLookup,
                timeframeLookup,
                periodLookup,
                yardDutyLookup,
                emergencyTeacherLookup,
                teacherLookup
            ),
            EmergencyTeacherYardDutyAvailables = EmergencyTeacherYardDutyAvailable.Map
            (
                data.Date,
                data.EmergencyTeacherYardDutyAvailable,
                dayLookup,
                timeframeLookup,
                periodLookup,
                yardDutyLookup,
                emergencyTeacherLookup,
                teacherLookup
            ),
            LessonCancellations = LessonCancellation.Map
            (
                data.Date,
                data.LessionCancellations,
                dayLookup,
                timeframeLookup,
                periodLookup,
                timetableLookup,
                classLookup,
                rollClassLookup,
                cancelReasonLookup
            ),
            LoadAdjustments = LoadAdjustment.Map
            (
                data.Date,
                data.LoadAdjustments
            ),
            PeriodReplacements = PeriodReplacement.Map
            (
                data.Date,
                data.PeriodReplacements,
                dayLookup,
                timeframeLookup,
                periodLookup,
                timetableLookup,
                classLookup,
                rollClassLookup,
                roomLookup
            ),
            RoomAvailables = RoomAvailability.Map
            (
                data.RoomAvailabilities,
                timeframeLookup,
                periodLookup,
                yardDutyLookup,
                roomAvailabilityReasonIdLookup
            ),
            RoomEdits = RoomEdit.Map
            (
                data.RoomEdits,
                timeframeLookup,
                periodLookup,
                timetableLookup,
                classLookup,
                rollClassLookup
            ),
            RoomReplacements = RoomReplacement.Map
            (
                data.Date,
                data.RoomReplacements,
                dayLookup,
                timeframeLookup,
                periodLookup,
                yardDutyLookup,
                timetableLookup,
                classLookup
            ),
            TeacherAbsences = TeacherAbsence.Map
            (
                data.Date,
                data.TeacherAbsences,
                dayLookup,
                timeframeLookup,
                periodLookup,
                yardDutyLookup,
                absenceReasonLookup,
                version
            ),
            YardDutyReplacements = YardDutyReplacement.Map
            (
                data.Date,
                data.YardDutyReplacements,
                dayLookup,
                timeframeLookup,
                periodLookup,
                yardDutyLookup,
                yardAreaLookup
            ),
            YardDutyCancellations = YardDutyCancellation.Map
            (
                data.Date,
                data.YardDutyCancellations,
                dayLookup,
                timeframeLookup,
                periodLookup,
                yardDutyLookup,
                yardAreaLookup,
                cancelReasonLookup
            )
        };
    }

    /// <summary>
    /// Applies one shared set of lookups to every day, keeping input order.
    /// </summary>
    public static IEnumerable<Daily_Date> Map
    (
        IEnumerable<TDS_DailyDate> data,
        IEnumerable<TDS_DaysArchive> dayLookup,
        IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup,
        IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,
        IEnumerable<TDS_YardDutyAreasArchive> yardAreaLookup,
        IEnumerable<TDS_TimetablesArchive> timetableLookup,
        IEnumerable<TDS_ClassesArchive> classLookup,
        IEnumerable<TDS_RollClassesArchive> rollClassLookup,
        IEnumerable<TDS_RoomsArchive> roomLookup,
        IEnumerable<DO_EmergencyTeacher> emergencyTeacherLookup,
        IEnumerable<Teacher> teacherLookup,
        Dictionary<Guid, DO_CancellationReason> cancelReasonLookup,
        Dictionary<Guid, int> roomAvailabilityReasonIdLookup,
        Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonLookup,
        FileVersion version
    )
    {
        // The list is filled before returning, so every Map call runs here, against the lookups as
        // they are now, rather than later when a caller enumerates the result.
        var result = new List<Daily_Date>();

        // Each day gets exactly the same lookup instances, so any per-day differences in archive
        // data must already be merged into them by the caller.
        foreach (var item in data)
        {
            // Appends in input order, so the nth output belongs to the nth input day.
            result.Add
            (
                Map
                (
                    item,
                    dayLookup,
                    timeframeLookup,
                    periodLookup,
                    yardDutyLookup,
                    yardAreaLookup,
                    timetableLookup,
                    classLookup,
                    rollClassLookup,
                    roomLookup,
                    emergencyTeacherLookup,
                    teacherLookup,
                    cancelReasonLookup,
                    roomAvailabilityReasonIdLookup,
                    absenceReasonLookup,
                    version
                )
            );
        }

        // Returned as a List behind IEnumerable, so enumerating it more than once does not repeat
        // the mapping.
        return result;
    }

    /// <summary>
    /// Every lookup is keyed by date, so each day is mapped against the set of archive data chosen
    /// for it by LookupKey. Emergency teachers, teachers and reason lookups are shared across all
    /// days.
    /// </summary>
    public static IEnumerable<Daily_Date> Map
    (
        IEnumerable<TDS_DailyDate> data,
        Dictionary<DateTime, IEnumerable<TDS_DaysArchive>> dayLookup,
        Dictionary<DateTime, IEnumerable<TimeframeArchive>> timeframeLookup,
        Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodLookup,
        Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>> yardDutyLookup,
        Dictionary<DateTime, IEnumerable<TDS_YardDutyAreasArchive>> yardAreaLookup,
        Dictionary<DateTime, IEnumerable<TDS_TimetablesArchive>> timetableLookup,
        Dictionary<DateTime, IEnumerable<TDS_ClassesArchive>> classLookup,
        Dictionary<DateTime, IEnumerable<TDS_RollClassesArchive>> rollClassLookup,
        Dictionary<DateTime, IEnumerable<TDS_RoomsArchive>> roomLookup,
        IEnumerable<DO_EmergencyTeacher> emergencyTeacherLookup,
        IEnumerable<Teacher> teacherLookup,
        Dictionary<Guid, DO_CancellationReason> cancelReasonLookup,
        Dictionary<Guid, int> roomAvailabilityReasonIdLookup,
        Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonLookup,
        FileVersion version
    )
    {
        // Mapping happens eagerly here, so a lookup problem for any day surfaces during this call
        // rather than when the result is read.
        var result = new List<Daily_Date>();

        // An empty lookup dictionary makes keys.Min() throw InvalidOperationException on the first
        // day.
        foreach (var item in data)
        {
            // Each dictionary gets its own key, because the lookups can have different dates. For
            // example, with day keys {1 Jan, 1 Jul} and room keys {1 Jan}, a day on 10 Aug uses
            // the 1 Jul day set and the 1 Jan room set. Key arrays are rebuilt for every day.
            var dayKey = LookupKey(dayLookup.Keys.ToArray(), item.Date);
            var timeframeKey = LookupKey(timeframeLookup.Keys.ToArray(), item.Date);
            var periodKey = LookupKey(periodLookup.Keys.ToArray(), item.Date);
            var yardDutyKey = LookupKey(yardDutyLookup.Keys.ToArray(), item.Date);
            var yardAreaKey = LookupKey(yardAreaLookup.Keys.ToArray(), item.Date);
            var timetableKey = LookupKey(timetableLookup.Keys.ToArray(), item.Date);
            var classKey = LookupKey(classLookup.Keys.ToArray(), item.Date);
            var rollClassKey = LookupKey(rollClassLookup.Keys.ToArray(), item.Date);
            var roomKey = LookupKey(roomLookup.Keys.ToArray(), item.Date);

            // The indexers cannot miss, because each key was picked from that same dictionary's
            // Keys.
            result.Add
            (
                Map
                (
                    item,
                    dayLookup[dayKey],
                    timeframeLookup[timeframeKey],
                    periodLookup[periodKey],
                    yardDutyLookup[yardDutyKey],
                    yardAreaLookup[yardAreaKey],
                    timetableLookup[timetableKey],
                    classLookup[classKey],
                    rollClassLookup[rollClassKey],
                    roomLookup[roomKey],
                    emergencyTeacherLookup,
                    teacherLookup,
                    cancelReasonLookup,
                    roomAvailabilityReasonIdLookup,
                    absenceReasonLookup,
                    version
                )
            );
        }

        // One result per input day, in input order.
        return result;
    }

    /// <summary>
    /// Returns the latest key that is on or before
    /// startDate. If no key matches, it falls back to the earliest key. A day before every key
    /// therefore uses the earliest set rather than failing.
    /// </summary>
    private static DateTime LookupKey(DateTime[] keys, DateTime startDate)
    {
        // Keeps keys on or before the day and takes the latest. With keys {1 Jan, 1 Jul} and a day
        // of 15 Mar, only 1 Jan qualifies, so 1 Jan is used. If no key qualifies, DefaultIfEmpty
        // supplies DateTime.MinValue, and that becomes the Max.
        var result = keys.Where(x => x <= startDate).DefaultIfEmpty().Max();
        // A result of DateTime.MinValue means nothing on or before startDate was found. For
        // example, keys {1 Jan, 1 Jul} and a day of 20 Dec of the previous year fall back to 1
        // Jan.
        if (result == default) result = keys.Min();
        // Whichever branch is taken, the returned value is always one of the given keys.
        return result;
    }
}
