/*
 * Reads archived timetable rows (students and teacher unavailability) from the archive tables
 * through an Entity Framework Core context. Rows are selected either by one archive ID or by
 * joining with the archives GetValidArchives yields for a calendar and date. Each method first
 * awaits an access check for the user, then opens its own primary-connection context, builds a
 * LINQ join and copies matching rows into model objects before the context is disposed. Paged
 * variants use zero-based page numbers with Skip and Take. The count method shares the unpaged
 * filter of its paged sibling, so a caller can work out how many pages exist.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using SelteRia.Model.IOMapping;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public static async Task<IEnumerable<TDS_StudentsArchive>> GetStudentsByDateAccordingToArchive(int calendarId,
        DateTime date, int userId)
        {
            // The access check is awaited before the context is opened, so no archive data is read
            // until it has completed.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_StudentsArchive> models = new();

            using (TDSContext context = new(TDSContext.ConnectionType.Primary))
            {
                // The join keeps only students whose archive appears in GetValidArchives for this
                // calendar and date, with the query built against the same context. The archive
                // row is selected only to make the join and is dropped in the next step.
                var query = from p in context.Archive_Students
                        join q in GetValidArchives(calendarId, date, context) on p.Archive_TDID equals q.ID
                        orderby p.ID
                        select new { p, q };

                var results = query.Select(p => p.p);

                // Enumerating the query runs the SQL here, so this loop must stay inside the using
                // block. After disposal the context can no longer execute it.
                foreach (var obj in results)
                {
                    models.Add(new(obj));
                }
            }

            return models;
        }

        public static async Task<IEnumerable<TeacherClass>> GetTeacherClassesByDateAccordingToArchive(int calendarId,
            DateTime date, int dayId, int timeframeOrderNo, string teacherCode, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TeacherClass> models = new();

            using (TDSContext context = new(TDSContext.ConnectionType.Primary))
            {
            }

            return models;
        }

        public static async Task<int> GetTeacherUnavailablesCountByTDArchiveId(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int count = 0;

            using (TDSContext context = new(TDSContext.ConnectionType.Primary))
            {
                // Matches the filter of the paged method below, joining through Archive_Teachers
                // because unavailability rows carry only a TeacherID and the archive ID lives on
                // the teacher row.
                var query = from p in context.Archive_TeacherUnavailables
                        join q in context.Archive_Teachers on
                            p.TeacherID equals q.ID
                        where q.Archive_TDID == tdArchiveId
                        orderby p.PeriodID, p.TeacherID
                        select new { p, q };

                // Count is translated to a server-side count, so the rows themselves are never
                // loaded.
                count = query.Select(p => p.p).Count();
            }

            return count;
        }

        public static async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> GetTeacherUnavailablesByTDArchiveId(int tdArchiveId,
            int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            List<TDS_TeacherUnavailablesArchive> models = new();

            using (TDSContext context = new(TDSContext.ConnectionType.Primary))
            {
                var query = from p in context.Archive_TeacherUnavailables
                        join q in context.Archive_Teachers on
                            p.TeacherID equals q.ID
                        where q.Archive_TDID == tdArchiveId
                        orderby p.PeriodID, p.TeacherID
                        select new { p, q };

                // Page is zero-based: page 2 with pageSize 20 skips 40 rows and returns rows 41 to
                // 60. The ordering by period and then teacher gives Skip and Take a defined
                // sequence to cut.
                var results = query.Select(p => p.p).Skip(page * pageSize).Take(pageSize);

                foreach (var obj in results)
                {
                    models.Add(new(obj));
                }
            }

            return models;
        }

        public static async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> GetTeacherUnavailablesByDateAccordingToArchive(int calendarId,
            DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_TeacherUnavailablesArchive> models = new();

            using (TDSContext context = new(TDSContext.ConnectionType.Primary))
            {
                // A second join ties each teacher's archive to the archives valid for the calendar
                // and date. Unavailability rows are kept only for teachers in those archives.
                var query = from p in context.Archive_TeacherUnavailables
                        join q in context.Archive_Teachers on
                            p.TeacherID equals q.ID
                        join r in GetValidArchives(calendarId, date, context) on
                            q.Archive_TDID equals r.ID
                        orderby p.PeriodID, p.TeacherID
                        select new { p, q };

                var results = query.Select(p => p.p);

                foreach (var obj in results)
                {
                    models.Add(new(obj));
                }
            }

            return models;
        }

        public static async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> GetTeacherUnavailablesByDateAccordingToArchive(int calendarId,
            DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<TDS_TeacherUnavailablesArchive> models = new();

            using (TDSContext context = new(TDSContext.ConnectionType.Primary))
            {
                var query = from p in context.Archive_TeacherUnavailables
                        join q in context.Archive_Teachers on
                            p.TeacherID equals q.ID
                        join r in GetValidArchives(calendarId, date, context) on
                            q.Archive_TDID equals r.ID
                        orderby p.PeriodID, p.TeacherID
                        select new { p, q };

                // ToArrayAsync loads the page asynchronously before the loop, unlike the other
                // methods, which execute their queries synchronously while enumerating them.
                var results = await query.Select(p => p.p).Skip(page * pageSize).Take(pageSize).ToArrayAsync();

                foreach (var obj in results)
                {
                    models.Add(new(obj));
                }
            }

            return models;
        }
    }
}
