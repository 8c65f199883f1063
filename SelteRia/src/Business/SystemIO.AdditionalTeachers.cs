/*
 * Lists, for one date, the calendar activities of type 1 whose additional teacher slot has a
 * replacement teacher recorded for that day. It returns one row per match, sorted by period and
 * yard duty. Activities are joined to their days, teacher slots and timeframes, then matched to
 * archived timeframes by order number. Replacements, periods and yard duty sessions are
 * left-joined, and rows without a replacement code are then dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// The result is a non-generic IEnumerable of anonymous rows, so callers can read the
        /// fields only by reflection or data binding. The query is deferred and runs each time it
        /// is enumerated.
        /// </summary>
        public static IEnumerable GetTodayStudentActivitiesAdditionalTeachers(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, CalendarActivityBundle calActData, BaseTeacherDOData teacherData, IEnumerable<TeacherDetail> teacherList, IEnumerable<EmergencyTeacher> emTeachList)
        {
            // Row numbers come from this counter, which the final Select closure captures. They
            // are handed out in sorted order as rows are enumerated, and the count is shared by
            // every enumeration of the returned sequence.
            var row = 1;

            // Replacements are keyed by the pair of teacher slot ID and timeframe ID. The outer
            // key casts both IDs to int? so that the two anonymous key types match and compare by
            // value. Ordering uses the yard duty's period when there is one, otherwise the
            // timeframe's period. For period Order 3, a duty before it sorts as (3, -1), the
            // period itself as (3, 0) and a duty after it as (3, 1). Ties are broken by activity
            // Order. Missing keys become Guid.Empty before the braces are added.
            return calActData.CalendarActivities.Join(calActData.CalendarActivityDays, a => a.ID, b => b.CalendarActivityID, (a, b) => new { a = a, b = b })
                .Join(calActData.CalendarActivityTeachers, a => a.b.ID, c => c.CalendarActivityDayID, (a, c) => new { a = a, c = c })
                .Join(calActData.CalendarActivityTimeframes, a => a.a.b.ID, d => d.CalendarActivityDayID, (a, d) => new { a = a, d = d })
                .Join(timeframes, a => a.d.TimeframeOrderNo, e => e.Order, (a, e) => new { a = a, e = e })
                .GroupJoin(teacherData.TeacherAbsences.Join(teacherData.TeacherReplacements, a => a.ID, b => b.TeacherAbsenceID, (a, b) => new { a = a, b = b })
                    .GroupJoin(teacherList, a => a.b.ReplacementTeacherCode, c => c.Code, (a, c2) => new { a = a, c2 = c2 })
                    .SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => new { a = a, c = c })
                    .GroupJoin(emTeachList, a => a.a.a.b.ReplacementTeacherCode, d => d.Code, (a, d2) => new { a = a, d2 = d2 })
                    .SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => new { a = a, d = d })
                    .Where(a => a.a.a.a.a.a.Date.Date == date.Date && a.a.a.a.a.a.CalendarActivityTeacherID != null && a.a.a.a.a.a.CalendarActivityTimeframeID != null)
                    .Select(a => new { a.a.a.a.a.a.CalendarActivityTeacherID, a.a.a.a.a.a.CalendarActivityTimeframeID, TeacherCode = a.a.a.a.a.b.ReplacementTeacherCode }),
                    a => new { CalendarActivityTeacherID = (int?)a.a.a.c.ID, CalendarActivityTimeframeID = (int?)a.a.d.ID },
                    f => new { f.CalendarActivityTeacherID, f.CalendarActivityTimeframeID },
                    (a, f2) => new { a = a, f2 = f2 })
                .SelectMany(a => a.f2.DefaultIfEmpty(), (a, f) => new { a = a, f = f })
                .GroupJoin(baseData.Periods, a => a.a.a.e.PeriodId, g => g.ID, (a, g2) => new { a = a, g2 = g2 })
                .SelectMany(a => a.g2.DefaultIfEmpty(), (a, g) => new { a = a, g = g })
                .GroupJoin(baseData.YardDutySessions.Join(baseData.Periods, a => a.PeriodID, b => b.ID, (a, b) => new { YardDuty = a, Period = b }), a => a.a.a.a.a.e.YardDutySessionId, h => h.YardDuty.ID, (a, h2) => new { a = a, h2 = h2 })
                .SelectMany(a => a.h2.DefaultIfEmpty(), (a, h) => new { a = a, h = h })
                .Where(a => a.a.a.a.a.a.a.a.a.a.a.ActivityType == 1 && a.a.a.a.a.a.a.a.a.c.Additional && a.a.a.a.a.f?.TeacherCode != null && a.a.a.a.a.a.a.a.a.a.b.Date.Date == date.Date)
                .OrderBy(a => a.h == null ? a.a.a.g?.Order : a.h.Period.Order)
                .ThenBy(a => a.h == null ? 0 : (a.h.YardDuty.Precedes == true ? -1 : 1))
                .ThenBy(a => a.a.a.a.a.a.a.a.a.a.a.Order)
                .Select(a => new
                {
                    RowID = row++,
                    ActivityCode = a.a.a.a.a.a.a.a.a.a.a.Code,
                    TeacherCode = a.a.a.a.a.f.TeacherCode,
                    Timeframe = a.h == null ? a.a.a.g?.Code : ((a.h.YardDuty.Precedes == true ? "Before " : "After ") + a.h.Period.Code + " (0)"),
                    ActivityTeacherGuid = AddCurlyBraces(a.a.a.a.a.a.a.a.a.c.Key ?? Guid.Empty),
                    TimeframeGuid = AddCurlyBraces(a.a.a.a.a.a.a.a.d.Key ?? Guid.Empty),
                    ActivityGuid = AddCurlyBraces(a.a.a.a.a.a.a.a.a.a.a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty),
                });
        }
    }
}
