/*
 * Reads archived group-unavailability rows and archive task links from the primary database. The
 * two paged readers check access first, then join unavailability rows to archived class groups and
 * filter by an archive id. That id is either passed in directly or resolved from a calendar's
 * archive group. A boolean check, which takes no user id, tells whether a calendar's archive group
 * has any archives. The task reader joins those archives to their source records and keeps only
 * normal, unrecycled, undeleted, unpublished ones.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using static SelteRia.Model.User;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public async Task<IEnumerable<TDS_GroupUnavailablesArchive>> GetTDArchiveGroupUnavailables(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            var items = new List<TDS_GroupUnavailablesArchive>();
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Rows are ordered by class group, then period, so pages follow a fixed sequence;
                // page is zero-based, so page 2 with pageSize 50 skips 100 rows and takes 50.
                foreach (var p in ctx.Archive_GroupUnavailables.Join(ctx.Archive_ClassGroups, p => p.ClassGroupID, q => q.ID, (p, q) => new { p, q }).Where(q => q.q.Archive_TDID.Equals(tdArchiveId)).OrderBy(a => a.p.ClassGroupID).ThenBy(a => a.p.PeriodID).Select(a => a.p).Skip(page * pageSize).Take(pageSize))
                {
                    items.Add(new TDS_GroupUnavailablesArchive(p));
                }
            }
            return items;
        }

        public async Task<IEnumerable<TDS_GroupUnavailablesArchive>> GetArchiveGroupUnavailables(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var items = new List<TDS_GroupUnavailablesArchive>();
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                // The archive id comes from the first archive sharing the calendar's archive
                // group, and with no match FirstOrDefault yields 0; unlike the method above, no
                // ordering is applied before Skip and Take.
                foreach (var p in (ctx.Archive_GroupUnavailables.Join(ctx.Archive_ClassGroups, p => p.ClassGroupID, q => q.ID, (p, q) => new { p, q })).Where(q => q.q.Archive_TDID.Equals(ctx.DO_Calendars.Where(a => a.Id == calendarId).Join(ctx.Archive_TDs, a => a.ArchiveGroupID, b => b.ArchiveGroupID, (a, b) => b).Select(a => a.ID).FirstOrDefault())).Select(a => a.p).Skip(page * pageSize).Take(pageSize))
                {
                    items.Add(new TDS_GroupUnavailablesArchive(p));
                }
            }
            return items;
        }

        public async Task<bool> IsArchivedGroupUnavailable(int calendarId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Yields true when at least one archive shares the calendar's archive group.
                return await ctx.DO_Calendars.Where(a => a.Id == calendarId).Join(ctx.Archive_TDs, a => a.ArchiveGroupID, b => b.ArchiveGroupID, (a, b) => b).CountAsync() > 0;
            }
        }

        public async Task<IEnumerable<PublishLink>> GetArchiveTasks(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                // A record is listed only if it is not recycled, not deleted, in Normal status,
                // has no publish status and is not flagged as needing publish.
                return await (from c in ctx.DO_Calendars.Where(a => a.Id == calendarId)
                              join e in ctx.Archive_TDs on c.ArchiveGroupID equals e.ArchiveGroupID
                              join f in ctx.TDFXes on e.TDFID equals f.ID
                              where !f.RecycledOn.HasValue &&
                                !f.Deleted && f.Status == (int)Stateful.CurrentStatus.Normal &&
                                f.PublishStatus == null && !f.NeedsPublish
                              select new PublishLink()
                              {
                                  // ID is the archive's id, not the source record's, while Name
                                  // and the dates other than StartDate come from the source
                                  // record.
                                  ID = e.ID,
                                  Name = f.Name,
                                  CreatedOn = f.CreatedOn,
                                  RecycledBy = f.RecycledBy,
                                  RecycledOn = f.RecycledOn,
                                  StartDate = e.StartDate
                              }).ToArrayAsync();
            }
        }
    }
}
