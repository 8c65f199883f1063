/*
 * Reads, counts, adds, updates and deletes calendar activity teacher rows through a TDSContext,
 * turning each DO_CalendarActivityTeacher entity into a CalendarActivityTeacher model. Each public
 * method runs an access check before it touches the rows: by school, by calendar (mapped to its
 * schools), by activity day or by teacher row. Single-item and single-calendar overloads wrap
 * their array versions. Add and update take the calendar and its DOFID from the first item's
 * activity day and hand the log call the same context before saving, while delete saves first and
 * logs afterwards.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Static members only; each call opens and disposes its own primary-connection context, so
    /// calls share no state.
    /// </summary>
    public class CalendarActivityTeacherData
    {
        #region get

        /// <summary>
        /// The count runs in the database over every teacher row whose activity day's activity
        /// belongs to a calendar of the school.
        /// </summary>
        public static async Task<int> GetCalendarActivityTeacherCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int result;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await db.DO_CalendarActivityTeachers
                    .Where(p => p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID == schoolId)
                    .CountAsync();
            }

            return result;
        }

        /// <summary>
        /// The school check runs before the context opens; rows are materialised into an array
        /// inside the using block and wrapped in models after the context is disposed.
        /// </summary>
        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_List(
            int schoolId, bool notRecycled, int requestorId)
        {
            DO_CalendarActivityTeacher[] temp;
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                IQueryable<DO_CalendarActivityTeacher> query = db.DO_CalendarActivityTeachers
                    .Where(p => p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID == schoolId);

                temp = await query.ToArrayAsync();
            }

            foreach (DO_CalendarActivityTeacher item in temp)
            {
                result.Add(new CalendarActivityTeacher(item));
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_List(int calendarId,
            int requestorId)
        {
            // Access is decided through the schools that own the calendar, via
            // CheckCalendarsAccess, rather than through a school id from the caller.
            await CheckCalendarsAccess(new int[] { calendarId }, requestorId);
            DO_CalendarActivityTeacher[] temp;
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                IQueryable<DO_CalendarActivityTeacher> query = db.DO_CalendarActivityTeachers
                    .Where(p => p.CalendarActivityDay.CalendarActivity.CalendarID == calendarId);

                temp = await query.ToArrayAsync();
            }

            foreach (DO_CalendarActivityTeacher item in temp)
            {
                result.Add(new CalendarActivityTeacher(item));
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForActivityDays(
            IEnumerable<int> activityDayIds, int requestorId)
        {
            // The check is made on the activity day ids themselves.
            await DataAccessSecurity.CheckAccessCalendarActivityDays(activityDayIds, requestorId);

            DO_CalendarActivityTeacher[] temp;
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Joins each teacher row to its activity day and keeps the pairs whose day id is
                // in the list; an empty list gives an empty result.
                temp = await db.DO_CalendarActivityTeachers
                    .Join(db.DO_CalendarActivityDays,
                        p => p.CalendarActivityDayID,
                        q => q.Id,
                        (p, q) => new { p, q })
                    .Where(pair => activityDayIds.ToArray().Contains(
                        pair.q.Id))
                    .Select(pair => pair.p)
                    .ToArrayAsync();
            }

            foreach (DO_CalendarActivityTeacher item in temp)
            {
                result.Add(new CalendarActivityTeacher(item));
            }

            // Returns an array rather than the list the other getters return.
            return result.ToArray();
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>>
            GetCalendarActivityTeacher_ListForCalendar(int calendarId, int requestorId)
        {
            // Wraps the one calendar id in a one-element array and defers to the multi-calendar
            // version.
            return await GetCalendarActivityTeacher_ListForCalendars(new int[] { calendarId }, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendars(
            int[] calendarIds, int requestorId)
        {
            // Every distinct school among the listed calendars is checked before any teacher rows
            // are read.
            await CheckCalendarsAccess(calendarIds, requestorId);
            DO_CalendarActivityTeacher[] temp;
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                temp = await db.DO_CalendarActivityTeachers
                    .Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID))
                    .ToArrayAsync();
            }

            foreach (DO_CalendarActivityTeacher item in temp)
            {
                result.Add(new CalendarActivityTeacher(item));
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>>
            GetCalendarActivityTeacher_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetCalendarActivityTeacher_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendars(
            int[] calendarIds, DateTime date, int requestorId)
        {
            await CheckCalendarsAccess(calendarIds, requestorId);
            DO_CalendarActivityTeacher[] temp;
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Only the date parts are compared, so time of day is ignored on both sides: a day
                // stored at 09:30 matches a date argument given at 00:00 of the same day.
                temp = await db.DO_CalendarActivityTeachers
                    .Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID) && p.CalendarActivityDay.Date.Date == date.Date)
                    .ToArrayAsync();
            }

            foreach (DO_CalendarActivityTeacher item in temp)
            {
                result.Add(new CalendarActivityTeacher(item));
            }

            return result;
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendar(
            int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetCalendarActivityTeacher_ListForCalendars(new int[] { calendarId }, startDate, endDate,
                requestorId);
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>> GetCalendarActivityTeacher_ListForCalendars(
            int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            await CheckCalendarsAccess(calendarIds, requestorId);
            CalendarActivityTeacher[] result;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                IQueryable<DO_CalendarActivityTeacher> query;

                // Both ends are inclusive by date part: a start on the 3rd and an end on the 5th
                // return days 3, 4 and 5; a start later than the end matches nothing.
                query = db.DO_CalendarActivityTeachers
                    .Where(p => calendarIds.Contains(p.CalendarActivityDay.CalendarActivity.CalendarID) && p.CalendarActivityDay.Date.Date >= startDate.Date && p.CalendarActivityDay.Date.Date <= endDate.Date);

                // Here the models are built in the projection, inside the context's lifetime,
                // instead of in a loop after disposal.
                result = await query.Select(p => new CalendarActivityTeacher(p)).ToArrayAsync();
            }

            return result;
        }



        public static async Task<CalendarActivityTeacher> GetCalendarActivityTeacher(int itemId, int requestorId)
        {
            CalendarActivityTeacher result;

            // The row-level check runs first; an id with no row then gives null from
            // FirstOrDefaultAsync.
            await DataAccessSecurity.CheckCalendarActivityTeacherAccess(itemId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Take(1) bounds the query to a single row before the projection.
                result = await db.DO_CalendarActivityTeachers
                    .Where(a => a.Id == itemId)
                    .Take(1)
                    .Select(a => new CalendarActivityTeacher(a))
                    .FirstOrDefaultAsync();
            }

            return result;
        }

        /// <summary>
        /// Turns calendar ids into the distinct schools that own them and runs the school check for
        /// each; calendar ids with no matching row contribute no school.
        /// </summary>
        private static async Task CheckCalendarsAccess(IEnumerable<int> calendarIds, int requestorId)
        {
            // Copying to an array reads the enumerable once and gives the query a concrete list
            // for Contains.
            int[] ids = calendarIds.ToArray();
            int?[] schoolIds;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Distinct means a school shared by several calendars is checked only once.
                schoolIds = await db.DO_Calendars
                    .Where(a => ids.Contains(a.Id))
                    .Select(a => (int?)a.SchoolID)
                    .Distinct()
                    .ToArrayAsync();
            }

            foreach (int? schoolId in schoolIds)
            {
                if (schoolId.HasValue)
                    await DataAccessSecurity.CheckSchoolAccess(schoolId.Value, requestorId);
            }
        }

        #endregion

        #region add

        /// <summary>
        /// Passes null for fileType and fileId and returns the single added model.
        /// </summary>
        public static async Task<CalendarActivityTeacher> AddCalendarActivityTeacher(CalendarActivityTeacher item, int schoolId, int requestorId)
        {
            return (await AddCalendarActivityTeachers(new CalendarActivityTeacher[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<CalendarActivityTeacher>> AddCalendarActivityTeachers(
            IEnumerable<CalendarActivityTeacher> items,
            int schoolId,
            FileType? fileType,
            int? fileId,
            int requestorId)
        {
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();

            // An empty collection returns an empty list with no access check and no database work.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                // Besides the school check, every activity day id in the batch is checked.
                await DataAccessSecurity.CheckAccessCalendarActivityDays(
                    items.Select(p => p.CalendarActivityDayID).ToArray(), requestorId);

                int? dofId = null;
                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (CalendarActivityTeacher item in items)
                    {
                        // A positive ID marks an existing row; throwing here leaves the context
                        // unsaved, so nothing from the batch is written.
                        if (item.ID > 0) throw new InvalidInputException("An existing calendar activity teachers cannot be added, it must be updated");

                        // Audit fields are stamped only when the model reports no data yet;
                        // otherwise the model's own values are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        // The entity is added to the context, and RefreshIDs is later called on
                        // the result models built here.
                        DO_CalendarActivityTeacher dItem = item.CalendarActivityTeacherData;

                        db.DO_CalendarActivityTeachers.Add(dItem);
                        result.Add(new CalendarActivityTeacher(dItem));

                        // The calendar is looked up from the first item's activity day; once
                        // calendarId is positive, later items reuse it without a query.
                        calendarId = calendarId > 0
                            ? calendarId
                            : await db.DO_CalendarActivityDays
                                .Where(a => a.Id.Equals(item.CalendarActivityDayID))
                                .Select(a => a.CalendarActivity.CalendarID)
                                .FirstOrDefaultAsync();

                        // DOFID is read once for the batch; FirstAsync throws if no calendar row
                        // matches, which also stops the save.
                        if (!dofId.HasValue)
                            dofId = await db.DO_Calendars
                                .Where(a => a.Id == calendarId)
                                .Select(a => a.DOFID)
                                .FirstAsync();
                    }

                    // The log call gets the same context and runs before SaveChangesAsync, using
                    // TeacherCode as the display name.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarActivityTeacher, FileType.DOF, dofId,
                        "ID", null, "{TeacherCode}",
                        "TeacherCode", "TeacherCode", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    // RefreshIDs runs only after SaveChangesAsync, once the database has assigned
                    // ids to the new rows.
                    foreach (CalendarActivityTeacher item in result)
                        item.RefreshIDs();
                }
            }

            return result;
        }

        #endregion

        #region update

        public static async Task<ICollection<CalendarActivityTeacher>> UpdateCalendarActivityTeachers(
            ICollection<CalendarActivityTeacher> items,
            int requestorId)
        {
            List<CalendarActivityTeacher> result = new List<CalendarActivityTeacher>();

            if (items.Any())
            {
                // One access check covers all the ids before the context is opened.
                await DataAccessSecurity.CheckCalendarActivityTeacherAccess(
                    items.Select(p => p.ID).ToArray(),
                    requestorId);

                int calendarId = 0;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<CalendarActivityTeacher> logs = new();

                    foreach (CalendarActivityTeacher item in items)
                    {
                        // As in add, the calendar comes from the first item's activity day; later
                        // items reuse the same calendarId.
                        calendarId = calendarId > 0
                            ? calendarId
                            : db.DO_CalendarActivityDays
                                .Where(a => a.Id.Equals(item.CalendarActivityDayID))
                                .Select(a => a.CalendarActivity.CalendarID)
                                .FirstOrDefault();

                        // The calendar row is re-read for each item; a missing row gives null
                        // dofId and schoolId instead of an exception.
                        DO_Calendar calendar = db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefault();
                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;

                        // ID 0 marks an unsaved item; the throw comes before SaveChangesAsync, so
                        // no item in the batch is written.
                        if (item.ID == 0) throw new InvalidInputException("A new calendar activity teacher cannot be updated, it must be inserted");

                        // The ID serves as key and as both labels, with the DOF file and school
                        // taken from the calendar.
                        TypedLogChangeSet<CalendarActivityTeacher> changeSet = new TypedLogChangeSet<CalendarActivityTeacher>(
                            item.ID,
                            item.ID.ToString(),
                            item.ID.ToString(),
                            item,
                            FileType.DOF,
                            dofId,
                            schoolId);

                        // Each change set is collected so all edits are logged in one call after
                        // the loop.
                        logs.Add(changeSet);

                        // Single throws if no row has this id, aborting the batch before the save.
                        DO_CalendarActivityTeacher dItem = db.DO_CalendarActivityTeachers.Where(p =>
                            p.Id.Equals(item.ID)).Take(1).Single();

                        // TeacherCode is the only field named in the change set, comparing the
                        // stored entity with the incoming model.
                        changeSet.LoggedChange(
                            dItem,
                            item,
                            "TeacherCode");

                        // The tracked entity is stamped as edited, so SaveChangesAsync persists
                        // the stamp.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        // Result models are built from the tracked entity after stamping, not from
                        // the incoming items.
                        result.Add(new CalendarActivityTeacher(dItem));
                    }

                    // All collected change sets are logged together through the same context
                    // before the save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityTeacher, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }

            return result;
        }

        #endregion

        #region delete

        /// <summary>
        /// Wraps one id in an array and defers to the batch delete.
        /// </summary>
        public static async Task DeleteCalendarActivityTeacher(int calendarId, int itemId, int requestorId)
        {
            await DeleteCalendarActivityTeachers(calendarId, new int[] { itemId }, requestorId);
        }

        public static async Task DeleteCalendarActivityTeachers(int calendarId, IEnumerable<int> itemIds,
            int requestorId)
        {
            int? dofId = null;
            int count = itemIds.Count();
            List<CalendarActivityTeacher> items = new List<CalendarActivityTeacher>();

            // Access to every id is checked before any row is read.
            await DataAccessSecurity.CheckCalendarActivityTeacherAccess(itemIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_CalendarActivityTeacher[] temp = await db.DO_CalendarActivityTeachers
                    .Where(p => itemIds.Contains(p.Id))
                    .ToArrayAsync();

                foreach (DO_CalendarActivityTeacher item in temp)
                {
                    items.Add(new CalendarActivityTeacher(item));

                    // ??= means the DOFID query runs only for the first row; it uses the
                    // calendarId argument, not the rows, and stays null when no rows match.
                    dofId ??= await db.DO_Calendars
                        .Where(a => a.Id.Equals(calendarId))
                        .Select(a => a.DOFID)
                        .FirstAsync();
                }

                // Models were built in items before removal, so the log after the save can still
                // describe the deleted rows.
                db.DO_CalendarActivityTeachers.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // Logging runs after the context is disposed and gets no context; the deletes are
            // already saved by this point.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityTeacher, FileType.DOF, dofId,
                "ID", "{TeacherCode}",
                "TeacherCode", "TeacherCode", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Deletes the matching rows with no calendar lookup and no log entries; ids with no row
        /// are ignored.
        /// </summary>
        public static async Task DeleteCalendarActivityTeachers_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarActivityTeacherAccess(itemIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_CalendarActivityTeacher[] temp = await db.DO_CalendarActivityTeachers
                    .Where(p => itemIds.Contains(p.Id))
                    .ToArrayAsync();

                db.DO_CalendarActivityTeachers.RemoveRange(temp);
                await db.SaveChangesAsync();
            }
        }

        #endregion
    }
}
