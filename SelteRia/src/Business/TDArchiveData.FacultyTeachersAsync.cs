/*
 * Reads archived faculty-teacher rows and archive date spans from the primary database, always
 * running an access check for the requesting user first. Each method opens its own TDSContext and
 * disposes it before returning. The row methods join Archive_FacultyTeachers to Archive_Faculties
 * on FacultyID, because the faculty row holds the archive ID. One method pages through a single
 * archive, one gathers rows from the archives GetValidArchives returns for a calendar and date,
 * and one counts an archive's rows so callers can size those pages.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using System.Threading.Tasks;
namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Page numbers start at zero: page 2 with pageSize 50 skips 100 rows and returns rows 101
        /// to 150. Sorting by FacultyID and then TeacherID gives every call the same row order, so
        /// pages do not overlap or skip rows.
        /// </summary>
        public async Task<IEnumerable<TDS_FacultyTeachersArchive>> getTDArchiveFacultyTeachersAsync(int tdArchiveId, int userId, int page, int pageSize)
        {
            // The access check is awaited before the context is created, so no data is read until
            // it has finished.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var archive_FacultyTeachers = new List<TDS_FacultyTeachersArchive>();
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var results = context.Archive_FacultyTeachers
                                    .Join(context.Archive_Faculties,
                                          p => p.FacultyID,
                                          q => q.ID,
                                          (p, q) => new { p, q })
                                    .Where(h => h.q.Archive_TDID == tdArchiveId) // Filter by archiveId
                                    .OrderBy(h => h.p.FacultyID) // First order by FacultyID
                                    .ThenBy(h => h.p.TeacherID) // Then order by TeacherID
                                    .Select(h => h.p) // Select only the Archive_FacultyTeacher entity
                                    .Skip(page * pageSize) // Skip the appropriate number of rows for pagination
                                    .Take(pageSize); // Take only the specified number of rows for pagination

            
                // Enumerating the query runs it against the database, so this must happen inside
                // the using block while the context is still open.
                foreach (var entry in results)
                {
                    archive_FacultyTeachers.Add(new TDS_FacultyTeachersArchive(entry));
                }
            }

            return archive_FacultyTeachers;
        }




        /// <summary>
        /// Unlike the paged method, this returns unsorted and unpaged rows from every archive that
        /// GetValidArchives yields for this calendar and date.
        /// </summary>
        public async Task<IEnumerable<TDS_FacultyTeachersArchive>> getTDArchivesFacultyTeachersByCalendarIdAsync(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var archive_FacultyTeachers = new List<TDS_FacultyTeachersArchive>();
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var results = context.Archive_FacultyTeachers
                                              .Join(context.Archive_Faculties,
                                                    p => p.FacultyID,
                                                    t => t.ID,
                                                    (p, t) => new { p, t })
                                              .Join(GetValidArchives(calendarId, date, context, false),
                                                    h => h.t.Archive_TDID,
                                                    q => q.ID,
                                                    (h, q) => h.p); // Select only the Archive_FacultyTeacher entity

                foreach (var entry in results)
                {
                    archive_FacultyTeachers.Add(new TDS_FacultyTeachersArchive(entry));
                }
            }

            return archive_FacultyTeachers;
        }

        public async Task<Dictionary<int, Tuple<DateTime, DateTime?>>> GetArchiveStartEndDatesAsync(int calendarId, int requestorId)
        {
            // The check is on the calendar, not on any single archive.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            // noTracking as its read only access
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Each archive of the calendar runs from its start to the day before the next
                // archive's start; the last has no end.
                var tds = await GetValidArchives(calendarId, context).AsNoTracking().OrderBy(p => p.StartDate).ThenBy(p => p.ID).ToArrayAsync();

                var dic = new Dictionary<int, Tuple<DateTime, DateTime?>>();
                // For archives starting on 1 March and 15 March, the first gets (1 March, 14
                // March) and the second gets (15 March, null). The ID tie-break keeps the order
                // fixed when two archives share a start date.
                for (int i = 0; i < tds.Length; i++)
                {
                    // The start keeps its time of day, but the end is set to midnight through
                    // Date. Writing through the indexer means a repeated ID would overwrite its
                    // entry rather than throw.
                    dic[tds[i].ID] = new Tuple<DateTime, DateTime?>(tds[i].StartDate, i + 1 < tds.Length ? tds[i + 1].StartDate.Date.AddDays(-1) : null);
                }

                return dic;
            }
        }

        /// <summary>
        /// This count covers the same rows as getTDArchiveFacultyTeachersAsync, so the number of
        /// pages is count divided by pageSize, rounded up. Unlike the other methods, this one is
        /// static.
        /// </summary>
        public static async Task<int> GetTDArchiveCount(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int count = 0;
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The ordering has no effect on the result. Count runs synchronously inside this
                // async method.
                count = context.Archive_FacultyTeachers
                                    .Join(context.Archive_Faculties,
                                          p => p.FacultyID,
                                          q => q.ID,
                                          (p, q) => new { p, q })
                                    .Where(h => h.q.Archive_TDID == tdArchiveId) // Filter by archiveId
                                    .OrderBy(h => h.p.FacultyID)
                                    .ThenBy(h => h.p.TeacherID)
                                    .Select(h => h.p).Count();
            }

            return count;
        }
    }
}
