/*
 * Serves paged, access-checked reads of archived multi roll class groups and their class groups,
 * either for one archive or for the archives that GetValidArchives picks for a calendar and date.
 * Each public method first awaits a DataAccessSecurity check, then opens its own TDSContext and
 * copies the query results into model objects before the context is disposed. The count method
 * uses the same filter as the archive-based page method, so the two can be used together for
 * paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;


namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public async Task<int> GetMRCGClassGroupCount(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);


            int retVal;
            using (TDSContext conn = new TDSContext())
            {
                // Joins each class group to its MRCG on MRCGID and keeps only those whose MRCG has
                // this Archive_TDID. The count is the number of matching class group rows.
                retVal =  conn.Archive_MRCGClassGroups.Join(conn.Archive_MRCGs, p => p.MRCGID, q => q.ID, 
                    (p, q) => new { p, q}).Where(q => q.q.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.p.ClassGroupID).
                    ThenBy(p => p.p.MRCGID).Select(p => p.p).Count();
            }


            return retVal;
        }
        public async Task<System.Collections.Generic.IEnumerable<SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive>> GetMRCGClassGroups(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            List<SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive> retVal = new List<SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive>();

            using (TDSContext conn = new TDSContext())
            {
                // Paging is zero-based: with page 2 and pageSize 10, Skip drops 20 rows and Take
                // returns rows 21 to 30. The ClassGroupID-then-MRCGID order gives each page a
                // fixed place in the sequence. The query is deferred, so it must be enumerated
                // here, inside the using block, while the context is still open.
                foreach (Archive_MRCGClassGroup item in conn.Archive_MRCGClassGroups.Join(conn.Archive_MRCGs, p => p.MRCGID, q => q.ID,
                    (p, q) => new { p, q }).Where(q => q.q.Archive_TDID.Equals(tdArchiveId)).OrderBy(p => p.p.ClassGroupID).
                    ThenBy(p => p.p.MRCGID).Select(p => p.p).Skip(page * pageSize).Take(pageSize))
                {
                    retVal.Add(new SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive(item));
                }
            }
            return retVal;
        }
        public async Task<System.Collections.Generic.IEnumerable<SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive>> GetMRCGClassGroups(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            List<SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive> retVal = new List<SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive>();
            using (TDSContext conn = new TDSContext())
            {
                // Both the archive set and the class group query are built on this same context.
                // The rows come in MRCGID-then-ClassGroupID order, which differs from the
                // archive-based overload.
                foreach (Archive_MRCGClassGroup item in GetMRCGClassGroupDetailsByArchive(GetValidArchives(calendarId, date, conn), conn).Skip(page * pageSize).Take(pageSize))
                {
                    retVal.Add(new SelteRia.Model.TDArchive.TDS_MRCGClassGroupsArchive(item));
                }
            }

            return retVal;
        }
        public async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_MRCGArchive>> GetMRCGs(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            IList<SelteRia.Model.TDArchive.TDS_MRCGArchive> retVal = new List<SelteRia.Model.TDArchive.TDS_MRCGArchive>();

            using (TDSContext conn = new TDSContext())
            {
                // Keeps only MRCGs whose Archive_TDID matches one of the valid archives, ordered
                // by ID. No paging is applied, so every match is returned.
                foreach (Archive_MRCG item in conn.Archive_MRCGs.Join(GetValidArchives(calendarId, date, conn), p => p.Archive_TDID, q => q.ID, (p, q) => p).OrderBy(p => p.ID))
                {
                    retVal.Add(new SelteRia.Model.TDArchive.TDS_MRCGArchive(item));
                }
            }


            return retVal;
        }

        public async Task<IEnumerable<SelteRia.Model.TDArchive.TDS_MRCGArchive>> GetMRCGs(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            IList<SelteRia.Model.TDArchive.TDS_MRCGArchive> retVal = new List<SelteRia.Model.TDArchive.TDS_MRCGArchive>();

            using (TDSContext conn = new TDSContext())
            {
                // Same filter and ID order as the unpaged overload, with zero-based paging applied
                // after the ordering.
                foreach (Archive_MRCG item in conn.Archive_MRCGs.Join(GetValidArchives(calendarId, date, conn), p => p.Archive_TDID, q => q.ID, (p, q) => p)
                    .OrderBy(p => p.ID).Skip(page * pageSize).Take(pageSize))
                {
                    retVal.Add(new SelteRia.Model.TDArchive.TDS_MRCGArchive(item));
                }
            }


            return retVal;
        }

    

        /// <summary>
        /// The class groups of the multi roll class groups of the given archives, by group then
        /// class group.
        /// </summary>
        private static IQueryable<Archive_MRCGClassGroup> GetMRCGClassGroupDetailsByArchive(IQueryable<Archive_TD> archives, TDSContext db)
        {
            // Uses an Any subquery over the given archives instead of a join, so each class group
            // appears at most once even if archives contained repeated IDs. The caller must pass
            // archives built on the same db context.
            return db.Archive_MRCGClassGroups.Where(g => archives.Any(a => a.ID == g.MRCG.Archive_TDID)).OrderBy(g => g.MRCGID).ThenBy(g => g.ClassGroupID);
        }
    }
}
