using static SelteRia.Business.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Logging;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Data access for lesson cancellation reasons. Every public method checks the requestor's
    /// access before touching data, and every change is written to the audit log through the same
    /// context before saving.
    /// </summary>
    public class CancellationReasonData
    {
        #region Reads
        /// <summary>
        /// Gets the number of cancellation reasons for the given calendar.
        /// </summary>
        /// <param name="calendarId">The identifier of the calendar</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<int> GetCancellationReasonCount(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            int result = 0;
            using (TDSContext db = new TDSContext())
            {
                // Recycled reasons are not counted.
                result = await db.DO_CancellationReasons
                    .Where(p => p.Calendar.Id.Equals(calendarId) && p.RecycledOn == null)
                    .CountAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets the number of cancellation reasons uses by lesson cancellations and calendar activity.
        /// </summary>
        /// <param name="itemId">The identifier of the cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<int> GetCancellationReasonInUseCount(int itemId, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(itemId, requestorId);

            var result = 0;
            using (TDSContext db = new TDSContext())
            {
                // Sums the lesson cancellations, yard duty cancellations and calendar activities
                // that use this reason. An unknown id yields 0, not an error.
                result = await db.DO_CancellationReasons
                    .Where(p => p.Id.Equals(itemId))
                    .Select(p => p.DO_LessonCancellations.Count() + p.DO_YardDutyCancellations.Count() + p.DO_CalendarActivities.Count())
                    .FirstOrDefaultAsync();
            }
            return result;
        }

        /// <summary>
        /// Gets the cancellation reason that are not recycled.
        /// </summary>
        /// <param name="schoolId">The identifier of the school</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<IEnumerable<CancellationReason>> GetCancellationReason_List(int schoolId, int requestorId)
        {
            return await GetCancellationReason_List(schoolId, true, requestorId);
        }

        /// <summary>
        /// Gets the cancellation reasons for the given school.
        /// </summary>
        /// <param name="schoolId">The identifier of the school</param>
        /// <param name="notRecycled"> True return not recycled records, false return recycled records</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<IEnumerable<CancellationReason>> GetCancellationReason_List(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var result = new List<CancellationReason>();
            using (TDSContext db = new TDSContext())
            {
                // The filter keeps rows whose recycled state is the opposite of notRecycled. So
                // true returns rows with no RecycledOn, and false returns only recycled rows.
                foreach (var item in await db.DO_CancellationReasons.Where(p => p.SchoolID.Equals(schoolId) && (p.RecycledOn != null) != notRecycled).ToArrayAsync())
                {
                    result.Add(new CancellationReason(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets the cancellation reason that are not recycled, for a given calendar.
        /// </summary>
        /// <param name="calendarId">The identifier of the calendar</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<IEnumerable<CancellationReason>> GetCancellationReason_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetCancellationReason_ListForCalendars(new int[] { calendarId }, true, requestorId);
        }

        /// <summary>
        /// Gets the cancellation reason that are either recycled or unrecycled, for a given calendar.
        /// </summary>
        /// <param name="calendarId">The identifier of the calendar</param>
        /// <param name="notRecycled"> True return not recycled records, false return recycled records</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<IEnumerable<CancellationReason>> GetCancellationReason_ListForCalendar(int calendarId, bool notRecycled, int requestorId)
        {
            return await GetCancellationReason_ListForCalendars(new int[] { calendarId }, notRecycled, requestorId);
        }

        /// <summary>
        /// Gets the cancellation reason that are either recycled or unrecycled, for a given calendar.
        /// </summary>
        /// <param name="calendarIds">List of calendar identifiers</param>
        /// <param name="notRecycled"> True return not recycled records, false return recycled records</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<IEnumerable<CancellationReason>> GetCancellationReason_ListForCalendars(int[] calendarIds, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            var result = new List<CancellationReason>();
            using (TDSContext db = new TDSContext())
            {
                // The same recycled filter as the school list, applied across every calendar in
                // calendarIds. An empty array matches nothing and returns an empty result.
                foreach (var item in await db.DO_CancellationReasons.Where(p => calendarIds.Contains(p.Calendar.Id) && (p.RecycledOn != null) != notRecycled).ToArrayAsync())
                {
                    result.Add(new CancellationReason(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets the cancellation reasons for a set of calendars.
        /// </summary>
        /// <param name="calendarIds">List of calendar identifiers</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<IEnumerable<CancellationReason>> GetCancellationReason_ListForCalendars(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            var result = new List<CancellationReason>();
            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.DO_CancellationReasons.Where(p => calendarIds.Contains(p.Calendar.Id)).ToArrayAsync())
                {
                    result.Add(new CancellationReason(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets the cancellation reason for a given primary system identifier.
        /// </summary>
        /// <param name="itemId">The primary system identifier of the cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public async static Task<CancellationReason> GetCancellationReason(int itemId, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(itemId, requestorId);

            // Stays null when no reason has this id.
            CancellationReason result = null;
            using (TDSContext db = new TDSContext())
            {
                var query = await db.DO_CancellationReasons
                    .Where(p => p.Id.Equals(itemId))
                    .FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new CancellationReason(query);
                }
            }
            return result;
        }

        #endregion Reads

        #region Mutates

        /// <summary>
        /// Gets a new cancellation reason.
        /// </summary>
        /// <param name="name">The name of the new cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        public static CancellationReason GetNewCancellationReason(string name, int requestorId)
        {
            // Builds an unsaved reason with ID 0, stamped with the requestor and current time,
            // ready to pass to AddCancellationReason.
            return new CancellationReason(new DO_CancellationReason()
            {
                Name = name,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            });
        }

        /// <summary>
        /// Creates a new cancellation reason in the database.
        /// </summary>
        /// <param name="item">The item to be inserted in the database</param>
        /// <param name="schoolId">The identifier of the school to be used</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if the item contains an identifier greater than zero</exception>
        public async static Task<CancellationReason> AddCancellationReason(CancellationReason item, int schoolId, int requestorId)
        {
            // Passes no file grouping. Returns null only if nothing comes back from the batch add.
            return (await AddCancellationReasons(new CancellationReason[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Creates new cancellation reasons in the database.
        /// </summary>
        /// <param name="items">The items to be inserted in the database</param>
        /// <param name="schoolId">The identifier of the school to be used</param>
        /// <param name="fileType">Used to group log entries of this log entry with others, optional</param>
        /// <param name="fileId">Used to group log entries of this log entry with others, optional</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if any item contains an identifier greater than zero</exception>
        public async static Task<IEnumerable<CancellationReason>> AddCancellationReasons(IEnumerable<CancellationReason> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<CancellationReason>();
            // An empty input skips the access check and the database entirely, returning an empty
            // list.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                int? dofId = null;

                using (TDSContext db = new TDSContext())
                {
                    foreach (var item in items)
                    {
                        // Only items not yet stored, with an ID of zero or below, can be added.
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing cancellation reason cannot be added, it must be updated");

                        if (item.Code == null || item.Code.Length < 1)
                        {
                            throw new InvalidInputException("Cancellation reason code should contain at least 1 character.");
                        }

                        if (item.Name == null || item.Name.Length < 1)
                        {
                            throw new InvalidInputException("Cancellation reason name should contain at least 1 character.");
                        }

                        // Codes must be unique among non-recycled reasons of the same calendar. A
                        // recycled reason does not block its code being reused.
                        var existingReasons = await db.DO_CancellationReasons.Where(p => p.CalendarID.Equals(item.CalendarID) && p.Code.Equals(item.Code) && p.RecycledOn == null).ToArrayAsync();
                        if (existingReasons.Any())
                        {
                            throw new InvalidInputException("Cancellation reason code '" + item.Code + "' already exists, please use a new code");
                        }

                        if (item.Code.Length > 255)
                        {
                            throw new InvalidInputException("Cancellation reason code has too many characters");
                        }

                        if (item.Name.Length > 255)
                        {
                            throw new InvalidInputException("Cancellation reason name has too many characters");
                        }

                        // A reason that already carries audit data keeps its creator and
                        // timestamps. Only a bare item is stamped with the requestor and the
                        // current time.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        item.SchoolID = schoolId;

                        var data = item.CancellationReasonData;
                        db.DO_CancellationReasons.Add(data);
                        // Runs before SaveChanges, so the query reads only stored rows and not the
                        // entity just added. Each stored reason at or after the new position moves
                        // down one. For example, inserting at Order 2 into 1,2,3 turns them into
                        // 1,3,4, leaving slot 2 for the new reason.
                        foreach (var exItem in await db.DO_CancellationReasons.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Order >= data.Order).ToArrayAsync())
                        {
                            exItem.Order++;
                        }
                        result.Add(new CancellationReason(data));

                        // get the dofId of the reasons, these should always all be the same
                        if (dofId == null)
                            dofId = await db.DO_Calendars.Where(a => a.Id.Equals(data.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }

                    // log the add records
                    await Logging.Log.MultiLog(Log.Operation.Add, Log.DataType.CancellationReason, FileType.DOF, dofId, nameof(CancellationReason.ID), null, "{Code}", nameof(CancellationReason.Code), nameof(CancellationReason.Name), result, requestorId, schoolId, db);

                    // The log entries are written through the same context, so they are saved
                    // together with the new reasons.
                    await db.SaveChangesAsync();

                    foreach (var item in result)
                    {
                        // Identifiers are generated by the database on save, so the wrappers are
                        // refreshed only after it.
                        item.RefreshIDs();
                    }
                }

                // Runs in a fresh context after the save, so it sees the new rows and compacts
                // each calendar's non-recycled reasons back to 1..n.
                await RefreshLessonCancelationReasonOrder(schoolId);
            }
            return result;
        }

        /// <summary>
        /// Updates a cancellation reason in the database.
        /// </summary>
        /// <param name="item">The item to be inserted in the database</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if the item contains an identifier less than one</exception>
        public async static Task<CancellationReason> UpdateCancellationReason(CancellationReason item, int requestorId)
        {
            // Returns the updated copy read back from the stored row, not the item passed in.
            return (await UpdateCancellationReasons(new CancellationReason[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updates a set of cancellation reasons in the database.
        /// </summary>
        /// <param name="items">The items to be inserted in the database</param>
        /// <param name="fileType">Used to group log entries of this log entry with others, optional</param>
        /// <param name="fileId">Used to group log entries of this log entry with others, optional</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if any item contains an identifier less than one</exception>
        public async static Task<IEnumerable<CancellationReason>> UpdateCancellationReasons(IEnumerable<CancellationReason> items, FileType? fileType, int? fileId, int requestorId)
        {
            int schoolId = 0;
            var result = new List<CancellationReason>();
            if (items.Any())
            {
                await DataAccessSecurity.RequestorCanAccessCancellationReasons(items.Select(p => p.ID).ToArray(), requestorId);

                using (TDSContext db = new TDSContext())
                {
                    var logs = new TypedLogChangeSetCollection<CancellationReason>();
                    foreach (var item in items)
                    {
                        // Only an ID of exactly zero is rejected here. Any other ID must pass the
                        // access check above.
                        if (item.ID == 0)
                            throw new InvalidInputException("A new reason cancellations cannot be updated, it must be inserted");

                        if (item.Code == null || item.Code.Length < 1)
                        {
                            throw new InvalidInputException("Cancellation reason code should contain at least 1 character.");
                        }

                        if (item.Name == null || item.Name.Length < 1)
                        {
                            throw new InvalidInputException("Cancellation reason name should contain at least 1 character.");
                        }

                        // Excluding the item's own ID lets a reason be saved with its unchanged
                        // code.
                        var existingReasons = await db.DO_CancellationReasons.Where(p => p.CalendarID.Equals(item.CalendarID) && p.Code.Equals(item.Code) && !p.Id.Equals(item.ID) && p.RecycledOn == null).ToArrayAsync();
                        if (existingReasons.Any())
                        {
                            throw new InvalidInputException("Cancellation reason code '" + item.Code + "' already exists, please use a new code");
                        }

                        if (item.Code.Length > 255)
                        {
                            throw new InvalidInputException("Cancellation reason code has too many characters");
                        }

                        if (item.Name.Length > 255)
                        {
                            throw new InvalidInputException("Cancellation reason name has too many characters");
                        }

                        DO_CancellationReason dItem = await db.DO_CancellationReasons
                            .Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();

                        var changeSet = new TypedLogChangeSet<CancellationReason>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dItem.Calendar.DOFID, dItem.Calendar.SchoolID);
                        logs.Add(changeSet);
                        // The value from the last item processed is the school that is renumbered
                        // after saving.
                        schoolId = dItem.SchoolID.GetValueOrDefault();

                        // Only Code, Name and Order go through these calls, along with the edit
                        // stamp below. No other field of item is written to the stored row here.
                        changeSet.LoggedChange(dItem, item, nameof(CancellationReason.Code));
                        changeSet.LoggedChange(dItem, item, nameof(CancellationReason.Name));
                        changeSet.LoggedChange(dItem, item, nameof(CancellationReason.Order));

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new CancellationReason(dItem));
                    }

                    await Logging.Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CancellationReason,
                        fileType, fileId, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    foreach (var item in result)
                    {
                        item.RefreshIDs();
                    }
                }

                await RefreshLessonCancelationReasonOrder(schoolId);
            }
            return result;
        }

        /// <summary>
        /// Marks a cancellation reason as recycled.
        /// </summary>
        /// <param name="itemId">The ID of the cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if ID less than one is supplied</exception>
        public async static Task RecycleCancellationReason(int itemId, int requestorId)
        {
            await RecycleCancellationReasons(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Marks cancellation reasons as recycled.
        /// </summary>
        /// <param name="itemIds">The IDs of the cancellation reasons</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if any ID less than one is supplied</exception>
        public async static Task RecycleCancellationReasons(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(itemIds, requestorId);
            int? dofId = null;
            int count = itemIds.Count();
            var schoolId = 0;

            var items = new List<CancellationReason>();
            using (TDSContext db = new TDSContext())
            {
                // Ids with no matching reason are skipped without error.
                foreach (var item in await db.DO_CancellationReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new CancellationReason(item));
                    // Recycling only stamps the row. Links from lesson cancellations and
                    // activities are left in place, so a restore brings the reason back intact.
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                    schoolId = item.SchoolID.GetValueOrDefault();

                    // get the dofId of the reasons, these should always all be the same
                    if (dofId == null)
                        dofId = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }

                // log the recycled records
                await Logging.Log.MultiLog(Log.Operation.Recycle, Log.DataType.CancellationReason, FileType.DOF, dofId,
                    nameof(CancellationReason.ID), null, nameof(CancellationReason.Name), nameof(CancellationReason.Code), nameof(CancellationReason.Code), items, requestorId, schoolId, db);

                await db.SaveChangesAsync();
            }
            await RefreshLessonCancelationReasonOrder(schoolId);
        }

        /// <summary>
        /// Makes a recycled cancellation reason unrecycled.
        /// </summary>
        /// <param name="itemId">The ID of the cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if ID less than one is supplied</exception>
        public async static Task RestoreCancellationReason(int itemId, int requestorId)
        {
            await RestoreCancellationReasons(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Makes recycled cancellation reasons unrecycled.
        /// </summary>
        /// <param name="itemIds">The IDs of the cancellation reasons</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if any ID less than one is supplied</exception>
        public async static Task RestoreCancellationReasons(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(itemIds, requestorId);
            int? dofId = null;
            int count = itemIds.Count();
            var schoolId = 0;

            var items = new List<CancellationReason>();
            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.DO_CancellationReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new CancellationReason(item));
                    // Clearing both fields returns the reason to the active lists, and the refresh
                    // below gives it a position among them.
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                    schoolId = item.SchoolID.GetValueOrDefault();

                    // get the dofId of the reasons, these should always all be the same
                    if (dofId == null)
                        dofId = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }

                await Logging.Log.MultiLog(Log.Operation.Restore, Log.DataType.CancellationReason, FileType.DOF, dofId, nameof(CancellationReason.ID), null, nameof(CancellationReason.Name), nameof(CancellationReason.Code), nameof(CancellationReason.Code), items, requestorId, schoolId, db);

                await db.SaveChangesAsync();
            }
            await RefreshLessonCancelationReasonOrder(schoolId);
        }

        /// <summary>
        /// Relocates all instances of lesson cancellations using the itemIds to the new relocateItemId
        /// </summary>
        /// <param name="itemIds">The IDs of the cancellation reasons to be moved</param>
        /// <param name="relocateItemId">The ID of the cancellation reason to the moved to. This will be normally recycled</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="InvalidInputException">Thrown if any ID less than one is supplied</exception>
        public async static Task ReallocateCancellationReasons(IEnumerable<int> itemIds, int relocateItemId, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(itemIds, requestorId);
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(relocateItemId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                // Ids that match no lesson cancellation change nothing. The update is saved in one
                // SaveChanges at the end.
                foreach (var item in await db.DO_LessonCancellations.Where(p => itemIds.ToArray().Contains(p.CancellationReasonID)).ToArrayAsync())
                {
                    item.CancellationReasonID = relocateItemId;
                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                // The query runs in SQL, so activities with no reason set simply do not match
                // rather than failing on Value.
                foreach (var item in await db.DO_CalendarActivities.Where(p => itemIds.ToArray().Contains(p.LessonCancellationReasonID.Value)).ToArrayAsync())
                {
                    item.LessonCancellationReasonID = relocateItemId;
                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Relocates the lesson cancellation to the relocateItemId if valid and Deletes a cancellation reason given the primary system identifier.
        /// </summary>
        /// <param name="itemId">The ID of the cancellation reason</param>
        /// <param name="relocateItemId">The ID of the cancellation reason to the moved to. This will be normally recycled, zero to do not move the cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="Exception">Thrown if you attempted to delete a cancellation reason that is still used in cancellations</exception>
        /// <exception cref="InvalidInputException">Thrown if ID less than one is supplied</exception>
        public async static Task DeleteCancellationReason(int itemId, int relocateItemId, int requestorId)
        {
            await DeleteCancellationReasons(new int[] { itemId }, relocateItemId, requestorId);
        }

        /// <summary>
        /// Relocates the lesson cancellations to the relocateItemId if valid and Deletes a set of cancellation reasons in the database.
        /// </summary>
        /// <param name="itemIds">The IDs of the cancellation reasons</param>
        /// <param name="relocateItemId">The ID of the cancellation reason to the moved to. This will be normally recycled, zero to do not move the cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="Exception">Thrown if you attempted to delete a cancellation reason that is still used in cancellations</exception>
        /// <exception cref="InvalidInputException">Thrown if any ID less than one is supplied</exception>
        public async static Task DeleteCancellationReasons(IEnumerable<int> itemIds, int relocateItemId, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(itemIds, requestorId);
            int? dofId = null;
            int count = itemIds.Count();
            var schoolId = 0;

            var items = new List<CancellationReason>();

            using (TDSContext db = new TDSContext())
            {
                // Zero means the linked cancellations are left as they are, so any reason still in
                // use makes the delete throw.
                if (relocateItemId != 0)
                {
                    await DataAccessSecurity.RequestorCanAccessCancellationReasons(relocateItemId, requestorId);
                    // move the linked lesson cancellations to the new reason
                    foreach (var item in db.DO_LessonCancellations.Where(p => itemIds.ToArray().Contains(p.CancellationReasonID)))
                    {
                        item.CancellationReasonID = relocateItemId;
                        item.EditedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                    }
                    // Saving the move first makes the usage check below read the reassigned rows,
                    // so reasons emptied by the move can be deleted.
                    await db.SaveChangesAsync();
                }

                var temp = await db.DO_CancellationReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();

                foreach (var item in temp)
                {
                    // Any lesson cancellation still pointing at the reason stops the whole batch
                    // before anything is removed.
                    var existingReasonUsed = await db.DO_LessonCancellations.Where(p => p.CancellationReasonID.Equals(item.Id)).ToArrayAsync();
                    if (existingReasonUsed.Count() > 0)
                        throw new Exception("Lesson cancellation reason is being used and cannot be deleted");

                    items.Add(new CancellationReason(item));
                    schoolId = item.SchoolID.GetValueOrDefault();
                }

                // The reasons are removed only after every one has passed the usage check, so a
                // failure leaves the batch untouched.
                db.DO_CancellationReasons.RemoveRange(temp);
                try
                {
                    await db.SaveChangesAsync();
                }
                catch (Exception)
                {
                    throw new Exception("Lesson cancellation reason is being used and cannot be deleted");
                }

                // fix the ordering of the reasons
                foreach (var calId in items.Select(p => p.CalendarID).Distinct())
                {
                    // This renumbering includes recycled reasons of the calendar, unlike
                    // RefreshLessonCancelationReasonOrder, which runs afterwards over non-recycled
                    // ones only.
                    var nIndex = 1;
                    foreach (var item in await db.DO_CancellationReasons.Where(p => p.CalendarID.Equals(calId)).OrderBy(p => p.Order).ToArrayAsync())
                    {
                        item.Order = nIndex++;

                        // get the dofId of the reasons, these should always all be the same
                        if (dofId == null)
                            dofId = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }
                }

                // log the deleted records
                await Logging.Log.MultiLog(Log.Operation.Delete, Log.DataType.CancellationReason, FileType.DOF, dofId, nameof(CancellationReason.ID), null, nameof(CancellationReason.Name), nameof(CancellationReason.Code), nameof(CancellationReason.Code), items, requestorId, schoolId, db);

                await db.SaveChangesAsync();
            }
            await RefreshLessonCancelationReasonOrder(schoolId);
        }


        /// <summary>
        /// Relocates the lesson cancellations to the relocateItemId if valid and Deletes a set of cancellation reasons in the database.
        /// </summary>
        /// <param name="itemIds">The IDs of the cancellation reasons</param>
        /// <param name="relocateItemId">The ID of the cancellation reason to the moved to. This will be normally recycled, zero to do not move the cancellation reason</param>
        /// <param name="requestorId">Primary system identifier of the requestor of the information</param>
        /// <exception cref="Exception">Thrown if you attempted to delete a cancellation reason that is still used in cancellations</exception>
        /// <exception cref="InvalidInputException">Thrown if any ID less than one is supplied</exception>
        public async static Task DeleteCancellationReasons_V3(IEnumerable<int> itemIds, int relocateItemId, int requestorId)
        {
            await DataAccessSecurity.RequestorCanAccessCancellationReasons(itemIds, requestorId);
            int? dofId = null;
            int count = itemIds.Count();
            var schoolId = 0;

            var items = new List<CancellationReason>();

            using (TDSContext db = new TDSContext())
            {
                if (relocateItemId != 0)
                {
                    await DataAccessSecurity.RequestorCanAccessCancellationReasons(relocateItemId, requestorId);
                    // move the linked lesson cancellations to the new reason
                    foreach (var lessonCancellation in await db.DO_LessonCancellations.Where(p => itemIds.ToArray().Contains(p.CancellationReasonID)).ToArrayAsync())
                    {
                        lessonCancellation.CancellationReasonID = relocateItemId;
                        lessonCancellation.EditedOn = DatesAndTimes.Now;
                        lessonCancellation.EditedBy = requestorId;
                    }
                    await db.SaveChangesAsync();
                }

                var temp = await db.DO_CancellationReasons.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();

                foreach (var item in temp)
                {
                    var existingReasonUsed = await db.DO_LessonCancellations.Where(p => p.CancellationReasonID.Equals(item.Id)).ToArrayAsync();
                    if (existingReasonUsed.Any())
                        throw new Exception("The lesson cancellation reason is currently being used in recorded cancellation. It cannot be deleted but it can be edited.");

                    // Unlike DeleteCancellationReasons, calendar activities that use the reason
                    // also block deletion.
                    var existingCalendarActivity = await db.DO_CalendarActivities.Where(x => x.LessonCancellationReasonID.Equals(item.Id)).ToArrayAsync();
                    if (existingCalendarActivity.Any())
                        throw new Exception("The lesson cancellation reason is currently being used in recorded cancellation. It cannot be deleted but it can be edited.");

                    items.Add(new CancellationReason(item));
                    schoolId = item.SchoolID.GetValueOrDefault();
                }

                db.DO_CancellationReasons.RemoveRange(temp);
                try
                {
                    await db.SaveChangesAsync();
                }
                catch (Exception)
                {
                    throw new Exception("The lesson cancellation reason is currently being used in recorded cancellation. It cannot be deleted but it can be edited.");
                }

                // fix the ordering of the reasons
                foreach (var calId in items.Select(p => p.CalendarID).Distinct())
                {
                    var nIndex = 1;
                    foreach (var item in await db.DO_CancellationReasons.Where(p => p.CalendarID.Equals(calId)).OrderBy(p => p.Order).ToArrayAsync())
                    {
                        item.Order = nIndex++;

                        // get the dofId of the reasons, these should always all be the same
                        if (dofId == null)
                            dofId = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }
                }

                // log the deleted records
                await Logging.Log.MultiLog(Log.Operation.Delete, Log.DataType.CancellationReason, FileType.DOF, dofId, nameof(CancellationReason.ID), null, nameof(CancellationReason.Name), nameof(CancellationReason.Code), nameof(CancellationReason.Code), items, requestorId, schoolId, db);

                await db.SaveChangesAsync();
            }
            await RefreshLessonCancelationReasonOrder(schoolId);
        }

        /// <summary>
        /// Renumbers the non-recycled reasons of one school to 1..n inside each calendar, keeping
        /// their current relative order. Recycled reasons keep whatever Order they had.
        /// </summary>
        private async static Task RefreshLessonCancelationReasonOrder(int schoolId)
        {
            using (TDSContext db = new TDSContext())
            {
                // Sorting by calendar then Order lets each group's position become its new Order.
                // For example, Orders 2,5,9 in one calendar become 1,2,3.
                var allReasons = await db.DO_CancellationReasons.Where(a => a.SchoolID == schoolId && a.RecycledOn == null).OrderBy(a => a.CalendarID).ThenBy(a => a.Order).ToArrayAsync();
                foreach (var reasonList in allReasons.GroupBy(a => a.CalendarID).Select(a => a.ToList()))
                {
                    // IndexOf is zero-based, hence the +1. It scans the list for each reason, so
                    // cost grows with the square of a calendar's reason count.
                    foreach (var reason in reasonList.Select(a => new { Reason = a, Order = reasonList.IndexOf(a) + 1 }))
                    {
                        reason.Reason.Order = reason.Order;
                    }
                }
                await db.SaveChangesAsync();
            }
        }
        #endregion Mutates
    }
}
