/*
 * Imports timetable rows for one file into the database context, reading only rows whose TT_FileID
 * equals the file's ID. The unavailable import resolves group and period keys to stored IDs, so
 * the roll class groups and periods it receives must already carry IDs. Each import looks for an
 * existing row first, overwrites its fields and queues only new rows with AddRange. Existing rows
 * are changed on the loaded objects themselves.
 */
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using IOMapping = SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers;

public partial class TDFFileManager
{
    /// <summary>
    /// Builds one record per class group and period. Through a multi roll class group, the record
    /// is copied to every group sharing that MRCGID. The self-join on importData2 pairs each class
    /// group with all groups in the same MRCG, itself included. For example, if groups 5 and 7
    /// share MRCG 2, an unavailable row for group 5 in period P yields records for both 5 and 7.
    /// Rows whose PeriodID or ClassGroupID has no matching Key in importData3 or importData4 are
    /// dropped by the inner joins.
    /// </summary>
    private void Import_CreateRollClassGroupUnavailables(TT_File file, IEnumerable<IOMapping.GroupPeriodUnavailable> importData, IEnumerable<IOMapping.MRCGClassGroup> importData2, IEnumerable<TT_Period> importData3, IEnumerable<TT_RollClassGroup> importData4, TDSContext db)
    {
        // Loaded once, so later lookups search this snapshot plus the two queued lists.
        TT_RollClassGroupUnavailable[] databaseData = db.TT_RollClassGroupUnavailables.Where(a => a.TT_FileID == file.ID).ToArray();
        List<TT_RollClassGroupUnavailable> toCreate = [];
        List<TT_RollClassGroupUnavailable> toUpdate = [];

        var groups = from a in importData
                     join linked in from m in importData2
                                    join n in importData2 on m.MRCGID equals n.MRCGID
                                    join storageGroup in importData4 on n.ClassGroupID equals storageGroup.Key
                                    group storageGroup by m.ClassGroupID into d
                                    select new
                                    {
                                        // Distinct removes a storage group reached more than once,
                                        // such as through duplicate mapping rows.
                                        ClassGroupID = d.Key,
                                        Groups = d.Distinct().ToArray()
                                    } on a.ClassGroupID equals linked.ClassGroupID into linkedGroups
                     from subLinked in linkedGroups.DefaultIfEmpty()
                     join period in importData3 on a.PeriodID equals period.Key
                     join rcg in importData4 on a.ClassGroupID equals rcg.Key
                     select new
                     {
                         TT_RollClassGroupID = rcg.ID,
                         TT_PeriodID = period.ID,
                         rcg.Block,
                         a.Reason,
                         Linked = subLinked?.Groups
                     };
        // Linked holds null when the class group belongs to no multi roll class group. In that
        // case only the group's own record is written.
        foreach (var item in groups)
        {
            TT_RollClassGroupUnavailable existing = null;
            if (item.Linked != null && item.Linked.Any())
            {
                foreach (var subItem in item.Linked)
                {
                    // A record is matched on group and period. Records already queued in toUpdate
                    // or toCreate are searched again, so a later row for the same group and period
                    // overwrites the earlier reason.
                    existing = databaseData.Union(toUpdate).Union(toCreate).Where(a => a.TT_RollClassGroupID == subItem.ID && a.TT_PeriodID == item.TT_PeriodID).FirstOrDefault();
                    if (existing == null)
                    {
                        existing = new TT_RollClassGroupUnavailable
                        {
                            TT_FileID = file.ID,
                        };
                    }
                    existing.TT_PeriodID = item.TT_PeriodID;
                    existing.TT_RollClassGroupID = subItem.ID;
                    existing.Reason = item.Reason;

                    // An ID of zero or less marks a row not yet stored, so it is queued for
                    // insertion.
                    if (existing.ID <= 0)
                    {
                        toCreate.Add(existing);
                    }
                    else
                    {
                        // toUpdate is never passed to the context. It only makes modified rows
                        // visible to later lookups.
                        toUpdate.Add(existing);
                    }
                }

            }
            else
            {
                existing = databaseData.Union(toUpdate).Union(toCreate).Where(a => a.TT_RollClassGroupID == item.TT_RollClassGroupID && a.TT_PeriodID == item.TT_PeriodID).FirstOrDefault();
                if (existing == null)
                {
                    existing = new TT_RollClassGroupUnavailable
                    {
                        TT_FileID = file.ID,
                    };
                }
                existing.TT_PeriodID = item.TT_PeriodID;
                existing.TT_RollClassGroupID = item.TT_RollClassGroupID;
                existing.Reason = item.Reason;

                if (existing.ID <= 0)
                {
                    toCreate.Add(existing);
                }
                else
                {
                    toUpdate.Add(existing);
                }
            }
        }



        // Only new rows are added here. Updated rows were already changed on the objects loaded
        // from db.
        db.TT_RollClassGroupUnavailables.AddRange(toCreate);
    }

    /// <summary>
    /// Materialises the file's stored multi roll class groups so callers can enumerate them
    /// repeatedly.
    /// </summary>
    private IEnumerable<TT_MultiRollClassGroup> Import_GetMultiRollClassGroups(TT_File file, TDSContext db)
    {
        return db.TT_MultiRollClassGroups.Where(a => a.TT_FileID == file.ID).ToArray();
    }

    /// <summary>
    /// Matches each import row to a stored group whose Key equals its MRCGID. The left join yields
    /// null for unmatched rows, which become new groups.
    /// </summary>
    private void Import_CreateMultiRollClassGroups(TT_File file, IEnumerable<IOMapping.MultiRollClassGroup> importData, TDSContext db)
    {
        // The query is not materialised, so the join below enumerates it when the loop starts.
        var databaseData = db.TT_MultiRollClassGroups.Where(a => a.TT_FileID == file.ID);
        List<TT_MultiRollClassGroup> toCreate = [];
        List<TT_MultiRollClassGroup> toUpdate = [];

        var combined = from a in importData
                       join b in databaseData on a.MRCGID equals b.Key into ab
                       from subB in ab.DefaultIfEmpty()
                       select new
                       {
                           NewData = a,
                           ExistingData = subB
                       };

        foreach (var item in combined)
        {
            var existing = item.ExistingData;
            if (existing == null)
            {
                // Created and edited stamps are set only on new groups. Updated groups keep their
                // earlier stamps.
                existing = new TT_MultiRollClassGroup
                {
                    TT_FileID = file.ID,
                    Key = item.NewData.MRCGID,

                    CreatedOn = ZenvaFen.DatesAndTimes.Now,
                    CreatedBy = UserContext,

                    EditedOn = ZenvaFen.DatesAndTimes.Now,
                    EditedBy = UserContext,
                };
            }
            existing.Code = item.NewData.Code;
            // A null DefaultCode or Name becomes an empty string, while Code is copied as given.
            existing.DefaultCode = item.NewData.DefaultCode ?? "";
            existing.Name = item.NewData.Name ?? "";

            if (existing.ID <= 0)
            {
                toCreate.Add(existing);
            }
            else
            {
                toUpdate.Add(existing);
            }
        }

        db.TT_MultiRollClassGroups.AddRange(toCreate);
    }

    /// <summary>
    /// Returns the file's stored links between roll class groups and multi roll class groups as an
    /// array.
    /// </summary>
    private IEnumerable<TT_RollClassGroupMultiRollClassGroup> Import_GetMultiRollClassGroupClassGroups(TT_File file, TDSContext db)
    {
        return db.TT_RollClassGroupMultiRollClassGroups.Where(a => a.TT_FileID == file.ID).ToArray();
    }
}
