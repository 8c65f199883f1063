/*
 * Reads, creates, updates and deletes the days on which calendar activities are held, each wrapped
 * as a CalendarActivityDay. Every public method awaits a DataAccessSecurity check for the school,
 * calendar, activity or day before it opens its own primary TDSContext, and no context is shared
 * between calls. Days reach a calendar and school only through their activity, so most queries
 * join day to activity and, where the school is needed, activity to calendar. Writes build their
 * log entries in the same context before SaveChangesAsync, tagged with the DOF ID of the calendar
 * that the first resolved activity belongs to. RecycledOn marks soft-deleted days and activities,
 * and each query chooses its own filter on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Logging;
using static SelteRia.Logging.Log;
using System.Transactions;
using System.Data.Common;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using static SelteRia.Business.ImportExport;
using SelteRia.Data;



namespace SelteRia.Business.DailyOrganiser
{
    #region CalendarActivityDay Methods

    public class CalendarActivityDayData
    {

        #region GetCalendarActivityDay...

        /// <summary>
        /// Counts every day row under any calendar of the school, recycled or not, because no
        /// RecycledOn filter is applied at any level of the join.
        /// </summary>
        public static async Task<int> GetCalendarActivityDayCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            int result;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // This counts the activity days of every calendar for the school.
                result = await (from d in db.DO_CalendarActivityDays
                                join a in db.DO_CalendarActivities on d.CalendarActivityID equals a.Id
                                join c in db.DO_Calendars on a.CalendarID equals c.Id
                                where c.SchoolID == schoolId
                                select d).CountAsync();
            }
            return result;
        }

        /// <summary>
        /// Returns all days of one calendar, including recycled days and days of recycled
        /// activities; if no rows match, the empty list created up front is returned rather than
        /// null.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_List(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarActivityDay> result = new List<CalendarActivityDay>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await (from p in db.DO_CalendarActivityDays
                                  join a in db.DO_CalendarActivities on p.CalendarActivityID equals a.Id
                                  where a.CalendarID == calendarId
                                  select p).ToArrayAsync();

                if (data != null && data.Length != 0)
                    result = data.Select(item => new CalendarActivityDay(item)).ToList();
            }
            return result;
        }

        /// <summary>
        /// notRecycled picks exactly one side of the soft delete. True returns only days with no
        /// RecycledOn, while false returns only days that have one, which makes it suitable for
        /// listing a recycle bin. Only the day's RecycledOn is tested, not the activity's or the
        /// calendar's.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_List(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<CalendarActivityDay> result = new List<CalendarActivityDay>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await (from i in db.DO_CalendarActivityDays
                                  join a in db.DO_CalendarActivities on i.CalendarActivityID equals a.Id
                                  join p in db.DO_Calendars on a.CalendarID equals p.Id
                                  where (p.SchoolID == schoolId) && ((notRecycled && i.RecycledOn.HasValue == false) || (!notRecycled && i.RecycledOn.HasValue == true))
                                  select i).ToArrayAsync();
                if (data != null && data.Length != 0)
                    result = data.Select(item => new CalendarActivityDay(item)).ToList();
            }
            return result;
        }

        /// <summary>
        /// A default DateTime (DateTime.MinValue) turns off the date filter, so passing default
        /// returns every date of the calendar. Any other value must equal the stored Date exactly,
        /// including its time part. The notRecycled rule is the same as in the school-wide
        /// overload.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_List(int calendarId, DateTime date, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarActivityDay> result = new List<CalendarActivityDay>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await (from p in db.DO_CalendarActivityDays
                                  join a in db.DO_CalendarActivities on p.CalendarActivityID equals a.Id
                                  where (date == default(DateTime) || p.Date == date) && (a.CalendarID == calendarId) && ((notRecycled && p.RecycledOn.HasValue == false) || (!notRecycled && p.RecycledOn.HasValue == true))
                                  select p).ToArrayAsync();
                if (data != null && data.Length != 0)
                    result = data.Select(item => new CalendarActivityDay(item)).ToList();
            }
            return result;
        }

        /// <summary>
        /// A null activityIds skips both the access checks and the query and returns null, not an
        /// empty collection. Otherwise each ID is checked one at a time before the single query
        /// runs. Recycled days are excluded, but days of recycled activities are still returned,
        /// ordered by Date.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForActivities(IEnumerable<int> activityIds, int requestorId)
        {
            CalendarActivityDay[] result = null;

            if (activityIds != null)
            {
                foreach (var activityId in activityIds)
                    await DataAccessSecurity.CheckCalendarActivityAccess(activityId, requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    result = await (from p in db.DO_CalendarActivityDays
                                    where (activityIds.Contains(p.CalendarActivityID)) && (!p.RecycledOn.HasValue)
                                    orderby p.Date
                                    select new CalendarActivityDay(p)).ToArrayAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps the ID in a one-element array so the single-calendar and multi-calendar paths
        /// share one query and one set of access checks.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetCalendarActivityDay_ListForCalendars(new int[] { calendarId }, requestorId);
        }

        /// <summary>
        /// Days are excluded when either the day or its activity is recycled, and results are
        /// sorted by Date only. An empty array runs the query anyway and yields an empty array,
        /// because Contains on no IDs matches no rows.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendars(int[] calendarIds, int requestorId)
        {
            foreach (var calendarId in calendarIds)
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            CalendarActivityDay[] result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await (from p in db.DO_CalendarActivityDays
                                join a in db.DO_CalendarActivities on p.CalendarActivityID equals a.Id
                                where (calendarIds.Contains(a.CalendarID)) && (!p.RecycledOn.HasValue) && !a.RecycledOn.HasValue
                                orderby p.Date
                                select new CalendarActivityDay(p)).ToArrayAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetCalendarActivityDay_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }

        /// <summary>
        /// Unlike the undated overload, an empty calendarIds skips the database and returns an
        /// empty list. A default date again means any date. Sorting by Date, then activity Order,
        /// then day Order lists same-day entries in activity sequence first, for example activity
        /// Order 1 with day Orders 2 and 1 comes before activity Order 2.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            foreach (var calendarId in calendarIds)
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarActivityDay> result = new List<CalendarActivityDay>();
            if (calendarIds.Length != 0)
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    var data = await (from p in db.DO_CalendarActivityDays
                                      join a in db.DO_CalendarActivities on p.CalendarActivityID equals a.Id
                                      where (date == default(DateTime) || p.Date == date) && (calendarIds.Contains(a.CalendarID)) && (!p.RecycledOn.HasValue && !a.RecycledOn.HasValue)
                                      orderby p.Date, a.Order, p.Order
                                      select p).ToArrayAsync();
                    if (data != null && data.Length != 0)
                        result = data.Select(item => new CalendarActivityDay(item)).ToList();
                }
            }
            return result;
        }

        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivityDay_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
        }

        /// <summary>
        /// Both bounds are inclusive and are compared against the full DateTime, so an endDate at
        /// midnight leaves out later times on that day. An empty calendarIds returns null here, and
        /// the result carries no ordering.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            foreach (var calendarId in calendarIds)
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            CalendarActivityDay[] result = null;
            if (calendarIds.Length != 0)
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    result = await (from p in db.DO_CalendarActivityDays
                                    join a in db.DO_CalendarActivities on p.CalendarActivityID equals a.Id
                                    where (calendarIds.Contains(a.CalendarID)) && (p.Date >= startDate && p.Date <= endDate) && (!p.RecycledOn.HasValue && !a.RecycledOn.HasValue)
                                    select new CalendarActivityDay(p)).ToArrayAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches one day by primary key; null is returned when no row has that ID after the
        /// access check has passed.
        /// </summary>
        public static async Task<CalendarActivityDay> GetCalendarActivityDay(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityDayAccess(itemId, requestorId);

            CalendarActivityDay result = null;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await db.DO_CalendarActivityDays.Where(p => p.Id == itemId).FirstOrDefaultAsync();
                if (data != null)
                    result = new CalendarActivityDay(data);
            }
            return result;
        }

        #endregion GetCalendarActivityDay...

        #region GetNewCalendarActivityDay

        /// <summary>
        /// Builds an unsaved day whose entity Id keeps its default, so AddCalendarActivityDay
        /// accepts it. CalendarActivityID is 0 and Date is DateTime.MinValue, and the caller must
        /// set both before adding. Created and edited stamps are set to now and the requestor, and
        /// the name argument is not read.
        /// </summary>
        public static CalendarActivityDay GetNewCalendarActivityDay(string name, int requestorId)
        {
            return new CalendarActivityDay(new DO_CalendarActivityDay()
            {
                CalendarActivityID = 0,
                Date = new DateTime(),
                AddTeachers = 0,
                AddRooms = 0,
                StartTime = null,
                EndTime = null,
                Order = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null,
            });
        }

        #endregion GetNewCalendarActivityDay

        #region AddCalendarActivityDay

        /// <summary>
        /// Runs the batch insert with no file type or file ID and returns its first element, or
        /// null if nothing was added.
        /// </summary>
        public static async Task<CalendarActivityDay> AddCalendarActivityDay(CalendarActivityDay item, int schoolId, int requestorId)
        {
            return (await AddCalendarActivityDays(new CalendarActivityDay[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Every distinct activity ID in the batch is checked before the context opens, so checks
        /// run once per activity rather than once per day. Any item with ID greater than 0 throws
        /// InvalidInputException while the loop is still adding entities. Because SaveChangesAsync
        /// comes after the loop, a throw midway saves none of the batch.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> AddCalendarActivityDays(IEnumerable<CalendarActivityDay> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<CalendarActivityDay> result = new List<CalendarActivityDay>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                foreach (var activityId in items.Select(p => p.CalendarActivityID).Distinct())
                    await DataAccessSecurity.CheckCalendarActivityAccess(activityId, requestorId);
                int? dofId = null;
                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (CalendarActivityDay item in items)
                    {
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing calendar activity Day cannot be added, it must be updated");
                        }
                        else
                        {
                            // Stamps are only overwritten when the item reports no data. An item
                            // that already carries data keeps whatever Created and Edited values
                            // it arrived with.
                            if (!item.HasData)
                            {
                                item.CreatedOn = DatesAndTimes.Now;
                                item.CreatedBy = requestorId;
                                item.EditedOn = DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                            }
                            DO_CalendarActivityDay data = item.CalendarActivityDayData;

                            db.DO_CalendarActivityDays.Add(data);

                            // The returned wrapper is built from the same entity instance that is
                            // added to the context, so its keys can be re-read once the row has
                            // been saved.
                            result.Add(new CalendarActivityDay(data));

                            // The calendar, and from it the DOF ID, is resolved once from the
                            // first item whose activity lookup returns a calendar. All later items
                            // reuse those values, so a batch spanning calendars is logged under
                            // the first calendar's DOF. First() throws if no calendar has the
                            // resolved ID.
                            calendarId = calendarId > 0 ? calendarId : await db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID)).Select(a => a.CalendarID).FirstOrDefaultAsync();
                            dofId = dofId.HasValue ? dofId : db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).First();
                        }
                    }
                    // The log entries are written through the same context before
                    // SaveChangesAsync, with ID as the key field and the Date value used for the
                    // entry text.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarActivityDay, FileType.DOF, dofId, "ID", null, "{Date}", "Date", "Date", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    // EF assigns store-generated keys to the added entities during the save. Each
                    // returned wrapper then refreshes its IDs so callers receive the new keys
                    // rather than zeros.
                    foreach (var item in result)
                        item.RefreshIDs();
                }
            }
            return result;
        }

        #endregion AddCalendarActivityDay

        #region UpdateCalendarActivityDay

        /// <summary>
        /// The access check receives every item ID in one call. Each item gets its own change set,
        /// and the whole batch is logged and saved together at the end, so an invalid item anywhere
        /// stops the save for all of them.
        /// </summary>
        public static async Task<ICollection<CalendarActivityDay>> UpdateCalendarActivityDays(IEnumerable<CalendarActivityDay> items, int requestorId)
        {
            List<CalendarActivityDay> result = new List<CalendarActivityDay>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarActivityDayAccess(items.Select(p => p.ID).ToArray(), requestorId);
                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<CalendarActivityDay> logs = new TypedLogChangeSetCollection<CalendarActivityDay>();
                    foreach (CalendarActivityDay item in items)
                    {
                        // As in the add path, the calendar ID comes from the first item whose
                        // activity resolves and is then fixed. The calendar row itself is still
                        // re-queried for every item, and its DOF and school IDs are attached to
                        // each change set.
                        calendarId = calendarId > 0 ? calendarId : db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID)).Select(a => a.CalendarID).FirstOrDefault();
                        var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefaultAsync();
                        var dofId = calendar?.DOFID;
                        var schoolId = calendar?.SchoolID;
                        // An ID of 0 means the item was never inserted, so it must go through
                        // AddCalendarActivityDays instead.
                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new calendar activity Day cannot be updated, it must be inserted");
                        }
                        else
                        {
                            TypedLogChangeSet<CalendarActivityDay> changeSet;
                            logs.Add(changeSet = new TypedLogChangeSet<CalendarActivityDay>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId));

                            // Loads the tracked row, which SingleAsync requires to exist; a
                            // missing ID throws instead of being skipped.
                            DO_CalendarActivityDay dItem = await db.DO_CalendarActivityDays.Where(p => p.Id.Equals(item.ID)).Take(1).SingleAsync();

                            // Only these seven properties are handed to the change set, each
                            // comparing the tracked row with the incoming item. TimetableDayCode
                            // is named by a string literal rather than nameof. Anything not listed
                            // here is not passed through this method.
                            changeSet.LoggedChange(dItem, item, nameof(CalendarActivityDay.Date));
                            changeSet.LoggedChange(dItem, item, "TimetableDayCode");
                            changeSet.LoggedChange(dItem, item, nameof(CalendarActivityDay.AddTeachers));
                            changeSet.LoggedChange(dItem, item, nameof(CalendarActivityDay.AddRooms));
                            changeSet.LoggedChange(dItem, item, nameof(CalendarActivityDay.StartTime));
                            changeSet.LoggedChange(dItem, item, nameof(CalendarActivityDay.EndTime));
                            changeSet.LoggedChange(dItem, item, nameof(CalendarActivityDay.Order));

                            // The edit stamps are set directly on the tracked row, outside the
                            // change set, so they are saved but not recorded as logged changes.
                            dItem.EditedOn = DatesAndTimes.Now;
                            dItem.EditedBy = requestorId;

                            // The result is built from the tracked row after the changes, not from
                            // the incoming item.
                            result.Add(new CalendarActivityDay(dItem));
                        }
                    }
                    // The collection-level file type and ID are passed as null; each change set
                    // already carries its own DOF and school IDs.
                    await LogTypedChangeSet(Operation.Edit, DataType.CalendarActivityDay, (FileType?)null, (int?)null, logs, requestorId, db);
                    await db.SaveChangesAsync();
                }
            }
            return result;
        }

        #endregion UpdateCalendarActivityDay

        #region DeleteCalendarActivityDay

        /// <summary>
        /// Rows are physically removed, not recycled by setting RecycledOn. IDs with no matching
        /// row are silently ignored, since only rows that were found are iterated.
        /// </summary>
        public static async Task DeleteCalendarActivityDays_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityDayAccess(itemIds.ToArray(), requestorId);
            int? dofId = null;
            List<CalendarActivityDay> result = new List<CalendarActivityDay>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var items = await db.DO_CalendarActivityDays.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();

                foreach (var item in items)
                {
                    // A wrapper of each row is captured before removal so the delete log can still
                    // read its ID and Date.
                    result.Add(new CalendarActivityDay(item));
                    db.DO_CalendarActivityDays.Remove(item);
                    // The DOF ID comes from the first item whose activity and calendar can be
                    // reached. The null-conditional chain leaves it null when the activity or its
                    // DO_Calendar navigation is not available, and the log is then written without
                    // a DOF ID.
                    dofId = dofId.HasValue ? dofId : (await db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID)).FirstOrDefaultAsync())?.DO_Calendar?.DOFID;
                }

                // No school ID is passed, unlike the add log. Logging runs before SaveChangesAsync
                // so both go through the same context.
                await SelteRia.Logging.Log.MultiLog(SelteRia.Logging.Log.Operation.Delete, SelteRia.Logging.Log.DataType.CalendarActivityDay, ImportExport.FileType.DOF, dofId, "ID", null, "{Date}", "Date", "Date", result.ToArray(), requestorId, null, db);
                await db.SaveChangesAsync();
            }
        }

        #endregion DeleteCalendarActivityDay

        /// <summary>
        /// Loads the non-recycled days of a calendar for a date, then attaches matching rooms to
        /// each day in memory. A default date lists every day, as in the other overloads.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityDay>> CalendarActivityDays_WithRoomsForCalendar(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarActivityDay> result = new List<CalendarActivityDay>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var data = await (from p in db.DO_CalendarActivityDays
                                  join a in db.DO_CalendarActivities on p.CalendarActivityID equals a.Id
                                  where (date == default(DateTime) || p.Date == date) && (a.CalendarID == calendarId) && (p.RecycledOn.HasValue == false)
                                  select p).ToArrayAsync();
                if (data != null && data.Length != 0)
                    result = data.Select(item => new CalendarActivityDay(item)).ToList();

                // The left join keeps rooms with no CalendarActivityDayID, which apply to the
                // whole activity, alongside rooms tied to a day on the requested date. This query
                // treats a default date literally, so with default only rooms without a day ID, or
                // rooms whose day is dated DateTime.MinValue, are loaded.
                var rooms = await (from r in db.DO_CalendarActivityRooms
                                   join a in db.DO_CalendarActivities on r.CalendarActivityID equals a.Id
                                   join d in db.DO_CalendarActivityDays on r.CalendarActivityDayID equals d.Id into pd
                                   from d in pd.DefaultIfEmpty()
                                   where (a.CalendarID == calendarId) && (d == null || d.Date == date) && (r.RecycledOn.HasValue == false)
                                   select r).ToArrayAsync();
                if (rooms != null && rooms.Length != 0)
                {
                    // A room joins a day when both share the activity and the room either has no
                    // day ID or names that day. For example, with days 12 and 13 under activity 7,
                    // a room with no day ID is added to both days, while a room with day ID 13 is
                    // added only to day 13.
                    foreach (var item in result)
                        foreach (var room in rooms)
                            if (item.CalendarActivityID == room.CalendarActivityID && (!room.CalendarActivityDayID.HasValue || (item.ID == room.CalendarActivityDayID.Value)))
                                item.Rooms.Add(new CalendarActivityRoom(room));
                }
            }
            return result;
        }


    }
    #endregion CalendarActivityDay Methods
}
