/*
 * Merges imported allocations into one file's roll class group allocation rows. The create method
 * loads the file's non-blocking rows and matches each imported allocation to a row by key. It then
 * sets the row's period, group and manual flag, and queues rows without a database ID for adding.
 * An allocation whose class group shares an MRCG with other class groups is spread over every
 * linked roll class group. Blocking rows are read only by the separate getter, so an import never
 * changes them.
 */
#nullable disable
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        /// <summary>
        /// Only rows queued in dataToAdd are handed to the context. Rows from existingData are
        /// changed on the loaded objects themselves, and existing rows whose key is not imported
        /// are left as loaded.
        /// </summary>
        private void Import_CreateRollClassGroupAllocations(TT_File file, IEnumerable<Allocation> importData, IEnumerable<MRCGClassGroup> importData2, IEnumerable<TT_Period> importData3, IEnumerable<TT_RollClassGroup> importData4, TDSContext db)
        {
            // Filtering out blocking rows here means they can never be matched and overwritten
            // below; Import_GetRollClassGroupBlockingAllocations reads them instead.
            var existingData = db.TT_RollClassGroupAllocations
                .Where(a => a.TT_FileID == file.ID && a.Blocking == false)
                .ToArray();

            // Together these two lists act as the search pool, so a later allocation with the same
            // key reuses the row an earlier one produced.
            var dataToAdd = new List<TT_RollClassGroupAllocation>();
            var dataToUpdate = new List<TT_RollClassGroupAllocation>();

            // The subquery gives each class group the distinct roll class groups whose keys are
            // class groups sharing an MRCGID with it, itself included. For example, class groups A
            // and B both under MRCGID 7 give A the groups keyed A and B. The left join leaves
            // Linked null when a class group has no MRCG entry. The two inner joins drop any
            // allocation whose period or class group has no match in importData3 or importData4.
            foreach (var item in from a in importData
                                 join b in
                                     from a in importData2
                                     join b in importData2 on a.MRCGID equals b.MRCGID
                                     join c in importData4 on b.ClassGroupID equals c.Key
                                     group c by a.ClassGroupID into d
                                     select new { ClassGroupID = d.Key, Groups = d.Distinct().ToArray() } on a.ClassGroupID equals b.ClassGroupID into b2
                                 from b in b2.DefaultIfEmpty()
                                 join c in importData3 on a.PeriodID equals c.Key
                                 join d in importData4 on a.ClassGroupID equals d.Key
                                 select new { Key = a.AllocationID, Manual = a.Manual, TT_RollClassGroupID = d.ID, TT_PeriodID = c.ID, Linked = b?.Groups } into x
                                 select x
            )
            {
                TT_RollClassGroupAllocation dat = null;

                // A linked allocation produces one row per linked group, and each row is keyed by
                // that group's Key rather than by the AllocationID.
                if (item.Linked != null && item.Linked.Any())
                {
                    foreach (var subItem in item.Linked)
                    {
                        // Searching dataToUpdate as well as existingData lets a later allocation
                        // for the same Key reuse a row touched earlier in this import. Rows added
                        // in this import are searched only within this period, so the allocations
                        // of the linked groups for one period add one row per group, and each
                        // period keeps its own row.
                        dat = (from r in existingData.Union(dataToUpdate).Union(dataToAdd.Where(a => a.TT_PeriodID == item.TT_PeriodID))
                               where
                                   r.Key == subItem.Key
                               select r).FirstOrDefault();

                        if (dat == null)
                        {
                            dat =
                                new TT_RollClassGroupAllocation
                                {
                                    TT_FileID = file.ID,
                                    Key = subItem.Key,

                                    CreatedOn = DatesAndTimes.Now,
                                    CreatedBy = UserContext,
                                    EditedOn = DatesAndTimes.Now,
                                    EditedBy = UserContext
                                };
                        }

                        // These fields are overwritten on new and matched rows alike, so a matched
                        // row is moved to this period and group, and Blocking is reset to false.
                        dat.TT_PeriodID = item.TT_PeriodID;
                        dat.TT_RollClassGroupID = subItem.ID;
                        dat.Blocking = false;
                        dat.Manual = item.Manual;

                        // An ID of zero or less marks a row not yet saved. Contains stops the same
                        // new object from being queued twice when a later allocation reuses it.
                        if (dat.ID <= 0)
                        {
                            if (!dataToAdd.Contains(dat)) dataToAdd.Add(dat);
                        }
                        else
                        {
                            dataToUpdate.Add(dat);
                        }
                    }    
                }
                else
                {
                    // An unlinked allocation is keyed by AllocationID, and all rows added so far
                    // are searched whatever their period. A repeated AllocationID therefore
                    // updates one row, and the last occurrence's period and group win.
                    dat = (from r in existingData.Union(dataToUpdate).Union(dataToAdd)
                           where
                               r.Key == item.Key
                           select r).FirstOrDefault();

                    if (dat == null)
                    {
                        dat =
                            new TT_RollClassGroupAllocation
                            {
                                TT_FileID = file.ID,
                                Key = item.Key,
                                
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = UserContext,
                                EditedOn = DatesAndTimes.Now,
                                EditedBy = UserContext
                            };
                    }

                    dat.TT_PeriodID = item.TT_PeriodID;
                    dat.TT_RollClassGroupID = item.TT_RollClassGroupID;
                    dat.Blocking = false;
                    dat.Manual = item.Manual;

                    // This uses the same ID test as the linked branch.
                    if (dat.ID <= 0)
                    {
                        if (!dataToAdd.Contains(dat)) dataToAdd.Add(dat);
                    }
                    else
                    {
                        dataToUpdate.Add(dat);
                    }
                }
            }


            // Rows in dataToUpdate are not passed to the context here.
            db.TT_RollClassGroupAllocations.AddRange(dataToAdd);
        }

        /// <summary>
        /// Returns the file's blocking rows, materialized with ToArray so that enumerating the
        /// result again does not re-run the query.
        /// </summary>
        private IEnumerable<TT_RollClassGroupAllocation> Import_GetRollClassGroupBlockingAllocations(TT_File file, TDSContext db)
        {
            return db.TT_RollClassGroupAllocations
                .Where(a => a.TT_FileID == file.ID && a.Blocking == true)
                .ToArray();
        }
    }
}
