/*
 * Reads archived yard-duty records and the yard-duty areas teachers are unavailable for, wrapping
 * each row in a model object. Each method checks the user's access before reading those records.
 * It then queries a primary-database context and copies the results into a list before the context
 * is disposed. The count and paged list for an archive share one join and filter, so the count is
 * the total the pages cover.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public async Task<IEnumerable<TDS_YardDutiesArchive>> GetYardDutiesArchiveList(int teacherId, int page, int pageSize, int userId)
        {
            // The access check runs before any database work, so a refused user never opens a
            // context.
            await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);

            var items = new List<TDS_YardDutiesArchive>();

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The join to archived teachers limits results to duties whose teacher row exists.
                // Ordering by duty ID keeps the pages stable; the page is zero-based, so page 2
                // with pageSize 10 skips 20 rows and takes 10.
                foreach (Archive_YardDuty yd in context.Archive_YardDuties.Join(context.Archive_Teachers, p => p.TeacherID, q => q.ID, (p, q) => new { p, q }).Where(q => q.q.ID == teacherId).OrderBy(p => p.p.ID).Select(p => p.p).Skip(page * pageSize).Take(pageSize))
                {
                    items.Add(new TDS_YardDutiesArchive(yd));
                }
            }

            return items;
        }

        public async Task<int> GetYardDutyAreaUnavailableArchiveCount(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int count = 0;

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Ordering has no effect on the count but keeps the query identical to the list
                // query below.
                count = context.Archive_YardDutyAreaUnavailables.Join(context.Archive_YardDutyAreas, p => p.YardDutyAreaID, q => q.ID, (p, q) => new { p, q }).Where(q => q.q.Archive_TDID == tdArchiveId).OrderBy(p => p.p.TeacherID).ThenBy(p => p.p.YardDutyAreaID).Select(p => p.p).Count();
            }

            return count;
        }

        public async Task<IEnumerable<TDS_YardDutyAreaUnavailablesArchive>> GetYardDutyAreaUnavailableArchiveList(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var items = new List<TDS_YardDutyAreaUnavailablesArchive>();

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Paging follows teacher then area order, so the same page returns the same rows
                // between calls.
                foreach (Archive_YardDutyAreaUnavailable p in context.Archive_YardDutyAreaUnavailables.Join(context.Archive_YardDutyAreas, p => p.YardDutyAreaID, q => q.ID, (p, q) => new { p, q }).Where(q => q.q.Archive_TDID == tdArchiveId).OrderBy(p => p.p.TeacherID).ThenBy(p => p.p.YardDutyAreaID).Select(p => p.p).Skip(page * pageSize).Take(pageSize))
                {
                    items.Add(new TDS_YardDutyAreaUnavailablesArchive(p));
                }
            }

            return items;
        }

        public async Task<IEnumerable<TDS_YardDutyAreaUnavailablesArchive>> GetYardDutyAreaUnavailableArchiveListByCalendarId(int calendarId, DateTime date, int userId)
        {
            var items = new List<TDS_YardDutyAreaUnavailablesArchive>();

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Access is checked for the calendar's archive in effect on the date before any
                // unavailability is read.
                var tdArchiveIds = GetValidArchives(calendarId, date, context).Select(a => a.ID).ToList();

                // When no archive is valid for the date, no check runs, and the query below
                // returns nothing because the ID list is empty.
                foreach (int tdArchiveId in tdArchiveIds)
                {
                    await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
                }

                // Keeps an unavailability only when the same teacher has a duty in that same area
                // of that archive.
                foreach (Archive_YardDutyAreaUnavailable p in context.Archive_YardDutyAreaUnavailables.Join(context.Archive_YardDutyAreas, p => p.YardDutyAreaID, q => q.ID, (p, q) => new { p, q }).Join(context.Archive_YardDuties, p => p.p.TeacherID, q => q.TeacherID, (p, q) => new { p, q }).Where(r => tdArchiveIds.Contains(r.p.q.Archive_TDID) && r.q.Archive_TDID == r.p.q.Archive_TDID && r.q.YardDutyAreaID == r.p.p.YardDutyAreaID).Select(s => s.p.p))
                {
                    // The join on teacher yields one row per matching duty, so an unavailability
                    // can appear more than once.
                    items.Add(new TDS_YardDutyAreaUnavailablesArchive(p));
                }
            }

            return items;
        }
    }
}
