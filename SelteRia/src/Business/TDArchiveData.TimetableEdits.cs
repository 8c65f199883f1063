/*
 * Reads archived timetable data for a calendar as of a date, with each method opening its own
 * primary TDSContext and disposing it before returning. Rows are matched to an archive by joining
 * their Archive_TDID to the archives that GetValidArchives yields for that calendar, date and
 * context. The paged methods copy each row into a model object while the context is still open.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public async static Task<int> GetTimeframeOrderByYardDutySession(int calendarId, DateTime date, string yardDutySessionCode, int sessionNo, bool precedes)
        {
            int val = 0;
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Matches the yard duty session on period code, session number and precedes flag,
                // and returns the Order of the lowest-Id match; with no match FirstOrDefaultAsync
                // yields 0.
                var d = await (from p in context.Archive_Timeframes
                               join q in GetValidArchives(calendarId, date, context)
                                on p.Archive_TDID equals q.ID
                               where
                               p.YardDutySession.Period.Code.Equals(yardDutySessionCode) &&
                               p.YardDutySession.Precedes.Equals(precedes) &&
                               p.YardDutySession.SessionNo.Equals(sessionNo)
                               orderby p.Id ascending
                               select p.Order).FirstOrDefaultAsync();
                val = d;
            }
            return val;
        }
        public async static Task<IEnumerable<TDS_TimetableEditsArchive>> GetTimetableEdits(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            List<TDS_TimetableEditsArchive> tees = new List<TDS_TimetableEditsArchive>();

            // The access check is awaited before the context is created, so no query runs until it
            // completes.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Paging is zero-based: page 2 with pageSize 25 skips 50 rows and takes rows 51 to
                // 75. Ordering by ID gives Skip and Take a fixed sequence, so pages neither
                // overlap nor miss rows.
                var data = (from p in context.Archive_TimetableEdits
                            join q in GetValidArchives(calendarId, date, context)
                            on p.Archive_TDID equals q.ID
                            orderby p.ID ascending
                            select p).Skip(page * pageSize).Take(pageSize);

                // Enumerating here runs the query synchronously against the open context; the rows
                // must be copied into the list before the using block disposes the context.
                foreach (var item in data)
                {
                    tees.Add(new TDS_TimetableEditsArchive(item));
                }
            }

            return tees;
        }

        public async static Task<int> TotalTimetableEdits(int calendarId, DateTime date, int schoolId, int userId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, userId);
            int count = 0;
            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // This counts timetable edits in every archive of the school, without restricting to
                // the calendar's valid archives.
                var data = (from p in context.Archive_TimetableEdits
                            join q in context.Archive_TDs
                            on p.Archive_TDID equals q.ID
                            where q.SchoolID == schoolId
                            orderby p.ID ascending
                            select p);

                // Count runs the query here as a single count, so no edit rows are loaded into
                // memory.
                count = (data).Count();
            }

            return count;
        }

        public async static Task<IEnumerable<TDS_TimetablesArchive>> GetTimetables(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            List<TDS_TimetablesArchive> tds = new List<TDS_TimetablesArchive>();

            using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Uses the same zero-based, ID-ordered paging as GetTimetableEdits, e.g. page 0
                // with pageSize 10 returns the first ten rows.
                var data = (from p in context.Archive_Timetables
                            join q in GetValidArchives(calendarId, date, context)
                               on p.Archive_TDID equals q.ID
                            orderby p.ID ascending
                            select p).Skip(page * pageSize).Take(pageSize);

                foreach (var item in data)
                {
                    tds.Add(new TDS_TimetablesArchive(item));
                }
            }

            return tds;
        }
    }
}
