/*
 * Serves paged reads of archived data: roll classes across every archive in an archive group, and
 * room unavailability rows for one archive together with their total count. Each method first
 * checks the user's access, then opens its own primary context. It builds a join query with a
 * fixed ordering, applies Skip and Take for the zero-based page, and wraps each row in its TDS_
 * model before the context is disposed. The count method and the room page method share one join
 * and filter, so a caller can use the count to work out how many pages to request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Roll classes carry no group ID of their own, so the join to Archive_TDs exists only to
        /// reach ArchiveGroupID. The final Select keeps just the roll class side, so the result
        /// spans every archive in the group rather than a single archive.
        /// </summary>
        public static async Task<IEnumerable<TDS_RollClassesArchive>> GetRollClassesByGroupPaged(int groupId, int page, int pageSize, int userId)
        {
            // The access check runs before any rows are read.
            await DataAccessSecurity.CheckArchiveGroupAccess(groupId, userId);

            var out_class = new List<TDS_RollClassesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Ordering by ID gives stable paging. page is zero-based, so page 2 with pageSize
                // 50 skips 100 rows. A page past the end yields an empty list.
                foreach (Archive_RollClass roll in db.Archive_RollClasses
                                                .Join(
                                                    db.Archive_TDs,
                                                    p => p.Archive_TDID,
                                                    q => q.ID,
                                                    (p, q) => new { p, q })
                                                .Where(q => q.q.ArchiveGroupID == groupId)
                                                .OrderBy(q => q.p.ID)
                                                .Select(q => q.p)
                                                .Skip(page * pageSize)
                                                .Take(pageSize))
                {
                    // The query runs as the foreach enumerates it, inside the using block, so
                    // every row is read and wrapped before the context is disposed.
                    out_class.Add(new TDS_RollClassesArchive(roll));
                }
            }

            return out_class;
        }

        /// <summary>
        /// The count lets a caller size its paging: 45 matching rows with pageSize 20 give pages 0,
        /// 1 and 2, and the last page holds 5 rows.
        /// </summary>
        public static async Task<int> GetRoomUnavailablesByTabIdPagedCount(int tdArchiveId, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            int count = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Join and filter must stay the same as in GetRoomUnavailablesByTabIdPaged, or the
                // total will not match the pages it returns. The ordering has no effect on the
                // count.
                count = db.Archive_RoomUnavailables
                                        .Join(
                                            db.Archive_Rooms,
                                            p => p.RoomID,
                                            q => q.ID,
                                            (p, q) => new { p, q })
                                        .Where(q => q.q.Archive_TDID == tdArchiveId)
                                        .OrderBy(q => q.p.PeriodID)
                                        .ThenBy(q => q.p.RoomID)
                                        .Select(q => q.p)
                                        .Count();
            }

            return count;
        }

        /// <summary>
        /// A room unavailability row is tied to an archive only through its room, so the join to
        /// Archive_Rooms is what limits rows to tdArchiveId.
        /// </summary>
        public static async Task<IEnumerable<TDS_RoomUnavailablesArchive>> GetRoomUnavailablesByTabIdPaged(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var out_unavails = new List<TDS_RoomUnavailablesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Sorting by PeriodID, then RoomID, keeps pages from overlapping or skipping rows.
                // page is zero-based, so page 3 with pageSize 20 skips 60 rows.
                foreach (Archive_RoomUnavailable unavail in db.Archive_RoomUnavailables
                                                .Join(
                                                    db.Archive_Rooms,
                                                    p => p.RoomID,
                                                    q => q.ID,
                                                    (p, q) => new { p, q })
                                                .Where(q => q.q.Archive_TDID == tdArchiveId)
                                                .OrderBy(q => q.p.PeriodID)
                                                .ThenBy(q => q.p.RoomID)
                                                .Select(q => q.p)
                                                .Skip(page * pageSize)
                                                .Take(pageSize))
                {
                    // Each row is converted while the context is still open, so the returned list
                    // does not depend on the context.
                    out_unavails.Add(new TDS_RoomUnavailablesArchive(unavail));

                }
            }

            return out_unavails;
        }

    }
}
