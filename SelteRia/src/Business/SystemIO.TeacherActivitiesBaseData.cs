/*
 * Builds the teacher-activity records for one calendar date. It keeps the calendar activity days
 * of the teacher-activity type that fall on that date, then joins each one to its activity,
 * timeframes, teachers, absence reason and day code. The collections it reads (CalActivities,
 * Timeframes, TeacherList, ReasonData) come from the partial class, and the calendar data is
 * fetched asynchronously first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using Calendar = SelteRia.Model.Daily.Calendar;
using CalendarDay = SelteRia.Model.Daily.CalendarDay;
using TimeframeArchive = SelteRia.Model.TDArchive.TimeframeArchive;

namespace SelteRia.Business
{
    public partial class SystemIO:object
    {
        //teacher Activities (Timetable day and Daily organiser)
        public async static Task<IEnumerable<TeacherActivityData>> GetTodayTeacherActivitiesBaseData(int calendarId, DateTime date, int requestorId, TDSContext db)
        {
            // Stays null when no activity falls on the date, so callers get null rather than an
            // empty sequence.
            IEnumerable<TeacherActivityData> allTodayTeacherActivitiesBaseData = null;
            // Drops the time of day, so an input of 14:30 compares as midnight against the
            // activity day dates.
            DateTime baseDate = new DateTime(date.Year, date.Month, date.Day);
            Calendar calendarData = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);

            // Keeps only days whose parent activity has the teacher-activity type and whose date
            // equals baseDate, and materialises them so the joins below reuse one list.
            var activityDays = CalActivities.CalendarActivityDays.Where(p => CalActivities.CalendarActivities.Where(q => q.ActivityType.Equals((int)Base.Utils.CalendarActvityType.TeacherActivity)).Select(q => q.ID).Contains(p.CalendarActivityID)).Where(x => (x.Date == baseDate)).ToList();
            var activities = CalActivities.CalendarActivities.Where(p => activityDays.Select(q => q.CalendarActivityID).Contains(p.ID)).ToArray();
            // Supplies the DayCode for each activity day in the projection below.
            IEnumerable<CalendarDay> dateData = await TimetableDayData.GetCalendarDays(calendarId, requestorId);

            // The into/DefaultIfEmpty joins are left joins, so a day with no timeframes, no
            // teachers or no matching absence reason still yields a record. Grouping by the day
            // gives one timeframe group and one teacher group per activity day.
            if (activities.Any())
                allTodayTeacherActivitiesBaseData =
                    (from a in activities
                     join q in activityDays on a.ID equals q.CalendarActivityID
                     join r in (from d in activityDays
                                join ct in CalActivities.CalendarActivityTimeframes on d.ID equals ct.CalendarActivityDayID
                                join tf in Timeframes on ct.TimeframeOrderNo equals tf.Order
                                group tf by d into g
                                select new { CalendarActivityDayID = g.Key.ID, Timeframes = g })
                         on q.ID equals r.CalendarActivityDayID into r2
                     from r in r2.DefaultIfEmpty()
                     join s in (from d in activityDays
                                join cs in CalActivities.CalendarActivityTeachers on d.ID equals cs.CalendarActivityDayID
                                join td in TeacherList on cs.TeacherCode equals td.Code
                                group td by d into g
                                select new { CalendarActivityDayID = g.Key.ID, Teachers = g })
                         on q.ID equals s.CalendarActivityDayID into s2
                     from s in s2.DefaultIfEmpty()
                     join t in ReasonData.AbsenceReasons on a.TeacherAbsenceReasonID equals t.ID into u
                     from t in u.DefaultIfEmpty()
                     select new TeacherActivityData
                     {
                         // First throws if no calendar day has the activity day's date, and null
                         // groups become empty arrays.
                         Activity = a,
                         ActivityDay = q,
                         DayCode = dateData.First(xz => xz.Date == q.Date).DayCode,
                         PeriodsAndYardDuties = r == null ? new TimeframeArchive[] { } : r.Timeframes.ToArray(),
                         TeacherCodes = s == null ? new TeacherDetail[] { } : s.Teachers.ToArray(),
                         AbsenceReason = t
                     }
                     ).ToList();

            return allTodayTeacherActivitiesBaseData;
        }
    }
}
