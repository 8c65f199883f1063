/*
 * Builds one display row per calendar activity of type 1 that has a day on the given date, for a
 * daily student activity report. Teacher names, room codes, timeframe codes, roll classes, reasons
 * and a per-activity day count are each pre-grouped, then attached to each activity day by key.
 * The result is a lazily evaluated sequence of anonymous objects, so the joins run only when a
 * caller enumerates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business {
    public partial class SystemIO {

        /// <summary>
        /// Returns an untyped IEnumerable because the rows are anonymous objects whose fields are
        /// read by name downstream.
        /// </summary>
        public static IEnumerable GetTodayStudentActivitiesDetails(
            DateTime date,
            string dayCode,
            IEnumerable<TimeframeArchive> timeframes,
            BaseArchiveData baseData,
            CalendarActivityBundle calActData,
            BaseTeacherDOData teacherData,
            BaseRoomDOData roomDOFData,
            IEnumerable<TeacherDetail> teacherList,
            IEnumerable<EmergencyTeacher> emTeachList,
            BaseReasonData reasonData) {

            // Maps each activity day ID to distinct "LastName FirstName" strings; teacher codes
            // with no match in teacherList are dropped by the null filter.
            var todayActivitySeriesTeachers = calActData.CalendarActivityTeachers
                .GroupJoin(teacherList, a => a.TeacherCode, b => b.Code, (a, b2) => new { a, b2 })
                .SelectMany(b => b.b2.DefaultIfEmpty(),
                    (b, b1) => new { b, b1 }).Where(a => a.b1 != null)
                .GroupBy(a => a.b.a.CalendarActivityDayID,
                    a => new { Teacher = a.b1 != null ? a.b1.LastName + " " + a.b1.FirstName : "" })
                .Select(d => new

                {
                    CalendarActivityDayID = d.Key,
                    Teachers = d.Select(a => a.Teacher).Distinct()
                });

            // Maps each activity day ID to the codes of its matched rooms; unmatched room codes
            // are dropped, and duplicates are kept because no Distinct is applied.
            var todayActivitySeriesRooms = calActData.CalendarActivityRooms
                .GroupJoin(baseData.Rooms, a => a.RoomCode, b => b.Code, (a, b2) => new { a, b2 })
                .SelectMany(b => b.b2.DefaultIfEmpty(),
                    (b, b1) => new { b, b1 }).Where(a => a.b1 != null)
                .GroupBy(a => a.b.a.CalendarActivityDayID, a => new { Room = a.b1.Code })
                .Select(d => new
                {
                    CalendarActivityDayID = d.Key,
                    Rooms = d.Select(a => a.Room)
                });


            // The query captures row, so IDs are handed out in sorted output order during
            // enumeration, and a second enumeration keeps counting from where the first stopped.
            int row = 1;
            // Only the join to days and the day-count join are inner joins; every other source may
            // be missing, which the null-coalescing in the select handles. Timeframes collapse to
            // "All" when an activity day covers as many timeframes as dayCode has, so with six
            // periods that day and six assigned the row shows All, while two assigned show both
            // codes. Roll classes are keyed by activity, not by day.
            return from a in calActData.CalendarActivities
                   join b in calActData.CalendarActivityDays on a.ID equals b.CalendarActivityID
                   join c in todayActivitySeriesTeachers on b.ID equals c.CalendarActivityDayID into c2
                   from c in c2.DefaultIfEmpty() // left join

                   join d in todayActivitySeriesRooms on b.ID equals d.CalendarActivityDayID into d2
                   from d in d2.DefaultIfEmpty() // left join

                   join g in calActData.CalendarActivityTimeframes
                   .Join(timeframes, a => a.TimeframeOrderNo, b => b.Order, (a, b) => new { a, b })
                   .OrderBy(a => a.b.Order)
                   .GroupBy(d => d.a.CalendarActivityDayID, d => d.b.Code())
                   .Select(d =>
                   new
                   {
                       CalendarActivityDayID = d.Key,
                       //1 == 1 {All} : count == count then display {All}, otehrwise show the list: count == count : return {all}
                       Timeframes = timeframes.Where(a => a.Day.Code == dayCode).Count() == d.ToArray().Count()
                                    ? new[] { "All" } : d.ToArray()
                   })
                   on b.ID equals g.CalendarActivityDayID into g1
                   from g in g1.DefaultIfEmpty() // left join

                   join h in calActData.CalendarActivityRollClasses
                   .GroupBy(d => d.CalendarActivityID, d => d.RollClassCode)
                       .Select(c => new
                       {
                           c.Key,
                           RollClasses = c.ToArray()
                       })
                   on a.ID equals h.Key into h1
                   from h in h1.DefaultIfEmpty() // left join

                   join i in reasonData.AbsenceReasons 
                        on a.TeacherAbsenceReasonID equals i.ID into i2
                   from i in i2.DefaultIfEmpty() // left join

                   join j in reasonData.CancelReasons
                        on a.LessonCancellationReasonID equals j.ID into j2
                   from j in j2.DefaultIfEmpty() // left join

                   join k in calActData.CalendarActivityDays
                        .GroupBy(d => d.CalendarActivityID)
                        .Select(b =>
                            new
                            {
                                b.Key,
                                DayCount = b.Count()
                            })
                        on a.ID equals k.Key
                   where a.ActivityType == 1 && b.Date.Date == date.Date
                   orderby a.Order
                   select new
                   {
                       // LessonsCanceled is "No" when CancelLessons is false or null, otherwise
                       // "Yes" or "Not MRCGs" depending on CancelMRCGs. SingleMultiple uses the
                       // activity's total day count across all dates. A missing activity key falls
                       // back to Guid.Empty.
                       ID = row++,
                       Name = a.Name,
                       Code = a.Code,
                       Day = dayCode,
                       Timeframes = string.Join(", ", g?.Timeframes ?? new string[0]),
                       RollClasses = string.Join(",", h?.RollClasses ?? new string[0]),
                       Teacher = string.Join(",", c?.Teachers ?? new string[0]),
                       Rooms = string.Join(",", d?.Rooms ?? new string[0]),
                       AbsenceReason = i?.Code ?? "",
                       CancelReason = j?.Code ?? "",
                       LessonsCanceled = a.CancelLessons.GetValueOrDefault() ? a.CancelMRCGs.GetValueOrDefault() ? "Yes" : "Not MRCGs" : "No",
                       SingleMultiple = k.DayCount > 1 ? "Multiple Days" : "Single Day",
                       Key = AddCurlyBraces((a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty))
                   };
        }
    }
}
