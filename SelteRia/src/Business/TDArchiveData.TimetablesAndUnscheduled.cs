/*
 * Read-only queries over archived timetables and unscheduled duties. Each method first awaits an
 * access check for the calling user, then opens a primary-connection context and orders rows by
 * ID. It may then page them, and it wraps each row in its archive model type. Rows are copied into
 * a list inside the using block, so the returned collection does not depend on the disposed
 * context.
 */
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        #region accessors

        public static async Task<IEnumerable<TDS_TimetablesArchive>> GetTeachersArchives(int teacherId, int page, int pageSize, int userId)
        {
            // Awaited before the context is opened, so no query runs until the check completes.
            await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);

            var result = new List<TDS_TimetablesArchive>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The join matches timetables only to teachers present in Archive_Teachers, so a
                // timetable row whose teacher has no row there is not returned.
                var query = from p in db.Archive_Timetables
                            join q in db.Archive_Teachers on p.TeacherID equals q.ID
                            where q.ID == teacherId
                            orderby p.ID
                            select p;

                // Pages are zero-based. For example, page 2 with pageSize 20 skips 40 rows and
                // returns rows 41 to 60. The earlier ordering by ID keeps pages stable between
                // calls.
                query = query.Skip(page * pageSize).Take(pageSize);

                foreach (var item in await query.ToArrayAsync())
                    result.Add(new TDS_TimetablesArchive(item));
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_TimetablesArchive>> GetLessonTimetablesInArchive(int tdArchiveId, string dayCode, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = new List<TDS_TimetablesArchive>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The Period.Day.Code condition goes through navigation properties, so Entity
                // Framework resolves it in the database. It is not compared on loaded rows.
                foreach (var item in db.Archive_Timetables.Where(p => p.Archive_TDID == tdArchiveId && p.Period.Day.Code == dayCode).OrderBy(p => p.ID).Skip(page * pageSize).Take(pageSize))
                    result.Add(new TDS_TimetablesArchive(item));
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_TimetablesArchive>> GetSchoolTimetablesArchives(int schoolId, int userId, int? page = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, userId);

            var result = new List<TDS_TimetablesArchive>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.Archive_Timetables
                            join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                            where q.SchoolID == schoolId
                            orderby p.ID
                            select p;

                // Paging applies only when both values are given. If either is null, every
                // timetable row for the school's archives is returned.
                if (page != null && pageSize != null)
                    query = query.Skip(((int)page) * ((int)pageSize)).Take((int)pageSize);

                foreach (var item in query)
                    result.Add(new TDS_TimetablesArchive(item));
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> GetUnscheduledDutiesByDate(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<TDS_UnscheduledDutiesArchive>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.Archive_UnscheduledDuties
                            join q in GetValidArchives(calendarId, date, db, false) on p.Archive_TDID equals q.ID
                            orderby p.ID
                            select p;

                foreach (var item in query)
                    result.Add(new TDS_UnscheduledDutiesArchive(item));
            }

            return result;
        }

        /// <summary>
        /// Builds the same query as the unpaged overload, then applies zero-based Skip and Take
        /// after the ID ordering.
        /// </summary>
        public static async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> GetUnscheduledDutiesByDate(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<TDS_UnscheduledDutiesArchive>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.Archive_UnscheduledDuties
                            join q in GetValidArchives(calendarId, date, db, false) on p.Archive_TDID equals q.ID
                            orderby p.ID
                            select p;

                foreach (var item in query.Skip(page * pageSize).Take(pageSize))
                    result.Add(new TDS_UnscheduledDutiesArchive(item));
            }

            return result;
        }

        #endregion
    }
}
