/*
 * Brings one archive's stored timetable-edit and timetable rows in line with imported items,
 * matching each item's MyGuid to a stored row's Key. Both methods first map period, class group
 * and, for timetables, group Guids to row IDs within the same archive. They then left-join the
 * import to the stored rows to sort it into updates, inserts and removals. The edit import changes
 * tracked entities and saves once. The timetable import builds new row objects for a bulk helper
 * and stamps rows that have disappeared with a DELETED time instead of removing them.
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
    // Moved unchanged from DataFileManager.TimetableEditArchiveImport.cs: the TNM/NM/CNM timetable-edit import and the
    // new-style Timetables import, written against Archive_TimetableEdit/Archive_Timetable columns
    // and IOMapping edit types this schema lacks; nothing calls them.
    /// <summary>
    /// This method will process the TimetableEdits TNM/NM/CNM data in the TDArchive.db3 file, using the TeacherTimetableEdits, RoomTimetableEdits and ClassTimetableEdits data, and adding it to the LIMS_M rows.
    /// </summary>
    protected async Task ProcessImportTimetableEditArchive(IEnumerable<Model.IOMapping.TeacherTimetableEdit> importTeacherTimetableEdits,
                                                           IEnumerable<Model.IOMapping.RoomTimetableEdit> importRoomTimetableEdits,
                                                           IEnumerable<Model.IOMapping.ClassNameTimetableEdit> importClassNameTimetableEdits,
                                                           IEnumerable<TDS_CoursesArchive> existingCourses,
                                                           int tdArchiveId)
    {
        // Every read and write below goes through this one context, so rows changed in the loop
        // are tracked entities that the final SaveChangesAsync writes back.
        using var db = new TDSContext();
        // Maps each period's Guid key to its row ID in this archive; periods without a key are
        // skipped, and two periods sharing a key make ToDictionary throw.
        Dictionary<Guid, int> periodIdLookup = db.Archive_Periods
                                                   .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.PeriodKey.HasValue)
                                                   .ToDictionary(p => p.PeriodKey.Value, q => q.ID);
        Dictionary<Guid, int> classGroupIdLookup = db.Archive_ClassGroups
                                                       .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.ClassGroupKey.HasValue)
                                                       .ToDictionary(p => p.ClassGroupKey.Value, q => q.ID);
        // All stored edits of this archive are loaded so that rows the import no longer has can be
        // removed from them at the end.
        List<Archive_TimetableEdit> existing = db.Archive_TimetableEdits
                                                   .Where(p => p.Archive_TDID.Equals(tdArchiveId))
                                                   .ToList();
        // Class-name edits go in as they are; teacher and room edits are turned into the same
        // TimetableEdit shape below.
        List<Model.IOMapping.TimetableEdit> items = new(importClassNameTimetableEdits);

        // A teacher edit is kept only if its discipline Guid matches the Key of a given course;
        // its code joins course code, teacher code and class name with '#', e.g. MA1, JS and 7A
        // give MA1#JS#7A, and a null teacher gives MA1##7A.
        items.AddRange(from p in importTeacherTimetableEdits
                       let db4o = existingCourses.FirstOrDefault(r => r.Key == p.Discipline.MyGuid)
                       where db4o != null
                       select new Model.IOMapping.TimetableEdit(p.MyGuid, p.ClassGroup.MyGuid, p.Period.MyGuid,
                           $"{db4o.Code}#{p.Teacher?.Code}#{p.ClassName}", p.Row));

        // Room edits follow the same rule, with the room code in the middle.
        items.AddRange(from p in importRoomTimetableEdits
                       let db4o = existingCourses.FirstOrDefault(r => r.Key == p.Discipline.MyGuid)
                       where db4o != null
                       select new Model.IOMapping.TimetableEdit(p.MyGuid, p.ClassGroup.MyGuid, p.Period.MyGuid,
                           $"{db4o.Code}#{p.Room.Code}#{p.ClassName}", p.Row));

        // Sorting by Row fixes the order behind the 1-based position that IndexOf gives each item
        // in the join below.
        items = items.OrderBy(p => p.Row).ToList();

        // Left join on MyGuid against one stored row per Key, the first of its group, so a
        // duplicated stored key matches only once; Existing is null for new items. The query is
        // deferred and runs again at each use below.
        var diffQuery = from p in items
                        join q in existing.GroupBy(r => r.Key).Select(r => r.First()) on p.MyGuid equals q.Key into tmpMatch
                        from q2 in tmpMatch.DefaultIfEmpty()
                        select new { Import = p, Existing = q2, Id = items.IndexOf(p) + 1 };

        foreach (var item in diffQuery.Where(p => p.Existing != null))
        {
            // These indexers throw KeyNotFoundException if an imported period or class group Guid
            // has no row in this archive, which ends the import before anything is saved.
            item.Existing.PeriodID = periodIdLookup[item.Import.PeriodID];
            item.Existing.ClassGroupID = classGroupIdLookup[item.Import.ClassGroupID];

            // LastUpdated moves only when code, row or type differ; a change of period or class
            // group alone leaves it as it was.
            if (item.Existing.Code != item.Import.ItemCode || item.Existing.Row != item.Import.Row ||
                item.Existing.Type != item.Import.Type)
                item.Existing.LastUpdated = DateTime.Now;

            item.Existing.Code = item.Import.ItemCode;
            item.Existing.Row = item.Import.Row;
            item.Existing.Type = item.Import.Type;
        }

        // Unmatched items become new rows tied to this archive, with OriginalAdded set to false.
        db.Archive_TimetableEdits.AddRange(diffQuery.Where(p => p.Existing == null).Select(p => 
            new Archive_TimetableEdit()
            {
                PeriodID      = periodIdLookup[p.Import.PeriodID],
                ClassGroupID  = classGroupIdLookup[p.Import.ClassGroupID],
                Code          = p.Import.ItemCode,
                Row           = p.Import.Row,
                Type          = p.Import.Type,
                Archive_TDID  = tdArchiveId,
                OriginalAdded = false
            }));

        // A stored row is removed when no import item shares its Key, or when it is a duplicate of
        // a Key whose first row was updated; e.g. stored rows A and B both keyed K, with one
        // import item K, keep A and remove B. Contains compares by reference, which works because
        // Existing holds the instances loaded into existing.
        db.Archive_TimetableEdits.RemoveRange(existing.GroupJoin(items, p => p.Key, q => q.MyGuid, (p, q2) => new { p, q = q2 })
                                                  .SelectMany(a => a.q.DefaultIfEmpty(), (a, q) => new { a.p, q })
                                                  .Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.p))
                                                  .Select(a => a.p));

        // One save writes the updates, inserts and removals together.
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// This method will process the new style timetables (for the 2018-2019 academic year onwards), coming from the Timetables.dbarch.inc file. It will then write them in the database.
    /// </summary>
    /// <param name="tdArchiveId">The relevant TD Archive ID to associate the Timetable data with.</param>
    protected async Task ProcessImportTimetableArchive(IEnumerable<Model.IOMapping.Timetable> importTimetables,
                                                       int tdArchiveId)
    {
        await using var db = new TDSContext();
        var periodIdLookup = db.Archive_Periods
            .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.PeriodKey.HasValue)
            .ToDictionary(p => p.PeriodKey.Value, q => q.ID);
        var classGroupIdLookup = db.Archive_ClassGroups
            .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.ClassGroupKey.HasValue)
            .ToDictionary(p => p.ClassGroupKey.Value, q => q.ID);
        // Groups are looked up as well because each timetable row also carries a GroupID.
        var groupIdLookup = db.Archive_Groups
            .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.GroupKey.HasValue)
            .ToDictionary(p => p.GroupKey.Value, q => q.ID);

        var existing = db.Archive_Timetables
            .Where(p => p.Archive_TDID.Equals(tdArchiveId))
            .ToList();

        // Materialised once so that the Id numbers written below stay on the same objects.
        var timetables = importTimetables.ToList();

        for (int i = 0; i < timetables.Count; i++)
        {
            // Ids are 1-based positions in import order, e.g. the third timetable gets Id 3.
            timetables[i].Id = i + 1;
        }

        // Uses the same one-row-per-Key left join as the edit import, but ToList evaluates it only
        // once.
        var diffQuery = (from p in timetables
                         join q in existing.GroupBy(r => r.Key).Select(r => r.First())
                             on p.MyGuid equals q.Key into tmpMatch
                         from q2 in tmpMatch.DefaultIfEmpty()
                         select new { Import = p, Existing = q2, Id = p.Id }).ToList();

         var updated = from data in diffQuery.Where(p => p.Existing != null)
                       select new Archive_Timetable()
                       {
                           // The stored ID is the only value taken from the existing row; every
                           // other column comes from the import.
                           ID                = data.Existing.ID,
                           PeriodID          = periodIdLookup[data.Import.PeriodID],
                           ClassGroupID      = classGroupIdLookup[data.Import.ClassGroupID],
                           Row               = data.Import.Row,
                           Column            = data.Import.Column,
                           Duration          = data.Import.Duration,
                           RequiredStudents  = data.Import.RequiredStudents,
                           CourseCode        = data.Import.CourseCode,
                           Code              = data.Import.Code,
                           RoomInstruction   = data.Import.RoomInstruction,
                           TeacherInstruction= data.Import.TeacherInstruction,
                           Archive_TDID      = tdArchiveId,
                           OriginalAdded     = false,
                           GroupID           = groupIdLookup[data.Import.Group]
                       };

         // New rows carry no ID; the lookup indexers throw on a missing Guid only when the bulk
         // call enumerates this query.
         var additions = from data in diffQuery.Where(p => p.Existing == null)
                         select new Archive_Timetable()
                         {
                             PeriodID          = periodIdLookup[data.Import.PeriodID],
                             ClassGroupID      = classGroupIdLookup[data.Import.ClassGroupID],
                             Row               = data.Import.Row,
                             Column            = data.Import.Column,
                             Duration          = data.Import.Duration,
                             RequiredStudents  = data.Import.RequiredStudents,
                             CourseCode        = data.Import.CourseCode,
                             Code              = data.Import.Code,
                             RoomInstruction   = data.Import.RoomInstruction,
                             TeacherInstruction= data.Import.TeacherInstruction,
                             Archive_TDID      = tdArchiveId,
                             GroupID           = groupIdLookup[data.Import.Group]
                         };
         // Stored rows whose Key matches no imported MyGuid; unlike the edit import, duplicates of
         // a matched Key are not included.
         var deleted = from data in existing.GroupJoin(timetables, p => p.Key, q => q.MyGuid, (p, q2) => new { p, q = q2 })
                          .SelectMany(a => a.q.DefaultIfEmpty(), (a, q) => new { a.p, q }).Where(a => a.q == null)
                       select data.p;

        // Additions and updates go through two separate calls, each in batches of 5000 rows.
        await BulkOperationsHelper.BulkInsertOrUpdateOrDeleteAsync(db, additions, batchSize: 5000);
        await BulkOperationsHelper.BulkInsertOrUpdateOrDeleteAsync(db, updated, batchSize: 5000);

        // Any() runs the deferred join once, and the Contains below runs it again to build the ID
        // list.
        if (deleted.Any())
        {
            // Rather than deleting, a single UPDATE stamps DELETED with the current time on this
            // archive's matching rows that are not already marked, without loading them.
            await db
                .Archive_Timetables
                .Where(x => x.Archive_TDID.Equals(tdArchiveId))
                .Where(x => x.DELETED.HasValue == false && deleted.Select(y => y.ID).Contains(x.ID))
                .ExecuteUpdateAsync(x => x.SetProperty(y => y.DELETED, DateTime.Now));
        }
    }
}
