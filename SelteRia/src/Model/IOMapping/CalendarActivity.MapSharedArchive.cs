/*
 * Builds one CalendarActivity from a stored activity row, its day, timeframe, teacher and roll
 * class rows, and archived timetable data. The start and end dates come from the earliest and
 * latest activity days. For each of those days, its timeframes give an order number that is
 * matched against the archived timeframes. Those timeframes are left-joined to periods and yard
 * duty sessions to yield a period or duty name and an archived day. Reason lookups are searched by
 * value to recover their keys and codes, and each archive query has its own try block, so a
 * failure leaves only that field at its empty default.
 */
using System;
using System.Collections.Generic;

using SelteRia.Model;
using SelteRia.Model.TDArchive;
using System.Linq;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.IOMapping
{
    public partial class CalendarActivity
    {
        /// <summary>
        /// The three lookups are keyed by Guid and searched by the Id of their values, which turns
        /// the reason IDs stored on data back into those keys.
        /// </summary>
        static CalendarActivity Map(DO_CalendarActivity data, IEnumerable<DO_CalendarActivityDay> days, IEnumerable<DO_CalendarActivityRollClass> rollClasses, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityTeacher> teachers, IEnumerable<TDS_DaysArchive> archiveDays, IEnumerable<TimeframeArchive> archiveTimeframes, IEnumerable<TDS_PeriodsArchive> archivePeriods, IEnumerable<TDS_YardDutySessionsArchive> archiveYardDuties, Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonIdLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonIdLookup, Dictionary<Guid, DO_RoomAvailabilityReason> availabilityReasonIdLookup )
        {
            // With no days the range is open: the start is DateTime.MinValue and the end
            // DateTime.MaxValue. Days dated the 3rd and the 5th give a start of the 3rd.
            DateTime startDate = days.Any() ? days.Min(a => a.Date) : DateTime.MinValue;
            // The first day row on the start date supplies the Id used to select that day's
            // timeframes.
            DO_CalendarActivityDay startCalDay = days.Any() ? days.Where(a => a.Date == startDate).FirstOrDefault() : null;
            string startPeriod = "";
            TDS_DaysArchive startDay = null;
            // Any exception from the query is swallowed and leaves startPeriod as the empty
            // string.
            try
            {
                // Left-joins each archived timeframe to its period and its yard duty session, so a
                // timeframe with neither still appears, with both null. In the anonymous nesting
                // a.a.a.a.a is the timeframe, a.a.a.b the period and a.c the yard duty. The first
                // row whose Order equals the lowest TimeframeOrderNo of the start day is kept, or
                // Order 0 when there is no start day. Its period name wins over the duty name, and
                // "" is used when both are missing.
                startPeriod = archiveTimeframes.GroupJoin(archivePeriods, a => a.PeriodId, b => b.ID, (a, b2) => new
                {
                    a = a,
                    b2 = b2,
                }).SelectMany(xx => xx.b2.DefaultIfEmpty(), (a, b) => new
                {
                    a = a,
                    b = b,
                }).GroupJoin(archiveYardDuties, a => a.a.a.YardDutySessionId, c => c.ID, (a, c2) => new
                {
                    a = a,
                    c2 = c2,
                }).SelectMany(xx => xx.c2.DefaultIfEmpty(), (a, c) => new
                {
                    a = a,
                    c = c,
                }).Where(a => a.a.a.a.a.Order == (startCalDay != null ? timeframes.Where(b => b.CalendarActivityDayID == startCalDay.Id).Min(c => c.TimeframeOrderNo) : 0)).Select(a => a.a.a.b?.Name ?? a.c?.Name ?? "").FirstOrDefault() ?? "";
            } catch (Exception)
            {
            }

            try
            {
                // Repeats the period and yard duty joins, then left-joins archiveDays twice: by
                // the period's DayID against day ID, and by the duty's DayCode against day Code.
                // Here a.a.a.a.a.a.a.a.a reaches the timeframe. The day found through the period
                // is preferred, and startDay stays null if neither join matches or the query
                // throws.
                startDay = archiveTimeframes.GroupJoin(archivePeriods, a => a.PeriodId, b => b.ID, (a, b2) => new
                {
                    a = a,
                    b2 = b2,
                }).SelectMany(xx => xx.b2.DefaultIfEmpty(), (a, b) => new
                {
                    a = a,
                    b = b,
                }).GroupJoin(archiveYardDuties, a => a.a.a.YardDutySessionId, c => c.ID, (a, c2) => new
                {
                    a = a,
                    c2 = c2,
                }).SelectMany(xx => xx.c2.DefaultIfEmpty(), (a, c) => new
                {
                    a = a,
                    c = c,
                }).GroupJoin(archiveDays, a => a.a.a.b?.DayID, d => d.ID, (a, d2) => new
                {
                    a = a,
                    d2 = d2,
                }).SelectMany(xx => xx.d2.DefaultIfEmpty(), (a, d) => new
                {
                    a = a,
                    d = d,
                }).GroupJoin(archiveDays, a => a.a.a.c?.DayCode, e => e.Code, (a, e2) => new
                {
                    a = a,
                    e2 = e2,
                }).SelectMany(xx => xx.e2.DefaultIfEmpty(), (a, e) => new
                {
                    a = a,
                    e = e,
                }).Where(a => a.a.a.a.a.a.a.a.a.Order == (startCalDay != null ? timeframes.Where(b => b.CalendarActivityDayID == startCalDay.Id).Min(c => c.TimeframeOrderNo) : 0)).Select(a => a.a.a.d ?? a.e).FirstOrDefault();
            }
            catch (Exception)
            {
            }

            // The end values mirror the start ones, built from the latest activity day.
            DateTime endDate = days.Any() ? days.Max(a => a.Date) : DateTime.MaxValue;
            DO_CalendarActivityDay endCalDay = days.Any() ? days.Where(a => a.Date == endDate).FirstOrDefault() : null;
            string endPeriod = "";
            TDS_DaysArchive endDay = null;
            try
            {
                // Same query as the start period, but it matches the highest TimeframeOrderNo of
                // the end day.
                endPeriod = archiveTimeframes.GroupJoin(archivePeriods, a => a.PeriodId, b => b.ID, (a, b2) => new
                {
                    a = a,
                    b2 = b2,
                }).SelectMany(xx => xx.b2.DefaultIfEmpty(), (a, b) => new
                {
                    a = a,
                    b = b,
                }).GroupJoin(archiveYardDuties, a => a.a.a.YardDutySessionId, c => c.ID, (a, c2) => new
                {
                    a = a,
                    c2 = c2,
                }).SelectMany(xx => xx.c2.DefaultIfEmpty(), (a, c) => new
                {
                    a = a,
                    c = c,
                }).Where(a => a.a.a.a.a.Order == (endCalDay != null ? timeframes.Where(b => b.CalendarActivityDayID == endCalDay.Id).Max(c => c.TimeframeOrderNo) : 0)).Select(a => a.a.a.b?.Name ?? a.c?.Name ?? "").FirstOrDefault() ?? "";
            }
            catch (Exception)
            {
            }

            try
            {
                // Finds the archived day for the end day through the same period and yard duty
                // joins as startDay. endDay stays null if nothing matches or the query throws.
                endDay = archiveTimeframes.GroupJoin(archivePeriods, a => a.PeriodId, b => b.ID, (a, b2) => new
                {
                    a = a,
                    b2 = b2,
                }).SelectMany(xx => xx.b2.DefaultIfEmpty(), (a, b) => new
                {
                    a = a,
                    b = b,
                }).GroupJoin(archiveYardDuties, a => a.a.a.YardDutySessionId, c => c.ID, (a, c2) => new
                {
                    a = a,
                    c2 = c2,
                }).SelectMany(xx => xx.c2.DefaultIfEmpty(), (a, c) => new
                {
                    a = a,
                    c = c,
                }).GroupJoin(archiveDays, a => a.a.a.b?.DayID, d => d.ID, (a, d2) => new
                {
                    a = a,
                    d2 = d2,
                }).SelectMany(xx => xx.d2.DefaultIfEmpty(), (a, d) => new
                {
                    a = a,
                    d = d,
                }).GroupJoin(archiveDays, a => a.a.a.c?.DayCode, e => e.Code, (a, e2) => new
                {
                    a = a,
                    e2 = e2,
                }).SelectMany(xx => xx.e2.DefaultIfEmpty(), (a, e) => new
                {
                    a = a,
                    e = e,
                }).Where(a => a.a.a.a.a.a.a.a.a.Order == (endCalDay != null ? timeframes.Where(b => b.CalendarActivityDayID == endCalDay.Id).Min(c => c.TimeframeOrderNo) : 0)).Select(a => a.a.a.d ?? a.e).FirstOrDefault();
            }
            catch (Exception)
            {
            }

            // Each reason ID is found by scanning the lookup for the entry whose value Id matches,
            // so a missing match yields the key type's default rather than null. AbsenceReasonID
            // prefers the teacher absence reason and falls back to the room availability reason.
            // RoomsNeeded parses as (RoomsNeeded ?? false) ? 1 : 0, so null gives 0. Day numbers
            // are 1-based positions in archiveDays, and a null day gives IndexOf -1 and so 0.
            // Teacher codes AB, CD, AB are de-duplicated to "AB,CD", while roll class codes are
            // joined as given.
            return new CalendarActivity
            {
                Id = data.Id,
                CalendarActivityID = data.CalendarActivityKey ?? Guid.NewGuid(),
                Code = data.Code,
                Name = data.Name,
                ActivityType = data.ActivityType,
                LessonCancelReasonID =  data.LessonCancellationReasonID == null ? null : cancelReasonIdLookup.Where(x => x.Value.Id == data.LessonCancellationReasonID.Value).Select(a => a.Key).FirstOrDefault(),
                AbsenceReasonID = data.TeacherAbsenceReasonID != null ? absenceReasonIdLookup.Where(x => x.Value.Id == data.TeacherAbsenceReasonID.Value).Select(a => a.Key).FirstOrDefault()
                 : data.RoomAvailabilityReasonID == null ? null
                : availabilityReasonIdLookup.Where(x => x.Value.Id == data.RoomAvailabilityReasonID.Value).Select(a => a.Key).FirstOrDefault(),
                RoomAvailabilityReasonID = data.RoomAvailabilityReasonID == null ? null
                : availabilityReasonIdLookup.Where(x => x.Value.Id == data.RoomAvailabilityReasonID.Value).Select(a => a.Key).FirstOrDefault(),
                AbsenceCode = data.TeacherAbsenceReasonID != null ? absenceReasonIdLookup.Where(x => x.Value.Id == data.TeacherAbsenceReasonID.Value).Select(a => a.Value.Code).FirstOrDefault() ?? ""
                : null,
                CancelCode = data.LessonCancellationReasonID == null ? null : cancelReasonIdLookup.Where(x => x.Value.Id == data.LessonCancellationReasonID.Value).Select(a => a.Value.Code).FirstOrDefault() ?? "",
                TeachersAbsent = data.TeachersAbsent,
                RoomsUnavailable = data.RoomsUnavailable,
                CancelLessons = data.CancelLessons ?? false,
                CancelMRCGs = !data.CancelMRCGs ?? false,
                CancelComposites = data.CancelComposites ?? false,
                Available = data.Available ?? false,
                RoomsNeeded = data.RoomsNeeded ?? false ? 1 : 0,
                Note = data.Note,
                RoomsNeededBool = data.RoomsNeeded ?? false,
                StartDate = startDate,
                StartDayNo = archiveDays.ToList().IndexOf(startDay) + 1,
                StartPeriodName = startPeriod,
                EndDate = endDate,
                EndDayNo = archiveDays.ToList().IndexOf(endDay) + 1,
                EndPeriodName = endPeriod,
                AddTeachers = days.Any() ? days.Max(a => a.AddTeachers) : 0,
                Teachers = String.Join(",", teachers.Select(a => a.TeacherCode).Distinct().ToArray()),
                RollClasses = String.Join(",", rollClasses.Select(a => a.RollClassCode).ToArray()),
            };
        }
    }
}
