/*
 * Synchronizes a calendar's stored activity-room assignments with an imported list, matching rows
 * by activity day key and room code. Imported rows are filtered against the rooms of the archive
 * chosen for the calendar's start date. They are then matched to existing rows to refresh their
 * order, or added when new, and existing rows left unmatched are removed, all in one save. The
 * teacher import only builds the same day-key lookup inside its own context.
 */
using Microsoft.EntityFrameworkCore;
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
using SelteRia.Business;
using WebPush;
using Newtonsoft.Json;
using EFCore.BulkExtensions;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter

    {


        protected async Task ProcessImportActivityRoom(IEnumerable<CalendarActivityRoom> importData, int calendarId)
        {
            // Copied to a list so the several passes over the imported rows see the same instances
            // without re-enumerating the caller's sequence.
            var imData = new List<CalendarActivityRoom>(importData);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // First throws if no calendar has this Id, so the import stops before any change
                // is made.
                var startDate = db.DO_Calendars.Where(a => a.Id == calendarId).Select(a => a.StartDate).First();
                var tdArchiveId = await TDArchiveData.GetValidArchiveID(calendarId, startDate);

                // The room codes in this archive decide which imported rows are usable at all.
                var archiveRooms = db.Archive_Rooms.Where(x => x.Archive_TDID.Equals(tdArchiveId)).Select(p => p).ToList();
                // Maps each activity day key of this calendar to its row Id for new inserts;
                // ToDictionary throws if two days share a key.
                var activityLookup = db.DO_CalendarActivityDays.Where(p => p.CalendarActivity.CalendarID.Equals(calendarId)).ToDictionary(a => a.CalendarActivityDayKey, b => b.Id);

                // These rows are tracked by the context, so setting Order on them below is written
                // by the single save.
                var existing = db.DO_CalendarActivityRooms.Where(p => p.CalendarActivityDay.CalendarActivity.CalendarID.Equals(calendarId)).ToList();


                // Only imported rows whose room code exists in this archive's rooms and is not
                // blank are kept. The query is deferred, so each later use re-runs it against the
                // same lists. Order is the 1-based position of the row among imported rows whose
                // code is one of the archive's room codes; for example, the third such row gets 3, and a row
                // not in that list gets 0.
                var diffQuery = imData

                    .Join(archiveRooms, a => a.RoomCode, b => b.Code, (a, b) => new { a, b })
                    .Where(a => a.a.RoomCode != null && a.a.RoomCode.Trim().Length > 0)
                    .Select(a => a.a)

                    .GroupJoin(existing, p => new { key = (Guid?)p.CalendarActivityDayID, room = p.RoomCode }, q => new { key = q.CalendarActivityDay.CalendarActivityDayKey, room = q.RoomCode }, (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new
                    {
                        Import = a.p,
                        Existing = q,
                        Order = imData.Where(p => archiveRooms.Any(r => r.Code == p.RoomCode)).ToList().IndexOf(a.p) + 1,

                    });

                // Matched rows keep their identity and only take the imported position; for
                // example, a match that is the third archive-room row gets Order 3.
                foreach (var i in diffQuery.Where(p => p.Existing != null))
                {
                    i.Existing.Order = i.Order;
                }


                // Unmatched imported rows become inserts only when their activity day belongs to
                // this calendar; the others are dropped without error.
                db.DO_CalendarActivityRooms.AddRange(
                    diffQuery.Where(p => p.Existing == null && activityLookup.ContainsKey(p.Import.CalendarActivityDayID))
                        .Select(p => new DO_CalendarActivityRoom()
                        {
                            CalendarActivityDayID = activityLookup[p.Import.CalendarActivityDayID],
                            RoomCode = p.Import.RoomCode,
                            Order = p.Order,
                            CreatedBy = this.UserContext,
                            CreatedOn = DatesAndTimes.Now,
                            EditedBy = this.UserContext,
                            EditedOn = DatesAndTimes.Now
                        })
                );
                // An existing row is deleted when no imported row has its day key and room, or
                // when its match was filtered out of diffQuery, for example because the room is
                // not in the archive; rows whose Order was updated above are kept.
                db.DO_CalendarActivityRooms.RemoveRange(
                    existing
                        .GroupJoin(imData, p => new { key = p.CalendarActivityDay.CalendarActivityDayKey, room = p.RoomCode }, q => new { key = (Guid?)q.CalendarActivityDayID, room = q.RoomCode }, (p, q2) => new { p, q2 })
                        .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q })
                        .Where(a => a.q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a.a.p))
                        .Select(a => a.a.p)

                );

                // Updates, inserts and deletes are committed together in one SaveChangesAsync
                // call.
                await db.SaveChangesAsync();
            }
        }

        protected async Task ProcessImportActivityTeacher(IEnumerable<CalendarActivityTeacher> importData, int calendarId)
        {

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Builds the same day-key to Id lookup as the room import and throws on duplicate
                // keys in the same way.
                Dictionary<Guid?, int> activityLookup = db.DO_CalendarActivityDays.Where(p => p.CalendarActivity.CalendarID.Equals(calendarId)).ToDictionary(a => a.CalendarActivityDayKey, b => b.Id);

            }
        }
    }
}
