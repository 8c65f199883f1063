/*
 * Builds one day's teacher activity rows, keeping only activities of type 0 whose calendar day
 * falls on the given date. Each activity is joined through its days and timeframes to the archived
 * timeframes, then optionally to a period and to a yard duty session. Rows are sorted by activity
 * order, then timeframe order, and numbered as they are enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetTodayTeacherActivitiesPeriodAndYardDutyDetails(DateTime date, IEnumerable<Model.TDArchive.TimeframeArchive> timeframes, Model.TDArchive.BaseArchiveData baseData, Model.Daily.CalendarActivityBundle calActData)
        {
            // The query captures row and increments it only during enumeration, so enumerating the
            // result a second time continues counting from the last value.
            int row = 1;

            // Inner join: a yard duty session whose PeriodID matches no period is dropped here.
            var yardDuties = from yd in baseData.YardDutySessions
                             join p in baseData.Periods on yd.PeriodID equals p.ID
                             select new { YardDuty = yd, Period = p };

            return from a in calActData.CalendarActivities
                   join b in calActData.CalendarActivityDays on a.ID equals b.CalendarActivityID
                   join c in calActData.CalendarActivityTimeframes on b.ID equals c.CalendarActivityDayID
                   join d in timeframes on c.TimeframeOrderNo equals d.Order
                   join e in baseData.Periods on d.PeriodId equals e.ID into e2
                   from e in e2.DefaultIfEmpty()
                   join f in yardDuties on d.YardDutySessionId equals f.YardDuty.ID into f2
                   from f in f2.DefaultIfEmpty()
                   where a.ActivityType == 0 && b.Date.Date == date.Date
                   orderby a.Order, d.Order
                   select new
                   {
                       row = row++,
                       code = a.Code,
                       type = f != null ? (f.YardDuty.Precedes ? "Before " + f.Period.Code + " (0)" : "After " + f.Period.Code + " (0)") : (e != null ? e.Code : null),
                       calDayKey = AddCurlyBraces(c.Key ?? Guid.Empty),
                       calActKey = AddCurlyBraces((a.CalendarActivityData.CalendarActivityKey) ?? Guid.Empty)
                   };
        }
    }
}
