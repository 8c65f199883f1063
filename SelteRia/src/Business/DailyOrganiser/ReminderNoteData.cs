/*
 * Reads and writes reminder messages for the daily organiser, converting between
 * DO_ReminderMessage database rows and ReminderMessage models. Each public method that reads or
 * changes data first runs a DataAccessSecurity check on the school, calendar or message IDs
 * involved, then works inside its own short-lived TDSContext. Add and Update skip the check, and
 * all other work, when given no items. Single-item methods hand off to their batch versions. After
 * every insert, update, recycle, restore or delete, RefreshReminderMessageOrder renumbers Order
 * for one school, and the change is recorded through Log.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
	/// <summary>
	/// Business Class for ReminderMessage
	/// </summary>
	public partial class ReminderNoteData
	{

		/* #################################
		 * ########## READ-ONLY   ##########
		 * #################################*/

		#region Read-Only

		/// <summary>
		/// Returns the ReminderNote count for a school
		/// </summary>
		/// <param name="schoolId">School.ID</param>
		/// <param name="requestorId">UserProfile.ID of reuqestor</param>
		/// <returns>Integer</returns>
		public static async Task<int> GetReminderMessageCount(int schoolId, int requestorId)
		{
            // The access check runs before any query, so a refused requestor never reaches the
            // database.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int result = 0;
			using (TDSContext db = new TDSContext())
			{
				// The school is matched through the Calendar navigation, not the row's own
				// SchoolID column. Recycled messages are counted too.
				result = await db.DO_ReminderMessages.Where(p => p.Calendar.SchoolID.Equals(schoolId)).CountAsync();
			}
			return result;
		}

		/// <summary>
		/// Returns the ReminderNote for a school
		/// </summary>
		/// <param name="schoolId">School.ID</param>
		/// <param name="requestorId">UserProfile.ID of reuqestor</param>
		/// <returns>Array of SelteRia.Model.Daily.ReminderMessage</returns>
		public static async Task<IEnumerable<ReminderMessage>> GetReminderMessage_List(int schoolId, int requestorId)
		{
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var result = new List<ReminderMessage>();
            using (TDSContext db = new TDSContext())
            {
                // Recycled messages are included; the calendar-based overload can filter them out.
                foreach (DO_ReminderMessage item in await db.DO_ReminderMessages.Where(p => p.Calendar.SchoolID.Equals(schoolId)).ToArrayAsync())
                {
                    result.Add(new ReminderMessage(item));
                }
            }
            return result.ToArray();
        }

		/// <summary>
		/// Returns the ReminderNote for a calendar
		/// </summary>
		/// <param name="calendarId">Calendar.ID</param>
		/// <param name="notRecycled">If True will only return non-recycled item </param>
		/// <param name="requestorId">UserProfile.ID of reuqestor</param>
		/// <returns>Array of SelteRia.Model.Daily.ReminderMessage</returns>
		public static async Task<IEnumerable<ReminderMessage>> GetReminderMessage_List(int calendarId, bool notRecycled, int requestorId)
		{
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            var result = new List<ReminderMessage>();
            using (TDSContext db = new TDSContext())
            {
                // The inequality selects one side only. With notRecycled = true, RecycledOn must
                // be empty, so only live messages are returned. With false, RecycledOn must have a
                // value, so only recycled messages are returned, not all of them.
                foreach (DO_ReminderMessage item in await db.DO_ReminderMessages.Where(p => p.CalendarID.Equals(calendarId) && p.RecycledOn.HasValue != notRecycled).ToArrayAsync())
                {
                    result.Add(new ReminderMessage(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns all ReminderNote for a calendar
        /// </summary>
        /// <param name="calendarId">Calendar.ID</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        /// <returns>Array of SelteRia.Model.Daily.ReminderMessage</returns>
        public static async Task<IEnumerable<ReminderMessage>> GetReminderMessage_ListForCalendar(int calendarId, int requestorId)
		{
			// The single ID is wrapped in a one-element array so the batch method does both the
			// access check and the query.
			return await GetReminderMessage_ListForCalendars(new int[] { calendarId }, requestorId);
        }

        /// <summary>
        /// Returns all ReminderNote for mutliple calendars
        /// </summary>
        /// <param name="calendarIds">Array of Calendar.ID</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        /// <returns>Array of SelteRia.Model.Daily.ReminderMessage</returns>
        public static async Task<IEnumerable<ReminderMessage>> GetReminderMessage_ListForCalendars(int[] calendarIds, int requestorId)
		{
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            var result = new List<ReminderMessage>();
            using (TDSContext db = new TDSContext())
            {
                // Contains on the in-memory array becomes a set test in the query. Recycled
                // messages are not filtered out.
                foreach (DO_ReminderMessage item in await db.DO_ReminderMessages.Where(p => calendarIds.Contains(p.Calendar.Id)).ToArrayAsync())
                {
                    result.Add(new ReminderMessage(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns a single reminder note
        /// </summary>
        /// <param name="itemId">ReminderMessage.ID</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        /// <returns>Instance of SelteRia.Model.Daily.ReminderMessage</returns>
        public static async Task<ReminderMessage?> GetReminderMessage(int itemId, int requestorId)
		{
            await DataAccessSecurity.CheckReminderMessage(itemId, requestorId);

            ReminderMessage? result = null;
			using (TDSContext db = new TDSContext())
			{
				// Take(1) means the loop body runs at most once, so the result stays null when no
				// row has this ID.
				foreach (DO_ReminderMessage item in await db.DO_ReminderMessages.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync())
				{
					result = new ReminderMessage(item);
				}
			}
            return result;
        }

        #endregion

        /* #################################
         * ########## READ-WRITE  ##########
         * #################################*/

        #region Read-Write

        /// <summary>
        /// Gets a new ReminderMessage, ready for inserting
        /// </summary>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        /// <returns>Instance of SelteRia.Model.Daily.ReminderMessage</returns>
        public static ReminderMessage GetNewReminderMessage(int requestorId)
		{
            // Builds an unsaved model: ID 0 marks it as new for AddReminderMessages, and the
            // timestamps and audit fields default to now and the requestor. No database call is
            // made, so there is no access check here.
            return new ReminderMessage(new DO_ReminderMessage()
            {
                Id = 0,
                SchoolID = 0,
                CalendarID = 0,
                Content = null,
                Date = DatesAndTimes.Now,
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
        /// Save a single ReminderMessage entry to the DB
        /// </summary>
        /// <param name="item">Instance of SelteRia.Model.Daily.ReminderMessage</param>
        /// <param name="schoolId">School.ID</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        public static async Task<ReminderMessage> AddReminderMessage(ReminderMessage item, int schoolId, int requestorId)
        {
            // Passes no file type or file ID, so the add is logged without a source file.
            // FirstOrDefault gives the one inserted model back.
            return (await AddReminderMessages(new ReminderMessage[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Save a set of new ReminderMessage entries to the DB
        /// </summary>
        /// <param name="items">List of SelteRia.Model.Daily.ReminderMessage, to be inserted</param>
        /// <param name="schoolId">School.ID</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        public static async Task<IEnumerable<ReminderMessage>> AddReminderMessages(IEnumerable<ReminderMessage> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<ReminderMessage>();
            // An empty set returns an empty list without checking access, opening a context or
            // renumbering.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                using (TDSContext db = new TDSContext())
                {
                    foreach (ReminderMessage item in items)
                    {
                        // A positive ID means the row already exists, so it is rejected. Because
                        // the throw comes before SaveChangesAsync, nothing from this batch is
                        // written, even items added to the context earlier.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing reminder message cannot be inserted, it must be updated");
                        }
                        // Access is checked for each item's own calendar, in addition to the
                        // school check above.
                        await DataAccessSecurity.CheckCalendarAccess(item.CalendarID, requestorId);
                        // The audit fields are stamped here only when HasData is false; otherwise
                        // the values already on the model are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }
                        // The schoolId argument overwrites whatever SchoolID the item carried.
                        item.SchoolID = schoolId;
                        // Dropping the time part lets the Date.Date comparison in the next line
                        // group messages by day.
                        item.Date = item.Date.Date;
                        // Puts the message after the highest existing Order for the same calendar
                        // and day. For example, with existing orders 1 and 3 it becomes 4; with
                        // none, the null Max falls back to 0 and it becomes 1. The query reads
                        // saved rows only, and RefreshReminderMessageOrder renumbers everything
                        // afterwards.
                        item.Order = (db.DO_ReminderMessages.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Date.Date.Equals(item.Date)).Select(a => (int?)a.Order).Max() ?? 0) + 1;
                        db.DO_ReminderMessages.Add(item.ReminderMessageData);
                        result.Add(item);
                    }
                    // One save inserts the whole batch, so either every item is stored or the call
                    // fails.
                    await db.SaveChangesAsync();
                    foreach (ReminderMessage item in result)
                    {
                        // RefreshIDs runs only after the save, once the inserted rows have their
                        // database keys.
                        item.RefreshIDs();
                    }
                    // Logging happens after the save, so the logged models carry the saved IDs.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.ReminderMessage, fileType, fileId, "ID", "{Date}", "ID", "Content", result.ToArray(), requestorId);
                }
                // Renumbering runs after this context is disposed, so it reads the rows just
                // inserted.
                await RefreshReminderMessageOrder(schoolId);
            }
            return result;
        }

        /// <summary>
        /// Save a single ReminderMessage entry, to an existing one, in the DB (must have an ID defined)
        /// </summary>
        /// <param name="item">Instance of SelteRia.Model.Daily.ReminderMessage, to be updated</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        public static async Task<ReminderMessage?> UpdateReminderMessage(ReminderMessage item, int requestorId)
		{
            // Passes no file type or file ID; FirstOrDefault returns the single updated model.
            return (await UpdateReminderMessages(new ReminderMessage[] { item }, null, null, requestorId )).FirstOrDefault();
        }

        /// <summary>
        /// Update a set of ReminderMessage entries, to existing ones, in the DB (must each have an ID defined)
        /// </summary>
        /// <param name="items">List of SelteRia.Model.Daily.ReminderMessage, to be updated</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        public static async Task<IEnumerable<ReminderMessage?>> UpdateReminderMessages(IEnumerable<ReminderMessage> items, FileType? fileType, int? fileId, int requestorId)
		{
            // Stays 0 when items is empty. Otherwise it ends up holding the school of the last
            // item processed, and only that school is renumbered at the end.
            int schoolId = 0;
            var result = new List<ReminderMessage?>();
            if (items.Any())
            {
                // All IDs are checked together before any row is loaded.
                await DataAccessSecurity.CheckReminderMessage(items.Select(p => p.ID).ToArray(), requestorId);
                using (TDSContext db = new TDSContext())
                {
                    var logs = new TypedLogChangeSetCollection<ReminderMessage>();
                    foreach (ReminderMessage item in items)
                    {
                        // ID 0 marks an unsaved message. The throw comes before SaveChangesAsync,
                        // so no part of the batch is saved.
                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new reminder messages cannot be updated, it must be inserted");
                        }

                        // The stored row is read again so the change set can compare old values
                        // against the incoming model.
                        var dItem = await db.DO_ReminderMessages.Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();
                        // Each change set is tagged with the stored row's calendar DOFID and
                        // school, taken from before the edit.
                        var changeSet = new TypedLogChangeSet<ReminderMessage>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dItem.Calendar.DOFID, dItem.Calendar.SchoolID);
                        logs.Add(changeSet);

						// Set Order
						if (!dItem.Date.Date.Equals(item.Date.Date) || !dItem.CalendarID.Equals(item.CalendarID))
							item.Order = (db.DO_ReminderMessages.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Date.Date.Equals(item.Date.Date)).Select(a => (int?)a.Order).Max() ?? 0) + 1;
						// A new Order is computed only when the day or calendar changed. That case
						// works like an insert at the end of the target day; otherwise the
						// incoming Order is compared as is.
						schoolId = dItem.SchoolID;

						// Truncated before the Date comparison below, so a time-of-day difference
						// alone is not logged as a change.
						item.Date = item.Date.Date;
                        // Only Content, Date and Order are passed to LoggedChange for this row.
                        changeSet.LoggedChange(dItem, item, "Content");
                        changeSet.LoggedChange(dItem, item, "Date");
                        changeSet.LoggedChange(dItem, item, "Order");
                        // The audit stamp is set on the tracked row, so it is saved by the
                        // SaveChangesAsync below.
                        dItem.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        // The returned model is built from the tracked row, not from the incoming
                        // item.
                        result.Add(new ReminderMessage(dItem));
                    }
                    // The change sets are logged using this same context before the save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.ReminderMessage, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();
                    foreach (ReminderMessage item in result)
                    {
                        item.RefreshIDs();
                    }
                }
                // Renumbers the one school recorded in schoolId, after the context is closed.
                await RefreshReminderMessageOrder(schoolId);
            }
			return result;
        }

		/// <summary>
		/// Recycles the specified ReminderMessage item
		/// </summary>
		/// <param name="itemId">ReminderMessage.ID</param>
		/// <param name="requestorId">UserProfile.ID of reuqestor</param>
		public static async Task RecycleReminderMessage(int itemId, int requestorId)
		{
            await RecycleReminderMessages(new int[] { itemId }, requestorId);
        }

		/// <summary>
		/// Recycles the specified ReminderMessage items
		/// </summary>
		/// <param name="itemIds">ReminderMessage.ID values</param>
		/// <param name="requestorId">UserProfile.ID of reuqestor</param>
		public static async Task RecycleReminderMessages(IEnumerable<int> itemIds, int requestorId)
		{
            // IDs that match no row are skipped without error, because the query below only
            // returns rows that exist.
            await DataAccessSecurity.CheckReminderMessage(itemIds, requestorId);
            int schoolId = 0;
            int? dofId = null;
            var items = new List<ReminderMessage>();
			using (TDSContext db = new TDSContext())
			{
				// Each row is loaded tracked, so setting RecycledOn marks it for the save below.
				foreach (DO_ReminderMessage item in await db.DO_ReminderMessages.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
				{
                    // The model is built before the recycle fields are set.
                    items.Add(new ReminderMessage(item));
					item.RecycledOn = DatesAndTimes.Now;
					item.RecycledBy = requestorId;
                    schoolId = item.SchoolID;
                    // Only the first row's calendar is used to look up the DOF ID for the log,
                    // even if the rows span several calendars.
                    if (dofId == null)
                    {
                        dofId = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }
                }
				await db.SaveChangesAsync();
			}
            // Recycled rows are excluded from renumbering, so the remaining messages close the
            // gap. For example, live orders 1, 2, 3 with 2 recycled become 1, 2.
            await RefreshReminderMessageOrder(schoolId);
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.ReminderMessage, ImportExport.FileType.DOF, dofId, "ID", "{Content}", "ID", "Content", items.ToArray(), requestorId);
        }

		/// <summary>
		/// Restores the specified ReminderMessage item
		/// </summary>
		/// <param name="itemId">ReminderMessage.ID</param>
		/// <param name="requestorId">UserProfile.ID of reuqestor</param>
		public static async Task RestoreReminderMessage(int itemId, int requestorId)
		{
            await RestoreReminderMessages(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Restores the specified ReminderMessage items
        /// </summary>
        /// <param name="itemIds">ReminderMessage.ID values</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        public static async Task RestoreReminderMessages(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckReminderMessage(itemIds, requestorId);
            int? dofId = null;
            int schoolId = 0;
            var items = new List<ReminderMessage>();
			using (TDSContext db = new TDSContext())
			{
				// Restoring clears RecycledOn and RecycledBy and keeps the old Order. The
				// renumbering below then slots the message back in among the live ones by date and
				// that Order.
				foreach (DO_ReminderMessage item in await db.DO_ReminderMessages.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
				{
                    items.Add(new ReminderMessage(item));
                    // The model was built before the recycle fields are cleared.
                    item.RecycledOn = null;
					item.RecycledBy = null;
					schoolId = item.SchoolID;
                    if (dofId == null)
                    {
                        dofId = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }
                }
				await db.SaveChangesAsync();
			}
			// As in the other writes, schoolId comes from the last row found. It stays 0 if none
			// matched.
			await RefreshReminderMessageOrder(schoolId);
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.ReminderMessage, ImportExport.FileType.DOF, dofId, "ID", "{Content}", "ID", "Content", items.ToArray(), requestorId);
        }

		/// <summary>
		/// Deletes the specified ReminderMessage item
		/// </summary>
		/// <param name="itemId">ReminderMessage.ID</param>
		/// <param name="requestorId">UserProfile.ID of reuqestor</param>
		public static async Task DeleteReminderMessage(int itemId, int requestorId)
		{
            await DeleteReminderMessages(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Deletes the specified ReminderMessage items
        /// </summary>
        /// <param name="itemIds">ReminderMessage.ID values</param>
        /// <param name="requestorId">UserProfile.ID of reuqestor</param>
        public static async Task DeleteReminderMessages(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckReminderMessage(itemIds, requestorId);            
            int? dofId = null;
            int schoolId = 0;
            var items = new List<ReminderMessage>();
			using (TDSContext db = new TDSContext())
			{
				// The rows are materialised first so they can be logged and then removed as a set.
				var temp = await db.DO_ReminderMessages.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
				foreach (DO_ReminderMessage item in temp)
				{
                    items.Add(new ReminderMessage(item));
                    schoolId = item.SchoolID;
                    if (dofId == null)
                    {
                        dofId = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }
                }
				// The rows are removed outright, not marked as recycled, and the log below is
				// written only after the save succeeds.
				db.DO_ReminderMessages.RemoveRange(temp);
				await db.SaveChangesAsync();
			}

            // Renumbering after removal closes the gaps left by the deleted rows.
            await RefreshReminderMessageOrder(schoolId);
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.ReminderMessage, ImportExport.FileType.DOF, dofId, "ID", "{Content}", "ID", "Content", items.ToArray(), requestorId);
        }
        
        /// <summary>
        /// Rewrites Order for every live message in the school so that each calendar's messages run
        /// 1, 2, 3 and so on. Recycled messages keep whatever Order they had.
        /// </summary>
        private static async Task RefreshReminderMessageOrder(int schoolId)
        {
			using (TDSContext db = new TDSContext())
			{
				// Sorting happens in the query, and grouping by calendar happens in memory.
				// GroupBy keeps the sorted order inside each group, so position within the group
				// follows date and then the old Order.
				var reminderMessages = (await db.DO_ReminderMessages.Where(p => p.SchoolID == schoolId && !p.RecycledOn.HasValue).OrderBy(p => p.CalendarID).ThenBy(p => p.Date).ThenBy(p => p.Order).ToArrayAsync()).GroupBy(a => a.CalendarID).Select(a => a.ToList());
                
                foreach (var group in reminderMessages)
                {
					// Numbering runs across the whole calendar, not per day. For example, Monday
					// orders 1 and 2 plus Tuesday order 1 become 1, 2 and 3. An add on Tuesday
					// then takes Max 3 + 1 = 4.
					foreach (var item in group.Select(a => new { Reminder = a, Order = group.IndexOf(a) + 1 }))
                    {
                        item.Reminder.Order = item.Order;
                    }
                }
                await db.SaveChangesAsync();
            }
        }
        #endregion

    }
}
