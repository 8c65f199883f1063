/*
 * Imports an archive's timeframes by turning the incoming periods and yard duty sessions into
 * ordered timeframe rows, then merging them with the rows already stored for that archive. Rows
 * are matched on day, period and session ids. A matched row is updated in place, a new key is
 * inserted, and a stored row with no match or a duplicate of a kept match is deleted. Every period
 * guid and day guid must be present in its lookup dictionary, or indexing throws.
 */
using EFCore.BulkExtensions;
using System.Data;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter

    {

        protected async Task ProcessImportTimeframes(
            IEnumerable<Period> importArchivePeriods,
            IEnumerable<YardDutySession> importYardDutySessions,
            Dictionary<Guid, int> periodIdLookup,
            Dictionary<Guid, int> yardDutySessionIdLookup,
            Dictionary<Guid, int> dayIdLookup,
            int tdArchiveId)
        {
            // Duplicate guids keep their last occurrence, so a later entry in the input overrides
            // an earlier one.
            var importPeriods = importArchivePeriods.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();
            var sessionList = importYardDutySessions.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();

            var timeframes = new List<TimeframeArchive>(); 
            
            foreach (var prd in importPeriods)
            {
                // Indexing throws KeyNotFoundException when a guid has no id, whereas sessions are
                // joined below, so a session missing from its lookup is silently dropped.
                var periodId = periodIdLookup[prd.MyGuid];
                var dayId = dayIdLookup[prd.DayID];


                var newTimeframePeriod = new TimeframePeriod(dayId, periodId, tdArchiveId, prd.Load);

                // Takes sessions flagged Precedes that belong to this period, in SessionNo order;
                // the post list takes the period's other sessions in the same order.
                var prelist = sessionList
                    .Join(yardDutySessionIdLookup, y => y.MyGuid, yid => yid.Key, (y, yid) => new { y, yid })
                    .Where(a => a.y.Precedes && a.y.PeriodID == prd.MyGuid)
                    .OrderBy(a => a.y.SessionNo)
                    .Select(a => new TimeframeData() { ID = a.yid.Value, Load = a.y.Load })
                    .ToList();

                newTimeframePeriod.PreList.AddRange(prelist);

                var postlist = sessionList
                    .Join(yardDutySessionIdLookup, y => y.MyGuid, yid => yid.Key, (y, yid) => new { y, yid })
                    .Where(a => !a.y.Precedes && a.y.PeriodID == prd.MyGuid)
                    .OrderBy(a => a.y.SessionNo)
                    .Select(a => new TimeframeData() { ID = a.yid.Value, Load = a.y.Load })
                    .ToList();

                newTimeframePeriod.PostList.AddRange(postlist);

                // BuildList is given the number of rows already built for earlier periods.
                timeframes.AddRange(newTimeframePeriod.BuildList(timeframes.Count));
            }

            var itemList = new List<TimeframeArchive>(timeframes);
            using var db = new TDSContext(TDSContext.ConnectionType.Primary);
            var existing = db.Archive_Timeframes.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();

            // Left-joins the new rows onto the stored rows, with stored rows that share a key
            // collapsed to the first one, so q is either that stored row or null. The query is
            // deferred and runs again at each use below.
            var diffQuery = itemList
                .GroupJoin(existing
                        .GroupBy(r => new { r.DayID, r.PeriodId, r.YardDutySessionId })
                        .Select(r => r.First()),
                    p => new { p.DayID, p.PeriodId, p.YardDutySessionId },
                    q => new { q.DayID, q.PeriodId, q.YardDutySessionId },
                    (p, q2) => new { p, q2 })
                .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) =>
                    new
                    {
                        p = a.p,
                        q,
                        index = itemList.IndexOf(a.p)
                    });

            foreach (var item in diffQuery.Where(p => p.q != null)!)
            {
                // Loads are stored divided by 100, so an imported 150 is saved as 1.5.
                item.q!.Load = item.p.Load / 100m;
                item.q.Order = item.p.Order;
            }
            db.Archive_Timeframes.AddRange(diffQuery.Where(p => p.q == null).Select(p => new Archive_Timeframe
            {
                DayID = p.p.DayID,
                Load = p.p.Load / 100m,
                PeriodId = p.p.PeriodId,
                YardDutySessionId = p.p.YardDutySessionId,
                Order = p.p.Order,
                Archive_TDID = tdArchiveId
            }));

            // Deletes a stored row when no new row has its key, or when it duplicates a key whose
            // first stored row was kept and updated above.
            db.Archive_Timeframes.RemoveRange(
                (from a in existing
                    join q in itemList on new { a.DayID, a.PeriodId, a.YardDutySessionId } equals new
                    {
                        q.DayID,
                        q.PeriodId,
                        q.YardDutySessionId
                    } into ps
                    from q2 in ps.DefaultIfEmpty()
                    where q2 == null || !diffQuery.Where(r => r.q != null).Select(r => r.q).Contains(a)
                    select a)!);

            // A single save commits the updates, inserts and deletes together.
            await db.SaveChangesAsync();
        }
    }
}
