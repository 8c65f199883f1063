/*
 * Synchronises a yard-duty archive with imported yard duties. Imports are deduplicated and matched
 * by GUID against archived rows, then pass through one database context. Matched rows are updated
 * in place and unmatched imports become new rows. Archived rows left unmatched or duplicated are
 * removed, and one SaveChangesAsync writes all of it.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {
        protected async Task ProcessImportYardDutiesArchive(IEnumerable<YardDuty> importYardDuties, Dictionary<Guid, int> yardDutySessionIdLookup, Dictionary<Guid, int> yardDutyAreaIdLookup, int tdArchiveId)
        {
            // GroupBy keeps groups in first-seen order, and each group keeps its last item, so a
            // later duplicate teacher/area/session entry wins.
            List<YardDuty> itemList = importYardDuties.GroupBy(a => new { a.TeacherID, a.YardDutyAreaID, a.YardDutySessionID }).Select(b => b.Last()).ToList();

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            db.Database.SetCommandTimeout(300);

            // Archived teachers without a TeacherKey are skipped, and ToDictionary throws if two
            // rows share a key.
            Dictionary<Guid, int> teacherIdLookup = (from p in db.Archive_Teachers where p.Archive_TDID.Equals(tdArchiveId) && p.TeacherKey.HasValue select p).ToDictionary(p => p.TeacherKey!.Value, q => q.ID);

            List<Archive_YardDuty> existing = (from p in db.Archive_YardDuties where p.Archive_TDID.Equals(tdArchiveId) select p).ToList();

            // When several archived rows share a Key, only the first is matched; the rest fall to
            // the delete query.
            IEnumerable<Archive_YardDuty> existingDupesDeleted = existing.GroupBy(r => r.Key).Select(r => r.First());

            // Left join: Existing is null for imports with no archived row, and Order is the
            // 1-based position after deduplication.
            var diffQuery = from p in itemList
                            join q in existingDupesDeleted on (Guid?)p.MyGuid equals q.Key into q2
                            from q in q2.DefaultIfEmpty()
                            select new { Import = p, Existing = q, Order = itemList.IndexOf(p) + 1 };

            foreach (var item in diffQuery.Where(p => p.Existing != null))
            {
                // An unknown teacher gives a null TeacherID, while an unknown area or session
                // throws KeyNotFoundException.
                item.Existing!.TeacherID = teacherIdLookup.ContainsKey(item.Import.TeacherID) ? teacherIdLookup[item.Import.TeacherID] : null;
                item.Existing.YardDutyAreaID = yardDutyAreaIdLookup[item.Import.YardDutyAreaID];
                item.Existing.YardDutySessionID = yardDutySessionIdLookup[item.Import.YardDutySessionID];
                // Load is stored scaled down by 100, so an imported 50 becomes 0.5m.
                item.Existing.Load = item.Import.Load / 100m;
                item.Existing.Order = item.Order;
            }

            IEnumerable<Archive_YardDuty> newRows = from p in diffQuery
                                                    where p.Existing == null
                                                    select new Archive_YardDuty
                                                    {
                                                        TeacherID = teacherIdLookup.ContainsKey(p.Import.TeacherID) ? teacherIdLookup[p.Import.TeacherID] : null,
                                                        YardDutyAreaID = yardDutyAreaIdLookup[p.Import.YardDutyAreaID],
                                                        YardDutySessionID = yardDutySessionIdLookup[p.Import.YardDutySessionID],
                                                        Load = p.Import.Load / 100m,
                                                        Order = p.Order,
                                                        Key = p.Import.MyGuid,
                                                        Archive_TDID = tdArchiveId
                                                    };

            // Deletes archived rows whose Key is absent from the import, including null keys, plus
            // duplicate-key rows not chosen above.
            IEnumerable<Archive_YardDuty> deleteRows = from p in existing
                                                       join q in itemList on p.Key equals (Guid?)q.MyGuid into q2
                                                       from q in q2.DefaultIfEmpty()
                                                       where q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(p)
                                                       select p;

            // These deferred queries are only enumerated here, when the context is given the rows.
            db.Archive_YardDuties.AddRange(newRows);
            db.Archive_YardDuties.RemoveRange(deleteRows);

            await db.SaveChangesAsync();
        }
    }
}
