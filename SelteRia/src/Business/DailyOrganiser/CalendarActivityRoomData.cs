using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using ZenvaFen;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Collections;
using ZenvaFen.Security.Errors;
using SelteRia.Logging;
using SelteRia.Business;
using static SelteRia.Business.ImportExport;
using System.Linq.Expressions;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Server side methods for dealing with calendar activity Rooms
    /// </summary>
    public partial class CalendarActivityRoomData
    {
        /// <summary>
        /// Gets a list of calendar activity Rooms for a school
        /// </summary>
        /// <param name="schoolId">School ID</param>
        /// <param name="notRecycled">When set, exclude items that have been marked as recycled</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>List of calendar activity Rooms</returns>
        public static async Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_List(int schoolId, bool notRecycled, int requestorId)
        {

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                List<CalendarActivityRoom> result = new List<CalendarActivityRoom>();

                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                DO_CalendarActivityRoom[] data = await EntityFrameworkQueryableExtensions.ToArrayAsync(System.Linq.Queryable.Where(db.DO_CalendarActivityRooms, p => p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId) && (notRecycled ? !p.RecycledBy.HasValue || p.RecycledBy == 0 : true)));
                foreach (DO_CalendarActivityRoom item in data)
                {
                    result.Add(new CalendarActivityRoom(item));
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a list of calendar activity Rooms for a calendar
        /// </summary>
        /// <param name="calendarId">Calendar ID</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>List of calendar activity Rooms</returns>
        public static async Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_List(int calendarId, int requestorId)
        {

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                List<CalendarActivityRoom> result = new List<CalendarActivityRoom>();

                DO_CalendarActivityRoom[] data = await EntityFrameworkQueryableExtensions.ToArrayAsync(System.Linq.Queryable.Where(db.DO_CalendarActivityRooms, p => p.CalendarActivityDay.CalendarActivity.CalendarID.Equals(calendarId)));
                foreach (DO_CalendarActivityRoom item in data)
                {
                    result.Add(new CalendarActivityRoom(item));
                }

                return result;
            }
        }
        /// <summary>
        /// Gets a list of calendar activity Rooms for a set of calendar activity days
        /// </summary>
        /// <param name="activityDayIds">Calendar Activity Day IDs</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>List of calendar activity Rooms</returns>
        public static async Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForActivityDays(IEnumerable<int> activityDayIds, int requestorId)
        {

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                List<CalendarActivityRoom> result = new List<CalendarActivityRoom>();

                DO_CalendarActivityRoom[] data = await EntityFrameworkQueryableExtensions.ToArrayAsync(System.Linq.Queryable.Where(db.DO_CalendarActivityRooms, p => activityDayIds.Contains(p.CalendarActivityDayID)));
                foreach (DO_CalendarActivityRoom item in data)
                {
                    result.Add(new CalendarActivityRoom(item));
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a list of calendar activity Rooms for a calendar by the calendar ID
        /// </summary>
        /// <param name="calendarId">Calendar ID</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>List of calendar activity Rooms</returns>
        public static async Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendar(int calendarId, int requestorId)
        {

            return await GetCalendarActivityRoom_ListForCalendars(new int[] { calendarId }, requestorId);
        }

        /// <summary>
        /// Gets a list of calendar activity Rooms for a calendar by the calendar ID and when they are scheduled to occur
        /// </summary>
        /// <param name="calendarId">Calendar ID</param>
        /// <param name="date">Date</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>List of calendar activity Rooms</returns>
        public static async Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {

            return await GetCalendarActivityRoom_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }
        /// <summary>
        /// Gets a list of calendar activity Rooms for a calendar by the calendar ID and within a date range
        /// </summary>
        /// <param name="calendarId">Calendar ID</param>
        /// <param name="startDate">First date</param>
        /// <param name="endDate">Last date</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>List of calendar activity Rooms</returns>
        public static async Task<IEnumerable<CalendarActivityRoom>> GetCalendarActivityRoom_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {

            return await GetCalendarActivityRoom_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
        }

        /// <summary>
        /// Gets the specified calendar activity Room
        /// </summary>
        /// <param name="itemId">Calendar Activity Item ID</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>Calendar activity Room</returns>
        public static async Task<CalendarActivityRoom> GetCalendarActivityRoom(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityRoomAccess(itemId, requestorId);

            CalendarActivityRoom result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                DO_CalendarActivityRoom data = await EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(System.Linq.Queryable.Where(db.DO_CalendarActivityRooms, p => p.Id.Equals(itemId)));
                if (data != null)
                    result = new CalendarActivityRoom(data);
            }
            return result;
        }

        /// <summary>
        /// Creates a new calendar activity Room without saving it
        /// </summary>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>New Calendar activity Room</returns>
        public static CalendarActivityRoom GetNewCalendarActivityRoom(string name, int requestorId)
        {
            return new CalendarActivityRoom(new DO_CalendarActivityRoom()
            {
                CalendarActivityDayID = 0,
                RoomCode = null,
                Order = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            });
        }

        /// <summary>
        /// Adds a new calendar activity Room
        /// </summary>
        /// <param name="item">Calendar activity Room to add</param>
        /// <param name="schoolId">School ID</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>Added calendar activity Room</returns>
        public static async Task<CalendarActivityRoom> AddCalendarActivityRoom(CalendarActivityRoom item, int schoolId, int requestorId)
        {
            return (await AddCalendarActivityRooms(new CalendarActivityRoom[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Adds a collection of new calendar activity Rooms
        /// </summary>
        /// <param name="items">Calendar activity Rooms to add</param>
        /// <param name="schoolId">School ID</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>Added calendar activity Rooms</returns>
        public static async Task<IEnumerable<CalendarActivityRoom>> AddCalendarActivityRooms(IEnumerable<CalendarActivityRoom> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<CalendarActivityRoom> result = new List<CalendarActivityRoom>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                int? dofId = null;
                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    foreach (CalendarActivityRoom item in items)
                    {
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing calendar activity Rooms cannot be added, it must be updated");
                        }

                        if (item.HasData == false)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        DO_CalendarActivityRoom data = item.CalendarActivityRoomData;
                        db.DO_CalendarActivityRooms.Add(data);
                        result.Add(new CalendarActivityRoom(data));

                        int fCalendarId = calendarId > 0 ? calendarId : await EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(System.Linq.Queryable.Select(System.Linq.Queryable.Where(db.DO_CalendarActivityDays, a => a.Id.Equals(item.CalendarActivityDayID)), a => a.CalendarActivity.CalendarID));
                        calendarId = fCalendarId;

                        dofId = dofId.HasValue ? dofId : System.Linq.Queryable.First(System.Linq.Queryable.Select(System.Linq.Queryable.Where(db.DO_Calendars, a => a.Id.Equals(calendarId)), a => a.DOFID));
                    }

                    await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarActivityRoom, FileType.DOF, dofId, "ID", null, "{RoomName}", "RoomCode", "RoomCode", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    foreach (CalendarActivityRoom item in result)
                        item.RefreshIDs();
                }

            }

            return result;
        }

        /// <summary>
        /// Updated a set of calendar activity Rooms
        /// </summary>
        /// <param name="items">Calendar activity Rooms to update</param>
        /// <param name="requestorId">Calling Staff Member ID</param>
        /// <returns>Updated calendar activity Rooms</returns>
        public static async Task<ICollection<CalendarActivityRoom>> UpdateCalendarActivityRooms(IEnumerable<CalendarActivityRoom> items, int requestorId)
        {
            List<CalendarActivityRoom> result = new List<CalendarActivityRoom>();

            if (items.Any())
            {
                foreach (int roomId in items.Select(p => p.ID).ToArray())
                    await DataAccessSecurity.CheckCalendarActivityRoomAccess(roomId, requestorId);

                int calendarId = 0;
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    TypedLogChangeSetCollection<CalendarActivityRoom> logs = new TypedLogChangeSetCollection<CalendarActivityRoom>();
                    foreach (CalendarActivityRoom item in items)
                    {
                        calendarId = calendarId > 0 ? calendarId : System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Select(System.Linq.Queryable.Where(db.DO_CalendarActivityDays, a => a.Id.Equals(item.CalendarActivityDayID)), a => a.CalendarActivity.CalendarID));
                        DO_Calendar calendar = System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Where(db.DO_Calendars, a => a.Id.Equals(calendarId)));

                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new calendar activity Room cannot be updated, it must be inserted");
                        }

                        TypedLogChangeSet<CalendarActivityRoom> changeSet = new TypedLogChangeSet<CalendarActivityRoom>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                        logs.Add(changeSet);
                        DO_CalendarActivityRoom dItem = System.Linq.Queryable.Single(System.Linq.Queryable.Take(System.Linq.Queryable.Where(db.DO_CalendarActivityRooms, p => p.Id.Equals(item.ID)), 1));

                        changeSet.LoggedChange(dItem, item, "RoomCode");
                        changeSet.LoggedChange(dItem, item, "RoomName");

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new CalendarActivityRoom(dItem));
                    }
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityRoom, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }

            return result;
        }
    }
}
