using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Provides access and manipulation functions for Daily Organiser DOF Room Availability data
    /// </summary>
    public partial class RoomAvailabilityData
    {
        /// <summary>
        /// Gets the number of Room Availability rows for a particular school
        /// </summary>
        /// <param name="schoolId">School Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<int> GetRoomAvailabilityCount(int schoolId, int requestorId)
        {
            // Confirm the requestor has access to the data
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            // Unlike the list methods, this count includes obsolete and recycled rows.
            return await db.DO_RoomAvailabilities
                .Where(p => p.Calendar.DOF.SchoolID == schoolId)
                .CountAsync();
        }

        /// <summary>
        /// Gets all the Room Availability rows for a school
        /// </summary>
        /// <param name="schoolId">School Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> GetRoomAvailability_List(int schoolId, int requestorId)
        {
            // Confirm the requestor has access to the data
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            SelteRia.Model.Daily.RoomAvailability[] results = [];

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            // Obsolete rows are excluded, while recycled rows are still returned.
            results = await db.DO_RoomAvailabilities
                .Where(p => p.Calendar.DOF.SchoolID == schoolId &&
                    !p.Obsolete)
                .Select(p => new SelteRia.Model.Daily.RoomAvailability(p))
                .ToArrayAsync();

            return results;
        }

        /// <summary>
        /// Gets all the Room Availability rows for a school
        /// </summary>
        /// <param name="schoolId">School Id</param>
        /// <param name="notRecycled">true to only return the non recycled Room Availabilities, false to only return the recycled ones</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> GetRoomAvailability_List(int schoolId, bool notRecycled, int requestorId)
        {
            // Confirm the requestor has access to the data
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            SelteRia.Model.Daily.RoomAvailability[] results = [];

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            results = await db.DO_RoomAvailabilities
                .Where(p => p.Calendar.DOF.SchoolID == schoolId &&
                    (p.RecycledOn.HasValue != notRecycled) &&
                    !p.Obsolete)
                .Select(p => new SelteRia.Model.Daily.RoomAvailability(p))
                .ToArrayAsync();

            return results;
        }

        /// <summary>
        /// Gets all the Room Availability for a calendar and room
        /// </summary>
        /// <param name="schoolId">School Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <param name="calendarId">DOF Calendar Id</param>
        /// <param name="date">Date on which the availability operates</param>
        /// <param name="roomCode">Room code</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> GetRoomAvailability_ListForRoom(int schoolId, int requestorId, int calendarId, DateTime date, string roomCode)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            // The stored Date is compared without truncation, so only rows whose Date has no time
            // part can match.
            return await db.DO_RoomAvailabilities
            .Where(x => x.CalendarID == calendarId && x.Calendar.DOF.SchoolID == schoolId && x.Date == date.Date && x.RoomCode == roomCode && !x.Obsolete)
            .Select(y => new SelteRia.Model.Daily.RoomAvailability(y))
            .ToArrayAsync();
        }

        /// <summary>
        /// Gets all the Room Availability for a calendar
        /// </summary>
        /// <param name="calendarId">DOF Calendar Id</param>
        /// <param name="date">Availability date to select</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> GetRoomAvailability_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<SelteRia.Model.Daily.RoomAvailability> result = [];

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            // Both sides are truncated to the day, so a row at any time on that date matches.
            foreach (var item in await db.DO_RoomAvailabilities
                .Where(a => a.CalendarID == calendarId && a.Date.Date == date.Date && !a.Obsolete)
                .ToArrayAsync())
            {
                result.Add(new(item));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets all the Room Availability for a calendar
        /// </summary>
        /// <param name="calendarId">DOF Calendar Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> GetRoomAvailability_ListForCalendar(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<SelteRia.Model.Daily.RoomAvailability> result = [];

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            foreach (var item in await db.DO_RoomAvailabilities
                .Where(a => a.CalendarID == calendarId && !a.Obsolete)
                .ToArrayAsync())
            {
                result.Add(new(item));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets all Room Availability for the specified calendar between the specified dates. This can include Availability prior to the DOF beginning date.
        /// </summary>
        /// <param name="calendarId">DOF Calendar Id</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> GetRoomAvailability_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            // Delegates to the multi-calendar form with a one-element array.
            return await RoomAvailabilityData.GetRoomAvailability_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
        }

        /// <summary>
        /// Gets Room Availability for the specified calendars between the dates. This can include Availability prior to the DOF beginning date.
        /// </summary>
        /// <param name="calendarIds">DOF Calendar Ids</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> GetRoomAvailability_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            // Access is checked for the whole set of calendars before any row is read.
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            SelteRia.Model.Daily.RoomAvailability[] results = [];
            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            // Both ends are inclusive. An endDate at midnight excludes later times on that day.
            results = await db.DO_RoomAvailabilities.Where(p => calendarIds.Contains(p.CalendarID.Value) && p.Date >= startDate && p.Date <= endDate && !p.Obsolete).Select(p => new SelteRia.Model.Daily.RoomAvailability(p)).ToArrayAsync();
            return results;
        }

        /// <summary>
        /// Gets the specified Room Availability row
        /// </summary>
        /// <param name="itemId">Item Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<SelteRia.Model.Daily.RoomAvailability> GetRoomAvailability(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAvailabilityAccess(itemId, requestorId);

            SelteRia.Model.Daily.RoomAvailability result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The inner join drops availability rows whose CalendarID matches no calendar, so
                // such an item reads as not found.
                result = await (from p in db.DO_RoomAvailabilities
                                join q in db.DO_Calendars on p.CalendarID equals q.Id
                                where p.Id == itemId
                                select new SelteRia.Model.Daily.RoomAvailability(p)).FirstOrDefaultAsync();

                if (result == null) return null;
                result.Replacements = await db.DO_RoomReplacements.Where(a => a.RoomAvailabilityID == result.ID).Select(a => new Model.Daily.RoomReplacement(a)).ToListAsync();
            }

            return result;
        }

        /// <summary>
        /// Gets item with new values
        /// </summary>
        /// <param name="name"> name of item</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static SelteRia.Model.Daily.RoomAvailability GetNewRoomAvailability(string name, int requestorId)
        {
            // Id 0 marks the row as new, which the add methods require and the update methods
            // reject.
            return new(new()
            {
                Id = 0,
                CalendarID = 0,
                Date = DatesAndTimes.Now,
                TimeframeOrderNo = 0,
                RoomCode = null,
                RoomAvailabilityReasonID = 0,
                Available = false,
                AllDay = false,
                TimeframeIndexes = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            });
        }

        /// <summary>
        /// Adds a new Room Availability row
        /// </summary>
        /// <param name="item">Room Availability item to add</param>
        /// <param name="schoolId">School id for security checking</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns>The added Room Availability row</returns>
        public static async Task<SelteRia.Model.Daily.RoomAvailability> AddRoomAvailability(SelteRia.Model.Daily.RoomAvailability item, int schoolId, int requestorId)
        {
            // Wraps the item in a one-element batch and returns the first result, or null if none
            // comes back.
            return (await AddRoomAvailabilities(new SelteRia.Model.Daily.RoomAvailability[] { item }, schoolId, null, null, requestorId, true, true)).FirstOrDefault();
        }

        /// <summary>
        /// Updates a Room Availability
        /// </summary>
        /// <param name="calendarId">DOF Calendar id</param>
        /// <param name="item">Room Availability item to update</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<SelteRia.Model.Daily.RoomAvailability> UpdateRoomAvailability(int calendarId, SelteRia.Model.Daily.RoomAvailability item, int requestorId)
        {
            // Wraps the item in a one-element batch with no import file, returning the first
            // result or null.
            return (await UpdateRoomAvailabilities(calendarId, new SelteRia.Model.Daily.RoomAvailability[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updates Room Availabilities
        /// </summary>
        /// <param name="calendarId">DOF Calendar id</param>
        /// <param name="items">Room Availability items to update</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> UpdateRoomAvailabilities(int calendarId, IEnumerable<SelteRia.Model.Daily.RoomAvailability> items, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            List<SelteRia.Model.Daily.RoomAvailability> result = [];
            if (items.Any())
            {
                // Access is checked for every ID before any row is touched.
                await DataAccessSecurity.CheckRoomAvailabilityAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                TypedLogChangeSetCollection<SelteRia.Model.Daily.RoomAvailability> logs = [];

                foreach (var item in items)
                {
                    var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                    int? dofId = calendar?.DOFID ?? null;
                    int? schoolId = calendar?.SchoolID ?? null;
                    // Because nothing is saved until after the loop, throwing here for an ID of 0
                    // discards the edits already made to earlier items.
                    if (item.ID == 0)
                        throw new InvalidInputException("A new room availability cannot be updated, it must be inserted");

                    // The change set is always filed under FileType.DOF, whatever fileType was
                    // passed. dofId and schoolId come from the item's calendar and are null when
                    // it is not found.
                    TypedLogChangeSet<SelteRia.Model.Daily.RoomAvailability> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, ImportExport.FileType.DOF, dofId, schoolId);
                    logs.Add(changeSet);
                    DO_RoomAvailability dItem = db.DO_RoomAvailabilities.Where(p => p.Id.Equals(item.ID)).FirstOrDefault();
                    // Only these fields are compared and logged. CalendarActivityTimeframeID is
                    // included in UpdateRoomAvailabilities_V3 but not here.
                    changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                    changeSet.LoggedChange(dItem, item, "Date");
                    changeSet.LoggedChange(dItem, item, "CalendarActivityRoomID");
                    changeSet.LoggedChange(dItem, item, "RoomCode");
                    changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
                    changeSet.LoggedChange(dItem, item, "RoomAvailabilityReasonID", "RoomAvailabilityReasonID");
                    changeSet.LoggedChange(dItem, item, "Available");

                    // The edit stamp is set on every item in the batch, whether or not any logged
                    // field differed.
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new SelteRia.Model.Daily.RoomAvailability(dItem));
                }

                // The change log is written through the same context before SaveChangesAsync runs.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.RoomAvailability, fileType, fileId, logs, requestorId, db);

                _ = await db.SaveChangesAsync();
                // RefreshIDs runs only after SaveChangesAsync, once the database has assigned its
                // key values.
                foreach (var item in result)
                    item.RefreshIDs();
                var itemIds = result.Select(a => a.ID).ToArray();
                // Replacements are read after the save so each returned model carries its current
                // list, matched to its availability by RoomAvailabilityID.
                var replacements = db.DO_RoomReplacements.Where(a => itemIds.Contains(a.RoomAvailabilityID)).ToArray();
                foreach (var item in result.Join(replacements, a => a.ID, b => b.RoomAvailabilityID, (a, b) => new
                {
                    Available = a,
                    Replacement = b
                }))
                {
                    item.Available.Replacements.Add(new RoomReplacement(item.Replacement));
                }
            }

            return result;
        }

        /// <summary>
        /// Adds one or more Room Availability items. This has now been updated to allow timeframes in each 
        /// </summary>
        /// <param name="items"> Room Availability items to add</param>
        /// <param name="schoolId">School id for security checking</param>
        /// <param name="fileType"> Import Export file type </param>
        /// <param name="fileId"> Import Export file Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <param name="updateStats">To update Stats Id, default to true if not specified</param>
        /// <returns></returns>
        /// <exception cref="InvalidInputException"></exception>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> AddRoomAvailabilities_V3(IEnumerable<SelteRia.Model.Daily.RoomAvailability> items, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId, bool updateStats = true)
        {
            List<SelteRia.Model.Daily.RoomAvailability> result = [];

            if (items.Any())
            {
                #region Security
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                int? dofId = null;
                #endregion
                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                // The 300-second command timeout allows large imported batches to save.
                db.Database.SetCommandTimeout(300);
                #region new code for each room availability
                // Any item with an ID above 0 rejects the whole batch before a single row is
                // added.
                if (items.Where(a => a.ID > 0).Any())
                {
                    throw new InvalidInputException("An existing room availability cannot be added, it must be updated");
                }
                foreach (var item in items)
                {
                    item.CreatedBy = requestorId;
                    item.CreatedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                    item.EditedOn = DatesAndTimes.Now;

                    var data = item.RoomAvailabilityData;
                    _ = db.DO_RoomAvailabilities.Add(data);
                    result.Add(new(data));
                    // With ??= only the first calendar that yields a DOFID is used. For example,
                    // with items in calendars 4 and 9, only 4 is queried if it has one, and every
                    // add is logged against that DOF.
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                #endregion
                // New rows have Id 0 until this save, so the refresh and the ID-keyed log must
                // follow it.
                _ = await db.SaveChangesAsync();
                foreach (var item in result)
                {
                    item.RefreshIDs();
                }
                // The log uses the generated IDs, and the second SaveChangesAsync persists
                // anything the logging call adds to db.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.RoomAvailability, ImportExport.FileType.DOF, dofId, "ID", null, "{RoomCode}", "RoomCode", "TimeframeOrderNo", result.ToArray(), requestorId, schoolId, db);
                await db.SaveChangesAsync();
            }
            return result;
        }

        /// <summary>
        /// Methods updates one or more room availability items. This has now been updated to allow timeframes in each 
        /// </summary>
        /// <param name="items">Room Availability items to update</param>
        /// <param name="fileType"> Import Export file type </param>
        /// <param name="fileId"> Import Export file Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task<IEnumerable<SelteRia.Model.Daily.RoomAvailability>> UpdateRoomAvailabilities_V3(IEnumerable<SelteRia.Model.Daily.RoomAvailability> items, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            List<SelteRia.Model.Daily.RoomAvailability> result = [];
            if (items.Any())
            {
                // Access is checked for every ID before any row is touched.
                await DataAccessSecurity.CheckRoomAvailabilityAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using TDSContext db = new(TDSContext.ConnectionType.Primary);
                TypedLogChangeSetCollection<SelteRia.Model.Daily.RoomAvailability> logs = [];

                foreach (var item in items)
                {

                    var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                    int? dofId = calendar?.DOFID ?? null;
                    int? schoolId = calendar?.SchoolID ?? null;
                    // Nothing has been saved yet, so throwing here for an ID of 0 discards the
                    // edits already made to earlier items.
                    if (item.ID == 0)
                    {
                        throw new InvalidInputException("A new room availability cannot be updated, it must be inserted");
                    }
                    // The change set is always filed under FileType.DOF. dofId and schoolId are
                    // null when the item's calendar is not found.
                    TypedLogChangeSet<SelteRia.Model.Daily.RoomAvailability> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, ImportExport.FileType.DOF, dofId, schoolId);
                    logs.Add(changeSet);
                    DO_RoomAvailability dItem = db.DO_RoomAvailabilities.Where(p => p.Id.Equals(item.ID)).FirstOrDefault();
                    changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                    changeSet.LoggedChange(dItem, item, "Date");
                    changeSet.LoggedChange(dItem, item, "RoomCode");
                    changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
                    changeSet.LoggedChange(dItem, item, "RoomAvailabilityReasonID", "RoomAvailabilityReasonID");
                    changeSet.LoggedChange(dItem, item, "CalendarActivityRoomID", "CalendarActivityRoomID");
                    changeSet.LoggedChange(dItem, item, "CalendarActivityTimeframeID", "CalendarActivityTimeframeID");
                    changeSet.LoggedChange(dItem, item, "Available");

                    // The edit stamp is set on every item, whether or not any logged field
                    // differed.
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new(dItem));
                }
                // The change log is written through the same context before SaveChangesAsync runs.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.RoomAvailability, fileType, fileId, logs, requestorId, db);
                _ = await db.SaveChangesAsync();
                foreach (var item in result)
                {
                    item.RefreshIDs();
                }
                var itemIds = result.Select(a => a.ID).ToArray();
                // Replacements are read after the save and attached to the returned models by
                // RoomAvailabilityID.
                var replacements = await db.DO_RoomReplacements.Where(a => itemIds.Contains(a.RoomAvailabilityID)).ToArrayAsync();
                foreach (var item in result.Join(replacements, a => a.ID, b => b.RoomAvailabilityID, (a, b) => new
                {
                    Available = a,
                    Replacement = b
                }))
                {
                    item.Available.Replacements.Add(new RoomReplacement(item.Replacement));
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a room availability
        /// </summary>
        /// <param name="itemId">Item Id</param>
        /// <param name="calendarId">DOF Calendar Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <param name="db">TDS Context, if performing a multi process transaction</param>
        /// <returns></returns>
        public static async Task DeleteRoomAvailability(int itemId, int calendarId, int requestorId, TDSContext db = null)
        {
            await RoomAvailabilityData.DeleteRoomAvailabilities([itemId], calendarId, requestorId, db);
        }

        /// <summary>
        /// Deletes Room Availabilities
        /// </summary>
        /// <param name="itemIds">Item Ids</param>
        /// <param name="calendarId">DOF Calendar Id</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <param name="db">TDS Context, if performing a multi process transaction</param>
        /// <returns></returns>
        public static async Task DeleteRoomAvailabilities(IEnumerable<int> itemIds, int calendarId, int requestorId, TDSContext db = null)
        {
            // Empty input returns before the access check and before any context is opened.
            if (!itemIds.Any()) return;

            await DataAccessSecurity.CheckRoomAvailabilityAccess(itemIds, requestorId);

            // A context passed in by the caller is used as is and is never disposed here. Only a
            // context created in this method is disposed in the finally block.
            TDSContext useDb = db ?? new(TDSContext.ConnectionType.Primary);
            var dispose = db == null;
            try
            {
                List<SelteRia.Model.Daily.RoomAvailability> data = [];

                var items = await useDb.DO_RoomAvailabilities.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();
                // Ids that match no row are ignored, and if none match, nothing is removed or
                // logged.
                if (!items.Any()) return;

                // Only the distinct calendar days of the deleted rows are used to limit the
                // replacement query.
                var allDates = items.Select(a => a.Date.Date).Distinct().ToArray();
                // Only replacements whose own availability is in this calendar and on one of the
                // deleted dates are loaded, so the duplicate chain is followed only within that
                // set. A duplicate attached to another calendar or date is never reached.
                var replacementsInDb = await (from a in useDb.DO_RoomReplacements
                                              join b in useDb.DO_RoomAvailabilities on a.RoomAvailabilityID equals b.Id
                                              where b.CalendarID == calendarId && allDates.Contains(b.Date.Date)
                                              select a).ToArrayAsync();

                foreach (var item in items)
                {
                    var availabilityReplacements = replacementsInDb.Where(a => a.RoomAvailabilityID == item.Id).ToArray();
                    // The replacements owned directly by this availability are removed first, and
                    // they seed the duplicate chain below.
                    useDb.DO_RoomReplacements.RemoveRange(availabilityReplacements);

                    // Remove the replacements that duplicate the removed ones, following the chain
                    int pass = 0;
                    // Each pass removes the replacements whose DuplicateRoomReplacementID points
                    // at a replacement removed in the pass before. For example, if A belongs to
                    // the deleted item, B duplicates A and C duplicates B, pass 1 removes B, pass
                    // 2 removes C and pass 3 finds none and stops. The 30-pass cap bounds the walk
                    // even if the links form a loop.
                    int maxPasses = 30;
                    var duplicates = availabilityReplacements;
                    do
                    {
                        var ids = duplicates.Select(a => (int?)a.Id).ToList();
                        // The ids are cast to int? so they compare directly with the nullable
                        // DuplicateRoomReplacementID.
                        duplicates = replacementsInDb.Where(a => ids.Contains(a.DuplicateRoomReplacementID)).ToArray();
                        useDb.DO_RoomReplacements.RemoveRange(duplicates);
                        pass++;
                    } while (duplicates.Any() && pass < maxPasses);
                }

                // dofId stays null if calendarId has no calendar row.
                int? dofId = (await useDb.DO_Calendars.FirstOrDefaultAsync(a => a.Id.Equals(calendarId)))?.DOFID;

                // The models are built before RemoveRange so the delete log keeps the row values.
                data.AddRange(items.Select(a => new SelteRia.Model.Daily.RoomAvailability(a)));
                useDb.DO_RoomAvailabilities.RemoveRange(items);
                // With a caller's context nothing is saved here, and the caller must call
                // SaveChangesAsync to commit the removals. The log below is still written either
                // way.
                if (dispose) _ = await useDb.SaveChangesAsync();

                await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomAvailability, ImportExport.FileType.DOF, dofId, "ID", "{RoomCode}", "RoomCode", "TimeframeOrderNo", data.ToArray(), requestorId);
            }
            finally
            {
                if (dispose) await useDb.DisposeAsync();
            }
        }

        /// <summary>
        /// Deletes Room Availabilities together with their Room Replacements
        /// </summary>
        /// <param name="itemIds">Item Ids</param>
        /// <param name="requestorId">EvviVel user Id of the user requesting the data</param>
        /// <returns></returns>
        public static async Task DeleteRoomAvailabilities_V3(IEnumerable<int> itemIds, int requestorId)
        {
            // Unlike DeleteRoomAvailabilities, an empty ID list still goes through the access
            // check and opens a context.
            await DataAccessSecurity.CheckRoomAvailabilityAccess(itemIds, requestorId);

            int? dofId = null;

            List<RoomAvailability> availItems = [];
            List<RoomReplacement> availabilityReplacements = [];

            #region Find Available to be delete

            using (TDSContext db = new(TDSContext.ConnectionType.Primary))
            {
                var data = await db.DO_RoomAvailabilities.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();
                availItems.AddRange(data.Select(a => new Model.Daily.RoomAvailability(a)));
                foreach (var item in data)
                {
                    // dofId comes from the first item whose calendar yields one, and all deletes
                    // are logged against it.
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                bool done = false;
                int count = 5;
                // Up to five attempts are made, and a DbUpdateConcurrencyException triggers the
                // next one. If all five attempts conflict, the last exception is thrown.
                while (!done && count-- > 0)
                {
                    try
                    {
                        // Replacements are read again inside each attempt, so a retry works from
                        // the rows present at that moment.
                        var replacements = await db.DO_RoomReplacements.Where(a => itemIds.Contains(a.RoomAvailabilityID)).ToArrayAsync();
                        availabilityReplacements.AddRange(replacements.Select(a => new Model.Daily.RoomReplacement(a)));
                        if (availabilityReplacements.Any())
                            db.DO_RoomReplacements.RemoveRange(replacements);
                        // Replacements and availabilities are removed in the same
                        // SaveChangesAsync, so either both sets go or, on a concurrency conflict,
                        // neither does.
                        db.DO_RoomAvailabilities.RemoveRange(data);
                        await db.SaveChangesAsync();
                        // The logs run after the first save, and the second SaveChangesAsync
                        // persists anything the logging calls add through db.
                        if (availabilityReplacements.Any())
                            await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomReplacement, ImportExport.FileType.DOF, dofId, "ID", "{ReplacementRoomCode}", "ReplacementRoomCode", "TimeframeOrderNo", availabilityReplacements.ToArray(), requestorId, db);
                        await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomAvailability, ImportExport.FileType.DOF, dofId, "ID", "{RoomCode}", "RoomCode", "TimeframeOrderNo", availItems.ToArray(), requestorId, db);
                        await db.SaveChangesAsync();
                        done = true;
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                        db.ChangeTracker.Clear();
                        availabilityReplacements.Clear();
                        if (count <= 0) throw;
                    }
                }
            }


            #endregion

        }
    }
}
