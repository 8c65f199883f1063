/*
 * Synchronises the stored day rows of one archive with an imported day list: rows whose key
 * matches are updated, new keys are inserted, and unmatched rows are deleted in one save. The
 * archive's rows are then read back to map each day key to its database ID.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using IOMapping = SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        protected async Task<Dictionary<Guid, int>> ProcessImportDaysArchive(IEnumerable<IOMapping.Day> importArchiveDays, int tdArchiveId)
        {
            // Keeps the last entry per Guid while groups keep first-seen order, so [A1, B, A2]
            // becomes [A2, B], later giving Order 1 and 2.
            var importDays = importArchiveDays.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();

            Dictionary<Guid, int> dayIdLookup = [];
            using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false);
            var existing = db.Archive_Days.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();

            // Left-joins each import day to the first stored row per DayKey; Order is the 1-based
            // position in importDays, and Existing is null for new keys.
            var diffQuery = from p in importDays
                            join q in
                                from r in existing
                                group r by r.DayKey into r
                                select r.First() on p.MyGuid equals q.DayKey into q2
                            from q in q2.DefaultIfEmpty()
                            select new { Import = p, Existing = q, Order = importDays.IndexOf(p) + 1 };

            var same = diffQuery.Where(p => p.Existing != null);
            foreach (var item in same)
            {
                item.Existing!.Code = item.Import.DayCode;
                item.Existing!.Name = item.Import.DayName;
                item.Existing!.Order = item.Order;
            }

            var add = diffQuery.Where(p => p.Existing is null);
            db.Archive_Days.AddRange(add
                .Select(p => new Archive_Day()
                {
                    Code = p.Import.DayCode,
                    Name = p.Import.DayName,
                    Order = p.Order,
                    DayKey = p.Import.MyGuid,
                    Archive_TDID = tdArchiveId,
                }));

            // Deletes stored rows the join did not pick: keys missing from the import, extra rows
            // sharing a DayKey, and rows with a null DayKey.
            var existingOnly = from p in existing
                               join q in importDays on p.DayKey equals q.MyGuid into q2
                               from q in q2.DefaultIfEmpty()
                               where q is null || !same.Select(r => r.Existing).Contains(p)
                               select p;

            db.Archive_Days.RemoveRange(existingOnly);

            await db.SaveChangesAsync();

            // Reads after saving so inserted rows have their IDs; the deletions leave one row per
            // non-null DayKey, so Add and .Value meet no duplicates or nulls.
            foreach (var item in db.Archive_Days.Where(p => p.Archive_TDID.Equals(tdArchiveId)))
                dayIdLookup.Add(item.DayKey!.Value, item.ID);

            return dayIdLookup;
        }
    }
}
