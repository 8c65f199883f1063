/*
 * Reads course archive rows and the archive header for one calendar and day from the primary
 * database. Each public method first awaits the calendar access check for the user, then opens its
 * own short-lived context and converts database rows into model objects. The two course methods
 * share one join of course rows to the archives picked by GetValidArchives, ordered by ID; one
 * returns a page and the other returns every row.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Get paged course archives for a specific date.
        /// </summary>
        public static async Task<IEnumerable<TDS_CoursesArchive>> GetTDArchiveCoursesPagedV2(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            using (TDSContext context = new(TDSContext.ConnectionType.Primary, false, false))
            {
                // Ordering by ID before Skip/Take keeps pages stable between calls; page is
                // zero-based, so page 2 with pageSize 50 skips 100 rows and returns rows 101 to
                // 150.
                TDS_CoursesArchive[] courseArchives = await
                    (from p in context.Archive_Courses
                     join q in GetValidArchives(calendarId, date, context, false)
                     on p.Archive_TDID equals q.ID
                     orderby p.ID
                     select p).Skip(page * pageSize).Take(pageSize).Select(p => new TDS_CoursesArchive(p)).ToArrayAsync();

                return courseArchives;
            }
        }

        /// <summary>
        /// Get all course archives for a specific date.
        /// </summary>
        public static async Task<IEnumerable<TDS_CoursesArchive>> GetTDArchiveCoursesAllV2(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_CoursesArchive> courseArchives = new();

            using (TDSContext context = new(TDSContext.ConnectionType.Primary, false, false))
            {
                var query = from p in context.Archive_Courses
                            join q in GetValidArchives(calendarId, date, context, false)
                            on p.Archive_TDID equals q.ID
                            orderby p.ID
                            select p;

                // The query is enumerated synchronously inside the using block, so all rows are
                // read before the context is disposed.
                foreach (DBData.Primary.Model.Archive_Course c in query)
                {
                    courseArchives.Add(new TDS_CoursesArchive(c));
                }
            }

            return courseArchives;
        }

        /// <summary>
        /// Get a valid archive for a specific calendar and date.
        /// </summary>
        public static async Task<TDArchive?> GetValidTDArchiveV2(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            TDArchive? spMTDArchive = null;

            Archive_TD? dbArchive = null;
            using (TDSContext context = new(TDSContext.ConnectionType.Primary, false, false))
            {
                // Comparing .Date on both sides matches the calendar day and ignores the time of
                // day; FirstOrDefaultAsync yields null when no day or archive matches.
                dbArchive = await (from p in context.DO_CalendarDays
                                   join q in context.Archive_TDs
                                   on p.Archive_TDID equals q.ID
                                   where
                                   p.CalendarID == calendarId &&
                                   p.Date.Date == date.Date
                                   select q).FirstOrDefaultAsync();
            }

            // The conversion runs after the context is closed, so it works only from the loaded
            // row; with no match, null is returned.
            if (dbArchive != null)
                spMTDArchive = new TDArchive(dbArchive);

            return spMTDArchive;
        }
    }
}
