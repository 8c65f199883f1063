/*
 * Reads archived meeting-allocation and MRCG rows for a calendar and wraps each one in its model
 * class. It keeps only rows whose Archive_TDID matches an archive that GetValidArchives returns
 * for the given date. Every method first awaits an access check for the user, then opens a primary
 * TDSContext and builds its query inside it. The paged variants order by row ID before skipping,
 * so pages do not overlap between calls. DoesArchiveExist looks up a single archive by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public static async Task<IEnumerable<TDS_MeetingAllocationsArchive>> GetMeetingAllocationsWithoutTdArchiveIdArchives(int calendarId, DateTime date, int userId)
        {
            // The access check is awaited before the context is opened, so no query is built for a
            // caller who fails it.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var archiveTranster = new List<TDS_MeetingAllocationsArchive>();
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // This version is unpaged: it returns every matching row ordered by ID, and the
                // join keeps only the allocation side.
                foreach (var meetingAllocation in context.Archive_MeetingAllocations.Join(
                             GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(p => p.p.ID).Select(p => p.p))
                {
                    // Each row is converted while the using block keeps the context open, so the
                    // returned list no longer depends on the context.
                    archiveTranster.Add(new TDS_MeetingAllocationsArchive(meetingAllocation));
                }
            }
            return archiveTranster;
        }

        public static async Task<IEnumerable<TDS_MRCGArchive>> GetMRCGArchives(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var archiveTranster = new List<TDS_MRCGArchive>();
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Page is zero-based: page 2 with pageSize 50 skips 100 rows and returns rows 101
                // to 150 by ID.
                foreach (var mrcg in context.Archive_MRCGs.Join(
                             GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(p => p.p.ID).Select(p => p.p).Skip(page * pageSize).Take(pageSize))
                {
                    archiveTranster.Add(new TDS_MRCGArchive(mrcg));
                }
            }

            return archiveTranster;
        }
        public static async Task<IEnumerable<TDS_MeetingAllocationsArchive>> GetMeetingAllocationsArchives(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var archiveTranster = new List<TDS_MeetingAllocationsArchive>();
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Uses the same join, ordering and paging as the MRCG query, applied to meeting
                // allocations.
                foreach (var meetingAllocation in context.Archive_MeetingAllocations.Join(
                             GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(p => p.p.ID).Select(p => p.p).Skip(page * pageSize).Take(pageSize))
                {
                    archiveTranster.Add(new TDS_MeetingAllocationsArchive(meetingAllocation));
                }
            }

            return archiveTranster;
        }


        public static async Task<int> DoesArchiveExist(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var tdArchive = context.Archive_TDs.FirstOrDefault(p => p.ID == tdArchiveId);
                if (tdArchive != null)
                {
                    return tdArchive.ID;
                }
            }
            // Callers get 0 when no archive has that ID; otherwise they get the found ID, which
            // equals tdArchiveId.
            return 0;
        }
    }
}
