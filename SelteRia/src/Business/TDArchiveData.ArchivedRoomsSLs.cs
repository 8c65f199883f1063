/*
 * Reads archived rooms and student lessons for a calendar and date. Each method awaits the
 * calendar access check, opens its own primary TDSContext, and joins the table by Archive_TDID to
 * the archives that GetValidArchives gives for that calendar and date. Ordering by row ID keeps
 * the pages in a fixed order. Rows are wrapped in archive model objects before the context is
 * disposed.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        #region GetArchivedSLs
        /// <summary>
        /// Returns every archived room for the calendar and date, ordered by ID, with no paging.
        /// </summary>
        public async Task<IEnumerable<Model.TDArchive.TDS_RoomsArchive>> GetArchiveRooms(int calendarId, DateTime date, int userId)
        {
            // The access check is awaited before any context or query is opened.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<Model.TDArchive.TDS_RoomsArchive> Result = new List<Model.TDArchive.TDS_RoomsArchive>();

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The query streams while the loop runs, so the loop has to finish inside the
                // using block before the context is disposed.
                foreach (var record in ctx.Archive_Rooms
                  .Join(GetValidArchives(calendarId, date, ctx),
                      p => p.Archive_TDID,
                      q => q.ID,
                      (p, q) => new { p, q })
                  .OrderBy(h => h.p.ID)
                  .Select(h => h.p))
                {
                    Result.Add(new Model.TDArchive.TDS_RoomsArchive(record));
                }
            }

            // The result is an empty list, not null, when nothing matches.
            return Result;
        }
        /// <summary>
        /// Same rows as GetArchiveRooms, one page at a time.
        /// </summary>
        public async Task<IEnumerable<Model.TDArchive.TDS_RoomsArchive>> GetArchivedRooms(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            
            Model.TDArchive.TDS_RoomsArchive[] Result = new Model.TDArchive.TDS_RoomsArchive[] { };

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Paging runs inside the query and page is zero-based, so page 3 with pageSize 20
                // skips 60 rows and returns at most 20. Unlike GetArchiveRooms, the model objects
                // are built in the projection rather than in a loop.
                Result = await ctx.Archive_Rooms
                  .Join(GetValidArchives(calendarId, date, ctx),
                      p => p.Archive_TDID,
                      q => q.ID,
                      (p, q) => new { p, q })
                  .OrderBy(h => h.p.ID)
                  .Select(h => new Model.TDArchive.TDS_RoomsArchive(h.p))
                  .Skip(page * pageSize)
                  .Take(pageSize)
                  .ToArrayAsync();
            }

            // An empty array comes back when the page lies past the last row.
            return Result;
        }
        /// <summary>
        /// Pages through archived student lessons without the teacher-name filter.
        /// </summary>
        public async Task<IEnumerable<Model.TDArchive.TDS_StudentLessonsArchive>> GetArchivedSLs(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            
            List<Model.TDArchive.TDS_StudentLessonsArchive> Result = new List<Model.TDArchive.TDS_StudentLessonsArchive>();

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Skip and Take are applied before the rows are enumerated, so only one page is
                // read. The loop is synchronous and ends inside the using block.
                foreach (var record in ctx.Archive_StudentLessons
                    .Join(GetValidArchives(calendarId, date, ctx),
                        p => p.Archive_TDID,
                        q => q.ID,
                        (p, q) => new { p, q })
                    .OrderBy(h => h.p.ID)
                    .Select(h => h.p)
                    .Skip(page * pageSize)
                    .Take(pageSize))
                {
                    Result.Add(new Model.TDArchive.TDS_StudentLessonsArchive(record));
                }
            }

            return Result;
        }
        /// <summary>
        /// Returns all archived student lessons for the calendar and date, with no paging.
        /// </summary>
        public async Task<IEnumerable<Model.TDArchive.TDS_StudentLessonsArchive>> GetAllArchivedSLs(int calendarId, DateTime date, int userId)
        {
            // Uses the same join and order as GetArchivedSLs, but every row is read and none are
            // skipped.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            List<Model.TDArchive.TDS_StudentLessonsArchive> returnRecords = new List<Model.TDArchive.TDS_StudentLessonsArchive>();
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var record in ctx.Archive_StudentLessons
                    .Join(GetValidArchives(calendarId, date, ctx),
                        p => p.Archive_TDID,
                        q => q.ID,
                        (p, q) => new { p, q })
                    .OrderBy(h => h.p.ID)
                    .Select(h => h.p))
                {
                    returnRecords.Add(new Model.TDArchive.TDS_StudentLessonsArchive(record));
                }
            }
            return returnRecords;
        }
        #endregion
    }
}
