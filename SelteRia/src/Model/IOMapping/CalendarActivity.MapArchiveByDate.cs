/*
 * Builds one CalendarActivity from a stored activity row and its days, timeframes, teachers and
 * roll classes. It resolves where the activity starts and ends against date-keyed archive
 * snapshots of days, timeframes, periods and yard-duty sessions. The earliest and latest activity
 * dates select one archive key per collection through LookupKey. Four LINQ left-join queries then
 * pick, for each end of the range, the period or yard-duty name and the archive day of the
 * matching timeframe. Each query runs in its own try block, so a failure only leaves that result
 * at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public partial class CalendarActivity
    {
        /// <summary>
        /// Returns a new object on each call and only reads the archive dictionaries and reason
        /// lookups. The days and timeframes sequences are enumerated several times, so they must
        /// support repeated enumeration.
        /// </summary>
        private static CalendarActivity Map(DO_CalendarActivity data, IEnumerable<DO_CalendarActivityDay> days, IEnumerable<DO_CalendarActivityRollClass> rollClasses, IEnumerable<DO_CalendarActivityTimeframe> timeframes, IEnumerable<DO_CalendarActivityTeacher> teachers, Dictionary<DateTime, IEnumerable<TDS_DaysArchive>> archiveDaysCollections, Dictionary<DateTime, IEnumerable<TimeframeArchive>> archiveTimeframesCollections, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> archivePeriodsCollections, Dictionary<DateTime, IEnumerable<TDS_YardDutySessionsArchive>> archiveYardDutiesCollections, Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonIdLookup, Dictionary<Guid, DO_CancellationReason> cancelReasonIdLookup, Dictionary<Guid, DO_RoomAvailabilityReason> availabilityReasonIdLookup)
        {
            // With no days, startDate becomes DateTime.MinValue and startCalDay null, so the
            // queries below then match timeframes whose Order is 0. If several days share the
            // earliest date, the first in sequence order is used.
            var startDate = days.Any() ? days.Min(a => a.Date) : DateTime.MinValue;
            var startCalDay = days.Any() ? days.Where(a => a.Date == startDate).FirstOrDefault() : null;
            var startPeriodName = "";
            TDS_DaysArchive startArcDay = null;
            // Mirrors the start: the latest date, or DateTime.MaxValue when days is empty, and the
            // first day row carrying that date.
            var endDate = days.Any() ? days.Max(a => a.Date) : DateTime.MaxValue;
            var endCalDay = days.Any() ? days.Where(a => a.Date == endDate).FirstOrDefault() : null;
            var endPeriodName = "";
            TDS_DaysArchive endArcDay = null;
            
            // Each archive collection is keyed separately, so the start and the end each get one
            // key per collection. These keys are later used as dictionary indexers, so a key
            // absent from its dictionary raises KeyNotFoundException inside the try blocks.
            var startArcDateKey = LookupKey(archiveDaysCollections.Keys.ToArray(), startDate);
            var startArcTimeframeKey = LookupKey(archiveTimeframesCollections.Keys.ToArray(), startDate);
            var startArcPeriodKey = LookupKey(archivePeriodsCollections.Keys.ToArray(), startDate);
            var startArcYardDutyKey = LookupKey(archiveYardDutiesCollections.Keys.ToArray(), startDate);
            
            var endArcDateKey = LookupKey(archiveDaysCollections.Keys.ToArray(), endDate);
            var endArcTimeframeKey = LookupKey(archiveTimeframesCollections.Keys.ToArray(), endDate);
            var endArcPeriodKey = LookupKey(archivePeriodsCollections.Keys.ToArray(), endDate);
            var endArcYardDutyKey = LookupKey(archiveYardDutiesCollections.Keys.ToArray(), endDate);
            
            // Any exception, such as a missing archive key, is swallowed and leaves
            // startPeriodName as the empty string.
            try
            {
                // Left-joins archive timeframes to periods on PeriodId and to yard-duty sessions
                // on YardDutySessionId, keeping timeframes that have neither. Each step nests the
                // previous tuple under a, so a.a.a.a.a reaches the timeframe, a.a.a.b the period
                // and a.c the session. The query keeps the timeframe whose Order equals the
                // smallest TimeframeOrderNo among the start day's timeframes; for example, order
                // numbers 3, 1 and 5 select Order 1. The period name wins over the session name,
                // and that minimum is recomputed for every joined row.
                startPeriodName = archiveTimeframesCollections[startArcTimeframeKey]
                                      .GroupJoin(archivePeriodsCollections[startArcPeriodKey],
                                            a => a.PeriodId,
                                            b => b.ID,
                                            (a, b2) => (a, b2))
                                      .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => (a, b))
                                      .GroupJoin(archiveYardDutiesCollections[startArcYardDutyKey],
                                            a => a.a.a.YardDutySessionId,
                                            c => c.ID,
                                            (a, c2) => (a, c2))
                                      .SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => (a, c))
                                      .Where(a => a.a.a.a.a.Order == (startCalDay != null 
                                                                          ? timeframes.Where(b => b.CalendarActivityDayID == startCalDay.Id).Min(c => c.TimeframeOrderNo)
                                                                          : 0))
                                      .Select(a => a.a.a.b?.Name ?? a.c?.Name ?? "")
                                      .FirstOrDefault() ?? "";
            }
            catch (Exception){}

            try
            {
                // Extends the same join with two left joins to archive days: the period's DayID
                // against the day ID, and the session's DayCode against the day Code. The
                // null-conditional keys let rows without a period or session pass through. After
                // four more nesting levels the timeframe sits eight members deep. The period's day
                // is preferred over the session's day, and the result stays null when neither
                // matches.
                startArcDay = archiveTimeframesCollections[startArcTimeframeKey]
                                  .GroupJoin(archivePeriodsCollections[startArcPeriodKey],
                                        a => a.PeriodId,
                                        b => b.ID,
                                        (a, b2) => (a, b2))
                                  .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => (a, b))
                                  .GroupJoin(archiveYardDutiesCollections[startArcYardDutyKey],
                                        a => a.a.a.YardDutySessionId,
                                        c => c.ID, (a, c2) => (a, c2))
                                  .SelectMany(b => b.c2.DefaultIfEmpty(), (a, c) => (a, c))
                                  .GroupJoin(archiveDaysCollections[startArcDateKey], a => a.a.a.b?.DayID, d => d.ID, (a, d2) => (a, d2))
                                  .SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => (a, d))
                                  .GroupJoin(archiveDaysCollections[startArcDateKey], a => a.a.a.c?.DayCode, e => e.Code, (a, e2) => (a, e2))
                                  .SelectMany(a => a.e2.DefaultIfEmpty(), (a, e) => (a, e))
                                  .Where(a => a.a.a.a.a.a.a.a.a.Order == (startCalDay != null 
                                                                              ? timeframes.Where(b => b.CalendarActivityDayID == startCalDay.Id).Min(c => c.TimeframeOrderNo)
                                                                              : 0))
                                  .Select(a => a.a.a.d ?? a.e)
                                  .FirstOrDefault();
            }
            catch (Exception){}

            try
            {
                // Has the same shape as the start-name query, but the target order is the largest
                // TimeframeOrderNo among the end day's timeframes; any failure leaves the empty
                // string.
                endPeriodName = archiveTimeframesCollections[endArcTimeframeKey]
                                    .GroupJoin(archivePeriodsCollections[endArcPeriodKey],
                                          a => a.PeriodId,
                                          b => b.ID,
                                          (a, b2) => (a, b2))
                                    .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => (a, b))
                                    .GroupJoin(archiveYardDutiesCollections[endArcYardDutyKey],
                                          a => a.a.a.YardDutySessionId,
                                          c => c.ID,
                                          (a, c2) => (a, c2))
                                    .SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => (a, c))
                                    .Where(a => a.a.a.a.a.Order == (endCalDay != null 
                                                                        ? timeframes.Where(b => b.CalendarActivityDayID == endCalDay.Id).Max(c => c.TimeframeOrderNo)
                                                                        : 0))
                                    .Select(a => a.a.a.b?.Name ?? a.c?.Name ?? "")
                                    .FirstOrDefault() ?? "";
            }
            catch (Exception){}
            
            try
            {
                // Runs the same joins as startArcDay against the end-date archive keys, filtered
                // with the end calendar day's timeframe rows and the Min aggregate. The result is
                // null on no match or on an exception.
                endArcDay =archiveTimeframesCollections[endArcTimeframeKey]
                              .GroupJoin(archivePeriodsCollections[endArcPeriodKey],
                                    a => a.PeriodId,
                                    b => b.ID,
                                    (a, b2) => (a, b2))
                              .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => (a, b))
                              .GroupJoin(archiveYardDutiesCollections[endArcYardDutyKey],
                                    a => a.a.a.YardDutySessionId,
                                    c => c.ID,
                                    (a, c2) => (a, c2))
                              .SelectMany(b => b.c2.DefaultIfEmpty(), (a, c) => (a, c))
                              .GroupJoin(archiveDaysCollections[endArcDateKey], a => a.a.a.b?.DayID, d => d.ID, (a, d2) => (a, d2))
                              .SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => (a, d))
                              .GroupJoin(archiveDaysCollections[endArcDateKey], a => a.a.a.c?.DayCode, e => e.Code, (a, e2) => (a, e2))
                              .SelectMany(a => a.e2.DefaultIfEmpty(), (a, e) => (a, e))
                              .Where(a => a.a.a.a.a.a.a.a.a.Order == (endCalDay != null 
                                                                          ? timeframes.Where(b => b.CalendarActivityDayID == endCalDay.Id).Min(c => c.TimeframeOrderNo)
                                                                          : 0))
                              .Select(a => a.a.a.d ?? a.e)
                              .FirstOrDefault();
            }
            catch (Exception){}

            // Each reason ID is resolved by scanning the lookup for an entry whose value Id
            // matches and taking that entry's key; AbsenceReasonID falls back to the
            // room-availability key. AbsenceCode and CancelCode are null when no ID is stored but
            // empty when a stored ID is unmatched. RoomsNeeded maps true to 1 and null or false to
            // 0. Day numbers are one-based list positions: days [A, B, C] with startArcDay B give
            // StartDayNo 2, a null archive day gives 0 and an absent key gives 1. Teacher codes
            // are de-duplicated but roll-class codes are not.
            var not = new CalendarActivity()
            {
                Id = data.Id,
                CalendarActivityID = data.CalendarActivityKey ?? Guid.NewGuid(),
                Code = data.Code,
                Name = data.Name,
                ActivityType = data.ActivityType,
                LessonCancelReasonID = data.LessonCancellationReasonID != null ? cancelReasonIdLookup.Where(x => x.Value.Id == data.LessonCancellationReasonID.Value).Select(a => a.Key).FirstOrDefault() : null,
                AbsenceReasonID = data.TeacherAbsenceReasonID != null ? absenceReasonIdLookup.Where(x => x.Value.Id == data.TeacherAbsenceReasonID.Value).Select(a => a.Key).FirstOrDefault() : data.RoomAvailabilityReasonID != null ? availabilityReasonIdLookup.Where(x => x.Value.Id == data.RoomAvailabilityReasonID.Value).Select(a => a.Key).FirstOrDefault() : null,
                RoomAvailabilityReasonID = data.RoomAvailabilityReasonID != null ? availabilityReasonIdLookup.Where(x => x.Value.Id == data.RoomAvailabilityReasonID.Value).Select(a => a.Key).FirstOrDefault() : null,
                AbsenceCode = data.TeacherAbsenceReasonID != null ? absenceReasonIdLookup.Where(x => x.Value.Id == data.TeacherAbsenceReasonID.Value).Select(a => a.Value.Code).FirstOrDefault() ?? "" : null,
                CancelCode = data.LessonCancellationReasonID != null ? cancelReasonIdLookup.Where(x => x.Value.Id == data.LessonCancellationReasonID.Value).Select(a => a.Value.Code).FirstOrDefault() ?? "" : null,
                TeachersAbsent = data.TeachersAbsent,
                RoomsUnavailable = data.RoomsUnavailable,
                CancelLessons = data.CancelLessons ?? false,
                CancelMRCGs = !data.CancelMRCGs ?? false,
                CancelComposites = data.CancelComposites ?? false,
                Available = data.Available ?? false,
                RoomsNeeded = data.RoomsNeeded == null ? 0 : data.RoomsNeeded.Value ? 1 : 0,
                Note = data.Note,
                RoomsNeededBool = data.RoomsNeeded != null ? (bool)data.RoomsNeeded : false,
                StartDate = startDate,
                StartDayNo = archiveDaysCollections.Keys.Contains(startArcDateKey) ? archiveDaysCollections[startArcDateKey].ToList().IndexOf(startArcDay) + 1 : 1,
                StartPeriodName = startPeriodName,
                EndDate = endDate,
                EndDayNo = archiveDaysCollections.Keys.Contains(endArcDateKey) ? archiveDaysCollections[endArcDateKey].ToList().IndexOf(endArcDay) + 1 : 1,
                EndPeriodName = endPeriodName,
                AddTeachers = days.Any() ? days.Max(a => a.AddTeachers) : 0,
                Teachers = string.Join(",", teachers.Select(a => a.TeacherCode).Distinct().ToArray()),
                RollClasses = string.Join(",", rollClasses.Select(a => a.RollClassCode).ToArray()),
            };
            return not;
        }
    }
}
