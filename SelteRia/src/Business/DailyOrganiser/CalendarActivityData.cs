/*
 * Reads, creates and updates calendar activity records for the daily organiser, and checks the
 * requestor's calendar or activity access before it reads or writes rows. The list overloads all
 * lead into the five-argument GetCalendarActivity_ListForCalendars, which builds one filtered
 * query and wraps each DO_CalendarActivity row in a CalendarActivity. UpdateCalendarActivities
 * copies edited fields onto loaded rows through per-item change sets, logs them and saves. It then
 * calls CleanupCalendarActivityOrders to renumber each affected calendar and type. The cleanup
 * opens a fresh context for every calendar, so it works from what has already been saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Logging;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarActivityData
    {
        /// <summary>
        /// Gives the same result as GetCalendarActivity_ListForCalendar: one calendar, every
        /// activity type and no date filter.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_List(int calendarId, int requestorId)
        {
            return await GetCalendarActivity_ListForCalendars([calendarId], requestorId);
        }
        /// <summary>
        /// The single type is wrapped in a one-element array, so only rows whose ActivityType
        /// equals it pass the Contains filter.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForType(int calendarId, int type, int requestorId)
        {
            return await GetCalendarActivity_ListForCalendars([calendarId], [type], requestorId);
        }
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetCalendarActivity_ListForCalendars([calendarId], requestorId);
        }
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendars(int[] calendarIds, int requestorId)
        {
            // Passing null for the types turns the type filter off; it does not match nothing.
            return await GetCalendarActivity_ListForCalendars(calendarIds, null, requestorId);
        }
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendars(int[] calendarIds, int[] activityTypes, int requestorId)
        {
            // Both dates null means no date filter, because the range filter needs both bounds.
            return await GetCalendarActivity_ListForCalendars(calendarIds, activityTypes, null, null, requestorId);
        }
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendars(int[] calendarIds, int[] activityTypes, DateTime date, int requestorId)
        {
            // Using the same date as both bounds keeps activities that have a day whose stored
            // Date equals it exactly, so a time part on either side changes the match.
            return await GetCalendarActivity_ListForCalendars(calendarIds, activityTypes, date, date, requestorId);
        }
        /// <summary>
        /// Activities of the calendars whose type is among activityTypes (any type when null) and,
        /// when a range is given, that have a day within it.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendars(int[] calendarIds, int[] activityTypes, DateTime? startDate, DateTime? endDate, int requestorId)
        {
            // Access is checked for the whole array before any query is built.
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // An empty calendarIds array makes Contains match nothing, so the result is empty.
                IQueryable<DO_CalendarActivity> query = db.DO_CalendarActivities.Where(p => calendarIds.Contains(p.CalendarID));
                if (activityTypes != null)
                    query = query.Where(p => activityTypes.Contains(p.ActivityType));
                // Giving only one bound is the same as giving none: the date filter is skipped.
                if (startDate.HasValue && endDate.HasValue)
                {
                    // Copied to locals so the query expression compares against plain DateTime
                    // values instead of the nullable parameters.
                    DateTime start = startDate.Value, end = endDate.Value;
                    // An activity matches when any of its days falls inside the inclusive range.
                    // For example, days on the 3rd and 9th with a range from the 5th to the 8th do
                    // not match, because neither day lies in between.
                    query = query.Where(p => p.DO_CalendarActivityDays.Any(d => d.Date >= start && d.Date <= end));
                }
                // The rows are loaded with ToArrayAsync first and wrapped in CalendarActivity in
                // memory, so the constructor is never part of the database query.
                return (await query.ToArrayAsync()).Select(p => new CalendarActivity(p)).ToArray();
            }
        }
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetCalendarActivity_ListForCalendars([calendarId], date, requestorId);
        }
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            return await GetCalendarActivity_ListForCalendars(calendarIds, null, date, requestorId);
        }
        /// <summary>
        /// The date-range overloads leave the type filter null, so they return every activity type
        /// in the range.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivity_ListForCalendars([calendarId], startDate, endDate, requestorId);
        }
        public static async Task<IEnumerable<CalendarActivity>> GetCalendarActivity_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivity_ListForCalendars(calendarIds, null, startDate, endDate, requestorId);
        }
        public static async Task<CalendarActivity?> GetCalendarActivity(int itemId, int requestorId)
        {
            // Access is validated against the activity id itself, because no calendar id is known
            // here.
            await DataAccessSecurity.ValidateUserAccessToCalendarActivities(itemId, requestorId);

            CalendarActivity? result = null;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // An unknown id leaves result null instead of throwing.
                var data = await db.DO_CalendarActivities.Where(p => p.Id == itemId).FirstOrDefaultAsync();
                if (data != null) result = new CalendarActivity(data);
            }
            return result;
        }
        public static CalendarActivity GetNewCalendarActivity(string name, int requestorId)
        {
            // Builds an unsaved row: Id 0 marks it as new, which UpdateCalendarActivities refuses.
            // CalendarID and ActivityType start at 0, every flag is false, and the created and
            // edited stamps both use the requestor and the current time. Nothing is written and no
            // access check is made.
            var data = new DO_CalendarActivity
            {
                Id = 0,
                CalendarID = 0,
                Code = null,
                Name = name,
                ActivityType = 0,
                LessonCancellationReasonID = null,
                TeacherAbsenceReasonID = null,
                TeachersAbsent = false,
                RoomAvailabilityReasonID = null,
                RoomsUnavailable = false,
                CancelLessons = false,
                CancelMRCGs = false,
                CancelComposites = false,
                Available = false,
                RoomsNeeded = false,
                Note = null,
                CreatedOn = ZenvaFen.DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = ZenvaFen.DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null,
            };
            return new CalendarActivity(data);
        }
        public static async Task CleanupCalendarActivityOrders(Dictionary<int, int[]> calendarIds, int requestorId, bool isNewActivity = false)
        {
            // Keys are activity types and each value lists calendar ids; the ids from every type
            // are flattened into one access check.
            await DataAccessSecurity.CheckCalendarAccess(calendarIds.SelectMany(p => p.Value).ToArray(), requestorId);

            foreach (var type in calendarIds.Keys)
            {
                var calendarIdList = calendarIds[type];
                for (var i = 0; i < calendarIdList.Length; i++)
                {
                    var calendarId = calendarIdList[i];

                    // Each calendar and type gets its own context and its own save, so a failure
                    // part-way leaves the earlier calendars already renumbered.
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        if (isNewActivity)
                        {
                            // set a new activity -> max + 1
                            var max = (await db.DO_CalendarActivities.Where(a => a.CalendarID == calendarId && a.ActivityType == type).OrderByDescending(a => a.Order).Take(1).FirstOrDefaultAsync())?.Order ?? 0;

                            // Only one row still at Order 0 is moved to the end, and the query
                            // does not fix which one. With orders 1, 2, 3 and a new 0, max is 3
                            // and the new row gets 4. If every row is 0, max is 0 and the chosen
                            // row gets 1.
                            foreach (var activity in db.DO_CalendarActivities.Where(a => a.CalendarID == calendarId && a.ActivityType == type && a.Order == 0).Take(1))
                                activity.Order = max + 1;
                        }
                        else
                        {
                            // renumber from 1
                            var index = 1;
                            // Rows are numbered 1, 2, 3 in their current Order, so orders 2, 5, 9
                            // become 1, 2, 3; this keeps their relative order and closes the gaps.
                            // Rows with equal Order get consecutive numbers in whatever order the
                            // database returns them.
                            foreach (var activity in db.DO_CalendarActivities.Where(a => a.CalendarID == calendarId && a.ActivityType == type).OrderBy(a => a.Order))
                                activity.Order = index++;
                        }

                        // Called once per calendar and type, after every row for that pair has
                        // been given its new value.
                        await db.SaveChangesAsync();
                    }
                }
            }
        }
        public static async Task<IEnumerable<CalendarActivity>> UpdateCalendarActivities(IEnumerable<CalendarActivity> items, FileType? fileType, int? fileId, int requestorId, bool wasReorder)
        {
            var result = new List<CalendarActivity>();
            // Empty input returns an empty list with no access check, no logging and no order
            // cleanup.
            if (items.Any())
            {
                // Every incoming id is validated here, id 0 included, before the loop rejects new
                // items.
                await DataAccessSecurity.ValidateUserAccessToCalendarActivities(items.Select(p => p.ID).ToArray(), requestorId);

                var dirty = false;
                int? dofId = null;
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    var logs = new TypedLogChangeSetCollection<CalendarActivity>();

                    foreach (var item in items)
                    {
                        // Only existing rows can be updated, and this exception stops the whole
                        // batch before anything is saved.
                        if (item.ID == 0) throw new ZenvaFen.Security.Errors.InvalidInputException("A new calendar activity cannot be updated, it must be inserted");

                        // First throws when no row has this id, which also ends the batch unsaved.
                        var dItem = db.DO_CalendarActivities.First(a => a.Id == item.ID);

                        // The DOF id comes from the first item's calendar and is reused for every
                        // later change set, even when later items belong to other calendars.
                        dofId = dofId ?? dItem.Calendar.DOFID;

                        // Each change set is tagged FileType.DOF whatever fileType was passed;
                        // fileType and fileId go only to the log call below.
                        var changeSet = new TypedLogChangeSet<CalendarActivity>(item.ID, item.Name, item.Code, item, FileType.DOF, dofId, dItem.Calendar.SchoolID);
                        logs.Add(changeSet);
                        // Each LoggedChange call takes the stored row, the incoming item and a
                        // field name, and its boolean result is ORed into dirty; the two-name form
                        // passes the same name twice.
                        dirty |= changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                        dirty |= changeSet.LoggedChange(dItem, item, "Code");

                        dirty |= changeSet.LoggedChange(dItem, item, "Name");
                        dirty |= changeSet.LoggedChange(dItem, item, "ActivityType");

                        dirty |= changeSet.LoggedChange(dItem, item, "LessonCancellationReasonID", "LessonCancellationReasonID");
                        dirty |= changeSet.LoggedChange(dItem, item, "TeacherAbsenceReasonID", "TeacherAbsenceReasonID");
                        dirty |= changeSet.LoggedChange(dItem, item, "TeachersAbsent");
                        dirty |= changeSet.LoggedChange(dItem, item, "RoomAvailabilityReasonID", "RoomAvailabilityReasonID");
                        dirty |= changeSet.LoggedChange(dItem, item, "RoomsUnavailable");

                        dirty |= changeSet.LoggedChange(dItem, item, "CancelLessons");
                        dirty |= changeSet.LoggedChange(dItem, item, "CancelMRCGs");
                        dirty |= changeSet.LoggedChange(dItem, item, "CancelComposites");
                        dirty |= changeSet.LoggedChange(dItem, item, "Available");
                        dirty |= changeSet.LoggedChange(dItem, item, "RoomsNeeded");
                        dirty |= changeSet.LoggedChange(dItem, item, "Note");
                        dirty |= changeSet.LoggedChange(dItem, item, "Order");

                        // The edit stamp is set on every item, whether or not any field changed.
                        dItem.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        // The wrapper is built before the save, so its ids are refreshed after
                        // SaveChangesAsync below.
                        result.Add(new CalendarActivity(dItem));
                    }

                    // don't clean-up the order here, it may be complete and not need to be continous
                    // plus, clean-up will drop the changes made in this update back to their previous values

                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivity, fileType, fileId, logs, requestorId, db);
                    // The save comes after the log call, which is given this same context.
                    await db.SaveChangesAsync();

                    // RefreshIDs runs after the save, so it sees the saved rows.
                    foreach (var item in result) item.RefreshIDs();
                }

                // This runs after the context is disposed, so the renumbering reads the values
                // just saved. Items are grouped by their incoming ActivityType, and each type maps
                // to its items' calendar ids. For example, items (calendar 4, type 1), (4, 1) and
                // (7, 2) give {1: [4, 4], 2: [7]}, and calendar 4 is renumbered once for each time
                // it is listed.
                await CleanupCalendarActivityOrders(items.GroupBy(p => p.ActivityType).Select(q => new { CalendarIDs = q.Select(r => r.CalendarID), Type = q.Key }).Distinct().ToDictionary(p => p.Type, p => p.CalendarIDs.ToArray()), requestorId, false);
            }
            return result;
        }

        /// <summary>
        /// Does the same per-item update, logging and save as UpdateCalendarActivities, with no
        /// order cleanup afterwards, so Order values are kept exactly as sent.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivity>> UpdateCalendarActivities_V3(IEnumerable<CalendarActivity> items, FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<CalendarActivity>();
            if (items.Any())
            {
                await DataAccessSecurity.ValidateUserAccessToCalendarActivities(items.Select(p => p.ID).ToArray(), requestorId);

                var dirty = false;
                int? dofId = null;
                var calendarIds = new Dictionary<int, List<DateTime>>();
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    var logs = new TypedLogChangeSetCollection<CalendarActivity>();

                    foreach (var item in items)
                    {
                        // Same rule as the other update: id 0 ends the batch before any save.
                        if (item.ID == 0)
                        {
                            throw new ZenvaFen.Security.Errors.InvalidInputException("A new calendar activity cannot be updated, it must be inserted");
                        }

                        var dItem = db.DO_CalendarActivities.First(a => a.Id == item.ID);

                        // As in the other update, the first item's DOF id is used for all change
                        // sets.
                        dofId = dofId ?? dItem.Calendar.DOFID;

                        var changeSet = new TypedLogChangeSet<CalendarActivity>(item.ID, item.Name, item.Code, item, FileType.DOF, dofId, dItem.Calendar.SchoolID);
                        logs.Add(changeSet);
                        dirty |= changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                        dirty |= changeSet.LoggedChange(dItem, item, "Code");

                        dirty |= changeSet.LoggedChange(dItem, item, "Name");
                        dirty |= changeSet.LoggedChange(dItem, item, "ActivityType");

                        dirty |= changeSet.LoggedChange(dItem, item, "LessonCancellationReasonID", "LessonCancellationReasonID");
                        dirty |= changeSet.LoggedChange(dItem, item, "TeacherAbsenceReasonID", "TeacherAbsenceReasonID");
                        dirty |= changeSet.LoggedChange(dItem, item, "TeachersAbsent");
                        dirty |= changeSet.LoggedChange(dItem, item, "RoomAvailabilityReasonID", "RoomAvailabilityReasonID");
                        dirty |= changeSet.LoggedChange(dItem, item, "RoomsUnavailable");

                        dirty |= changeSet.LoggedChange(dItem, item, "CancelLessons");
                        dirty |= changeSet.LoggedChange(dItem, item, "CancelMRCGs");
                        dirty |= changeSet.LoggedChange(dItem, item, "CancelComposites");
                        dirty |= changeSet.LoggedChange(dItem, item, "Available");
                        dirty |= changeSet.LoggedChange(dItem, item, "RoomsNeeded");
                        dirty |= changeSet.LoggedChange(dItem, item, "Note");
                        dirty |= changeSet.LoggedChange(dItem, item, "Order");

                        dItem.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new CalendarActivity(dItem));

                        // Collects each distinct calendar id of the loaded rows, each with an
                        // empty date list.
                        if (!calendarIds.ContainsKey((dItem.CalendarID)))
                        {
                            calendarIds.Add(dItem.CalendarID, new List<DateTime>());
                        }

                    }

                    // don't clean-up the order, it may be complete and not need to be continous
                    // plus, clean-up will drop the changes made in this update back to their previous values

                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivity, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    foreach (var item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks access to the activity's calendar, then hands the activity and requestor to
        /// CalendarActivity_BulkSave_V3.
        /// </summary>
        public static async Task CalendarActivity_BulkSave(CalendarActivity activity, int schoolId, int requestorId, bool updateStats = true)
        {
            await DataAccessSecurity.CheckCalendarAccess(activity.CalendarID, requestorId);

            await CalendarActivity_BulkSave_V3(activity, requestorId);
        }
    }
}
