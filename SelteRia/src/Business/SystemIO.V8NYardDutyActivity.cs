/*
 * Produces yard duty activity rows for one date by joining calendar activities (ActivityType 1
 * only) with their days, teachers, timeframes, yard duty sessions and periods. Replacements
 * recorded against absences on that date are left-joined in, so a replacement teacher takes the
 * place of the scheduled one.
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
        #region V8 NYD Export

        public static IEnumerable GetV8NYDActivity(DateTime date, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, CalendarActivityBundle calActData, BaseTeacherDOData teacherData, IEnumerable<TeacherDetail> teacherList, IEnumerable<EmergencyTeacher> emTeachList)
        {
            // Each replacement code is looked up first in teacherList and then in emTeachList; if
            // neither list matches, TeacherCode stays null. The outer join key casts c.ID and d.ID
            // to int?, because both anonymous key types must have matching property names and
            // types.
            var query =
                from a in calActData.CalendarActivities
                join b in calActData.CalendarActivityDays on a.ID equals b.CalendarActivityID
                join c in calActData.CalendarActivityTeachers on b.ID equals c.CalendarActivityDayID
                join d in calActData.CalendarActivityTimeframes on b.ID equals d.CalendarActivityDayID
                join e in timeframes on d.TimeframeOrderNo equals e.Order
                join f in (
                    from a1 in teacherData.TeacherAbsences
                    join b1 in teacherData.TeacherReplacements on a1.ID equals b1.TeacherAbsenceID
                    join c1 in teacherList on b1.ReplacementTeacherCode equals c1.Code into c2
                    from c1 in c2.DefaultIfEmpty()
                    join d1 in emTeachList on b1.ReplacementTeacherCode equals d1.Code into d2
                    from d1 in d2.DefaultIfEmpty()
                    where (a1.Date.Date == date.Date && a1.CalendarActivityTeacherID != null && a1.CalendarActivityTimeframeID != null)
                    select new
                    {
                        a1.CalendarActivityTeacherID,
                        a1.CalendarActivityTimeframeID,
                        TeacherCode = c1?.Code ?? d1?.Code,
                        b1.Count
                    }
                ) on new { TeacherID = (int?)c.ID, TimeframeID = (int?)d.ID } equals new { TeacherID = f.CalendarActivityTeacherID, TimeframeID = f.CalendarActivityTimeframeID } into f2
                from f in f2.DefaultIfEmpty()
                join g in baseData.YardDutySessions on e.YardDutySessionId equals g.ID
                join h in baseData.Periods on g.PeriodID equals h.ID
                where a.ActivityType == 1 && (f?.TeacherCode ?? (c.Additional ? null : c.TeacherCode)) != null
                select new
                {
                    // A replacement's code wins; otherwise the scheduled teacher is used unless
                    // marked Additional. An Additional teacher with no replacement gives null and
                    // is removed by the where clause. Several replacements for one slot give
                    // several rows.
                    TeacherCode = f?.TeacherCode ?? (c.Additional ? null : c.TeacherCode),
                    h.Order,
                    ActivityName = a.Name,
                    Precedes = g.Precedes ? "A" : "B",
                    g.SessionNo,
                    Hours = g.Load * 10,
                    Qty = f?.Count ?? 0,
                    g.Name
                };

            // The query is returned unenumerated, so the joins run only when the caller iterates
            // it.
            return query;
        }

        #endregion
    }
}
