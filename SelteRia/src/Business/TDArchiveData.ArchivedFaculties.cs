/*
 * Reads archived faculty and faculty-group rows for a calendar as of a given date and wraps each
 * in its archive model. Every method first awaits the calendar access check for the user, then
 * opens its own TDSContext. Each one joins the archive table to the archives that GetValidArchives
 * returns for that calendar and date, sorts by row ID and copies the rows into a list before the
 * context is disposed. The paged overloads add Skip and Take to that same query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DBM = SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Nito.AsyncEx;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Returns every archived faculty row linked to a valid archive, in ascending row ID order.
        /// </summary>
        public async Task<IEnumerable<Model.TDArchive.TDS_FacultiesArchive>> FetchArchivedFaculties(int calendarId, DateTime date, int userId)
        {
            // Awaited before the context is created, so no archive data is read until the access
            // check for this user and calendar has completed.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var results = new List<Model.TDArchive.TDS_FacultiesArchive>();

            using (var context = new DBData.Primary.TDSContext())
            {
                // The inner join keeps only faculty rows whose Archive_TDID matches the ID of an
                // archive that GetValidArchives selects for this calendar and date.
                var query = context.Archive_Faculties
                    .Join(GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                    .OrderBy(h => h.p.ID)
                    .Select(h => h.p);

                // The query runs here, while the context is still open, and each row becomes a
                // model object; the list returned afterwards no longer needs the context.
                foreach (var DBItem in query)
                {
                    results.Add(new Model.TDArchive.TDS_FacultiesArchive(DBItem));
                }
            }

            return results;
        }

        /// <summary>
        /// Same steps as FetchArchivedFaculties, applied to Archive_FacultyGroups.
        /// </summary>
        public async Task<IEnumerable<Model.TDArchive.TDS_FacultyGroupsArchive>> FetchArchivedGroupData(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var results = new List<Model.TDArchive.TDS_FacultyGroupsArchive>();

            using (var context = new DBData.Primary.TDSContext())
            {
                var query = context.Archive_FacultyGroups
                    .Join(GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                    .OrderBy(h => h.p.ID)
                    .Select(h => h.p);

                foreach (var DBItem in query)
                {
                    results.Add(new Model.TDArchive.TDS_FacultyGroupsArchive(DBItem));
                }
            }

            return results;
        }

        public async Task<IEnumerable<Model.TDArchive.TDS_FacultiesArchive>> FetchArchivedFaculties(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var results = new List<Model.TDArchive.TDS_FacultiesArchive>();

            using (var context = new DBData.Primary.TDSContext())
            {
                // Page numbers start at zero. With page 2 and pageSize 50, the first 100 rows are
                // skipped and rows 101 to 150 are returned. Ordering by ID before Skip keeps each
                // page's contents stable between calls.
                var query = context.Archive_Faculties
                    .Join(GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                    .OrderBy(h => h.p.ID)
                    .Select(h => h.p)
                    .Skip(page * pageSize).Take(pageSize);

                foreach (var DBItem in query)
                {
                    results.Add(new Model.TDArchive.TDS_FacultiesArchive(DBItem));
                }
            }

            return results;
        }

        /// <summary>
        /// Paged form of FetchArchivedGroupData, using the same zero-based page arithmetic as the
        /// paged faculties query.
        /// </summary>
        public async Task<IEnumerable<Model.TDArchive.TDS_FacultyGroupsArchive>> FetchArchivedGroupData(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var results = new List<Model.TDArchive.TDS_FacultyGroupsArchive>();

            using (var context = new DBData.Primary.TDSContext())
            {
                var query = context.Archive_FacultyGroups
                    .Join(GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                    .OrderBy(h => h.p.ID)
                    .Select(h => h.p)
                    .Skip(page * pageSize).Take(pageSize);

                foreach (var DBItem in query)
                {
                    results.Add(new Model.TDArchive.TDS_FacultyGroupsArchive(DBItem));
                }
            }

            return results;
        }
    }
}
