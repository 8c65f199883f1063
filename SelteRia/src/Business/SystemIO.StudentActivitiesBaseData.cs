/*
 * Builds one StudentActivityData row for each student-activity day that falls on a date. The
 * matching days and their activities come from CalActivities, and the calendar days are fetched
 * only when at least one activity exists. Each row then gathers its day code, timeframes, teachers
 * split by the Additional flag, and absence reason.
 */
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using CalendarDay = SelteRia.Model.Daily.CalendarDay;
using TimeframeArchive = SelteRia.Model.TDArchive.TimeframeArchive;

namespace SelteRia.Business;

public partial class SystemIO
{
    /// <summary>
    /// Student activities on the date, after the teacher form: one row per activity day with its
    /// periods and yard duties, its teachers (additional ones apart) and any absence reason. Null
    /// when no student activity falls on the date.
    /// </summary>
    public async static Task<IEnumerable<StudentActivityData>> GetTodayStudentActivitiesBaseData(int calendarId, DateTime date, int requestorId, TDSContext db)
    {
        // Days are matched by exact equality with this midnight value, so any time of day in the
        // argument is ignored.
        DateTime baseDate = date.Date;
        var activityDays = CalActivities.CalendarActivityDays.Where(p => CalActivities.CalendarActivities.Where(q => q.ActivityType == (int)Base.Utils.CalendarActvityType.StudentActivity).Select(q => q.ID).Contains(p.CalendarActivityID)).Where(x => x.Date == baseDate).ToList();
        var activities = CalActivities.CalendarActivities.Where(p => activityDays.Select(q => q.CalendarActivityID).Contains(p.ID)).ToArray();
        // Null, not an empty list, means no activity falls on the date.
        if (!activities.Any()) return null;

        IEnumerable<CalendarDay> dateData = await TimetableDayData.GetCalendarDays(calendarId, requestorId);

        // One row is produced for each activity and day pair. AbsenceReason is null when no reason
        // ID matches. Timeframes and teachers that have no match by order number or code are left
        // out. DayCode uses First, so the calendar days must include every matched date.
        return (from a in activities
                join q in activityDays on a.ID equals q.CalendarActivityID
                join t in ReasonData.AbsenceReasons on a.TeacherAbsenceReasonID equals t.ID into u
                from t in u.DefaultIfEmpty()
                let teachers = CalActivities.CalendarActivityTeachers.Where(ct => ct.CalendarActivityDayID == q.ID).ToArray()
                select new StudentActivityData
                {
                    Activity = a,
                    ActivityDay = q,
                    DayCode = dateData.First(xz => xz.Date == q.Date).DayCode,
                    PeriodsAndYardDuties = CalActivities.CalendarActivityTimeframes.Where(ct => ct.CalendarActivityDayID == q.ID).Join(Timeframes, ct => ct.TimeframeOrderNo, tf => tf.Order, (ct, tf) => tf).ToArray(),
                    Teachers = teachers.Where(ct => !ct.Additional).Join(TeacherList, ct => ct.TeacherCode, td => td.Code, (ct, td) => td).ToArray(),
                    AdditionalTeachers = teachers.Where(ct => ct.Additional).Join(TeacherList, ct => ct.TeacherCode, td => td.Code, (ct, td) => td).ToArray(),
                    AbsenceReason = t
                }).ToList();
    }
}
