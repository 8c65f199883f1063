/*
 * Reads archived teacher unavailability rows with Entity Framework Core: one page of rows for a
 * teacher, one page of yard-duty rows for an archive, or the count of those yard-duty rows. Each
 * method first awaits an access check for the user, then opens its own primary-connection context.
 * It joins the unavailability table to archived teachers to filter, and wraps each entity in a
 * model object before the context is disposed. The yard-duty page and count methods use the same
 * join and filter, so the count is the total the pages split.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> GetTeacherUnavailablesByTeacherId(int teacherId, int page, int pageSize, int userId)
        {
            // The check is awaited before the context opens, so any exception it throws stops the
            // method before a query runs.
            await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);

            var unavailables = new List<TDS_TeacherUnavailablesArchive>();
            using (var tdsContext = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The ordering by period then teacher gives Skip and Take a fixed order; page is
                // zero-based, so page 2 with pageSize 10 skips 20 rows and returns rows 21 to 30.
                var results = tdsContext.Archive_TeacherUnavailables
                                        .Join(tdsContext.Archive_Teachers,
                                            p => p.TeacherID,
                                            q => q.ID,
                                            (p, q) => new { p, q })
                                        .Where(h => h.q.ID == teacherId)
                                        .OrderBy(h => h.p.PeriodID)
                                        .ThenBy(h => h.p.TeacherID)
                                        .Select(h => h.p)
                                        .Skip(page * pageSize)
                                        .Take(pageSize);

                // Enumerating runs the query, so this loop must stay inside the using block,
                // before the context is disposed.
                foreach (var unavailable in results)
                    unavailables.Add(new TDS_TeacherUnavailablesArchive(unavailable));
            }

            return unavailables;
        }

        public async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> GetTDArchiveYDUnavailablesByTDArchiveId(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var unavailables = new List<TDS_TeacherYardDutyUnavailablesArchive>();
            using (var tdsContext = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Filtering on the teacher's Archive_TDID returns rows for every teacher in that
                // archive, ordered by session and then teacher.
                var results = tdsContext.Archive_TeacherYardDutyUnavailables
                                        .Join(tdsContext.Archive_Teachers,
                                            p => p.TeacherID,
                                            q => q.ID,
                                            (p, q) => new { p, q })
                                        .Where(h => h.q.Archive_TDID == tdArchiveId)
                                        .OrderBy(h => h.p.YardDutySessionID)
                                        .ThenBy(h => h.p.TeacherID)
                                        .Select(h => h.p)
                                        .Skip(page * pageSize)
                                        .Take(pageSize);

                foreach (var unavailable in results)
                    unavailables.Add(new TDS_TeacherYardDutyUnavailablesArchive(unavailable));
            }

            return unavailables;
        }

        public async Task<int> GetTDArchiveYDUnavailablesCountByTDArchiveId(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var recordCount = 0;
            using (var tdsContext = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // For example, 25 matching rows with pageSize 10 means pages 0 to 2 for the page
                // method.
                recordCount = tdsContext.Archive_TeacherYardDutyUnavailables
                                        .Join(tdsContext.Archive_Teachers,
                                            p => p.TeacherID,
                                            q => q.ID,
                                            (p, q) => new { p, q })
                                        .Where(h => h.q.Archive_TDID == tdArchiveId)
                                        .OrderBy(h => h.p.YardDutySessionID)
                                        .ThenBy(h => h.p.TeacherID)
                                        .Select(h => h.p)
                                        .Count();
            }

            return recordCount;
        }
    }
}
