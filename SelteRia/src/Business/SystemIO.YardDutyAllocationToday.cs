/*
 * Builds today's yard duty roster rows for one day code by joining archived duty assignments to
 * their areas, sessions, timeframes, teachers, periods and days. Replacements recorded for
 * absences override the rostered teacher, and cancelled duties are dropped.
 */
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetYardDutyAllocationTodayDetails(DateTime date, string dayCode, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, BaseTeacherDOData teacherData, BaseTeacherArchiveData baseTcData, IEnumerable<TeacherDetail> teacherList)
        {
            // The counter is captured by the lazy query, so row numbers are assigned in sort
            // order, starting at 1, as results are enumerated.
            int row = 1;
            // The left join on replacements matches on timeframe order plus area code. A matching
            // replacement's teacher code replaces the rostered teacher's code, and several matches
            // yield one row each. Cancellations are matched by timeframe order plus area name, and
            // only unmatched rows survive. Load 0.5 becomes 50. A preceding session in period P3
            // reads "Before P3 (0)".
            return baseTcData.TeacherYardDuties.Join(baseData.YardDutyAreas, a => a.YardDutyAreaID, b => b.ID, (a, b) => new { a, b }).Join(baseData.YardDutySessions, a => a.a.YardDutySessionID, c => c.ID, (a, c) => new { a, c })
                            .Join(timeframes, a => a.c.ID, d => d.YardDutySessionId, (a, d) => new { a, d })
                            .Join(teacherList, a => a.a.a.a.TeacherID, e => e.ArchiveTeacherID, (a, e) => new { a, e })
                            .GroupJoin(teacherData.TeacherAbsences.Join(teacherData.TeacherReplacements, a => a.ID, b => b.TeacherAbsenceID, (a, b) => new { a.TimeframeOrderNo, b.YardDutyAreaCode, b.ReplacementTeacherCode }),
                            a => new { TimeframeOrderNo = a.a.d.Order, YardDutyAreaCode = a.a.a.a.b.Code }, f => new { f.TimeframeOrderNo, f.YardDutyAreaCode },
                            (a, f2) => new { a, f2 }).SelectMany(a => a.f2.DefaultIfEmpty(), (a, f) => new { a, f })
                            .Join(baseData.Periods, a => a.a.a.a.a.c.PeriodID, g => g.ID, (a, g) => new { a, g })
                            .Join(baseData.Days, a => a.g.DayID, h => h.ID, (a, h) => new { a, h })
                            .GroupJoin(teacherData.YardDutyCancellations, a => new { TimeframeOrderNo = a.a.a.a.a.a.d.Order, AreaName = a.a.a.a.a.a.a.a.b.Name }, i => new { i.TimeframeOrderNo, i.AreaName }, (a, i2) => new { a, i2 }).SelectMany(a => a.i2.DefaultIfEmpty(), (a, i) => new { a, i }).Where(a => a.a.a.h.Code == dayCode && a.i == null)
                            .OrderBy(a => a.a.a.a.a.a.a.a.a.c.Order).ThenBy(a => a.a.a.a.a.a.a.a.a.a.b.Order)
                            .Select(a => new { Row = row++, a.a.a.a.a.a.a.a.a.a.b.Code, AbsentTeacher = a.a.a.a.a.f?.ReplacementTeacherCode ?? a.a.a.a.a.a.a.e.Code, Load = a.a.a.a.a.a.a.a.a.c.Load * 100, Duration = $"{(a.a.a.a.a.a.a.a.a.c.Precedes ? "Before " : "After ")}{a.a.a.a.g.Code} (0)" });
        }



    }
}
