/*
 * Reads, creates, updates and deletes the room assignments attached to calendar activity days,
 * turning each DO_CalendarActivityRoom row into a CalendarActivityRoom model. Every method opens
 * its own TDSContext on the primary connection and disposes it before returning, so no tracked
 * rows are shared between calls. Reads filter by school and upcoming days, by one or more calendar
 * IDs (optionally narrowed to one date or a date range), by activity day IDs, or by a single ID.
 * The single-calendar overloads wrap their ID in an array and delegate to the multi-calendar
 * versions. Write methods run an access check first, pass the open context to Log, and then save
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using static SelteRia.Business.ImportExport;
using ZenvaFen;
using SelteRia.Logging;
using ZenvaFen.Security.Errors;
using System.Linq.Expressions;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Static data-access methods for calendar activity rooms. No instance state is kept, and each
    /// call works in its own context.
    /// </summary>
    public class  CalendarActivityRoomData
    {
         /// <summary>
         /// Counts room rows whose activity day falls at or after the current moment and whose
         /// activity belongs to a calendar of the given school. The comparison uses DateTime.Now
         /// including its time of day, so a day whose stored Date is earlier than the current
         /// moment drops out.
         /// </summary>
         public static async Task<int> GetCalendarActivityRoomCount(int schoolId, int requestorId)
        {

            
            // The school access check runs before any context is opened or query built.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            int result = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // The Any over DO_Calendars is a correlated existence test on the activity's
                // CalendarID. An activity whose CalendarID matches no calendar of this school is
                // not counted.
                result = await db.DO_CalendarActivityRooms.Where(p => p.CalendarActivityDay.Date >= DateTime.Now && db.DO_Calendars.Any(c => c.Id == p.CalendarActivityDay.CalendarActivity.CalendarID && c.SchoolID == schoolId)).CountAsync();

            }
            return result;
        }
        /// <summary>
        /// Applies the same school and upcoming-day filter as GetCalendarActivityRoomCount, so this
        /// list's length equals that count if nothing changes in between.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_List(int schoolId, bool notRecycled , int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var result = new List<CalendarActivityRoom>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DO_CalendarActivityRoom[] dbData;
               
                    {
                      dbData = await db.DO_CalendarActivityRooms.Where(p => p.CalendarActivityDay.Date >= DateTime.Now && db.DO_Calendars.Any(c => c.Id == p.CalendarActivityDay.CalendarActivity.CalendarID && c.SchoolID == schoolId)).ToArrayAsync();
                  }
               
                // Each stored row is wrapped in a new model, and the list is returned as an array.
                foreach (DO_CalendarActivityRoom item in dbData)
                    result.Add(new CalendarActivityRoom(item));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the rooms of one calendar. A calendarId of zero or below skips the filter and
        /// returns every room row in the table.
        /// </summary>
        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_List(int calendarId, int requestorId)
        {
            var result = new List<CalendarActivityRoom>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DO_CalendarActivityRoom[] dbData;
                if (calendarId > 0)
                    dbData = await db.DO_CalendarActivityRooms.Where(p => p.CalendarActivityDay.CalendarActivity.CalendarID == calendarId).ToArrayAsync();
                else
                    dbData = await db.DO_CalendarActivityRooms.ToArrayAsync();
                foreach (DO_CalendarActivityRoom item in dbData)
                    result.Add(new CalendarActivityRoom(item));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the rooms whose activity day ID is in activityDayIds, after checking access to
        /// those days. An empty ID set matches nothing and gives an empty result.
        /// </summary>
        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForActivityDays(IEnumerable<int> activityDayIds, int requestorId)
        {
            await DataAccessSecurity.CheckAccessCalendarActivityDays(activityDayIds, requestorId);
            var result = new List<CalendarActivityRoom>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // activityDayIds is turned into an array inside the expression so EF Core can
                // translate Contains into an IN list. Because this is an inner join, rooms whose
                // day row is missing are dropped.
                var dbData = await db.DO_CalendarActivityRooms.Join(db.DO_CalendarActivityDays, p => p.CalendarActivityDayID, q => q.Id, (p, q) => new { p, q }).Where(p => activityDayIds.ToArray().Contains(p.q.Id)).Select(p => p.p).ToArrayAsync();
                foreach (DO_CalendarActivityRoom item in dbData)
                    result.Add(new CalendarActivityRoom(item));
            }
            return result.ToArray();
        }

        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendar(int calendarId, int requestorId)
        {
             return await GetCalendarActivityRoom_ListForCalendars(new int[] { calendarId }, requestorId);
        }
        /// <summary>
        /// An empty calendarIds array means no filter, and every room row is returned. A null array
        /// throws on Length.
        /// </summary>
        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendars(int[] calendarIds , int requestorId)
        {
           var result = new List<CalendarActivityRoom>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DO_CalendarActivityRoom[] dbData;
                if (calendarIds.Length > 0)
                    dbData = await db.DO_CalendarActivityRooms.Join(db.DO_CalendarActivityDays, p => p.CalendarActivityDayID, q => q.Id, (p, q) => new { p, q }).Where(p => calendarIds.Contains(p.q.CalendarActivity.CalendarID)).Select(p => p.p).ToArrayAsync();
                else
                    dbData = await db.DO_CalendarActivityRooms.ToArrayAsync();
                foreach (DO_CalendarActivityRoom item in dbData)
                    result.Add(new CalendarActivityRoom(item));
            }
            return result.ToArray();
        }
        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetCalendarActivityRoom_ListForCalendars(new int[] { calendarId }, date , requestorId);
        }
        /// <summary>
        /// Like the calendar-list variant, but keeps only days whose Date equals date exactly, time
        /// of day included. For example, 09:00 on a day stored at midnight matches nothing. The
        /// empty-array fallback ignores date and returns all rooms.
        /// </summary>
        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendars(int[] calendarIds ,DateTime date, int requestorId)
        {
            var result = new List<CalendarActivityRoom>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DO_CalendarActivityRoom[] dbData;
                if (calendarIds.Length > 0)
                    dbData = await db.DO_CalendarActivityRooms.Join(db.DO_CalendarActivityDays, p => p.CalendarActivityDayID, q => q.Id, (p, q) => new { p, q }).Where(p => calendarIds.Contains(p.q.CalendarActivity.CalendarID) && p.q.Date == date).Select(p => p.p).ToArrayAsync();
                else
                    dbData = await db.DO_CalendarActivityRooms.ToArrayAsync();
                foreach (DO_CalendarActivityRoom item in dbData)
                    result.Add(new CalendarActivityRoom(item));
            }
            return result.ToArray();
        }

        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivityRoom_ListForCalendars(new int[] { calendarId }, startDate , endDate, requestorId);
        }
        /// <summary>
        /// The range is inclusive at both ends. With startDate at midnight of day 1 and endDate at
        /// midnight of day 7, days stored at midnight on day 1 and day 7 are both returned. An
        /// empty array again returns every room, whatever the range.
        /// </summary>
        public async static Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            var result = new List<CalendarActivityRoom>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DO_CalendarActivityRoom[] dbData;
                if (calendarIds.Length > 0)
                    dbData = await db.DO_CalendarActivityRooms.Join(db.DO_CalendarActivityDays, p => p.CalendarActivityDayID, q => q.Id, (p, q) => new { p, q }).Where(p => calendarIds.Contains(p.q.CalendarActivity.CalendarID) && p.q.Date >= startDate && p.q.Date <= endDate).Select(p => p.p).ToArrayAsync();
                else
                    dbData = await db.DO_CalendarActivityRooms.ToArrayAsync();
                foreach (DO_CalendarActivityRoom item in dbData)
                    result.Add(new CalendarActivityRoom(item));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Checks access to the single ID, then returns null when no row has that ID.
        /// </summary>
        public async static Task<CalendarActivityRoom> GetCalendarActivityRoom(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityRoomAccess(itemId, requestorId);
            CalendarActivityRoom result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var data = await db.DO_CalendarActivityRooms.Where(p => p.Id.Equals(itemId)).FirstOrDefaultAsync();
                if (data != null)
                    result = new CalendarActivityRoom(data);
            }
            return result;
        }
        /// <summary>
        /// Builds an unsaved model in memory only, with no Id set and with both audit pairs stamped
        /// for requestorId. The caller must fill in CalendarActivityDayID and RoomCode before
        /// passing it to AddCalendarActivityRoom.
        /// </summary>
        public static CalendarActivityRoom GetNewCalendarActivityRoom(string name, int requestorId)
        {
            return new CalendarActivityRoom(new DO_CalendarActivityRoom()
            {
                 CalendarActivityDayID = 0, RoomCode = null, Order = 0, CreatedOn = DatesAndTimes.Now, CreatedBy = requestorId,
                 EditedOn = DatesAndTimes.Now, EditedBy = requestorId, RecycledOn = null, RecycledBy = null
            });
        }

        /// <summary>
        /// Adds one room with no file type or file ID and returns the model built for it.
        /// </summary>
        public static async Task<CalendarActivityRoom> AddCalendarActivityRoom(CalendarActivityRoom item, int schoolId , int requestorId)
        {
            return (await AddCalendarActivityRooms(new CalendarActivityRoom[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Checks, stages and logs every item, then saves once. An empty items sequence returns an
        /// empty list without an access check or a database connection.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityRoom>> AddCalendarActivityRooms(IEnumerable<CalendarActivityRoom> items, int schoolId , FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<CalendarActivityRoom>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                int? dofId = null;
                int calendarId = 0;

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    foreach (CalendarActivityRoom item in items)
                    {
                        // An item with a positive ID aborts the whole batch. Nothing has been
                        // saved at that point, so items staged earlier are discarded with the
                        // context.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing calendar activity Rooms cannot be added, it must be updated");
                        }
                        // Audit fields are stamped only when the item has no data. Items that
                        // already carry data keep their own created and edited values.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // The row taken from the model is what gets added. The model put into
                        // result is built from that staged row, and RefreshIDs is called on it
                        // after the save.
                        DO_CalendarActivityRoom data = item.CalendarActivityRoomData;

                        db.DO_CalendarActivityRooms.Add(data);
                        result.Add(new CalendarActivityRoom(data));

                        // calendarId is resolved only until a lookup succeeds, and later items
                        // reuse it. The log therefore records the first resolved calendar's DOF ID
                        // for the whole batch. When an item's day is not found,
                        // FirstOrDefaultAsync yields 0 and the next item tries again.
                        int cId = calendarId;                        
                        calendarId = cId > 0 ? cId : await db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefaultAsync();


                        // dofId is fetched once, from the first item. First throws if calendarId
                        // still matches no calendar, which aborts the batch before anything is
                        // saved.
                        dofId = dofId.HasValue ? dofId : db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).First();
                    }

                    // Logging runs before SaveChangesAsync, on the same context, while the new
                    // rows have not yet been given database IDs.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarActivityRoom, FileType.DOF, dofId,"ID" , null, "{RoomName}", "RoomCode", "RoomCode", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    // IDs are refreshed only after the save, once the database has generated the
                    // keys.
                    foreach (CalendarActivityRoom item in result)
                        item.RefreshIDs();
                }
            }
            return result;
        }

        /// <summary>
        /// Each item must already exist. The loop loads its stored row, passes it and the incoming
        /// model to the change set for RoomCode and RoomName, and stamps the edit fields on the
        /// tracked row. All edits are logged and then saved in one call.
        /// </summary>
        public static async Task<ICollection<CalendarActivityRoom>> UpdateCalendarActivityRooms(IEnumerable<CalendarActivityRoom> items, int requestorId)
        {
            var result = new List<CalendarActivityRoom>();
            if (items.Any())
            {
                // Access to every item ID is checked in one call before the context is opened.
                await DataAccessSecurity.CheckCalendarActivityRoomAccess(items.Select(p=>p.ID).ToArray(), requestorId);
                int calendarId = 0;

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    var logs = new TypedLogChangeSetCollection<CalendarActivityRoom>();
                    foreach (CalendarActivityRoom item in items)
                    {

                        // As in the add path, the calendar ID is resolved once and reused. The
                        // calendar row itself is re-read on every pass through the loop.
                        int cId = calendarId;
                        calendarId = cId > 0 ? cId : db.DO_CalendarActivityDays.Where(a => a.Id.Equals(item.CalendarActivityDayID)).Select(a => a.CalendarActivity.CalendarID).FirstOrDefault();

                        // When no calendar matches, calendar is null, and dofId and schoolId go
                        // into the change set as null instead of throwing.
                        DO_Calendar calendar = db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefault();
                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        // This check comes after the calendar lookups, so for a zero ID those
                        // queries still run before the exception.
                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new calendar activity Room cannot be updated, it must be inserted");
                        }
                        TypedLogChangeSet<CalendarActivityRoom> changeSet = new TypedLogChangeSet<CalendarActivityRoom>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);

                        logs.Add(changeSet);
                        // Take(1).Single() throws when no row has the ID, which aborts the batch
                        // before any save.
                        DO_CalendarActivityRoom dItem = db.DO_CalendarActivityRooms.Where(p => p.Id.Equals(item.ID)).Take(1).Single();

                        changeSet.LoggedChange(dItem, item, "RoomCode");
                        changeSet.LoggedChange(dItem, item, "RoomName");

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        result.Add(new CalendarActivityRoom(dItem));
                    }

                    // The change sets are logged on the same context before the single save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityRoom, null,null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the rows with the given IDs. The whole read, log, remove and save sequence is
        /// retried up to five times when a DbUpdateConcurrencyException is raised. After the fifth
        /// failure the method returns without throwing.
        /// </summary>
        public static async Task DeleteCalendarActivityRooms_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityRoomAccess(itemIds, requestorId);
            int? dofId = null;
            var logData = new List<CalendarActivityRoom>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                for (int repeat = 5; repeat > 0; repeat--)
                {
                    try
                    {
                        // IDs that no longer exist are not returned, so they are skipped without
                        // error.
                        DO_CalendarActivityRoom[] items = await db.DO_CalendarActivityRooms.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                        foreach (DO_CalendarActivityRoom item in items)
                        {

                            logData.Add(new CalendarActivityRoom(item));
                            // The join finds the activity that owns the room's day. Its calendar
                            // is only used while dofId is still null, which is for the first room.
                            var activity = await db.DO_CalendarActivities.Join(db.DO_CalendarActivityDays, a => a.Id, b => b.CalendarActivityID, (a, b) => new { Activity = a, ActivityDay = b }).Where(a => a.ActivityDay.Id == item.CalendarActivityDayID).FirstOrDefaultAsync();
                            // First throws when no calendar matches the activity's calendar ID.
                            dofId = dofId.HasValue ? dofId : db.DO_Calendars.First(a => a.Id == activity.Activity.CalendarID).DOFID;
                        }
                        db.DO_CalendarActivityRooms.RemoveRange(items);
                        // The deletions are logged on the same context before the save.
                        await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityRoom, FileType.DOF, dofId, "ID", "{RoomCode}", "RoomCode", "RoomCode", logData.ToArray(), requestorId, db);
                        await db.SaveChangesAsync();
                        // Returning here ends the retry loop after a successful save.
                        return;
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                    }
                }
            }
        }
      
    }
} 
