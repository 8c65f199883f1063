/*
 * Synchronises archived yard-duty-area unavailability rows with an import batch for one archive.
 * Imported Guid teacher and area keys are translated to archive integer IDs through lookups, and
 * the result is compared with the rows already stored for the archive's teachers. Missing pairs
 * are added, stored pairs absent from the import are removed, and both changes are saved together.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {

        protected async Task ProcessImportYardDutyAreaUnavailablesArchive(
               IEnumerable<YardDutyAreaUnavailable> importYardDutyAreaUnavailables,
               Dictionary<Guid, int> yardDutyAreaIdLookup,
               int tdArchiveId)
        {
            // Collapses duplicate teacher/area pairs, keeping the last occurrence in input order.
            var itemList = importYardDutyAreaUnavailables
                .GroupBy(a => new { a.TeacherID, a.YardDutyAreaID })
                .Select(b => b.Last()).ToList();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(300);

                // Maps each keyed archive teacher of this archive from Guid key to row ID;
                // ToDictionary throws if two teachers share a key.
                var teacherIdLookup = db.Archive_Teachers
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.TeacherKey.HasValue)
                    .ToDictionary(p => p.TeacherKey!.Value, q => q.ID)!;

                var teacherIds = teacherIdLookup.Values.ToArray();

                // Loads every stored row for these teachers, whatever the area, so pairs the
                // import omits can be removed.
                var existing = db.Archive_YardDutyAreaUnavailables
                    .Where(p => teacherIds.Contains(p.TeacherID))
                    .ToList();

                // Left join: an import pair with no stored match gets a null Existing; the
                // indexers throw if a Guid has no lookup entry.
                var diffQuery =
                    from p in itemList
                    join q in existing on
                    new { TeacherID = teacherIdLookup[p.TeacherID], YardDutyAreaID = yardDutyAreaIdLookup[p.YardDutyAreaID] } equals
                    new { q.TeacherID, q.YardDutyAreaID }
                    into q2
                    from q in q2.DefaultIfEmpty()
                    select new { Import = p, Existing = q, Index = itemList.IndexOf(p) + 1 };

                // Grouping by translated IDs keeps one new row per pair even if two Guids map to
                // the same IDs.
                db.Archive_YardDutyAreaUnavailables.AddRange(
                    from a in diffQuery.Where(p => p.Existing == null)
                    group a by new { TeacherID = teacherIdLookup[a.Import.TeacherID], YardDutyAreaID = yardDutyAreaIdLookup[a.Import.YardDutyAreaID] } into a
                    select new Archive_YardDutyAreaUnavailable { TeacherID = a.Key.TeacherID, YardDutyAreaID = a.Key.YardDutyAreaID });

                // Example: stored (A,1),(A,2), import (A,2),(A,3) adds (A,3), removes (A,1), keeps
                // (A,2).
                db.Archive_YardDutyAreaUnavailables.RemoveRange(
                    from a in (
                        from p in existing
                        join q in itemList on
                            new { p.TeacherID, p.YardDutyAreaID }
                            equals new
                            { TeacherID = teacherIdLookup[q.TeacherID], YardDutyAreaID = yardDutyAreaIdLookup[q.YardDutyAreaID] }
                            into q2
                        from q in q2.DefaultIfEmpty()
                        select new { p, q })
                    where a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.p)
                    select a.p);

                await db.SaveChangesAsync();
            }
        }
    }
}
