using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using EFCore.BulkExtensions;
using ZenvaFen;


namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {
        /// <summary>
        /// Syncs a calendar's teacher/room links with the import: matching rows are updated, new
        /// rows are inserted and existing rows that no usable import row matches are deleted.
        /// </summary>
        protected async Task ProcessImportActivityTeacherRoomLink(IEnumerable<CalendarActivityTeacherRoomLink> importData, int calendarId)
        {
            List<CalendarActivityTeacherRoomLink> importList = new List<CalendarActivityTeacherRoomLink>(importData);
            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {

                // Maps each day's import key to its database Id for this calendar; ToDictionary
                // throws if two days share a key.
                var activityLookup = db.DO_CalendarActivityDays.Where(p => p.CalendarActivity.CalendarID.Equals(calendarId)).ToDictionary(a => a.CalendarActivityDayKey, b => b.Id);

                var existing = db.DO_CalendarActivityTeacherRoomLinks.Where(p => p.CalendarActivityDay.CalendarActivity.CalendarID.Equals(calendarId)).ToList();

                // Left-joins import rows that have non-blank teacher and room codes to existing
                // links by key. Order is the 1-based position among those rows only: for imports A
                // (blank room), B, C, B gets 1 and C gets 2. The query is re-run each time it is
                // enumerated below.
                var diffQuery = from p in importList.Where(a => a.TeacherCode != null && a.TeacherCode.Trim().Length > 0 && a.RoomCode != null && a.RoomCode.Trim().Length > 0) join q in existing on p.CalendarActivityTeacherRoomLinkID equals q.CATeacherRoomLinkKey into q2 from q in q2.DefaultIfEmpty() select new { Import = p, Existing = q, Order = importList.Where(p => p.TeacherCode != null && p.TeacherCode.Trim().Length > 0 && p.RoomCode != null && p.RoomCode.Trim().Length > 0).ToList().IndexOf(p) + 1 };
                // The existing entities are tracked by the context, so setting their fields is
                // enough for SaveChangesAsync to write them.
                foreach (var item in diffQuery.Where(p => p.Existing != null))
                {
                    item.Existing.TeacherCode = item.Import.TeacherCode;
                    item.Existing.RoomCode = item.Import.RoomCode;
                    item.Existing.Order = item.Order;
                }
                // New links whose day key has no match in activityLookup are skipped without
                // error.
                db.DO_CalendarActivityTeacherRoomLinks.AddRange(diffQuery.Where(p => p.Existing == null && activityLookup.ContainsKey(p.Import.CalendarActivityDayID)).Select(p => new DO_CalendarActivityTeacherRoomLink() { CalendarActivityDayID = activityLookup[p.Import.CalendarActivityDayID], TeacherCode = p.Import.TeacherCode, RoomCode = p.Import.RoomCode, Order = p.Order, CreatedBy = UserContext, CreatedOn = DatesAndTimes.Now, EditedBy = UserContext, EditedOn = DatesAndTimes.Now, CATeacherRoomLinkKey = p.Import.CalendarActivityTeacherRoomLinkID}));
                // Deletes existing links with no import row of the same key, and also those whose
                // import rows all had a blank teacher or room code.
                db.DO_CalendarActivityTeacherRoomLinks.RemoveRange(from p in existing join q in importList on p.CATeacherRoomLinkKey equals q.CalendarActivityTeacherRoomLinkID into q2 from q in q2.DefaultIfEmpty() where q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(p) select p);

                // Updates, inserts and deletes are all written by this one save.
                await db.SaveChangesAsync();
            }
        }
    }
}
