using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Class for management of room availability reasons
    /// </summary>
    public class RoomAvailabilityReasonData
    {
        /// <summary>
        /// Returns the number of room availability reasons in the database
        /// </summary>
        /// <param name="calendarId">The calendar ID to filter on</param>
        /// <param name="requestorId">The person requesting the reasons</param>
        /// <returns></returns>
        public static async Task<Int32> GetRoomAvailabilityReasonCount(Int32 calendarId, Int32 requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            Int32 retVal = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                retVal = await db.DO_RoomAvailabilityReasons.Where(p => p.Calendar.Id.Equals(calendarId) && !p.RecycledOn.HasValue).CountAsync();

            return retVal;
        }

        /// <summary>
        /// Returns the number of room availability reasons that are currently in use the database
        /// </summary>
        /// <param name="itemId">The room availability reason ID</param>
        /// <param name="requestorId">The person requesting the data</param>
        /// <returns></returns>
        public static async Task<Int32> GetRoomAvailabilityReasonInUseCount(Int32 itemId, Int32 requestorId)
        {
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(itemId, requestorId);

            Int32 retVal = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                retVal = await db.DO_RoomAvailabilityReasons.Where(p => p.Id.Equals(itemId)).Select(p => p.DO_RoomAvailabilities.Count() + p.DO_CalendarActivities.Count()).FirstOrDefaultAsync();

            return retVal;
        }

        /// <summary>
        /// Returns a list of room availability reasons
        /// </summary>
        /// <param name="schoolId">The school to get the reasons for</param>
        /// <param name="requestorId">The person requesting the reasons</param>
        /// <returns>The room availability reasons</returns>
        public static async Task<IEnumerable<RoomAvailabilityReason>> GetRoomAvailabilityReason_List(Int32 schoolId, Int32 requestorId) => await GetRoomAvailabilityReason_List(schoolId, true, requestorId);

        /// <summary>
        /// Returns a list of room availability reasons
        /// </summary>
        /// <param name="schoolId">The school to get the reasons for</param>
        /// <param name="notRecycled">True if reasons that can be retrieved have not been recycled</param>
        /// <param name="requestorId">The person requesting the reasons</param>
        /// <returns>The room availability reasons</returns>
        public static async Task<IEnumerable<RoomAvailabilityReason>> GetRoomAvailabilityReason_List(Int32 schoolId, Boolean notRecycled, Int32 requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<RoomAvailabilityReason> retVal = new List<RoomAvailabilityReason>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                foreach (DBData.Primary.Model.DO_RoomAvailabilityReason item in await db.DO_RoomAvailabilityReasons.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled).OrderBy(p => p.Order).ToArrayAsync())
                    retVal.Add(new RoomAvailabilityReason(item));

            return retVal.ToArray();
        }

        /// <summary>
        /// Returns a list of room availability reasons for a calendar
        /// </summary>
        /// <param name="calendarId">The calendar ID to filter on</param>
        /// <param name="requestorId">The person requesting the reasons</param>
        /// <returns>The room availability reasons</returns>
        public static async Task<IEnumerable<RoomAvailabilityReason>> GetRoomAvailabilityReason_ListForCalendar(Int32 calendarId, Int32 requestorId) => await GetRoomAvailabilityReason_ListForCalendars(new Int32[] { calendarId }, true, requestorId);
        
        /// <summary>
        /// Returns a list of room availability reasons for a calendar
        /// </summary>
        /// <param name="calendarId">The calendar ID to filter on</param>
        /// <param name="notRecycled">True if reasons that can be retrieved have not been recycled</param>
        /// <param name="requestorId">The person requesting the reasons</param>
        /// <returns>The room availability reasons</returns>
        public static async Task<IEnumerable<RoomAvailabilityReason>> GetRoomAvailabilityReason_ListForCalendar(Int32 calendarId, Boolean notRecycled, Int32 requestorId) => await GetRoomAvailabilityReason_ListForCalendars(new Int32[] { calendarId }, notRecycled, requestorId);

        /// <summary>
        /// Returns a list of room availability reasons for several calendars
        /// </summary>
        /// <param name="calendarIds">The calendar IDs to filter on</param>
        /// <param name="notRecycled">True if reasons that can be retrieved have not been recycled</param>
        /// <param name="requestorId">The person requesting the reasons</param>
        /// <returns>The room availability reasons</returns>
        public static async Task<IEnumerable<RoomAvailabilityReason>> GetRoomAvailabilityReason_ListForCalendars(Int32[] calendarIds, Boolean notRecycled, Int32 requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            List<RoomAvailabilityReason> retVal = new List<RoomAvailabilityReason>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                foreach (DBData.Primary.Model.DO_RoomAvailabilityReason item in await db.DO_RoomAvailabilityReasons.Where(p => (calendarIds.Contains(p.Calendar.Id) || !p.CalendarID.HasValue) && p.RecycledOn.HasValue != notRecycled).OrderBy(p => p.Order).ToArrayAsync())
                    retVal.Add(new RoomAvailabilityReason(item));

            return retVal.ToArray();
        }

        /// <summary>
        /// Returns a list of room availability reasons from several calendar
        /// </summary>
        /// <param name="calendarIds">The calendar IDs to filter on</param>
        /// <param name="requestorId">The person requesting the reasons</param>
        /// <returns>The room availability reasons</returns>
        public static async Task<IEnumerable<RoomAvailabilityReason>> GetRoomAvailabilityReason_ListForCalendars(Int32[] calendarIds, Int32 requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            List<RoomAvailabilityReason> retVal = new List<RoomAvailabilityReason>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                foreach (DBData.Primary.Model.DO_RoomAvailabilityReason item in await db.DO_RoomAvailabilityReasons.Where(p => calendarIds.Contains(p.Calendar.Id) || !p.CalendarID.HasValue).OrderBy(p => p.Order).ToArrayAsync())
                    retVal.Add(new RoomAvailabilityReason(item));

            return retVal.ToArray();
        }

        /// <summary>
        /// Returns the requested room availability reason
        /// </summary>
        /// <param name="itemId">The ID of the room availability reason to retrieve</param>
        /// <param name="requestorId">The person requesting the reason</param>
        /// <returns>The data of the requested item</returns>
        public static async Task<RoomAvailabilityReason?> GetRoomAvailabilityReason(Int32 itemId, Int32 requestorId)
        {
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(itemId, requestorId);

            RoomAvailabilityReason? retVal = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Returns null when the ID does not exist, after the access check has passed.
                DBData.Primary.Model.DO_RoomAvailabilityReason? query = await db.DO_RoomAvailabilityReasons.Where(p => p.Id.Equals(itemId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    retVal = new RoomAvailabilityReason(query);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a new room availability reason object
        /// </summary>
        /// <param name="requestorId">The person requesting the new object</param>
        /// <returns>The new object</returns>
        public static RoomAvailabilityReason GetNewRoomAvailabilityReason(String name, Int32 requestorId) => new RoomAvailabilityReason(new DBData.Primary.Model.DO_RoomAvailabilityReason() { Name = name, CreatedBy = requestorId, EditedBy = requestorId, CreatedOn = DatesAndTimes.Now, EditedOn = DatesAndTimes.Now });

        /// <summary>
        /// Adds a room availability reason to the database
        /// </summary>
        /// <param name="item">The class to insert in the database</param>
        /// <param name="schoolId">The ID of the school to attach the reason to</param>
        /// <param name="requestorId">The person adding the data</param>
        /// <returns>The added data from the database</returns>
        public static async Task<RoomAvailabilityReason> AddRoomAvailabilityReason(RoomAvailabilityReason item, Int32 schoolId, Int32 requestorId) => (await AddRoomAvailabilityReasons(new RoomAvailabilityReason[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();

        /// <summary>
        /// Adds several room availability reasons to the database
        /// </summary>
        /// <param name="items">The items to add to the database</param>
        /// <param name="schoolId">The ID of the school to attach the reason to</param>
        /// <param name="fileType">The type of file that the change is attached to</param>
        /// <param name="fileId">The ID of the file the change is attached to</param>
        /// <param name="requestorId">The person adding the data</param>
        public static async Task<IEnumerable<RoomAvailabilityReason>> AddRoomAvailabilityReasons(IEnumerable<RoomAvailabilityReason> items, Int32 schoolId, FileType? fileType, Int32? fileId, Int32 requestorId)
        {
            List<RoomAvailabilityReason> retVal = new List<RoomAvailabilityReason>();
            // An empty input returns an empty list without an access check or a database call.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                Int32? dofId = null;
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (RoomAvailabilityReason item in items)
                    {
                        // A positive ID marks a stored reason, so it must go through the update
                        // path instead.
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing room availability reason cannot be added, it must be updated");

                        // The code must be unique among live reasons in the same calendar.
                        // Recycled reasons with the same code do not block it.
                        DBData.Primary.Model.DO_RoomAvailabilityReason[] existingReasons = await db.DO_RoomAvailabilityReasons.Where(p => p.CalendarID.Equals(item.CalendarID) && p.Code.Equals(item.Code) && !p.RecycledOn.HasValue).ToArrayAsync();
                        if (existingReasons.Any())
                            throw new InvalidInputException("Room availability reason code '" + item.Code + "' already exists, please insert a new code");

                        if (item.Code == null || item.Code.Length < 1)
                            throw new InvalidInputException("Room availability reason code should contain at least 1 character.");
                        if (item.Name == null || item.Name.Length < 1)
                            throw new InvalidInputException("Room availability reason name should contain at least 1 character.");
                        if (item.Code.Length > 255)
                            throw new InvalidInputException("Room availability reason code has too many characters");
                        if (item.Name.Length > 255)
                            throw new InvalidInputException("Room availability reason name has too many characters");

                        // Objects without stored data get creation and edit stamps from the
                        // requester. Objects that already have data keep their own stamps.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // The school always comes from the parameter, overriding any value on the
                        // item.
                        item.SchoolID = schoolId;
                        DBData.Primary.Model.DO_RoomAvailabilityReason data = item.RoomAvailabilityReasonData;
                        db.DO_RoomAvailabilityReasons.Add(data);

                        // Makes room for the new reason by pushing every reason in the same
                        // calendar at or after its Order down by one. For example, adding at Order
                        // 2 when 1, 2, 3 exist gives 1, 3, 4, and the new one takes 2. This query
                        // reads from the database, so the just-added entity is not shifted.
                        // Recycled reasons are shifted too.
                        foreach (DBData.Primary.Model.DO_RoomAvailabilityReason exItem in await db.DO_RoomAvailabilityReasons.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Order >= data.Order).ToArrayAsync())
                            exItem.Order++;

                        retVal.Add(new RoomAvailabilityReason(data));

                        // The DOF ID is looked up only for the first item's calendar and reused
                        // for the whole batch. All log entries for the call are attached to that
                        // one file.
                        dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(data.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }

                    // The db context is passed in so the log entries are saved by the same
                    // SaveChangesAsync call below as the new reasons.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.RoomAvailabilityReason, FileType.DOF, dofId, "ID", null, "{Code}", "Code", "Name", retVal.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    // Database-generated IDs only exist after SaveChangesAsync, so the returned
                    // objects are refreshed here.
                    foreach (RoomAvailabilityReason item in retVal)
                        item.RefreshIDs();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Updates a room availability reason in the database
        /// </summary>
        /// <param name="item">The class to update in the database</param>
        /// <param name="requestorId">The person updating the data</param>
        /// <returns>The updated data from the database</returns>
        public static async Task<RoomAvailabilityReason> UpdateRoomAvailabilityReason(RoomAvailabilityReason item, Int32 requestorId) => (await UpdateRoomAvailabilityReasons(new RoomAvailabilityReason[] { item }, null, null, requestorId)).FirstOrDefault();

        /// <summary>
        /// Updates several room availability reasons in the database
        /// </summary>
        /// <param name="items">The items to update</param>
        /// <param name="fileType">The type of file that the change is attached to</param>
        /// <param name="fileId">The ID of the file the change is attached to</param>
        /// <param name="requestorId">The person updating the data</param>
        /// <returns>The updated data from the database</returns>
        public static async Task<IEnumerable<RoomAvailabilityReason>> UpdateRoomAvailabilityReasons(IEnumerable<RoomAvailabilityReason> items, FileType? fileType, Int32? fileId, Int32 requestorId)
        {
            Int32 schoolId = 0;
            List<RoomAvailabilityReason> retVal = new List<RoomAvailabilityReason>();
            if (items.Any())
            {
                // All IDs are checked in one call before any item is validated or changed.
                await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(items.Select(p => p.ID).ToArray(), requestorId);
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<RoomAvailabilityReason> logs = new TypedLogChangeSetCollection<RoomAvailabilityReason>();
                    foreach (RoomAvailabilityReason item in items)
                    {
                        // ID 0 marks an object that has never been saved.
                        if (item.ID == 0)
                            throw new InvalidInputException("A new room availability cancellations cannot be updated, it must be inserted");

                        if (item.Code == null || item.Code.Length < 1)
                            throw new InvalidInputException("Room availability reason code should contain at least 1 character.");
                        if (item.Name == null || item.Name.Length < 1)
                            throw new InvalidInputException("Room availability reason name should contain at least 1 character.");

                        // The reason being edited is excluded, so saving it with its own unchanged
                        // code is allowed. Recycled reasons do not block a code.
                        DBData.Primary.Model.DO_RoomAvailabilityReason[] existingReasons = await db.DO_RoomAvailabilityReasons.Where(p => p.CalendarID.Equals(item.CalendarID) && p.Code.Equals(item.Code) && !p.Id.Equals(item.ID) && !p.RecycledOn.HasValue).ToArrayAsync();
                        if (existingReasons.ToList().Count > 0)
                            throw new InvalidInputException("Room availability reason code '" + item.Code + "' already exists, please use a new code");

                        if (item.Code.Length > 255)
                            throw new InvalidInputException("Room availability reason code has too many characters");
                        if (item.Name.Length > 255)
                            throw new InvalidInputException("Room availability reason name has too many characters");
                        // FirstAsync throws if the ID no longer exists in the database.
                        DBData.Primary.Model.DO_RoomAvailabilityReason dItem = await db.DO_RoomAvailabilityReasons.Where(p => p.Id.Equals(item.ID)).FirstAsync();

                        // The log entry takes its file and school from the stored reason's
                        // calendar, not from the incoming item.
                        TypedLogChangeSet<RoomAvailabilityReason> changeSet = new TypedLogChangeSet<RoomAvailabilityReason>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dItem.Calendar.DOFID, dItem.Calendar.SchoolID);
                        logs.Add(changeSet);
                        // Holds the school of the last item processed. Update batches are expected
                        // to come from a single school.
                        schoolId = dItem.SchoolID!.Value;

                        // Only Code, Name and Order are passed to the change set. Other fields on
                        // item are not read here.
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Name");
                        changeSet.LoggedChange(dItem, item, "Order");

                        // The edit stamp is always set from the requester, whatever the incoming
                        // item holds.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        retVal.Add(new RoomAvailabilityReason(dItem));
                    }

                    await Log.LogTypedChangeSet<RoomAvailabilityReason>(Log.Operation.Edit, Log.DataType.RoomAvailabilityReason, fileType, fileId, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    foreach (RoomAvailabilityReason item in retVal)
                        item.RefreshIDs();
                }
                // Runs after the context above is disposed and saved, in its own context, so an
                // edited Order is normalised back to 1..n per calendar. Only the school of the
                // last item processed is renumbered.
                await RefreshRoomAvailabilityReasonOrder(schoolId);
            }
            return retVal;
        }

        /// <summary>
        /// Marks a room availability reason as recycled in the database
        /// </summary>
        /// <param name="itemId">The ID of the item to recycle</param>
        /// <param name="requestorId">Person requesting the record to be recycled</param>
        public static async Task RecycleRoomAvailabilityReason(Int32 itemId, Int32 requestorId) => await RecycleRoomAvailabilityReasons(new Int32[] { itemId }, requestorId);

        /// <summary>
        /// Marks several room availability reasons as recycled in the database
        /// </summary>
        /// <param name="itemIds">The IDs of the items to recycle</param>
        /// <param name="requestorId">Person requesting the record to be recycled</param>
        public static async Task RecycleRoomAvailabilityReasons(IEnumerable<Int32> itemIds, Int32 requestorId)
        {
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(itemIds, requestorId);

            Int32? dofId = null;
            Int32 schoolId = 0;
            List<RoomAvailabilityReason> items = new List<RoomAvailabilityReason>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // IDs that do not match a reason are skipped silently. An empty list leaves
                // schoolId at 0, and that value is then passed to the order refresh.
                foreach (DBData.Primary.Model.DO_RoomAvailabilityReason item in await db.DO_RoomAvailabilityReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    // The snapshot is taken before RecycledOn is set, so the log records the item
                    // as it was.
                    items.Add(new RoomAvailabilityReason(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                    schoolId = item.SchoolID!.Value;

                    dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                await db.SaveChangesAsync();

            }
            // Recycled reasons are excluded from renumbering, so the remaining ones close the gap.
            // For example, recycling Order 2 of 1, 2, 3 leaves 1, 2.
            await RefreshRoomAvailabilityReasonOrder(schoolId);

            // Logged after the context is disposed and without a db argument, so the log is
            // written separately from the recycle save.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.RoomAvailabilityReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Marks a room availability reason as not recycled in the database
        /// </summary>
        /// <param name="itemId">The ID of the item to recycle</param>
        /// <param name="requestorId">Person requesting the record to be not recycled</param>
        public async static Task RestoreRoomAvailabilityReason(Int32 itemId, Int32 requestorId) => await RestoreRoomAvailabilityReasons(new Int32[] { itemId }, requestorId);

        /// <summary>
        /// Marks several room availability reasons as not recycled in the database
        /// </summary>
        /// <param name="itemIds">The IDs of the items to recycle</param>
        /// <param name="requestorId">Person requesting the record to be not recycled</param>
        public async static Task RestoreRoomAvailabilityReasons(IEnumerable<Int32> itemIds, Int32 requestorId)
        {
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(itemIds, requestorId);

            Int32? dofId = null;
            Int32 schoolId = 0;
            List<RoomAvailabilityReason> items = new List<RoomAvailabilityReason>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (DBData.Primary.Model.DO_RoomAvailabilityReason item in await db.DO_RoomAvailabilityReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new RoomAvailabilityReason(item));
                    // A restored reason keeps its old Order. The refresh below then renumbers it
                    // among the others, and ties fall in whatever order the database returns them.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                    schoolId = item.SchoolID!.Value;

                    dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                await db.SaveChangesAsync();
            }
            await RefreshRoomAvailabilityReasonOrder(schoolId);

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.RoomAvailabilityReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Re-allocate the availability to a different room availability reason
        /// </summary>
        /// <param name="itemIds">The item IDs currently attached</param>
        /// <param name="relocateItemId">The item ID to be attached to</param>
        /// <param name="requestorId">The person requesting the data change</param>
        /// <returns></returns>
        public static async Task ReallocateRoomAvailabilityReasons(IEnumerable<Int32> itemIds, Int32 relocateItemId, Int32 requestorId)
        {
            // Access is checked for the source reasons and for the target reason.
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(itemIds, requestorId);
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(relocateItemId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // ToArray turns the IDs into an array inside the query, so the Contains becomes an
                // IN list. Only room availabilities and calendar activities are changed, and no
                // log entry is written.
                foreach (DBData.Primary.Model.DO_RoomAvailability item in await db.DO_RoomAvailabilities.Where(p => itemIds.ToArray().Contains(p.RoomAvailabilityReasonID)).ToArrayAsync())
                {
                    item.RoomAvailabilityReasonID = relocateItemId;
                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                // Activities with no reason are skipped because RoomAvailabilityReasonID is
                // nullable on this table.
                foreach (DBData.Primary.Model.DO_CalendarActivity item in await db.DO_CalendarActivities.Where(p => p.RoomAvailabilityReasonID.HasValue && (itemIds.ToArray().Contains(p.RoomAvailabilityReasonID.Value))).ToArrayAsync()) {
                    item.RoomAvailabilityReasonID = relocateItemId;
                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Deletes a room availability reason in the database
        /// </summary>
        /// <param name="itemId">The ID of the item to delete</param>
        /// <param name="relocateItemId">The ID to relocate the existing items reasons to</param>
        /// <param name="requestorId">Person requesting the record to be deleted</param>
        public async static Task DeleteRoomAvailabilityReason(Int32 itemId, Int32 relocateItemId, Int32 requestorId) => await DeleteRoomAvailabilityReasons(new Int32[] { itemId }, relocateItemId, requestorId);

        /// <summary>
        /// Deletes several room availability reasons in the database
        /// </summary>
        /// <param name="itemIds">The IDs of the items to delete</param>
        /// <param name="relocateItemId">The ID to relocate the existing items reasons to</param>
        /// <param name="requestorId">Person requesting the record to be deleted</param>
        public async static Task DeleteRoomAvailabilityReasons(IEnumerable<Int32> itemIds, Int32 relocateItemId, Int32 requestorId) {
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(itemIds, requestorId);

            Int32? dofId = null;
            Int32 schoolId = 0;
            List<RoomAvailabilityReason> items = new List<RoomAvailabilityReason>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) 
            {
                // A relocateItemId of 0 means no relocation. Any reason still used by a room
                // availability then makes the check below throw.
                if (relocateItemId != 0)
                {
                    await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(relocateItemId, requestorId);
                    foreach (Int32 itemId in itemIds)
                    {
                        foreach (DBData.Primary.Model.DO_RoomAvailability availability in await db.DO_RoomAvailabilities.Where(p => p.RoomAvailabilityReasonID.Equals(itemId)).ToArrayAsync())
                        {
                            availability.RoomAvailabilityReasonID = relocateItemId;
                            availability.EditedOn = DatesAndTimes.Now;
                            availability.EditedBy = requestorId;
                        }
                        // Saved once per reason, so earlier relocations are kept even if a later
                        // step throws.
                        await db.SaveChangesAsync();
                    }
                }

                DBData.Primary.Model.DO_RoomAvailabilityReason[] temp = await db.DO_RoomAvailabilityReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach (DBData.Primary.Model.DO_RoomAvailabilityReason item in temp)
                {
                    // Runs after relocation, so only usages that were not relocated block the
                    // delete. Calendar activities are not checked here, and the catch below
                    // reports their failures.
                    DBData.Primary.Model.DO_RoomAvailability[] existingReasonUsed = await db.DO_RoomAvailabilities.Where(p => p.RoomAvailabilityReasonID.Equals(item.Id)).ToArrayAsync();
                    if (existingReasonUsed.Any())
                        throw new Exception("Room availability reason is being used and cannot be deleted");

                    items.Add(new RoomAvailabilityReason(item));
                    schoolId = item.SchoolID!.Value;

                    dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                db.DO_RoomAvailabilityReasons.RemoveRange(temp);
                // Any save failure, such as a foreign key conflict, is reported as the reason
                // being in use. The original exception is not passed on.
                try
                {
                    await db.SaveChangesAsync();
                }
                catch (Exception)
                {
                    throw new Exception("Room availability reason is being used and cannot be deleted");
                }
            }
            // Renumbering and logging happen only after a successful delete. An exception above
            // skips both.
            await RefreshRoomAvailabilityReasonOrder(schoolId);
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomAvailabilityReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Deletes several room availability reasons in the database
        /// </summary>
        /// <param name="itemIds">The IDs of the items to delete</param>
        /// <param name="relocateItemId">The ID to relocate the existing items reasons to</param>
        /// <param name="requestorId">Person requesting the record to be deleted</param>
        public async static Task DeleteRoomAvailabilityReasons_V3(IEnumerable<Int32> itemIds, Int32 relocateItemId, Int32 requestorId)
        {
            await DataAccessSecurity.EnsureAccessToDoRoomAvailabilityReasons(itemIds, requestorId);

            Int32? dofId = null;
            Int32 schoolId = 0;
            List<RoomAvailabilityReason> items = new List<RoomAvailabilityReason>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // relocateItemId is not read by this method. A reason that is in use is always
                // refused, never moved.
                DBData.Primary.Model.DO_RoomAvailabilityReason[] temp = await db.DO_RoomAvailabilityReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach (DBData.Primary.Model.DO_RoomAvailabilityReason item in temp)
                {
                    DBData.Primary.Model.DO_RoomAvailability[] existingReasonUsed = await db.DO_RoomAvailabilities.Where(p => p.RoomAvailabilityReasonID.Equals(item.Id)).ToArrayAsync();
                    if (existingReasonUsed.ToList().Count > 0)
                        throw new Exception("The room availability reason is currently being used in recorded room change. It cannot be deleted but it can be edited.");

                    // Calendar activities also hold a reason ID, so a reason used only by them is
                    // refused here rather than failing at save time.
                    DBData.Primary.Model.DO_CalendarActivity[] existingCalendarActivity = await db.DO_CalendarActivities.Where(x => x.RoomAvailabilityReasonID.Equals(item.Id)).Select(x => x).ToArrayAsync();
                    if (existingCalendarActivity.Any())
                        throw new Exception("The room availability reason is currently being used in recorded room change. It cannot be deleted but it can be edited.");

                    items.Add(new RoomAvailabilityReason(item));
                    schoolId = item.SchoolID!.Value;

                    dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }

                db.DO_RoomAvailabilityReasons.RemoveRange(temp);
                try
                {
                    await db.SaveChangesAsync();
                }
                catch (Exception)
                {
                    // Any save failure is reported with the same in-use message.
                    throw new Exception("The room availability reason is currently being used in recorded room change. It cannot be deleted but it can be edited.");
                }
            }
            await RefreshRoomAvailabilityReasonOrder(schoolId);
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomAvailabilityReason, FileType.DOF, dofId, "ID", null, "Name", "Code", "Name", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Refreshes the Order element for all room availability reasons for a school
        /// </summary>
        /// <param name="schoolId">The ID of the school that you want to refresh</param>
        /// <returns></returns>
		private async static Task RefreshRoomAvailabilityReasonOrder(Int32 schoolId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Renumbers each calendar's non-recycled reasons to 1..n, keeping their current
                // relative order. For example, orders 2, 5, 9 in one calendar become 1, 2, 3.
                // Recycled reasons are left out, so they keep whatever Order they had. Reasons
                // with no calendar form their own group.
                foreach (List<DBData.Primary.Model.DO_RoomAvailabilityReason> list in (await db.DO_RoomAvailabilityReasons.Where(p => p.SchoolID.Equals(schoolId) && !p.RecycledOn.HasValue).OrderBy(p => p.CalendarID).ThenBy(p => p.Order).ToArrayAsync()).GroupBy(a => a.CalendarID).Select(a => a.ToList()))
                    foreach (var item in list.Select(a => new { Reason = a, Order = list.IndexOf(a) + 1 }))
                        item.Reason.Order = item.Order;

                await db.SaveChangesAsync();
            }
        }
    }
}
