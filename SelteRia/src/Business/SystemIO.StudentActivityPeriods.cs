/*
 * Builds one day's list of timeframes for calendar activities of type 1, each with a row number,
 * activity code, period or yard-duty label and two brace-wrapped keys. Activities are matched to
 * their days, day timeframes and the given timeframes by order number; periods and yard-duty
 * sessions are left-joined, so timeframes without either stay.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetTodayStudentActivitiesPeriodsAndYardDutySessions(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, CalendarActivityBundle calActData)
        {
            // Numbering starts at 1 and follows the sorted order, because the Select runs after
            // OrderBy and ThenBy.
            int row = 1;

            // Each join nests the previous pair one level deeper: the activity ends up at
            // a.a.a.a.a.a.a.a, its day at a.a.a.a.a.a.a.b, the day timeframe at a.a.a.a.a.a.c, the
            // given timeframe at a.a.a.a.a.d, the period at a.a.a.e and the yard-duty pair at a.f.
            var output = calActData.CalendarActivities
                .Join(
                    calActData.CalendarActivityDays,
                    a => a.ID,
                    b => b.CalendarActivityID,
                    (a, b) => new { a, b }
                )
                .Join(
                    calActData.CalendarActivityTimeframes,
                    a => a.b.ID,
                    c => c.CalendarActivityDayID,
                    (a, c) => new { a, c }
                )
                .Join(
                    timeframes,
                    a => a.c.TimeframeOrderNo,
                    d => d.Order,
                    (a, d) => new { a, d }
                )
                .GroupJoin(
                    baseData.Periods,
                    a => a.d.PeriodId,
                    e => e.ID,
                    (a, e) => new { a, p = e.DefaultIfEmpty() }
                )
                .SelectMany(
                    a => a.p,
                    (a, e) => new { a, e })
                .GroupJoin(
                    baseData.YardDutySessions.Join(
                        baseData.Periods,
                        a => a.PeriodID,
                        b => b.ID,
                        (a, b) => new { YardDuty = a, Period = b }
                    ),
                    a => a.a.a.d.YardDutySessionId,
                    f => f.YardDuty.ID,
                    (a, f) => new { a, y = f.DefaultIfEmpty() }
                )
                .SelectMany(
                    a => a.y,
                    (a, f) => new { a, f }
                )
                .Where(a => a.a.a.a.a.a.a.a.ActivityType == 1 && a.a.a.a.a.a.a.b.Date.Date == date.Date)
                .OrderBy(a => a.a.a.a.a.a.a.a.Order)
                .ThenBy(a => a.a.a.a.a.d.Order)
                .Select(a => {
                    var i = row++;
                    var code = a.a.a.a.a.a.a.a.Code;
                    // Without a yard-duty match, the period code is used, or null if no period
                    // matched; a session preceding period P3 gives "Before P3 (0)".
                    var yardDuty = a.f == null ? a.a.a.e?.Code : (a.f.YardDuty.Precedes ? "Before " : "After ") + a.f.Period.Code + " (0)";
                    // A null key becomes Guid.Empty.
                    var guid = AddCurlyBraces(a.a.a.a.a.a.c.Key ?? Guid.Empty);
                    var clone = AddCurlyBraces(a.a.a.a.a.a.a.a.CalendarActivityData.CalendarActivityKey ?? Guid.Empty);

                    return new { i, code, yardDuty, guid, clone };
                });

            // The query is deferred and runs only when the caller enumerates it.
            return output;
        }
    }
}
