/*
 * Lists archived teacher records for a calendar and date after the calendar access check for the
 * user has been awaited. Both overloads join Archive_Teachers to the archives returned by
 * GetValidArchives on Archive_TDID, order the rows by ID and wrap each one in TDS_TeachersArchive.
 * One overload returns a single page and the other returns every match.
 */
#region

using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using static SelteRia.DBData.Primary.TDSContext;
using IOMapping = SelteRia.Model.IOMapping;

#endregion

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        #region Get All
        /// <summary>
        /// Paged overload with a zero-based page index: for example, page 2 with pageSize 50 skips
        /// 100 rows and returns rows 101 to 150.
        /// </summary>
        public async Task<IEnumerable<TDS_TeachersArchive>> GetTeachers(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // The awaited access check runs before any context is opened.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var result = new List<TDS_TeachersArchive>();
            using (TDSContext context = new(ConnectionType.Primary))
            {
                // The archive query joins inside the same context, so the query is composed
                // against that context's connection.
                var archiveTDS = GetValidArchives(calendarId, date, context, false);

                // The join keeps only teachers whose Archive_TDID is one of the valid archive IDs.
                // Ordering by ID before Skip and Take keeps the page boundaries consistent between
                // calls.
                var archiveTeachers = await context.Archive_Teachers
                    .Join(archiveTDS,
                        p => p.Archive_TDID,
                        q => q.ID,
                        (p, q) => new { p, q })
                    .Select(r => r.p)
                    .OrderBy(p => p.ID)
                    .Distinct()
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .ToArrayAsync();

                foreach (var archive in archiveTeachers)
                {
                    result.Add(new TDS_TeachersArchive(archive));
                }
            }

            return result;
        }

        /// <summary>
        /// Unpaged overload that returns every matching teacher row.
        /// </summary>
        public async Task<IEnumerable<TDS_TeachersArchive>> GetTeachers(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var result = new List<TDS_TeachersArchive>();
            using (TDSContext context = new(ConnectionType.Primary))
            {
                var teachers = context.Archive_Teachers;
                var archiveTDS = GetValidArchives(calendarId, date, context, false);

                var iterator = teachers.Join(archiveTDS,
                        p => p.Archive_TDID,
                        q => q.ID,
                        (p, q) => new { p, q })
                    .Select(r => r.p)
                    .OrderBy(p => p.ID);

                // Enumerating the query here runs it inside the using block, before the context is
                // disposed.
                foreach (var archive in iterator)
                {
                    result.Add(new TDS_TeachersArchive(archive));
                }
            }

            return result;
        }
        #endregion
        #region Get Single
        #endregion
        #region Get Multiple
        #endregion
    }
}
