/*
 * Synchronizes one archive's stored teacher-unavailability rows with an imported set. Imported
 * teacher and period keys become archive row IDs through the caller's teacher map and a period map
 * built here. Matching stored rows are updated in place, unmatched imports are inserted, and
 * stored rows with no import are deleted, all written by one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// Base class for DataFile elements that underlie Manager objects
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="U"></typeparam>
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {


        #region Protected Methods

        /// <summary>
        /// Example: imports (T1,P1,"A"), (T1,P1,"B") and (T2,P1), checked against stored rows
        /// (T1,P1) and (T3,P2), update (T1,P1) to "B", add (T2,P1) and delete (T3,P2).
        /// </summary>
        protected async Task ProcessImportTeacherUnavailablesArchive(IEnumerable<TeacherUnavailable> importTeacherUnavailables, Dictionary<Guid, int> teacherIdLookup, int tdArchiveId)
        {
            // Keeps only the last import for each teacher and period pair in input order, so later
            // duplicates win and each pair reaches the join at most once.
            var unavailableList = importTeacherUnavailables.GroupBy(a => new { a.TeacherID, a.PeriodID }).Select(b => b.Last()).ToList();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Periods without a PeriodKey are left out. An imported PeriodID missing here, or
                // a TeacherID missing from teacherIdLookup, throws KeyNotFoundException, and
                // nothing is saved.
                var periodIdLookup = db.Archive_Periods
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.PeriodKey != null).ToDictionary(p => p.PeriodKey.Value, q => q.ID);

                // Filtering on the teacher's archive ID means the delete step only removes rows
                // from this archive.
                var existing =
                   db.Archive_TeacherUnavailables.Where(p => p.Teacher.Archive_TDID.Equals(tdArchiveId)).ToList();

                // Left join, so Existing is null where no stored row matches. ToArray fixes these
                // matches once for the update, insert and delete steps.
                var diffQuery = (from p in unavailableList
                                 join q in existing on
                                    new { TeacherID = teacherIdLookup[p.TeacherID], PeriodID = periodIdLookup[p.PeriodID] }
                                    equals new { q.TeacherID, q.PeriodID }
                                     into jq
                                 from q2 in jq.DefaultIfEmpty()
                                 select new { Import = p, Existing = q2 }).ToArray();

                // For the items that exist in both, update the values
                foreach (var p in diffQuery.Where(p => p.Existing != null))
                {
                    // These entities are tracked by this context, so setting their properties is
                    // enough for SaveChangesAsync to write the update.
                    p.Existing.Reason = p.Import.Reason;
                    p.Existing.Unavailable = p.Import.Unavailable;
                }

                // Add any data that exists in the import but not the db
                db.Archive_TeacherUnavailables.AddRange(
                    diffQuery.Where(p => p.Existing == null)
                        .Select(
                            p =>
                                new Archive_TeacherUnavailable
                                {
                                    TeacherID = teacherIdLookup[p.Import.TeacherID],
                                    PeriodID = periodIdLookup[p.Import.PeriodID],
                                    Reason = p.Import.Reason,
                                    Unavailable = p.Import.Unavailable
                                }));

                // Delete any data that exists in the db but not the import
                db.Archive_TeacherUnavailables.RemoveRange(
                    (from p in existing
                     join q in unavailableList on
                        new { p.TeacherID, p.PeriodID }
                        equals new { TeacherID = teacherIdLookup[q.TeacherID], PeriodID = periodIdLookup[q.PeriodID] }
                         into jq
                     from q2 in jq.DefaultIfEmpty()
                     select new { p, q = q2 }).Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.p)).Select(a => a.p));

                // Updates, inserts and deletes all reach the database only here.
                await db.SaveChangesAsync();
            }
        }



        #endregion

    }
}
