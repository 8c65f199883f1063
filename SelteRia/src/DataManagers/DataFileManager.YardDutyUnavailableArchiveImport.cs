/*
 * Synchronises an archive's teacher yard-duty unavailability rows with an imported set. Imports
 * are reduced to one per teacher and session, mapped to archive IDs, and matched against the
 * archive's current rows. Matched rows are updated, unmatched imports are inserted and unmatched
 * archive rows are deleted, all saved in one SaveChanges call.
 */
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

        protected async Task ProcessImportYardDutyUnavailablesArchive(IEnumerable<TeacherYardDutyUnavailable> importTeacherYardDutyUnavailables, Dictionary<Guid, int> yardDutySessionIdLookup, int tdArchiveId, bool isV10)
        {
            
            // When a teacher/session pair appears more than once, only its last occurrence is
            // kept, so a later import row overrides an earlier one.
            var itemList = importTeacherYardDutyUnavailables
                .GroupBy(a => new { a.TeacherID, a.YardDutySessionID })
                .Select(b => b.Last())
                .ToList();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(300);

                // Maps teacher keys to archive teacher IDs. If an import's TeacherID is missing
                // here, or its session is missing from yardDutySessionIdLookup, the dictionary
                // indexers below throw KeyNotFoundException.
                var teacherIdLookup = db.Archive_Teachers.Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.TeacherKey.HasValue)
                    .ToDictionary(p => p.TeacherKey.Value, q=>q.ID);

                // Loaded into a list so the tracked entity instances stay fixed and can be matched
                // by reference in the removal step.
                var existing = db.Archive_TeacherYardDutyUnavailables
                    .Where(p => p.YardDutySession.Archive_TDID.Equals(tdArchiveId))
                    .ToList();

                // Left join on the mapped IDs: each import pairs with every matching archive row,
                // or with null when there is none. The query is deferred, so it runs again over
                // the in-memory lists each time it is enumerated.
                var diffQuery = itemList
                    .GroupBy(r => new { r.TeacherID, r.YardDutySessionID })
                    .Select(r => r.First())
                    .GroupJoin(existing, p => new { TeacherID = teacherIdLookup[p.TeacherID], YardDutySessionID = yardDutySessionIdLookup[p.YardDutySessionID] }, q => new { q.TeacherID, q.YardDutySessionID },
                        (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { Import = a.p, Existing = q, Index = itemList.IndexOf(a.p) + 1 });

                foreach (var item in diffQuery.Where(p=> p.Existing != null))
                {
                    item.Existing.TeacherID = teacherIdLookup[item.Import.TeacherID];
                    item.Existing.YardDutySessionID = yardDutySessionIdLookup[item.Import.YardDutySessionID];
                    // With isV10 the flag is inverted, so an imported true is stored as false.
                    item.Existing.Unavailable = isV10 ? !item.Import.Unavailable : item.Import.Unavailable;
                }

                db.Archive_TeacherYardDutyUnavailables.AddRange(diffQuery.Where(p => p.Existing == null).Select(p => new Archive_TeacherYardDutyUnavailable()
                {
                    TeacherID = teacherIdLookup[p.Import.TeacherID],
                    YardDutySessionID = yardDutySessionIdLookup[p.Import.YardDutySessionID],
                    Unavailable = isV10 ? !p.Import.Unavailable : p.Import.Unavailable,
                }));

                // Deletes archive rows that no import matched, while rows that appear as Existing
                // in diffQuery are kept.
                db.Archive_TeacherYardDutyUnavailables.RemoveRange(existing
                    .GroupJoin(itemList, p => new { p.TeacherID, p.YardDutySessionID }, q => new { TeacherID = teacherIdLookup[q.TeacherID], YardDutySessionID = yardDutySessionIdLookup[q.YardDutySessionID] },
                        (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q })
                    .Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.a.p))
                    .Select(a => a.a.p));

                await db.SaveChangesAsync();
            }
        }
    }
}
