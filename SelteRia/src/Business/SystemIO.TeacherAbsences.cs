/*
 * Builds display rows for teacher absences that are not tied to a calendar activity, for a report
 * or grid. Each absence is matched to its reason, its timeframe and its teacher, and optionally to
 * the period or yard duty session that timeframe names. Rows come out sorted by date, then by
 * timeframe order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Daily;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetTeacherAbsences(BaseArchiveData baseData, IEnumerable<TimeframeArchive> timeframes,
            CalendarActivityBundle calActData, IEnumerable<TeacherDetail> teachrList, BaseTeacherDOData teachrData, BaseReasonData reasonData, string dateFormat)
        {
            // Reason, timeframe and teacher are inner joins, so an absence with no match in any of
            // them is dropped. Period and yard duty session are left joins, so their range
            // variables may be null.
            var teacherAbsens =
                    from ab in teachrData.TeacherAbsences
                    join re in reasonData.AbsenceReasons
                        on ab.TeacherAbsenceReasonID equals re.ID
                    join tf in timeframes
                        on ab.TimeframeOrderNo equals tf.Order
                    join pe in baseData.Periods
                        on new { perID = tf.PeriodId.GetValueOrDefault() } equals new { perID = pe.ID } into ps1
                    from pe in ps1.DefaultIfEmpty()
                    join ys in baseData.YardDutySessions
                        on new { ysID = tf.YardDutySessionId.GetValueOrDefault() } equals new { ysID = ys.ID } into ps2
                    from ys in ps2.DefaultIfEmpty()
                    join te in teachrList 
                        on new { teacherCode = ab.TeacherCode } equals new { teacherCode = te.Code }
                    where ab.CalendarActivityTeacherID == null
                    orderby ab.Date, tf.Order
                    select new
                    {
                        // Yard duty names already containing "before" or "after" (any case) are
                        // kept; otherwise "Lunch" becomes "Before Lunch" when Precedes is true,
                        // else "After Lunch".
                        Date = ab.Date.ToString(dateFormat),
                        Teacher = te.LastName + " " + te.FirstName,
                        TeacherCode = ab.TeacherCode,
                        Reason = re.Name,
                        Load = ab.Load * 100,
                        Counted = ab.Counted > 0 ? "TRUE" : "FALSE",
                        Time = pe != null ? pe.Name : "",
                        Period = ys != null ? ys.Precedes ? (ys.Name.ToLower().Contains("before") || ys.Name.ToLower().Contains("after") ? ys.Name : "Before " + ys.Name) :
                        (ys.Name.ToLower().Contains("before") || ys.Name.ToLower().Contains("after") ? ys.Name : "After " + ys.Name) : ""
                    };
            // The query is deferred and runs only when the caller enumerates the result.
            return teacherAbsens.AsQueryable();
        }
    }
}
