/*
 * Builds a date-ordered list of teacher absences linked to calendar activities, each row holding
 * the formatted date, period name, yard duty session label, teacher code and name, and absence
 * reason. One LINQ query joins each absence to its reason, its activity teacher, day and activity
 * records, a timeframe matched by order number, and the teacher list. Period and yard duty session
 * are left joins, so a missing match yields an empty string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetActivityAbsences(BaseArchiveData baseData, IEnumerable<TimeframeArchive> timeframes, CalendarActivityBundle calActData, IEnumerable<TeacherDetail> teachrList, BaseTeacherDOData teachrData, BaseReasonData reasonData, string dateFormat)
        {
            // The inner joins drop any absence that lacks a matching reason, activity chain,
            // timeframe or teacher code.
            var data =
                (from a in teachrData.TeacherAbsences
                 join b in reasonData.AbsenceReasons on a.TeacherAbsenceReasonID equals b.ID
                 join c in calActData.CalendarActivityTeachers on a.CalendarActivityTeacherID equals c.ID
                 join d in calActData.CalendarActivityDays on c.CalendarActivityDayID equals d.ID
                 join e in calActData.CalendarActivities on d.CalendarActivityID equals e.ID
                 join f in timeframes on a.TimeframeOrderNo equals f.Order
                 join g in baseData.Periods on f.PeriodId.GetValueOrDefault() equals g.ID into g1
                 from g in g1.DefaultIfEmpty()
                 join i in baseData.YardDutySessions on f.YardDutySessionId.GetValueOrDefault() equals i.ID into i1
                 from i in i1.DefaultIfEmpty()
                 join m in teachrList on a.TeacherCode equals m.Code
                 where a.CalendarActivityTeacherID != null
                 orderby a.Date, a.TimeframeOrderNo
                 select new
                 {
                     date = a.Date.ToString(dateFormat),
                     category = g != null ? g.Name : "",
                     sessionTimeframe = i != null ? (i.Precedes ? "Before " : "After ") + i.Name + " (0)" : "",
                     code = a.TeacherCode,
                     name = m.LastName + " " + m.FirstName,
                     reason = b.Name
                 });
            // The rows are anonymous objects, so callers see only an untyped IEnumerable.
            return data.AsQueryable();
        }

    }
}
