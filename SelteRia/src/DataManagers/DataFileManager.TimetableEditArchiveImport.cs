/*
 * Merges imported timetable edits and settings into an existing TD archive, then rebuilds that
 * archive's cache through a stored procedure. Each method opens its own TDSContext with a raised
 * command timeout and saves once at its end. ProcessImportTimetableEditArchive matches incoming
 * edits to stored rows by GUID key, then updates, inserts or deletes rows to match. It translates
 * period and class group GUIDs into this archive's row IDs. FinaliseArchive returns the stored
 * procedure's integer result to the caller.
 */
using AutoMapper;
using EFCore.BulkExtensions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.DataManagers;

public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile
                                                          where U : DataFileReaderWriter
{
    /// <summary>
    /// This method will process the TimetableEdit.csvarch file in the ArchivedTDFile class, using the data in importTimetableEdits.
    /// </summary>
    /// <param name="tdArchiveId">The relevant TD Archive ID to associate the Timetable Edits with.</param>
    protected async Task ProcessImportTimetableEditArchive(IEnumerable<Model.IOMapping.TimetableEdit> importTimetableEdits, int tdArchiveId)
    {
        // Materialised once because diffQuery is deferred and re-enumerated four times, and
        // IndexOf needs a stable list.
        List<Model.IOMapping.TimetableEdit> itemList = importTimetableEdits.ToList();

        using var db = new TDSContext();
        db.Database.SetCommandTimeout(300);

        // Lookups are limited to this archive's rows that have a key; ToDictionary throws if two
        // of them share a key.
        Dictionary<Guid, int> periodIdLookup = db.Archive_Periods
                                                   .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.PeriodKey.HasValue)
                                                   .ToDictionary(p => p.PeriodKey.Value, q => q.ID);
        Dictionary<Guid, int> classGroupIdLookup = db.Archive_ClassGroups
                                                       .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.ClassGroupKey.HasValue)
                                                       .ToDictionary(p => p.ClassGroupKey.Value, q => q.ID);

        List<Archive_TimetableEdit> existing = db.Archive_TimetableEdits
                                                   .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                                   .ToList();

        // Left join on GUID, with existing rows reduced to the first per Key, so each import item
        // appears exactly once with Existing null when unmatched. Because existing is a
        // materialised list, every re-enumeration yields the same tracked entity instances.
        var diffQuery = from p in itemList
                        join q in existing.GroupBy(r => r.Key).Select(r => r.First()) on p.MyGuid equals q.Key into tmpMatch
                        from q2 in tmpMatch.DefaultIfEmpty()
                        select new { Import = p, Existing = q2, Id = itemList.IndexOf(p) + 1 };

        foreach (var item in diffQuery.Where(p => p.Existing != null))
        {
            // The indexer throws KeyNotFoundException when an import references a GUID absent from
            // this archive; since saving happens only at the end, nothing is written in that case.
            item.Existing.PeriodID = periodIdLookup[item.Import.PeriodID];
            item.Existing.ClassGroupID = classGroupIdLookup[item.Import.ClassGroupID];

            item.Existing.Code = item.Import.ItemCode;
            item.Existing.Row = item.Import.Row;
            item.Existing.Type = item.Import.Type;
        }

        // Unmatched import items become new rows tied to tdArchiveId, with IDs resolved through
        // the same lookups.
        db.Archive_TimetableEdits.AddRange(diffQuery.Where(p => p.Existing == null)
                                                .Select(p => new Archive_TimetableEdit()
                                                {
                                                    PeriodID      = periodIdLookup[p.Import.PeriodID],
                                                    ClassGroupID  = classGroupIdLookup[p.Import.ClassGroupID],
                                                    Code          = p.Import.ItemCode,
                                                    Row           = p.Import.Row,
                                                    Type          = p.Import.Type,
                                                    Archive_TDID  = tdArchiveId
                                                }));

        // Deletes stored rows whose key has no import match, plus key duplicates not chosen by
        // diffQuery. Example: stored A1 and A2 both keyed K, import contains K, so A1 is updated
        // and A2 removed.
        db.Archive_TimetableEdits.RemoveRange(existing.GroupJoin(itemList, p => p.Key, q => q.MyGuid, (p, q2) => new { p, q = q2 })
                                                  .SelectMany(a => a.q.DefaultIfEmpty(), (a, q) => new { a.p, q })
                                                  .Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.p))
                                                  .Select(a => a.p));

        // One save commits updates, inserts and deletes together.
        await db.SaveChangesAsync();
    }

    protected async Task ProccessImportSettingsArchives(IEnumerable<Model.IOMapping.TDSettings> importSettings,
                                                        int tdArchiveId)
    {
        using var db = new TDSContext();
        db.Database.SetCommandTimeout(300);

        var archiveData = db.Archive_TDs.Where(p => p.ID == tdArchiveId).FirstOrDefault();

        // A missing archive or empty import leaves everything unchanged.
        if (archiveData is not null && importSettings.Any())
        {
            // Only the first settings record is used; null spare fields are stored as empty
            // strings.
            archiveData.StudentSparefield1 = importSettings.First().StudentSparefield1 ?? "";
            archiveData.StudentSparefield2 = importSettings.First().StudentSparefield2 ?? "";
            archiveData.StudentSparefield3 = importSettings.First().StudentSparefield3 ?? "";

            archiveData.TeacherSparefield1 = importSettings.First().TeacherSparefield1 ?? "";
            archiveData.TeacherSparefield2 = importSettings.First().TeacherSparefield2 ?? "";
            archiveData.TeacherSparefield3 = importSettings.First().TeacherSparefield3 ?? "";

            // Dates are copied as given, nulls included if the types allow them.
            archiveData.LISSStartDate = importSettings.First().LISSStartDate;
            archiveData.LISSEndDate   = importSettings.First().LISSEndDate;

            await db.SaveChangesAsync();
        }
    }

    protected async Task<int> FinaliseArchive(int archiveTdId)
    {
        using var db = new TDSContext();
        int result = -1;
        // Longer timeout than the import methods, for the cache-building procedure call.
        db.Database.SetCommandTimeout(600);

        // The initial -1 is always overwritten by the procedure's return value.
        result = await db.StoredProcedures.PTD_BuildArchiveCache(archiveTdId, false);

        await db.SaveChangesAsync();

        return result;
    }

}
