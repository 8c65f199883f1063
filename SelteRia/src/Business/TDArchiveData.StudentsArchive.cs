/*
 * Reads archived student and student-lesson rows for one calendar. Each method first awaits a
 * calendar access check for the user, then opens its own primary-connection context. Rows are
 * joined on Archive_TDID to the archive records that GetValidArchives returns, with or without a
 * date, so only rows of those archives come back. Paged methods skip page * pageSize rows, so page
 * is zero-based. The count method counts distinct student codes rather than rows.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public static async Task<IEnumerable<TDS_StudentsArchive>> GetStudentsArchive_v2(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // The check is awaited before the context is created, so no query runs until it
            // completes.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            TDS_StudentsArchive[] result = [];

            using (TDSContext dbc = new(TDSContext.ConnectionType.Primary))
            {
                // The whole join, ordering and paging run as one async query; for example page 2
                // with pageSize 20 skips 40 rows ordered by Order and returns up to 20.
                result = await dbc.Archive_Students.Join(GetValidArchives(calendarId, date, dbc),
                    x => x.Archive_TDID,
                    y => y.ID,
                    (x,y) => new
                    {
                        S = x,
                        TD = y
                    }).OrderBy(x => x.S.Order).Select(p => new TDS_StudentsArchive(p.S))
                    .Skip(page * pageSize)
                    .Take(pageSize).ToArrayAsync();
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_StudentsArchive>> GetStudentsArchive(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            List<TDS_StudentsArchive> result = new();

            using (TDSContext dbc = new(TDSContext.ConnectionType.Primary))
            {
                // Has no date filter or paging, and enumerates the query inside the using block so
                // the context is still open while each row is wrapped.
                foreach (var s in dbc.Archive_Students.Join( GetValidArchives(calendarId, dbc),
                    x => x.Archive_TDID,
                    y => y.ID,
                    (x,y) => new
                    {
                        S = x,
                        TD = y
                    }).OrderBy(x => x.S.Order).Select(p => p.S))
                    result.Add(new TDS_StudentsArchive(s));
            }

            return result;
        }
        public static async Task<IEnumerable<TDS_StudentLessonsArchive>> GetStudentLessonsArchive(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            List<TDS_StudentLessonsArchive> result = new();

            using (TDSContext dbc = new(TDSContext.ConnectionType.Primary))
            {
                // Distinct is applied before OrderBy and Skip, so paging counts distinct lesson
                // rows, and ordering by ID keeps page boundaries consistent between calls.
                foreach (var s in dbc.Archive_StudentLessons.Join(GetValidArchives(calendarId, date,  dbc),
                    x => x.Archive_TDID,
                    y => y.ID,
                    (x,y) => new
                    {
                        SL = x,
                        TD = y
                    }).Select(p => p.SL).Distinct()
                    .OrderBy(x => x.ID)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                    result.Add(new TDS_StudentLessonsArchive(s));
                   
            }
            return result;
        }

        public static async Task<int> GetStudentArchivesCount(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            int students = 0;

            using (TDSContext dbc = new(TDSContext.ConnectionType.Primary))
            {
                // Grouping by Code and keeping one row per group counts a student code found in
                // several archives once; a code in three archives plus another in one gives 2.
                // This can differ from the number of rows GetStudentsArchive_v2 pages through,
                // since that method does not group.
                students = dbc.Archive_Students.Join(GetValidArchives(calendarId, date, dbc),
                    x => x.Archive_TDID,
                    y => y.ID,
                    (x, y) => new
                    {
                        S = x,
                        TD = y
                    }).OrderBy(x => x.S.ID)
                    .GroupBy(x => x.S.Code, x => x.S)
                    .Select(grouped => grouped.First()).Count();
            }

            return students;
        }
    }
}
