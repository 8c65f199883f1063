using System.Data;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// Base class for manager classes supporting Import from and Export to a file system.
    /// Methods that support both import and export are implemented.
    /// Class is generic where T denotes the central model class for this manager
    /// and U the ReaderWriter class which deals with reading and writing the central model
    /// class items from and to the file system.
    /// </summary>
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        #region Protected Methods

        /// <summary>
        /// Brings the stored unavailable periods of archive tdArchiveId in line with the import:
        /// matching entries get the imported reason, new ones are added and stored ones absent from
        /// the import are removed.
        /// </summary>
        protected async Task ProcessGroupUnavailableArchive(IEnumerable<GroupPeriodUnavailable> importGroupUnavailables, Dictionary<Guid, int> classGroupIdLookup, int tdArchiveId)
        {
            // Only one entry per class group and period is kept, and the last one in the import
            // wins, so a duplicate never becomes two rows.
            var unavailableList = importGroupUnavailables
                .GroupBy(a => new { a.ClassGroupID, a.PeriodID })
                .Select(b => b.Last())
                .ToList();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Timeout of 300 seconds.
                db.Database.SetCommandTimeout(300);

                // Periods without a key are left out, and a key repeated within the archive makes
                // ToDictionary throw.
                var periodIdLookup = db.Archive_Periods
                    .Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.PeriodKey != null)
                    .ToDictionary(p => p.PeriodKey!.Value, q => q.ID);

                // Grab existing GroupPeriodUnavailables from the database for comparison
                // If something exists in the import but not the database this will add it
                // If something exists in the database but not in the import that will be removed
                var existing = db.Archive_GroupUnavailables
                    .Where(p => p.ClassGroup.Archive_TDID.Equals(tdArchiveId))
                    .ToList();

                // Left outer join of import onto stored rows. Both lookups use the indexer, so an
                // import item whose class group or period key is not mapped throws
                // KeyNotFoundException. The query is deferred and is evaluated again at each use
                // below.
                var diffQuery = unavailableList.GroupJoin(existing,
                        p => new { ClassGroupId = classGroupIdLookup[p.ClassGroupID], PeriodId = periodIdLookup[p.PeriodID] },
                        q => new { ClassGroupId = q.ClassGroupID, PeriodId = q.PeriodID },
                        (p, q2) => new { p, q = q2 })
                    .SelectMany(a => a.q.DefaultIfEmpty(), (a, q) => new { Import = a.p, Existing = q });

                foreach (var item in diffQuery.Where(p => p.Existing != null))
                {
                    // A null imported reason is stored as an empty string.
                    item.Existing!.Reason = item.Import.Reason ?? "";
                }

                // Add the new ones
                db.Archive_GroupUnavailables.AddRange(
                    diffQuery.Where(p => p.Existing == null)
                        .Select(p => new Archive_GroupUnavailable { ClassGroupID = classGroupIdLookup[p.Import.ClassGroupID], PeriodID = periodIdLookup[p.Import.PeriodID], Reason = p.Import.Reason ?? "" })
                );

                // Remove the missing ones
                db.Archive_GroupUnavailables.RemoveRange(
                    existing.GroupJoin(unavailableList,
                            p => new { p.ClassGroupID, p.PeriodID },
                            q => new { ClassGroupID = classGroupIdLookup[q.ClassGroupID], PeriodID = periodIdLookup[q.PeriodID] },
                            (p, q2) => new { p, q = q2 }).SelectMany(a => a.q.DefaultIfEmpty(), (a, q) => new { a.p, q })
                        .Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.p))
                        .Select(a => a.p)
                );

                // A single save, so updates, additions and removals are written together.
                await db.SaveChangesAsync();
            }
        }

        #endregion
    }
}
