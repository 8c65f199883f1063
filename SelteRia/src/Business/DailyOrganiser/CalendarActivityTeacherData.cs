/*
 * Reads, adds, updates and deletes the teacher codes attached to calendar activity days in the
 * primary database, turning each DO_CalendarActivityTeacher row into a CalendarActivityTeacher
 * model. Each public method opens its own TDSContext, or delegates to one that does, and awaits a
 * DataAccessSecurity check for the school, calendar, activity day, subject or teacher row involved
 * before it queries or saves. The single-item and single-calendar overloads wrap their argument in
 * a one-element array and call the collection methods. Writes pass a typed change set or log entry
 * to Log, tagged with the calendar's DOFID, and then call SaveChangesAsync. The first delete
 * variant logs only after saving and after its context is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Security.Errors;
using SelteRia.Model.Daily;
using SelteRia.Logging;
using static SelteRia.Business.ImportExport;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public class CalendarActivityTeacherData
	{            
		public static async Task<int> GetCalendarActivityTeacherCount(int schoolId, int requestorId)
		{
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            // The count query below runs only after this access check's task has completed.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, null, requestorId);
			// Counts every teacher row whose activity day belongs to an activity on a calendar of
			// the given school, following the day, activity and calendar navigations inside the
			// query.
			return await ((from p in db.DO_CalendarActivityTeachers where (p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId) ) select p)).CountAsync() ;
		}
		                
		public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_List(int schoolId, bool notRecycled, int requestorId)
		{
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            await DataAccessSecurity.CheckSchoolAccess(schoolId, null, requestorId);
			// Rows are loaded into an array first and mapped to models in memory afterwards, so
			// the model constructor never has to be translated to SQL.
			var temp = await (from p in db.DO_CalendarActivityTeachers where (p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID.Equals(schoolId) ) orderby p.TeacherCode select p).ToArrayAsync();
			List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();
			foreach (var item in temp)
				result.Add(new CalendarActivityTeacher(item));
			return result;
		}
		                
		/// <summary>
		/// Same as the school overload but filtered by one calendar and guarded by a calendar-level
		/// access check.
		/// </summary>
		public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_List(int calendarId, int requestorId)
		{
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            await DataAccessSecurity.CheckCalendarAccess(calendarId, null, requestorId);
            var temp = await (from p in db.DO_CalendarActivityTeachers where (p.CalendarActivityDay.CalendarActivity.CalendarID.Equals(calendarId) ) orderby p.TeacherCode select p).ToArrayAsync();
			List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();
			foreach (var item in temp)
				result.Add(new CalendarActivityTeacher(item));
			return result;
		}
		                
		public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForActivityDays(IEnumerable<int> activityDayIds, int requestorId)
		{
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            await DataAccessSecurity.CheckCalendarActivityDayAccess(activityDayIds, null, requestorId);
			// Contains on the id list becomes an IN filter on CalendarActivityDayId; an empty list
			// matches no rows.
			var temp = await (from p in db.DO_CalendarActivityTeachers where (activityDayIds.Contains(p.CalendarActivityDayId) ) orderby p.TeacherCode select p).ToArrayAsync();
			List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();
			foreach (var item in temp)
				result.Add(new CalendarActivityTeacher(item));
            return result;
		}

        public async static Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendar(int calendarId, int requestorId)
        {
            // Delegates to the array overload so both share one access check and one query.
            return await GetCalendarActivityTeacher_ListForCalendars(new int[] { calendarId }, requestorId);
        }
        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendars(int[] calendarIds, int requestorId)
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            // The check receives the whole array at once, so access is evaluated for every
            // requested calendar before the query runs.
            await DataAccessSecurity.CheckCalendarAccessAll(calendarIds, null, requestorId);
            var temp = await (from p in db.DO_CalendarActivityTeachers where (calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID)) orderby p.TeacherCode select p).ToArrayAsync();
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();
            foreach (var item in temp)
                result.Add(new CalendarActivityTeacher(item));
            return result;
        }
        public async static Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetCalendarActivityTeacher_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }
        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            await DataAccessSecurity.CheckCalendarAccessAll(calendarIds, null, requestorId);
            // Only date parts are compared, so a day stored at 14:30 still matches a date argument
            // of midnight on the same day.
            var temp = await (from p in db.DO_CalendarActivityTeachers where (calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID) && p.CalendarActivityDay.Date.Date == date.Date) orderby p.TeacherCode select p).ToArrayAsync();
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();
            foreach (var item in temp)
                result.Add(new CalendarActivityTeacher(item));
            return result;
        }
        public async static Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivityTeacher_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
        }
        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            await DataAccessSecurity.CheckCalendarAccessAll(calendarIds, null, requestorId);
            // Both bounds are inclusive on the date part. A start date later than the end date
            // matches nothing. The constructor in the final select runs on the materialised rows
            // rather than in SQL.
            return await (from p in db.DO_CalendarActivityTeachers where (calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID) && p.CalendarActivityDay.Date.Date >= startDate.Date && p.CalendarActivityDay.Date.Date <= endDate.Date) orderby p.TeacherCode select new CalendarActivityTeacher(p)).ToArrayAsync();
        }
        public async static Task<CalendarActivityTeacher> GetCalendarActivityTeacher(int itemId, int requestorId)
        {
            // The access check for this row runs before the context is created.
            await DataAccessSecurity.CheckCalendarActivityTeacherAccess(itemId, requestorId);
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false);
            // Returns null when no row has this id.
            return await (from a in db.DO_CalendarActivityTeachers where a.Id == itemId select new CalendarActivityTeacher(a)).Take(1).FirstOrDefaultAsync();
        }

        public async static Task<CalendarActivityTeacher> AddCalendarActivityTeacher(CalendarActivityTeacher item, int schoolId, int requestorId)
        {
            // Logs with no file type or file id and returns the first added item, or null if
            // nothing was added.
            return (await AddCalendarActivityTeachers(new CalendarActivityTeacher[] {item}, schoolId, null, null, requestorId)).FirstOrDefault();
        }
        public async static Task<IEnumerable<CalendarActivityTeacher>> AddCalendarActivityTeachers(IEnumerable<CalendarActivityTeacher> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();
            // An empty input returns an empty list without any access check or database work.
            if (items.Any())
            {
                int calendarId = 0;
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    var changeSet = new TypedLogChangeSetCollection<CalendarActivityTeacher>();
                    var addedItems = new List<DO_CalendarActivityTeacher>();
                    foreach (var item in items)
                    {
                        // The subject id is read through the incoming model's nested navigations,
                        // so callers must populate CalendarActivityDay, CalendarActivity and
                        // Calendar on every item.
                        int id = item.CalendarActivityDay.CalendarActivity.Calendar.SubjectID;
                        await DataAccessSecurity.CheckSubjectAccess(id, requestorId);
                        await DataAccessSecurity.CheckCalendarActivityDayAccess(new int[] { item.CalendarActivityDayID }, null, requestorId);

                        // Only items with ID 0 can be added; one non-zero ID aborts the whole
                        // batch before anything is saved.
                        if (item.ID != 0)
                            throw new InvalidInputException("An existing calendar activity teacher cannot be added, it must be updated");

                        // The calendar id is looked up from the first item's activity day and
                        // reused for all later items. If the day is not found the lookup returns
                        // 0, so it is retried for the next item.
                        calendarId = calendarId > 0 ? calendarId : await (from a in db.DO_CalendarActivityDays where a.Id.Equals(item.CalendarActivityDayID) select a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
                        // The calendar row is queried again for each item. If it is missing, dofId
                        // stays null and the log entry carries no DOF id.
                        var calendar = await (from a in db.DO_Calendars where a.Id.Equals(calendarId) select a).FirstOrDefaultAsync();
                        int? dofId = calendar?.DOFID;
                        int? logSchoolId = calendar?.SchoolID;
                        // Id is copied from the item and is 0 here, because non-zero IDs were
                        // rejected above.
                        var dItem = new DO_CalendarActivityTeacher()
                        {
                            Id = item.ID,
                            CreatedOn = DatesAndTimes.Now,
                            CalendarActivityDayId = item.CalendarActivityDayID,
                            TeacherCode = item.TeacherCode
                        };

                        db.DO_CalendarActivityTeachers.Add(dItem);
                        // The change set is keyed 0 with the item's ID text, which is "0", and a
                        // label such as "57:Teacher Code:ABC". The caller's schoolId is used here,
                        // not the calendar's school.
                        var changeLogs = new TypedLogChangeSet<CalendarActivityTeacher>(0, item.ID.ToString(), $"{item.CalendarActivityDayID}:Teacher Code:{item.TeacherCode}", item, FileType.DOF, dofId, schoolId);
                        changeSet.Add(changeLogs);
                        addedItems.Add(dItem);
                    }
                    // The log receives the same context and is written before SaveChangesAsync.
                    await Log.LogTypedChangeSet(Log.Operation.Add, Log.DataType.CalendarActivityTeacher, fileType, fileId, changeSet, requestorId, db);
                    await db.SaveChangesAsync();
                    // Models are built from the entity objects after the save, so they include any
                    // key values the store generated during SaveChangesAsync.
                    result.AddRange(addedItems.Select(d => new CalendarActivityTeacher(d)));
                }
            }
            return result;
		}
		
		public async static Task<ICollection<CalendarActivityTeacher>> UpdateCalendarActivityTeachers(ICollection<CalendarActivityTeacher> items, int requestorId)
		{
			List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();
			if (items.Any())
			{
				// Access to every ID in the batch is checked before any lookup or change.
				await DataAccessSecurity.CheckCalendarActivityTeacherAccess(items.Select(p => p.ID).ToArray(), requestorId);
                int calendarId = 0;
				using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
				{
					var logs = new TypedLogChangeSetCollection<CalendarActivityTeacher>();
					foreach (var item in items)
					{
                        // As in the add path, the calendar id is resolved once from the first item
                        // whose activity day is found and reused afterwards.
                        calendarId = calendarId > 0 ? calendarId : await (from a in db.DO_CalendarActivityDays where a.Id.Equals(item.CalendarActivityDayID) select a.CalendarActivity.CalendarID).FirstOrDefaultAsync();
                        var calendar = await (from a in db.DO_Calendars where a.Id.Equals(calendarId) select a).FirstOrDefaultAsync();
                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;
                        
                        // Items with ID 0 are rejected here, after their calendar lookup. Earlier
                        // items are already tracked but not yet saved.
                        if (item.ID == 0)
							throw new InvalidInputException("A new calendar activity teacher cannot be updated, it must be inserted");

						var changeSet = new TypedLogChangeSet<CalendarActivityTeacher>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
						logs.Add(changeSet);
						// SingleAsync throws if no row has this id.
						var dItem = await (from p in db.DO_CalendarActivityTeachers where p.Id.Equals(item.ID) select p).Take(1).SingleAsync();
						// TeacherCode is the only property passed to the change set. The edit
						// stamp and editor id are set directly afterwards.
						changeSet.LoggedChange(dItem, item, nameof(item.TeacherCode));
						dItem.EditedOn = DatesAndTimes.Now;
						dItem.EditedBy = requestorId;
						// The result model is built from the tracked entity before the save.
						result.Add(new CalendarActivityTeacher(dItem));
					}
					// Edits are logged without a file type or file id, in the same context and
					// before saving.
					await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacher, null, null, logs, requestorId, db);
                    await db.SaveChangesAsync();
				}
			}
			return result;
		}

        public static async Task DeleteCalendarActivityTeacher(int calendarId, int itemId, int requestorId)
        {
            // Wraps the single id in an array and uses the batch delete.
            await DeleteCalendarActivityTeachers(calendarId, new int[] { itemId }, requestorId);
        }
        public static async Task DeleteCalendarActivityTeachers(int calendarId, IEnumerable<int> itemIds, int requestorId)
        {
            int? dofId = null;
            int count = itemIds.Count();
            List<CalendarActivityTeacher> items = new List<CalendarActivityTeacher>();
            // Access is checked for every requested id before the rows are loaded.
            await DataAccessSecurity.CheckCalendarActivityTeacherAccess(itemIds, requestorId);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var temp = await (from p in db.DO_CalendarActivityTeachers where itemIds.Contains(p.Id) select p).ToArrayAsync();
                foreach (var item in temp)
                {
                    items.Add(new CalendarActivityTeacher(item));
                    // The DOF id comes from the calendarId argument, not from the rows. ??=
                    // queries it only while it is still null, so a calendar with a null DOFID is
                    // queried again for each row. FirstAsync throws if no calendar has that id,
                    // and no rows means dofId stays null.
                    dofId ??= await (from a in db.DO_Calendars where a.Id.Equals(calendarId) select a.DOFID).FirstAsync();
                }
                // Removal and save happen before logging, so a failure inside MultiLog leaves the
                // rows already deleted.
                db.DO_CalendarActivityTeachers.RemoveRange(temp);
                await db.SaveChangesAsync();
            }
            // MultiLog is given the captured models rather than the context, which is already
            // disposed at this point.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityTeacher, FileType.DOF, dofId, nameof(CalendarActivityTeacher.ID), "{" + nameof(CalendarActivityTeacher.TeacherCode) + "}", nameof(CalendarActivityTeacher.TeacherCode), nameof(CalendarActivityTeacher.TeacherCode), items.ToArray(), requestorId);
        }
        /// <summary>
        /// Unlike the version above, this one takes no calendar id and finds each row's DOF id from
        /// that row's own calendar.
        /// </summary>
        public static async Task DeleteCalendarActivityTeachers_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityTeacherAccess(itemIds, requestorId);
            List<CalendarActivityTeacher> items = new List<CalendarActivityTeacher>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var activityTeachers = await (from r in db.DO_CalendarActivityTeachers where itemIds.Contains(r.Id) select r).ToArrayAsync();
                foreach (var item in activityTeachers)
                {
                    items.Add(new CalendarActivityTeacher(item));
                    // Reads the calendar id through the loaded entity's CalendarActivityDay and
                    // CalendarActivity navigations. This costs one query per row.
                    int? dofId = await (from r in db.DO_Calendars where r.Id.Equals(item.CalendarActivityDay.CalendarActivity.CalendarID) select r.DOFID).FirstOrDefaultAsync();
                    // Each row is logged separately in the same context before the rows are
                    // removed and saved.
                    await Log.LogChange(Log.Operation.Delete, Log.DataType.CalendarActivityTeacher, FileType.DOF, dofId, nameof(CalendarActivityTeacher.ID), item.ID.ToString(), "{" + nameof(CalendarActivityTeacher.TeacherCode) + "}", null, item, requestorId, db);
                }
                db.DO_CalendarActivityTeachers.RemoveRange(activityTeachers);
                await db.SaveChangesAsync();
            }
        }
    }
}
