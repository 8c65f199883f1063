/*
 * Serves calendar activity timeframes to the business layer: it counts, reads, creates, updates
 * and deletes them through TDSContext. List reads use the Secondary connection and pass their
 * wrapped rows through DataAccessSecurity.IncludeCalendarPropertiesInData before returning. The
 * count, the single-item read and every write use the Primary connection. Adding gives each new
 * row a DOFNo that continues the school's running count and, when its order number is zero, a
 * TimeframeOrderNo that continues the order within its activity day. Deleting removes rows and
 * renumbers surviving timeframes on the same days that share a deleted row's order number, with
 * all changes committed by one save.
 */
#region Using Directives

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

#endregion

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Keeps no state between calls; every method opens and disposes its own context.
    /// AddCalendarActivityTimeframes calls GetCalendarActivityTimeframeCount to seed its numbering.
    /// </summary>
    public class CalendarActivityTimeframeData
    {
        #region Count

        public static async Task<int> GetCalendarActivityTimeframeCount(int schoolId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The count runs through FunctionCache.ExecuteSingularAsync with this type, the
                // method name and schoolId as its arguments. The lambda captures db, so it can
                // only run while the using block keeps the context open, which the await here
                // ensures.
                return await FunctionCache.ExecuteSingularAsync(
                    typeof(CalendarActivityTimeframeData),
                    nameof(GetCalendarActivityTimeframeCount),
                    schoolId,
                    async Task<int> () =>
                    {
                        // A timeframe counts only if it, its activity day, its activity and its
                        // calendar are all unrecycled and the calendar belongs to schoolId.
                        // Matching rows are loaded with their navigations and counted in memory,
                        // so every matching row is fetched to produce the number.
                        return (await db.DO_CalendarActivityTimeframes
                            .Include(p => p.CalendarActivityDay).ThenInclude(a => a.CalendarActivity).ThenInclude(b => b.Calendar)
                                .Where(p => !p.CalendarActivityDay.CalendarActivity.Calendar.RecycledOn.HasValue && p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId))
                                .Where(p => !p.CalendarActivityDay.CalendarActivity.RecycledOn.HasValue)
                                .Where(p => !p.CalendarActivityDay.RecycledOn.HasValue)
                                .Where(p => !p.RecycledOn.HasValue)
                            .ToListAsync()
                        ).Count();
                    });
            }
        }

        #endregion

        #region Get
        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_List(int schoolId, bool notRecycled, int requestorId)
        {
            List<CalendarActivityTimeframe> items = new List<CalendarActivityTimeframe>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Secondary))
            {
                DO_CalendarActivityTimeframe[] dbItems = await db.DO_CalendarActivityTimeframes
                    .Include(p => p.CalendarActivityDay).ThenInclude(a => a.CalendarActivity).ThenInclude(b => b.Calendar)
                        .Where(p => !p.CalendarActivityDay.CalendarActivity.Calendar.RecycledOn.HasValue || !notRecycled)
                        .Where(p => p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId))
                        .Where(p => !p.CalendarActivityDay.CalendarActivity.RecycledOn.HasValue || !notRecycled)
                        .Where(p => !p.CalendarActivityDay.RecycledOn.HasValue || !notRecycled)
                        .Where(p => !p.RecycledOn.HasValue || !notRecycled)
                    .ToArrayAsync();

                // With no rows, the empty list is still passed through
                // IncludeCalendarPropertiesInData.
                if (dbItems != null && dbItems.Any())
                    items = dbItems.Select(p => new CalendarActivityTimeframe(p)).ToList();
            }

            return await DataAccessSecurity.IncludeCalendarPropertiesInData(items, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_List(int calendarId, int requestorId)
        {
            List<CalendarActivityTimeframe> items = new List<CalendarActivityTimeframe>();
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Secondary))
            {
                DO_CalendarActivityTimeframe[] dbItems = await db.DO_CalendarActivityTimeframes
                    .Include(p => p.CalendarActivityDay).ThenInclude(a => a.CalendarActivity).ThenInclude(b => b.Calendar)
                    .Where(p => p.CalendarActivityDay.CalendarActivity.Calendar.Id.Equals(calendarId))
                    .ToArrayAsync();

                if (dbItems != null && dbItems.Any())
                    items = dbItems.Select(p => new CalendarActivityTimeframe(p)).ToList();
            }

            return await DataAccessSecurity.IncludeCalendarPropertiesInData(items, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForDays(IEnumerable<int> activityDayIds, int requestorId)
        {
            List<CalendarActivityTimeframe> items = new List<CalendarActivityTimeframe>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Secondary))
            {
                // Filters on the foreign key directly, so no navigation is loaded. Duplicate day
                // ids return each row once, and a day id with no timeframes adds nothing.
                DO_CalendarActivityTimeframe[] dbItems = await db.DO_CalendarActivityTimeframes
                    .Where(p => activityDayIds.Contains(p.CalendarActivityDayID))
                    .ToArrayAsync();

                if (dbItems != null && dbItems.Any())
                    items = dbItems.Select(p => new CalendarActivityTimeframe(p)).ToList();
            }

            return await DataAccessSecurity.IncludeCalendarPropertiesInData(items, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetCalendarActivityTimeframe_ListForCalendars(new[] { calendarId }, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendars(int[] calendarIds, int requestorId)
        {
            List<CalendarActivityTimeframe> items = new List<CalendarActivityTimeframe>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Secondary))
            {
                // Loads the day, activity and calendar with each row. An empty calendarIds array
                // matches nothing and yields an empty list.
                DO_CalendarActivityTimeframe[] dbItems = await db.DO_CalendarActivityTimeframes
                    .Include(p => p.CalendarActivityDay).ThenInclude(p => p.CalendarActivity).ThenInclude(p => p.Calendar)
                    .Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID))
                    .ToArrayAsync();

                if (dbItems != null && dbItems.Any())
                    items = dbItems.Select(p => new CalendarActivityTimeframe(p)).ToList();
            }

            return await DataAccessSecurity.IncludeCalendarPropertiesInData(items, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetCalendarActivityTimeframe_ListForCalendars(new[] { calendarId }, date, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            List<CalendarActivityTimeframe> items = new List<CalendarActivityTimeframe>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Secondary))
            {
                DO_CalendarActivityTimeframe[] dbItems = await db.DO_CalendarActivityTimeframes
                    .Include(p => p.CalendarActivityDay).ThenInclude(p => p.CalendarActivity).ThenInclude(p => p.Calendar)
                    .Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID))
                    .Where(p => p.CalendarActivityDay.DayDate.Equals(date))
                    .ToArrayAsync();

                if (dbItems != null && dbItems.Any())
                    items = dbItems.Select(p => new CalendarActivityTimeframe(p)).ToList();
            }

            return await DataAccessSecurity.IncludeCalendarPropertiesInData(items, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivityTimeframe_ListForCalendars(new[] { calendarId }, startDate, endDate, requestorId);
        }


        public static async Task<IEnumerable<CalendarActivityTimeframe>> GetCalendarActivityTimeframe_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            // Every calendar id is checked before the context is opened.
            await DataAccessSecurity.CheckCalendarsAccess(calendarIds, requestorId);

            List<CalendarActivityTimeframe> items = new List<CalendarActivityTimeframe>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Secondary))
            {
                DO_CalendarActivityTimeframe[] dbItems = await db.DO_CalendarActivityTimeframes
                    .Include(p => p.CalendarActivityDay).ThenInclude(p => p.CalendarActivity).ThenInclude(p => p.Calendar)
                    .Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID))
                    .Where(p => p.CalendarActivityDay.DayDate.CompareTo(startDate) >= 0)
                    .Where(p => p.CalendarActivityDay.DayDate.CompareTo(endDate) <= 0)
                    .ToArrayAsync();

                if (dbItems != null && dbItems.Any())
                    items = dbItems.Select(p => new CalendarActivityTimeframe(p)).ToList();
            }

            return await DataAccessSecurity.IncludeCalendarPropertiesInData(items, requestorId);
        }

        public static async Task<CalendarActivityTimeframe> GetCalendarActivityPeriod(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityPeriodAccess(itemId, requestorId);

            CalendarActivityTimeframe result = null;

            // Reads from the Primary connection, unlike the list reads. Returns null when no row
            // has this id.
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_CalendarActivityTimeframe item = await db.DO_CalendarActivityTimeframes
                    .Where(p => p.Id.Equals(itemId))
                    .FirstOrDefaultAsync();

                if (item != null)
                    result = new CalendarActivityTimeframe(item);
            }

            return result;
        }
        #endregion

        #region Create
        /// <summary>
        /// Returns an unsaved template with day id 0 and order number 0.
        /// AddCalendarActivityTimeframes numbers an order of 0 automatically and throws for day id
        /// 0 unless the caller sets a real day.
        /// </summary>
        public static CalendarActivityTimeframe GetNewCalendarActivityTimeframe(string name, int requestorId)
        {
            DO_CalendarActivityTimeframe dItem = new DO_CalendarActivityTimeframe()
            {
                CalendarActivityDayID = 0,
                TimeframeOrderNo = 0,

                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            };

            return new CalendarActivityTimeframe(dItem);
        }
        public static async Task<CalendarActivityTimeframe> AddCalendarActivityTimeframe(CalendarActivityTimeframe item, int schoolId, int requestorId)
        {
            // Passes no file type or file id, so no insert log entry is written for a single add.
            return (await AddCalendarActivityTimeframes(new[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<CalendarActivityTimeframe>> AddCalendarActivityTimeframes(IEnumerable<CalendarActivityTimeframe> items, int schoolId,  FileType? fileType, int? fileId, int requestorId)
        {
            List<CalendarActivityTimeframe> results = new List<CalendarActivityTimeframe>();

            // The incoming ids are checked first. Each item's calendar is checked again inside the
            // loop once its day is resolved.
            await DataAccessSecurity.CheckCalendarActivityPeriodAccess(items.Select(p => p.ID).ToArray(), requestorId);

            // DOFNo starts one past the school's current count of unrecycled timeframes and rises
            // by one per item. With 10 such rows, the first new item gets 11 and the next gets 12.
            // The count uses its own context, so nothing staged here is part of it.
            int dofDOSectionCount = (await GetCalendarActivityTimeframeCount(schoolId, requestorId)) + 1;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                int calendarId = 0;
                List<DO_CalendarActivityTimeframe> addedItems = new List<DO_CalendarActivityTimeframe>();
                foreach (CalendarActivityTimeframe item in items)
                {
                    // Resolves the calendar through the item's activity day; a missing day gives
                    // null and so 0. Throwing here discards everything staged for earlier items,
                    // because the save is never reached.
                    calendarId = db.DO_CalendarActivityDays
                        .Where(a => a.Id.Equals(item.CalendarActivityDayID))
                        .Select(a => (int?)a.CalendarActivity.CalendarID)
                        .FirstOrDefault() ?? 0;

                    if (calendarId == 0)
                        throw new InvalidInputException("A Calendar Activity is missing for the new Timeframe");

                    await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

                    // A zero order number becomes the count of distinct order numbers on that day,
                    // plus one. The count covers stored rows and rows already staged in this
                    // context through Local. With stored orders 1 and 2 and an earlier item in
                    // this batch given 3, the next item gets 4; stored orders 1 and 3 alone give
                    // 3. The value is written back onto the incoming item too.
                    if (item.TimeframeOrderNo == 0)
                        item.TimeframeOrderNo = (await db.DO_CalendarActivityTimeframes
                            .Where(a => a.CalendarActivityDayID.Equals(item.CalendarActivityDayID))
                            .Select(a => a.TimeframeOrderNo)
                            .ToListAsync())
                            .Concat(db.DO_CalendarActivityTimeframes.Local
                                .Where(a => a.CalendarActivityDayID.Equals(item.CalendarActivityDayID))
                                .Select(a => a.TimeframeOrderNo))
                            .Distinct()
                            .Count() + 1;


                    // A fresh entity is built from only the day id and order number. Other values
                    // on the incoming item, such as its ID or audit fields, are not carried over.
                    DO_CalendarActivityTimeframe result = new DO_CalendarActivityTimeframe
                    {
                        CalendarActivityDayID = item.CalendarActivityDayID,
                        TimeframeOrderNo = item.TimeframeOrderNo,

                        DOFNo = dofDOSectionCount,

                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = requestorId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = requestorId,
                        RecycledOn = null,
                        RecycledBy = null
                    };

                    addedItems.Add(result);

                    db.DO_CalendarActivityTimeframes.Add(result);

                    // An insert log entry is written only when both fileId and fileType are given.
                    if (fileId.HasValue && fileType.HasValue)
                        Log.LogLookupInsertTypedChangeSet(item, fileType.Value, fileId.Value, requestorId, db);

                    dofDOSectionCount++;
                }

                await db.SaveChangesAsync();

                // Wrappers are built from the staged entities after the save, so they carry the
                // ids the database assigned.
                results.AddRange(addedItems.Select(p => new CalendarActivityTimeframe(p)));

                // The return stays inside the using block, so the context is still open while
                // calendar properties are added.
                return await DataAccessSecurity.IncludeCalendarPropertiesInData(results, requestorId);
            }
        }
        #endregion

        #region Update

        public static async Task<ICollection<CalendarActivityTimeframe>> UpdateCalendarActivityTimeframes(IEnumerable<CalendarActivityTimeframe> items, int requestorId)
        {
            List<CalendarActivityTimeframe> result = new List<CalendarActivityTimeframe>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarActivityPeriodAccess(items.Select(p => p.ID).ToArray(), requestorId);

                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<CalendarActivityTimeframe> logs = new TypedLogChangeSetCollection<CalendarActivityTimeframe>();

                    foreach (CalendarActivityTimeframe item in items)
                    {
                        // The calendar comes from the first item whose day resolves and is then
                        // reused, so every change set gets that calendar's DOFID and SchoolID.
                        calendarId = calendarId > 0 ? calendarId : db.DO_CalendarActivityDays
                            .Where(a => a.Id.Equals(item.CalendarActivityDayID))
                            .Select(a => a.CalendarActivity.CalendarID)
                            .FirstOrDefault();

                        DO_Calendar calendar = db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefault();

                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        // This check runs after the calendar queries; throwing here leaves nothing
                        // saved.
                        if (item.ID == 0)
                            throw new InvalidInputException("A new calendar activity Timeframe cannot be updated, it must be inserted");

                        TypedLogChangeSet<CalendarActivityTimeframe> changeSet = new TypedLogChangeSet<CalendarActivityTimeframe>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                        logs.Add(changeSet);

                        // Single throws when no timeframe has this id, which ends the batch before
                        // the save.
                        DO_CalendarActivityTimeframe dItem = db.DO_CalendarActivityTimeframes
                            .Where(p => p.Id.Equals(item.ID))
                        .Take(1).Single();

                        // TimeframeOrderNo is the only property named for change logging. The edit
                        // stamps are set on the tracked row directly.
                        changeSet.LoggedChange(dItem, item, nameof(CalendarActivityTimeframe.TimeframeOrderNo));

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new CalendarActivityTimeframe(dItem));
                    }

                    // All change sets are logged in one call through this context before the
                    // single save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTimeframe, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }
            return result;

        }

        #endregion

        #region Delete
        public static async Task DeleteCalendarActivityTimeframes_V3(IEnumerable<int> itemIds, int requestorId)
        {
            // An empty id list does nothing: no access check and no context.
            if (itemIds.Any())
            {
                await DataAccessSecurity.CheckCalendarActivityPeriodAccess(itemIds, requestorId);

                int? schoolId = null;
                int calendarId = 0;

                List<CalendarActivityTimeframe> logs = new List<CalendarActivityTimeframe>();

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Rows to delete are loaded with their day and activity, so the calendar id
                    // can be read without another query.
                    DO_CalendarActivityTimeframe[] deleteItems = await db.DO_CalendarActivityTimeframes
                        .Include(p => p.CalendarActivityDay)
                        .ThenInclude(p => p.CalendarActivity)
                        .Where(p => itemIds.Contains(p.Id))
                    .ToArrayAsync();


                    int[] deleteDayIds = deleteItems.Select(p => p.CalendarActivityDayID).Distinct().ToArray();

                    // Renumbering candidates are the other timeframes on any affected day whose
                    // order number equals that of any deleted row. The numbers are pooled from all
                    // deleted rows, not matched per day. Rows with other numbers keep theirs.
                    DO_CalendarActivityTimeframe[] updateItems = await db.DO_CalendarActivityTimeframes
                        .Include(p => p.CalendarActivityDay)
                        .ThenInclude(p => p.CalendarActivity)
                        .Where(p => !itemIds.Contains(p.Id))
                        .Where(p => deleteDayIds.Contains(p.CalendarActivityDayID))
                        .Where(p => deleteItems.Select(p => p.TimeframeOrderNo).ToArray().Contains(p.TimeframeOrderNo))
                    .ToArrayAsync();

                    // Each deleted row is captured as a CalendarActivityTimeframe for the audit
                    // log before it is marked for removal. calendarId is taken from the first one.
                    foreach (DO_CalendarActivityTimeframe deleteItem in deleteItems)
                    {
                        logs.Add(new CalendarActivityTimeframe(deleteItem));

                        calendarId = calendarId > 0 ? calendarId : deleteItem.CalendarActivityDay.CalendarActivity.CalendarID;

                        db.DO_CalendarActivityTimeframes.Remove(deleteItem);
                    }

                    List<int> ids = new List<int>();
                    foreach (DO_CalendarActivityTimeframe item in updateItems)
                    {
                        calendarId = calendarId > 0 ? calendarId : item.CalendarActivityDay.CalendarActivity.CalendarID;

                        // SingleAsync throws if calendarId matches no calendar, which abandons the
                        // whole delete before saving. The lookup repeats for every candidate.
                        DO_Calendar calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).SingleAsync();

                        int? dofId = calendar?.DOFID;
                        schoolId = calendar?.SchoolID;

                        var timeframeOrderNo = item.TimeframeOrderNo;
                        // The count runs in the database, where the deleted rows still exist until
                        // the save, and it skips candidates already processed. Suppose X with
                        // order 2 is deleted and Y with order 2 survives on the same day: the
                        // count finds X and Y, gives 2, and Y becomes 1. A survivor whose matching
                        // deleted row sat on another day counts only itself, so it keeps its
                        // number.
                        var timeframeOrderForDay = await db.DO_CalendarActivityTimeframes
                                .Where(a => a.CalendarActivityDayID.Equals(item.CalendarActivityDayID))
                                .Where(a => !ids.Contains(a.Id))
                                .Where(a => a.TimeframeOrderNo.Equals(timeframeOrderNo))
                                .CountAsync();

                        if (timeframeOrderForDay > 1)
                        {
                            item.TimeframeOrderNo -= 1;
                        }

                        // Recording the id keeps candidates already processed out of later counts.
                        ids.Add(item.Id);

                        item.EditedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                    }

                    //Audit deleted data
                    await Log.LogLookupDelete(logs, FileType.DOF, dofId: null, schoolId: null, requestorId, db);

                    // One save commits the removals, the renumbering and the edit stamps.
                    await db.SaveChangesAsync();
                }
            }
        }

        #endregion
    }
}
