/*
 * Synchronises a calendar's room availability reasons with imported data, matching records by
 * Code. Existing rows are loaded once, then a deferred left-join query drives the updates, the
 * inserts and the removals. All changes are saved together at the end.
 */
using AutoMapper;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;


namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {

        protected async Task ProcessImportAvailabilityReasons(IEnumerable<RoomAvailabilityReason> importData, int calendarId)
        {
            // Materialised so that IndexOf can give each item its 1-based import position.
            var itemList = new List<RoomAvailabilityReason>(importData);
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            var existing = db.DO_RoomAvailabilityReasons.Where(p => p.CalendarID.Equals(calendarId)).ToList();

            // Keeps the first import item per ID and pairs it with the first existing record
            // sharing its Code, or with null. Example: import [A, B], existing [B, C] gives (A,
            // null, 1) and (B, B, 2).
            var diffQuery = itemList.GroupBy(a => a.RoomAvailabilityReasonID).Select(a => a.First())
                        .GroupJoin(
                        existing.GroupBy(r => r.Code).Select(r => r.First()),
                        p => p.Code,
                        q => q.Code,
                        (p, q2) => new { p, q = q2.DefaultIfEmpty() }).SelectMany(a => a.q, (a, q) => new  {a.p, q, Order = itemList.IndexOf(a.p) + 1 });

            // Matched records take the import's Name and position.
            foreach (var item in diffQuery.Where(p => p.q != null))
            {
                item.q!.Name = item.p.Name;
                item.q.Order = item.Order;
            }

            // Unmatched import items become new records, so A is inserted with Order 1.
            db.DO_RoomAvailabilityReasons.AddRange(diffQuery.Where(p => p.q == null).Select(p => new DO_RoomAvailabilityReason()
            {
                Code = p.p.Code,
                Name = p.p.Name,
                Order = p.Order,
                CalendarID = calendarId,
                SchoolID = DataContainer.SchoolID,
                CreatedOn = ZenvaFen.DatesAndTimes.Now,
                CreatedBy = UserContext,
                EditedOn = ZenvaFen.DatesAndTimes.Now,
                EditedBy = UserContext
            }));

            // Removes existing records that no kept import item matched, such as C or a second
            // record with the same Code.
            db.DO_RoomAvailabilityReasons.RemoveRange(existing
                .GroupJoin(itemList,
                p => p.Code,
                q => q.Code,
                (p, q2) => new { p, q = q2.DefaultIfEmpty() }).SelectMany(a => a.q, (a, q) => new { a.p, q }).Where(a => a.q == null || !diffQuery.Where(r => r.q != null).Select(r => r.q).Contains(a.p)).Select(a => a.p));

           
            // Adds, edits and removals are saved in a single call.
            await db.SaveChangesAsync();
        }

    }
}
