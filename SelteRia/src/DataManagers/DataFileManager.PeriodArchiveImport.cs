/*
 * Synchronises the archived periods of one archive ID with an imported set, and returns each
 * period's key mapped to its database ID. Imports are deduplicated by GUID, matched to stored rows
 * by PeriodKey, and joined to dayIdLookup to resolve day IDs. Matched rows are updated, unmatched
 * imports are inserted, and stored rows without a surviving match are deleted, all in one
 * SaveChangesAsync call. The returned dictionary is read back from the database after saving, so
 * it includes IDs for newly inserted rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;
using SelteRia.FileIO.ReaderWriters;
using IOMappingPeriod = SelteRia.Model.IOMapping.Period;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        protected async Task<Dictionary<Guid, int>> ProcessImportPeriodsArchive(IEnumerable<IOMappingPeriod> importArchivePeriods, Dictionary<Guid, int> dayIdLookup, int tdArchiveId)
        {
            // When the same GUID appears several times, only its last occurrence in input order is
            // kept.
            var importPeriods = importArchivePeriods.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();
            var result = new Dictionary<Guid, int>();
            using (var db = new DBData.Primary.TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The stored rows are materialised into a list, so each re-enumeration of
                // diffQuery yields the same tracked entity instances, which the Contains check in
                // the removal step relies on.
                var existing =
                    db.Archive_Periods
                        .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                        .ToList();
                // The query left joins to the first stored row per PeriodKey, then inner joins on
                // dayIdLookup, so an import whose DayID is not a key of dayIdLookup is dropped and
                // is neither updated nor inserted.
                var diffQuery =
                    from p in importPeriods
                    join q in
                      (
                      from r in existing
                      group r by r.PeriodKey into r
                      select r.First())
                    on p.MyGuid equals q.PeriodKey into q2
                    from q in q2.DefaultIfEmpty()
                    join r in dayIdLookup
                        on p.DayID equals r.Key
                    select new { Import = p, ImportDay = r, Existing = q };

                foreach (var item in
                    from p in diffQuery
                    where p.Existing != null
                    select p)
                {
                    //Perform an update
                    item.Existing.Code = item.Import.PeriodCode;
                    item.Existing.Name = item.Import.PeriodName;
                    item.Existing.Order = item.Import.PeriodNo;
                    // Load is stored as a fraction, so an imported Load of 75 becomes 0.75.
                    item.Existing.Load = ((decimal)item.Import.Load) / 100;
                    item.Existing.Doubles = (item.Import.Doubles) ? 1 : 0;
                    item.Existing.Triples = item.Import.Triples ? 1 : 0;
                    item.Existing.Quadruples = item.Import.Quadruples ? 1 : 0;
                    item.Existing.DayID = dayIdLookup[item.Import.DayID];
                    item.Existing.DayNo = item.Import.DayNo;
                    // DayOrder is filled from DayNo, the same value as the line above.
                    item.Existing.DayOrder = item.Import.DayNo;
                    item.Existing.StartTime = item.Import.StartTime;
                    item.Existing.EndTime = item.Import.EndTime;
                    item.Existing.Number = item.Import.PeriodNo;
                }

                // Inserted rows get their ID only when SaveChangesAsync runs below.
                db.Archive_Periods.AddRange(
                    from p in diffQuery
                    where p.Existing == null
                    select new DBData.Primary.Model.Archive_Period()
                    {
                        Code = p.Import.PeriodCode,
                        Name = p.Import.PeriodName,
                        Order = p.Import.PeriodNo,
                        Load = ((decimal)p.Import.Load) / 100,
                        Doubles = (p.Import.Doubles) ? 1 : 0,
                        Triples = p.Import.Triples ? 1 : 0,
                        Quadruples = p.Import.Quadruples ? 1 : 0,
                        PeriodKey = p.Import.MyGuid,
                        DayID = p.ImportDay.Value,
                        DayNo = p.Import.DayNo,
                        DayOrder = p.Import.DayNo,
                        Archive_TDID = tdArchiveId,
                        StartTime = p.Import.StartTime,
                        EndTime = p.Import.EndTime,
                        Number = p.Import.PeriodNo
                    });

                // This deletes stored rows that have no import with the same key, and also stored
                // rows that were not chosen as a match: extra rows sharing a PeriodKey, and rows
                // whose import was dropped by the day lookup join.
                db.Archive_Periods.RemoveRange(
                    from a in
                        from p in existing
                        join q in importPeriods
                            on p.PeriodKey equals q.MyGuid into q2
                        from q in q2.DefaultIfEmpty()
                        select new { p, q }
                    where a.q == null || !(from r in diffQuery
                                           where r.Existing != null
                                           select r.Existing).Contains(a.p)
                    select a.p);

                // Updates, inserts and deletes are all committed together in this single save.
                await db.SaveChangesAsync();
                // Dictionary.Add throws if two stored rows share a PeriodKey, and PeriodKey.Value
                // throws if a row's PeriodKey is null.
                foreach (var item in db.Archive_Periods.Where(p => p.Archive_TDID.Equals(tdArchiveId)))
                {
                    result.Add(item.PeriodKey.Value, item.ID);
                }
                return result;
            }
        }
    }
}
