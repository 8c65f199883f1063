/*
 * Synchronises one archive's year levels, then its roll classes, with an imported set. Each
 * imported item is matched by key to an existing row and updates it, or becomes a new row.
 * Existing rows whose key is absent from the import are deleted. Year levels are saved first, so
 * their database IDs can link roll classes to them. The method returns a map from roll-class key
 * to database ID for that archive.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers;

public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
    where T : DataFile where U : DataFileReaderWriter
{
    protected async Task<Dictionary<Guid, int>> ProcessImportYearLevelsRollClassesArchive(IEnumerable<Model.IOMapping.YearLevel> importArchiveYearLevels, IEnumerable<Model.IOMapping.RollClass> importArchiveRollClasses, int tdArchiveId)
    {
        // Duplicate keys collapse to their last occurrence, placed where the key first appeared:
        // keys A, B, A give [A taken from the third item, B].
        var distinctImportYears = importArchiveYearLevels.GroupBy(a => a.YearLevelID).Select(b => b.Last()).ToList();
        var distinctImportRoll = importArchiveRollClasses.GroupBy(a => a.RollClassID).Select(b => b.Last()).ToList();
        using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
        // Command timeout in seconds.
        db.Database.SetCommandTimeout(300);

        var existingYears = await db.Archive_YearLevels.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();
        // This is a left outer join, so unmatched imports get a null Existing. Order is the
        // 1-based position in the de-duplicated list, so the second entry gets Order 2.
        var diffQueryYears = (from p in distinctImportYears
                          join q in existingYears.GroupBy(r => r.Key).Select(r => r.First()) on (Guid?)p.YearLevelID equals q.Key into g
                          from q2 in g.DefaultIfEmpty()
                          select new { Import = p, Existing = q2, Order = distinctImportYears.IndexOf(p) + 1 })
                            .ToArray();

        foreach (var item in diffQueryYears.Where(p => p.Existing != null))
        {
            item.Existing.Code = item.Import.Code;
            item.Existing.Order = item.Order;
        }
        
        db.Archive_YearLevels.AddRange(diffQueryYears.Where(a => a.Existing == null).Select(a => new Archive_YearLevel {
            Code = a.Import.Code,
            Order = a.Order,
            Key = a.Import.YearLevelID,
            Archive_TDID = tdArchiveId
        }).ToArray());
        
        var keepIds = distinctImportYears.Select(a => (Guid?)a.YearLevelID).ToArray();
        // Existing rows with a null Key are also removed, since keepIds holds no null.
        db.Archive_YearLevels.RemoveRange(existingYears.Where(a => !keepIds.Contains(a.Key)).ToArray());
    
        // Saving here gives the new year levels their IDs before the lookup below reads them.
        await db.SaveChangesAsync();
        
        // Building the dictionary throws if two remaining rows share a key.
        var d = await db.Archive_YearLevels.Where(a => a.Archive_TDID == tdArchiveId)
            .ToDictionaryAsync(a => a.Key.Value, a => a.ID);
        var yearLevelIdLookup = d;


        var existingRollClasses = await db.Archive_RollClasses.Where(a => a.Archive_TDID == tdArchiveId).ToArrayAsync();
        var diffQueryRollClasses = (from p in distinctImportRoll
                          join q in existingRollClasses.GroupBy(r => r.RollClassKey).Select(r => r.First()) on (Guid?)p.RollClassID equals q.RollClassKey into g
                          from q2 in g.DefaultIfEmpty()
                          select new { Import = p, Existing = q2, Order = distinctImportRoll.IndexOf(p) + 1 })
                            .ToArray();

        foreach (var item in diffQueryRollClasses.Where(p => p.Existing != null))
        {
            item.Existing.Code = item.Import.Code;
            item.Existing.Name = item.Import.Name;
            item.Existing.Order = item.Order;
            // The link is null when the import has no year level or names a key that isn't in this
            // archive.
            item.Existing.YearLevelID = item.Import.YearLevelID.HasValue && yearLevelIdLookup.ContainsKey(item.Import.YearLevelID.Value) ? yearLevelIdLookup[item.Import.YearLevelID.Value] : null;
        }

        db.Archive_RollClasses.AddRange(diffQueryRollClasses.Where(a => a.Existing == null).Select(a => new Archive_RollClass {
            Code = a.Import.Code,
            Name = a.Import.Name,
            Order = a.Order,
            YearLevelID = a.Import.YearLevelID.HasValue && yearLevelIdLookup.ContainsKey(a.Import.YearLevelID.Value) ? yearLevelIdLookup[a.Import.YearLevelID.Value] : null,
            RollClassKey = a.Import.RollClassID,
            Archive_TDID = tdArchiveId
        }).ToArray());
        
        var keepRCIds = distinctImportRoll.Select(a => (Guid?)a.RollClassID).ToArray();
        // Roll classes follow the same keep-by-key rule as year levels.
        db.Archive_RollClasses.RemoveRange(existingRollClasses.Where(a => !keepRCIds.Contains(a.RollClassKey)).ToArray());
        
        await db.SaveChangesAsync();

        // Read after saving, so new roll classes are included with their assigned IDs.
        return await db.Archive_RollClasses.Where(a => a.Archive_TDID == tdArchiveId).ToDictionaryAsync(a => a.RollClassKey.Value, a => a.ID);
    }
    

}
