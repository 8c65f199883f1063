/*
 * Imports blocking allocations for one file by matching each incoming allocation to a period and a
 * roll class group by key, then to any stored blocking allocation with the same period and group.
 * Unmatched ones become new rows; a second method reads the file's stored unavailables.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        private void Import_CreateRollClassGroupBlockingAllocations(TT_File file, IEnumerable<BlockingAllocation> importData, IEnumerable<TT_Period> importData2, IEnumerable<TT_RollClassGroup> importData3, TDSContext db)
        {
            // Only this file's blocking allocations take part in the match, so non-blocking rows
            // for the same period and group are left alone.
            var targetData = db.TT_RollClassGroupAllocations.Where(a => a.TT_FileID == file.ID && a.Blocking == true);

            var trgcaToEdit = new List<TT_RollClassGroupAllocation>();
            var trgcaToDelete = new List<TT_RollClassGroupAllocation>();
            // The inner joins drop any allocation whose period or class group key has no match in
            // the imported lists.
            var transformed = importData.Join(importData2, a => a.PeriodID, b => b.Key, (a, b) => new { BlockingAllocation = a, Period = b }).Join(importData3, a => a.BlockingAllocation.ClassGroupID, c => c.Key, (a, c) => new
            {
                GUID = a.BlockingAllocation.AllocationID,
                Manual = a.BlockingAllocation.Manual,
                TT_RollClassGroupID = c.ID,
                TT_PeriodID = a.Period.ID
            });
            // This is a left outer join on period and group, so a pair with no stored row gets a
            // null ExistingData.
            var joined = transformed.GroupJoin(targetData, a => new { a.TT_PeriodID , a.TT_RollClassGroupID }, b => new { b.TT_PeriodID , b.TT_RollClassGroupID } ,(a,b)=>new {a , b} ).SelectMany(a => a.b.DefaultIfEmpty(), (a, b) => new { ExistingData = b, NewData = a.a });
            foreach (var data in joined)
            {
                var existingtrc = data.ExistingData ?? new TT_RollClassGroupAllocation { TT_FileID = file.ID, Key = data.NewData.GUID, CreatedOn = DatesAndTimes.Now, CreatedBy = UserContext, EditedOn = DatesAndTimes.Now, EditedBy = UserContext }; ;
                existingtrc.TT_PeriodID = data.NewData.TT_PeriodID;
                existingtrc.TT_RollClassGroupID = data.NewData.TT_RollClassGroupID;
                existingtrc.Blocking = true;
                existingtrc.Manual = data.NewData.Manual;
                // Only rows built just above lack a positive ID, so only they are queued for
                // insertion.
                if (!(existingtrc.ID > 0))
                {
                    trgcaToEdit.Add(existingtrc);
                }
                else
                {
                    trgcaToDelete.Add(existingtrc);
                }
            }
            db.TT_RollClassGroupAllocations.AddRange(trgcaToEdit);
        }
        private IEnumerable<TT_RollClassGroupUnavailable> Import_GetRollClassGroupUnavailables(TT_File file, TDSContext db)
        {
            // ToArray runs the query at once, so callers get a fixed result.
            return db.TT_RollClassGroupUnavailables.Where(a => a.TT_FileID == file.ID).ToArray();
        }
    }
}
