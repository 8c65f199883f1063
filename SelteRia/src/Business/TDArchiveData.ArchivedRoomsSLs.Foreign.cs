/*
 * Pages through the archived student lessons of the calendar's valid archives for a date. It keeps
 * lessons whose primary registration teacher names are set and are not found inside the calendar's
 * registration class teacher-name string.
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
        public async Task<IEnumerable<Model.TDArchive.TDS_StudentLessonsArchive>> GetArchivedSLsNoRegClasses(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            // The names come back as one string, so the filter below is a substring test: a lesson
            // is dropped when its names appear anywhere within it.
            string hardCodedRegClassTeacherNames = await GetRegistrationClassTDNames(calendarId);
            
            List<Model.TDArchive.TDS_StudentLessonsArchive> Result = new List<Model.TDArchive.TDS_StudentLessonsArchive>();

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Ordering by ID before Skip and Take keeps the pages stable. The page number is
                // zero-based, so page 2 with a pageSize of 50 skips 100 rows and returns rows 101
                // to 150.
                var records = await ctx.Archive_StudentLessons
                  .Join(GetValidArchives(calendarId, date, ctx),
                      p => p.Archive_TDID,
                      q => q.ID,
                      (p, q) => new { p, q })
                  .Where(h => !String.IsNullOrEmpty(h.p.PrimaryRegTeacherNames))
                  .Where(h => !hardCodedRegClassTeacherNames.Contains(h.p.PrimaryRegTeacherNames))
                  .OrderBy(h => h.p.ID)
                  .Select(h => h.p)
                  .Skip(page * pageSize)
                  .Take(pageSize)
                  .ToArrayAsync();

                foreach (var record in records)
                {
                    // Each row is copied into the archive model before the context is disposed.
                    Result.Add(new Model.TDArchive.TDS_StudentLessonsArchive(record));
                }
            }
            
            return Result;
        }
    }
}
