using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business;

/// <summary>
/// Students and student lessons of a calendar's archives. The forms without a user are used once
/// the caller's calendar access is known; the forms with one check it first.
/// </summary>
public partial class TDArchiveData
{
    /// <summary>
    /// The students of the archive in effect on the date, in their saved order, paged when both
    /// page values are given.
    /// </summary>
    private static TDS_StudentsArchive[] StudentsForDate(int calendarId, DateTime date, int? page, int? pageSize)
    {
        using TDSContext db = new TDSContext();
        IQueryable<Archive_Student> query = db.Archive_Students.Join(GetValidArchives(calendarId, date, db), s => s.Archive_TDID, a => a.ID, (s, a) => s)
            .OrderBy(s => s.Order).ThenBy(s => s.ID);
        if (page.HasValue && pageSize.HasValue) query = query.Skip(page.Value * pageSize.Value).Take(pageSize.Value);
        return query.ToArray().Select(s => new TDS_StudentsArchive(s)).ToArray();
    }

    /// <summary>
    /// The student lessons of the archive in effect on the date, by ID, paged when both page
    /// values are given.
    /// </summary>
    private static TDS_StudentLessonsArchive[] StudentLessonsForDate(int calendarId, DateTime date, int? page, int? pageSize)
    {
        using TDSContext db = new TDSContext();
        IQueryable<Archive_StudentLesson> query = db.Archive_StudentLessons.Join(GetValidArchives(calendarId, date, db), s => s.Archive_TDID, a => a.ID, (s, a) => s)
            .OrderBy(s => s.ID);
        if (page.HasValue && pageSize.HasValue) query = query.Skip(page.Value * pageSize.Value).Take(pageSize.Value);
        return query.ToArray().Select(s => new TDS_StudentLessonsArchive(s)).ToArray();
    }

    public static IEnumerable<TDS_StudentsArchive> Student_ListForCalendar(int calendarId)
    {
        // Every archive of the calendar, in the order the archives are listed.
        using TDSContext db = new TDSContext();
        return db.Archive_Students.Join(GetValidArchives(calendarId, db), s => s.Archive_TDID, a => a.ID, (s, a) => s)
            .OrderByDescending(s => s.Archive_TDID).ThenBy(s => s.Order).ToArray().Select(s => new TDS_StudentsArchive(s)).ToArray();
    }

    public static IEnumerable<TDS_StudentsArchive> Student_ListForCalendar(int calendarId, DateTime date) => StudentsForDate(calendarId, date, null, null);

    public static async Task<IEnumerable<TDS_StudentsArchive>> Student_ListForCalendar(int calendarId, DateTime date, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
        return StudentsForDate(calendarId, date, null, null);
    }

    public static IEnumerable<TDS_StudentsArchive> Student_ListForCalendar(int calendarId, DateTime date, int page, int pageSize) => StudentsForDate(calendarId, date, page, pageSize);

    public static async Task<IEnumerable<TDS_StudentsArchive>> Student_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
        return StudentsForDate(calendarId, date, page, pageSize);
    }

    public static int Student_CountForCalendar(int calendarId, DateTime date)
    {
        using TDSContext db = new TDSContext();
        return db.Archive_Students.Join(GetValidArchives(calendarId, date, db), s => s.Archive_TDID, a => a.ID, (s, a) => s).Count();
    }

    public static async Task<int> Student_CountForCalendar(int calendarId, DateTime date, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
        return Student_CountForCalendar(calendarId, date);
    }

    public static IEnumerable<TDS_StudentLessonsArchive> Student_ListLessonsForCalendar(int calendarId, DateTime date) => StudentLessonsForDate(calendarId, date, null, null);

    public static async Task<IEnumerable<TDS_StudentLessonsArchive>> Student_ListLessonsForCalendar(int calendarId, DateTime date, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
        return StudentLessonsForDate(calendarId, date, null, null);
    }

    public static IEnumerable<TDS_StudentLessonsArchive> Student_ListLessonsForCalendarAll(int calendarId, DateTime date, int page, int pageSize) => StudentLessonsForDate(calendarId, date, page, pageSize);

    public static async Task<IEnumerable<TDS_StudentLessonsArchive>> Student_ListLessonsForCalendarAll(int calendarId, DateTime date, int page, int pageSize, int userId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
        return StudentLessonsForDate(calendarId, date, page, pageSize);
    }
}
