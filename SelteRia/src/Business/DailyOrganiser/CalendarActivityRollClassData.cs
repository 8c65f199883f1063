/*
 * Static data-access methods for the roll-class rows attached to calendar activities. Each method
 * that reads or writes first calls a DataAccessSecurity check for the school, calendar, activity
 * or roll-class ids it was given, and only then opens a short-lived TDSContext on the primary
 * connection. Entity rows are wrapped in CalendarActivityRollClass objects before being returned.
 * Single-calendar overloads build a one-element array and defer to the multi-calendar versions.
 * Add and update queue their log entries on the same context before calling SaveChangesAsync.
 * Delete only checks access and passes the ids to Log.MultiLogDelete.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using static SelteRia.Logging.Log;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Has no fields. Each method that reaches the database creates and disposes its own context,
    /// so calls share no tracked entities and each runs as a separate unit of work.
    /// </summary>
    public class CalendarActivityRollClassData
    {
        public static async Task<int> GetCalendarActivityRollClassCount(int schoolId, int requestorId)
        {
            int result = 0;

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // A row is counted only when it and its activity, calendar and DOF all have a null
                // RecycledOn, so recycling any parent drops the row from the count. It returns 0
                // when the school has none.
                result = await db.DO_CalendarActivityRollClasses.Where(p => p.RecycledOn == null && p.DO_CalendarActivity.RecycledOn == null && p.DO_CalendarActivity.DO_Calendar.RecycledOn == null && p.DO_CalendarActivity.DO_Calendar.DOF.RecycledOn == null && p.DO_CalendarActivity.DO_Calendar.SchoolID == schoolId).CountAsync();
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_List(int schoolId, bool notRecycled, int requestorId)
        {
            List<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // With notRecycled true, only the roll class's own RecycledOn is tested. With
                // false the ternary yields true, and recycled rows are returned as well.
                foreach (DO_CalendarActivityRollClass data in await db.DO_CalendarActivityRollClasses
                    .Where(a => (notRecycled ? a.RecycledOn == null : true)
                        && a.DO_CalendarActivity.DO_Calendar.SchoolID == schoolId
                    )
                    .ToArrayAsync())
                {
                    result.Add(new CalendarActivityRollClass(data));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_List(int calendarId, int requestorId)
        {
            List<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();

            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // No RecycledOn test is applied here, so recycled roll classes of the calendar are
                // included.
                foreach (DO_CalendarActivityRollClass data in await db.DO_CalendarActivityRollClasses.Where(a => a.DO_CalendarActivity.CalendarID == calendarId)
                   .ToArrayAsync())
                {
                    result.Add(new CalendarActivityRollClass(data));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForActivities(IEnumerable<int> activityIds, int requestorId)
        {
            List<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();

            await DataAccessSecurity.CheckCalendarActivityAccess(activityIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // The Contains call is translated into an IN filter on CalendarActivityID, so an
                // empty id set matches no rows.
                foreach (DO_CalendarActivityRollClass data in await db.DO_CalendarActivityRollClasses.Where(a => activityIds.Contains(a.CalendarActivityID))
                   .ToArrayAsync())
                {
                    result.Add(new CalendarActivityRollClass(data));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendar(int calendarId, int requestorId)
        {
            // Wraps the id in a one-element array so that the access check and query live in one
            // place.
            return await GetCalendarActivityRollClass_ListForCalendars(new int[] { calendarId }, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendars(int[] calendarIds, int requestorId)
        {
            List<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();

            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (DO_CalendarActivityRollClass data in await db.DO_CalendarActivityRollClasses.Where(a => calendarIds.Contains(a.DO_CalendarActivity.CalendarID))
                   .ToArrayAsync())
                {
                    result.Add(new CalendarActivityRollClass(data));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            // Delegates to the array overload with the same date.
            return await GetCalendarActivityRollClass_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            List<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();

            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Single-day match: a null StartDate or EndDate matches any date. Otherwise the
                // activity must start and end on that calendar day, whatever its start time.
                foreach (DO_CalendarActivityRollClass data in await db.DO_CalendarActivityRollClasses.Where(a => calendarIds.Contains(a.DO_CalendarActivity.CalendarID)
                && (a.DO_CalendarActivity.StartDate == null || (a.DO_CalendarActivity.StartDate.Value.Date <= date && a.DO_CalendarActivity.StartDate.Value.Date == date)) &&
                    (a.DO_CalendarActivity.EndDate == null || (a.DO_CalendarActivity.EndDate >= date && a.DO_CalendarActivity.EndDate.Value.Date == date)))
                   .ToArrayAsync())
                {
                    result.Add(new CalendarActivityRollClass(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Delegates to the array overload with the same inclusive date range.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivityRollClass_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
        }


        public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            // Starts as an empty array, so the method returns an empty result rather than null if
            // nothing is assigned.
            CalendarActivityRollClass[] result = new CalendarActivityRollClass[] { };

            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Walks DOF to calendars to activities to roll classes. It starts from every DOF
                // that owns at least one requested calendar and takes that DOF's calendars and
                // activities. The last step keeps only roll classes whose activity belongs to a
                // requested calendar. For example, with calendarIds {5} and a DOF owning calendars
                // 5 and 6, rows under calendar 6 are dropped by that final filter.
                result = await db.DO_DOFs.Where(a => a.DO_Calendars.Any(b => calendarIds.Contains(b.Id)))
                    .SelectMany
                    (
                        c => c.DO_Calendars.Where(d => d.DO_CalendarActivities.Any(e => (e.DO_CalendarActivityDays.Any(f => f.Date >= startDate && f.Date <= endDate) || (e.StartDate == null || (e.StartDate >= startDate && e.StartDate <= endDate)) && (e.EndDate == null || (e.EndDate >= startDate && e.EndDate <= endDate))) &&
                        e.DO_CalendarActivityRollClasses.Any(f => calendarIds.Contains(f.DO_CalendarActivity.CalendarID))))
                        .SelectMany(d => d.DO_CalendarActivities.Where(e => ((e.DO_CalendarActivityDays.Any(f => f.Date >= startDate && f.Date <= endDate)) || (e.StartDate == null || (e.StartDate >= startDate && e.StartDate <= endDate)) && (e.EndDate == null || (e.EndDate >= startDate && e.EndDate <= endDate))) &&
                        e.DO_CalendarActivityRollClasses.Any(f => calendarIds.Contains(f.DO_CalendarActivity.CalendarID))))
                            .SelectMany(e => e.DO_CalendarActivityRollClasses.Where(f => calendarIds.Contains(f.DO_CalendarActivity.CalendarID))
                            )
                    )
                    .Select(f => new CalendarActivityRollClass(f)).ToArrayAsync();
            }

            return result;
        }

        public static async Task<CalendarActivityRollClass> GetCalendarActivityRollClass(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityRollClassAccess(itemId, requestorId);

            CalendarActivityRollClass result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Take(1) means the loop runs at most once. When no row has that id, result stays
                // null.
                foreach (DO_CalendarActivityRollClass item in await db.DO_CalendarActivityRollClasses.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync())
                {
                    result = new CalendarActivityRollClass(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Views that use this method will need page security
        /// </summary>
        public static CalendarActivityRollClass GetNewCalendarActivityRollClass(string name, int requestorId)
        {
            // Builds an unsaved entity with no database round-trip and no access check.
            // CalendarActivityID 0 has to be replaced by the caller before adding, because the add
            // path looks up the calendar through that id.
            return new CalendarActivityRollClass(new DO_CalendarActivityRollClass()
            {
                CalendarActivityID = 0,
                RollClassCode = null,
                Order = 0,

                // Audit
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            });
        }

        /// <summary>
        /// Add item, school-staff permissions
        /// </summary>
        public static async Task<CalendarActivityRollClass> AddCalendarActivityRollClass(CalendarActivityRollClass item, int schoolId, int requestorId)
        {
            // Passes no file type or file id. FirstOrDefault returns the single added item.
            return (await AddCalendarActivityRollClasses(new CalendarActivityRollClass[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Add items, school-staff permissions
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityRollClass>> AddCalendarActivityRollClasses(IEnumerable<CalendarActivityRollClass> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();

            // An empty input returns an empty list before any access check or context is created.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                // These hold the calendar and DOF of the first item that resolves, and are reused
                // for the whole batch. The log therefore records one DOF for every added row.
                int? dofId = null;
                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    foreach (CalendarActivityRollClass item in items)
                    {
                        if (item.ID > 0)
                        {
                            // Because the exception is thrown before SaveChangesAsync, rows
                            // already added to the context in this call are discarded with it and
                            // nothing is saved.
                            throw new InvalidInputException("An existing calendar activity RollClass cannot be added, it must be updated");
                        }
                        else
                        {
                            // Audit fields are stamped only for items without data. Items that
                            // have data keep the values they carry.
                            if (!item.HasData)
                            {
                                item.CreatedOn = DatesAndTimes.Now;
                                item.CreatedBy = requestorId;

                                item.EditedOn = DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                            }

                            DO_CalendarActivityRollClass data = item.CalendarActivityRollClassData;
                            db.DO_CalendarActivityRollClasses.Add(data);

                            // The returned wrapper is built over the same entity instance that was
                            // added, so it can pick up the values assigned on save.
                            result.Add(new CalendarActivityRollClass(data));

                            // If the activity is not found, FirstOrDefaultAsync gives 0, and the
                            // lookup is retried for the next item.
                            calendarId = calendarId > 0 ? calendarId : await db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID)).Select(a => a.CalendarID).FirstOrDefaultAsync();
                            // First throws if no calendar has calendarId. For example, an item
                            // whose CalendarActivityID matches no activity gives calendarId 0 and
                            // makes this call throw before anything is saved.
                            dofId = dofId.HasValue ? dofId : db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).First();
                        }
                    }

                    // Logging is queued on the same context before the save, with the
                    // RollClassCode used for the log's display text.
                    await Log.MultiLog(Operation.Add, DataType.CalendarActivityRollClass, FileType.DOF, dofId, "ID", null, "{RollClassCode}", "RollClassCode", "RollClassCode", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();

                    // Called only after SaveChangesAsync, when the database has assigned keys to
                    // the added rows.
                    foreach (CalendarActivityRollClass item in result)
                        item.RefreshIDs();

                }
            }

            return result;
        }

        /// <summary>
        /// Update items, school-staff permissions
        /// </summary>
        public static async Task<ICollection<CalendarActivityRollClass>> UpdateCalendarActivityRollClasses(IEnumerable<CalendarActivityRollClass> items, int requestorId)
        {
            List<CalendarActivityRollClass> result = new List<CalendarActivityRollClass>();

            // As in the add path, an empty input returns an empty list without an access check.
            if (items.Any())
            {
                // All ids are checked in one call before the context is opened. A batch that
                // includes any item the requestor cannot reach fails before a change is made.
                await DataAccessSecurity.CheckCalendarActivityRollClassAccess(items.Select(p => p.ID).ToArray(), requestorId);

                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    TypedLogChangeSetCollection<CalendarActivityRollClass> logs = new TypedLogChangeSetCollection<CalendarActivityRollClass>();

                    foreach (CalendarActivityRollClass item in items)
                    {
                        // The calendar id is resolved from the first item whose activity is found,
                        // then reused for later items even if they belong to another activity.
                        calendarId = calendarId > 0 ? calendarId : db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID)).Select(a => a.CalendarID).FirstOrDefault();
                        DO_Calendar calendar = db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefault();
                        // Both values are null when the calendar is missing. They feed the change
                        // set's file and school fields.
                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new calendar activity RollClass cannot be updated, it must be inserted");
                        }
                        else
                        {
                            TypedLogChangeSet<CalendarActivityRollClass> changeSet = new TypedLogChangeSet<CalendarActivityRollClass>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                            logs.Add(changeSet);

                            // Single throws if no row has item.ID, which aborts the batch before
                            // the save.
                            DO_CalendarActivityRollClass dItem = db.DO_CalendarActivityRollClasses.Where(p => p.Id.Equals(item.ID)).Take(1).Single();

                            // RollClassCode and Order are the only fields passed through
                            // LoggedChange. No other field of item is written to dItem in this
                            // method.
                            changeSet.LoggedChange(dItem, item, "RollClassCode");
                            changeSet.LoggedChange(dItem, item, "Order");

                            // The edit audit is stamped on the tracked entity whether or not
                            // either field changed.
                            dItem.EditedOn = DatesAndTimes.Now;
                            dItem.EditedBy = requestorId;

                            // Wraps the tracked entity rather than the input item, so the result
                            // reflects the stored row after the change-set calls.
                            result.Add(new CalendarActivityRollClass(dItem));
                        }
                    }

                    // The change sets are logged on the same context before SaveChangesAsync, so
                    // the entity edits and the log go to the database in the same save.
                    await Log.LogTypedChangeSet(Operation.Edit, DataType.CalendarActivityRollClass, null, null, logs, requestorId, db);
                    await db.SaveChangesAsync();
                }
            }

            return result;
        }

        /// <summary>
        /// Delete items, school-staff permissions
        /// </summary>
        public static async Task DeleteCalendarActivityRollClasss_V3(IEnumerable<int> itemIds, int requestorId)
        {
            // Access is checked for every id before any deletion is requested.
            await DataAccessSecurity.CheckCalendarActivityRollClassAccess(itemIds, requestorId);
            // This method opens no context of its own, so removing the rows is left to
            // Log.MultiLogDelete.
            await Log.MultiLogDelete(DataType.CalendarActivityRollClass, itemIds, requestorId);
        }
    }
}
