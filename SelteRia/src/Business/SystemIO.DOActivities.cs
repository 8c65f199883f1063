using System.Collections;
using SelteRia.DBData.Primary;

namespace SelteRia.Business;

/// <summary>
/// Sheets of the daily organiser export read straight from the calendar's rows: its student and
/// teacher activities, its unsupervised classes and its lesson cancellations. The queries are
/// deferred, so db must still be open when the caller enumerates them; recycled rows are left out.
/// </summary>
public partial class SystemIO
{
    private static IQueryable Activities(int schoolId, int calendarId, int activityType, TDSContext db)
    {
        return from a in db.DO_CalendarActivities
               join c in db.DO_Calendars on a.CalendarID equals c.Id
               where c.SchoolID == schoolId && a.CalendarID == calendarId && a.ActivityType == activityType && a.RecycledOn == null
               orderby a.Order
               select new
               {
                   No = a.Order,
                   Code = a.Code,
                   Name = a.Name,
                   Note = a.Note,
                   Teachers_Absent = a.TeachersAbsent ?? false,
                   Rooms_Unavailable = a.RoomsUnavailable ?? false,
                   Cancel_Lessons = a.CancelLessons ?? false,
                   CalendarActivityID = a.Id
               };
    }

    public static IQueryable GetStudentActivities(int schoolId, int calendarId, TDSContext db) => Activities(schoolId, calendarId, (int)Base.Utils.CalendarActvityType.StudentActivity, db);

    public static IQueryable GetTeacherActivities(int schoolId, int calendarId, TDSContext db) => Activities(schoolId, calendarId, (int)Base.Utils.CalendarActvityType.TeacherActivity, db);

    /// <summary>
    /// The workbook takes the same columns as the CSV files.
    /// </summary>
    public static IQueryable GetExcelStudentActivities(int schoolId, int calendarId, TDSContext db) => GetStudentActivities(schoolId, calendarId, db);

    public static IQueryable GetExcelTeacherActivities(int schoolId, int calendarId, TDSContext db) => GetTeacherActivities(schoolId, calendarId, db);

    public static IQueryable GetUnsupervisedClasses(int schoolId, int calendarId, TDSContext db)
    {
        return from u in db.DO_UnsupervisedClasses
               join c in db.DO_Calendars on u.CalendarID equals c.Id
               where c.SchoolID == schoolId && u.CalendarID == calendarId && u.RecycledOn == null
               orderby u.Order
               select new
               {
                   No = u.Order,
                   Class_Code = u.ClassCode,
                   Roll_Class_Code = u.RollClassCode,
                   UnsupervisedClassID = u.Id
               };
    }

    public static IQueryable GetExcelUnsupervisedClasses(int schoolId, int calendarId, TDSContext db) => GetUnsupervisedClasses(schoolId, calendarId, db);

    /// <summary>
    /// The calendar's lesson cancellations with their reason and the period of the archive the
    /// timeframe falls in.
    /// </summary>
    public static IEnumerable GetLessonCancellations(int calendarId, int archiveId, TDSContext db, string dateFormat)
    {
        var rows = (from l in db.DO_LessonCancellations
                    join r in db.DO_CancellationReasons on l.CancellationReasonID equals r.Id
                    join t in db.Archive_Timeframes.Where(t => t.Archive_TDID == archiveId) on l.TimeframeOrderNo equals t.Order into t2
                    from t in t2.DefaultIfEmpty()
                    where l.CalendarID == calendarId && l.RecycledOn == null
                    orderby l.Date, l.TimeframeOrderNo
                    select new { l.Date, l.TimeframeOrderNo, l.GroupRowID, Reason = r.Code, Period = t == null || t.Period == null ? null : t.Period.Code }).ToArray();

        return rows.Select(a => new
        {
            Date = a.Date.ToString(dateFormat),
            Timeframe_Order = a.TimeframeOrderNo,
            Period_Code = a.Period,
            Group_Row = a.GroupRowID,
            Cancel_Reason = a.Reason
        }).ToArray();
    }
}
