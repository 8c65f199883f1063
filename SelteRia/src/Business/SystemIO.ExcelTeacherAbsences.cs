/*
 * Builds display-ready teacher absence rows by joining absences with their reasons, timeframes,
 * teachers and optional periods and yard duty sessions, ordered by date then timeframe order. Rows
 * are anonymous objects returned through a non-generic IEnumerable, so callers can only read their
 * fields by reflection or binding.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Table;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        #region Excel
        public static IEnumerable GetExcelTeacherAbsences(BaseArchiveData baseData, IEnumerable<TimeframeArchive> timeframes, CalendarActivityBundle calActData, IEnumerable<TeacherDetail> teachrList, BaseTeacherDOData teachrData, BaseReasonData reasonData, string dateFormat)
        {

            // Reason, timeframe and teacher are inner joins, so an absence with no match in any of
            // them is dropped. Period and yard duty session are left joins, so d or e is null when
            // nothing matches; a null id is compared as 0. Absences tied to a calendar activity
            // teacher are filtered out.
            var result = from a in teachrData.TeacherAbsences
                         join b in reasonData.AbsenceReasons on a.TeacherAbsenceReasonID equals b.ID
                         select new { a, b } into absTemp
                         join c in timeframes on absTemp.a.TimeframeOrderNo equals c.Order
                         select new { absTemp, c } into absTemp
                         from d in baseData.Periods.Where(j => j.ID == absTemp.c.PeriodId.GetValueOrDefault()).DefaultIfEmpty()
                         select new { absTemp, d } into absTemp
                         from e in baseData.YardDutySessions.Where(j => j.ID == absTemp.absTemp.c.YardDutySessionId.GetValueOrDefault()).DefaultIfEmpty()
                         select new { absTemp, e } into absTemp
                         join teach in teachrList on absTemp.absTemp.absTemp.absTemp.a.TeacherCode equals teach.Code
                         where !absTemp.absTemp.absTemp.absTemp.a.CalendarActivityTeacherID.HasValue
                         orderby absTemp.absTemp.absTemp.absTemp.a.Date, absTemp.absTemp.absTemp.c.Order
                         select new
                         {
                             absTemp.absTemp.absTemp.absTemp.a.Date,
                             TeacherName = teach.LastName + " " + teach.FirstName,
                             absTemp.absTemp.absTemp.absTemp.a.TeacherCode,
                             absTemp.absTemp.absTemp.absTemp.b.Name,
                             absTemp.absTemp.absTemp.absTemp.a.Load,
                             absTemp.absTemp.absTemp.absTemp.a.Counted,
                             absTemp.absTemp.d,
                             absTemp.e
                         };

            // A Load of 0.25 becomes 25. Any Counted above zero gives "TRUE". With session Name
            // "Lunch", Precedes true gives "Before Lunch (0)", while false or null gives "After
            // Lunch (0)".
            var value = result.Select(a => new
            {
                Date = a.Date.ToString(dateFormat),
                TeacherName = a.TeacherName,
                TeacherCode = a.TeacherCode,
                ReportableReason = a.Name,
                Load = a.Load * 100,  // Note: * by 100 so that we can reformat it as percent.
                Counted = a.Counted > 0 ? "TRUE" : "FALSE",
                PeriodYardDutyName = a.d == null ? "" : a.d.Name,
                SessionName = a.e == null ? "" : a.e.Precedes == true ? "Before " + a.e.Name + " (0)" : "After " + a.e.Name + " (0)"
            }).AsQueryable();

            // The query is deferred, so the source collections and dateFormat are read only when
            // the caller enumerates it.
            return value;
        }

        #endregion
    }
}
