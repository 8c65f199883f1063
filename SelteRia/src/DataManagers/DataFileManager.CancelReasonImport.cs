/*
 * Syncs one calendar's stored cancellation reasons with an imported list, matching them by Code.
 * Each stored row that an import matches takes the import's name and position. Each import with no
 * stored row becomes a new row, and stored rows with no match are deleted. All of these changes
 * are saved in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U: DataFileReaderWriter
    {
        protected async Task ProcessImportCancelReasons(IEnumerable<CancelReason> importData, int calendarId) 
        {
            List<CancelReason> itemList = new List<CancelReason>(importData);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {                
                // Loaded into a list so these tracked entities can be edited in place and compared
                // by reference when picking rows to remove.
                List<DO_CancellationReason> existing = db.DO_CancellationReasons.Where(p => p.CalendarID.Equals(calendarId)).ToList();

                // This query is deferred and runs again in each of the three steps below. Imports
                // are deduplicated by CancellationReasonID, keeping the first. Order is the
                // 1-based index in the full list, so if the second item is a dropped duplicate,
                // the third item still gets Order 3.
                var diffQuery = itemList.GroupBy(a => a.CancellationReasonID).Select(a => a.First()).GroupJoin(
                    existing.GroupBy(r => r.Code).Select(r => r.First()),
                    p => p.Code,
                    q => q.Code,
                    (p, q2) => new
                    {
                        Import = p,
                        Existing = q2
                    }).SelectMany(a => a.Existing.DefaultIfEmpty(), (a, q) => new
                    {
                        a.Import,
                        Existing = q,
                        Order = itemList.IndexOf(a.Import) + 1
                    });

                // Update existing
                foreach (var item in diffQuery.Where(p => p.Existing != null))
                {
                    // These rows came from the context, so the edits are change-tracked without an
                    // explicit update call.
                    item.Existing.Name = item.Import.Name;
                    item.Existing.Order = item.Order;
                }

                // Insert new
                db.DO_CancellationReasons.AddRange(diffQuery.Where(p => p.Existing == null).Select(p => new DO_CancellationReason()
                {
                    Code = p.Import.Code,
                    Name = p.Import.Name,
                    Order = p.Order,
                    CalendarID = calendarId,
                    SchoolID = DataContainer.SchoolID,
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = UserContext,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = UserContext
                }));


                // Remove
                db.DO_CancellationReasons.RemoveRange(existing.GroupJoin(
                    itemList,
                    p => p.Code,
                    q => q.Code,
                    (p, q2) => new
                    {
                        Existing = p,
                        Import = q2
                    }).SelectMany(a => a.Import.DefaultIfEmpty(), (a, q) => new
                    {
                        a.Existing,
                        Import = q
                    }).Where(a => a.Import == null || (!(from r in diffQuery where r.Existing != null select r.Existing).Contains(a.Existing))).Select(a => a.Existing));

                // Stored rows are deleted if no import has their code, or if they were not the one
                // row matched above, such as a later row sharing a code.
                await db.SaveChangesAsync();
            }
        }

    }
}
