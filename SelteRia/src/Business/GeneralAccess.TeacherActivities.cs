/*
 * Builds a comma-separated text report of one calendar's teacher activities on a given day,
 * drawing on the calendar activity, timeframe, teacher and absence reason collections this class
 * holds. The method matches each activity to its day records for that date, attaches the timeframe
 * archives and teacher details grouped per day, and writes one quoted row per match beneath two
 * fixed header lines.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
#pragma warning disable 1591
namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        #region Utilities

        private static async Task<string> GetTeacherActivities(int calendarId, DateTime date, int requestorId)
        {
            // Drops the time part so any time of the requested day matches the stored day dates.
            DateTime baseDate = new DateTime(date.Year, date.Month, date.Day);
            SelteRia.Model.Daily.Calendar calendar = await DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);
            // The null check has to come before the date comparison, because a day record without
            // a date cannot be read.
            var activityDays = CalActivities.CalendarActivityDays.Where(e => e.Day != null).Where(e => e.Day.Date == baseDate);
            var activities = CalActivities.CalendarActivities.Where(e => e.CalendarId == calendarId);
            StringBuilder result = new StringBuilder();
            result.Append("$Teacher Calendar Activities?");
            result.Append("\n");
            result.Append("\"No\",\"Teacher Activity\",\"Periods\",\"Teachers\"");
            result.Append("\n");
            // With no activities for the calendar, the result holds only the title and column
            // header lines.
            if (activities.Any())
            {
                SelteRia.Model.TimetableDayDetailCollection dayDetails = await TDArchiveData.GetTimetableDaysOfWeek(calendar, requestorId);

                // Groups the timeframe archives by activity day, matching the activity timeframes
                // to the archives by period number.
                var timeframeGroups =
                    from day in activityDays
                    join activityTimeframe in CalActivities.CalendarActivityTimeframes on day.Id equals activityTimeframe.CalendarActivityDayId
                    join archive in Timeframes on activityTimeframe.Number equals archive.Number
                    group archive by day into g
                    select new { DayId = g.Key.Id, Archives = g };

                // Groups the teacher details by activity day, matching them by teacher code.
                var teacherGroups =
                    from day in activityDays
                    join activityTeacher in CalActivities.CalendarActivityTeachers on day.Id equals activityTeacher.CalendarActivityDayId
                    join detail in TeacherList on activityTeacher.Teacher?.Code equals detail.Code
                    group detail by day into g
                    select new { DayId = g.Key.Id, Teachers = g };

                // The join on day is an inner join, so activities with no day record on the date
                // are left out, and an activity with two matching days gives two rows. Timeframes
                // and teachers are left joins, so an empty array stands in when a day has none.
                var activityList =
                    from activity in activities
                    join day in activityDays on activity.Id equals day.ActivityId
                    join timeframeGroup in timeframeGroups on day.Id equals timeframeGroup.DayId into timeframeJoin
                    from timeframe in timeframeJoin.DefaultIfEmpty()
                    join teacherGroup in teacherGroups on day.Id equals teacherGroup.DayId into teacherJoin
                    from teacherGroup in teacherJoin.DefaultIfEmpty()
                    join reason in ReasonData.AbsenceReasons on teacherGroup?.Teachers.Select(t => t.Id).FirstOrDefault() equals (int?)reason.TeacherId into reasonJoin
                    from reason in reasonJoin.DefaultIfEmpty()
                    select new
                    {
                        Activity = activity,
                        Day = day,
                        Timeframes = timeframe != null ? timeframe.Archives.ToArray() : Array.Empty<SelteRia.Model.TDArchive.TimeframeArchive>(),
                        Teachers = teacherGroup != null ? teacherGroup.Teachers.ToArray() : Array.Empty<SelteRia.Model.Daily.TeacherDetail>(),
                        TeacherReason = reason
                    };

                foreach (var item in activityList)
                {
                    string no = item.Activity.Order.ToString();
                    string name = item.Activity.Name;
                    // Passes this row's timeframes together with every timeframe of the same date,
                    // and keeps only the first part of the returned pair.
                    string periods = ProcessTimeframesCollection(item.Timeframes.ToList(), Timeframes.Where(e => e.Date.Date == item.Day.Day.Date).ToList(), true).Item1;
                    string teachers = string.Empty;
                    foreach (var teacher in item.Teachers)
                    {
                        teachers += teacher.Code + " ";
                    }
                    // Joins the codes with semicolons, for example "AB" and "CD" become "AB CD "
                    // and then "AB;CD". A code that itself contains a space would also be split.
                    teachers = teachers.Trim().Replace(" ", ";");
                    result.Append(AddDoubleQuote(no) + "," + AddDoubleQuote(name) + "," + AddDoubleQuote(periods) + "," + AddDoubleQuote(teachers));
                    result.Append("\n");
                }
            }
            return result.ToString();
        }
        #endregion
    }


}
