using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen.Security.Errors;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Describes the data that exists and can be accessed within a Calendar Day Edit
    /// </summary>
    public partial class CalendarDayEditData
    {
        /// <summary>
        /// Returns the count of all Calendar Day Edits that belong to a school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<int> GetCalendarDayEditCount(int schoolId, int requestorId)
        {
           // The school access check runs before any counting, so an unauthorised requestor gets
           // no count at all.
           await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int result = 0;
            // Live and recycle-bin edits are both counted.
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.DO_CalendarDayEdits.Where(p => p.Calendar.SchoolID == schoolId).CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns the amount of Calendar Day Edits that exist within a calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<int> GetCalendarDayEditCount_ForCalendar(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            int result = 0;

            // Each call opens its own primary context and disposes it before returning, so no
            // tracked entities outlive the method.
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.DO_CalendarDayEdits.Where(p => p.CalendarID.Equals(calendarId)).CountAsync();
            }
            return result;
        }

        /// <summary>
        /// Returns the amount of Calendar Day Edits that exist within a calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<int> GetCalendarDayEditCount_ForCalendar(int calendarId, int ofType, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            int result = 0;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.DO_CalendarDayEdits.Where(p => p.CalendarID.Equals(calendarId) && p.Type.Equals(ofType)).CountAsync();
            }
            return result;
        }


        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit_List(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // Live edits come first in the result, followed by recycled ones.
            CalendarDayEdit[] dbData = await GetSchoolCalendarDayEdits(schoolId, false);
            CalendarDayEdit[] recycledData = await GetSchoolCalendarDayEdits(schoolId, true);
            List<CalendarDayEdit> result = new List<CalendarDayEdit>();
            result.AddRange(dbData);
            result.AddRange(recycledData);
            return result.ToArray();
        }

        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="notRecycled"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit_List(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            return await GetSchoolCalendarDayEdits(schoolId, false);
        }

        private static async Task<CalendarDayEdit[]> GetSchoolCalendarDayEdits(int schoolId, bool recycled)
        {
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            return (await db.DO_CalendarDayEdits.Where(p => p.Calendar.SchoolID == schoolId && (p.RecycledOn != null) == recycled).ToArrayAsync()).Select(p => new CalendarDayEdit(p)).ToArray();
        }

        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit_ListForCalendar(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId,
                requestorId);

            List<CalendarDayEdit> result = new List<CalendarDayEdit>();

            using (TDSContext db =
                   new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Each stored row is wrapped in a CalendarDayEdit. The array is empty when the
                // calendar has no edits.
                foreach (DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync())
                {
                    result.Add(new CalendarDayEdit(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>>
            GetCalendarDayEdit_ListForCalendarNG(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId,
                requestorId);

            List<CalendarDayEdit> result = new List<CalendarDayEdit>();

            using (TDSContext db =
                   new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                foreach (DO_CalendarDayEdit item in await db
                             .DO_CalendarDayEdits.Where(p => p.CalendarID
                                 .Equals(calendarId)).ToArrayAsync())
                {
                    result.Add(new CalendarDayEdit(item));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent calendar and meet a specified date
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit_ListForCalendarAndDate(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarDayEdit> result = new List<CalendarDayEdit>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false,
                       false))
            {
                // The match is on the full stored DateTime, so a stored time of day has to match
                // the given value exactly.
                foreach (DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => p.CalendarID.Equals(calendarId) && p.Date.Equals(date)).ToArrayAsync())
                {
                    result.Add(new CalendarDayEdit(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent calendar and meet a specified date and type
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="type"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit_ListForCalendarDateAndType(int calendarId, DateTime date, int type, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarDayEdit> result = new List<CalendarDayEdit>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false,
                       false))
            {
                foreach (DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => p.CalendarID.Equals(calendarId) && p.Date.Equals(date) && p.Type.Equals(type)).ToArrayAsync())
                {
                    result.Add(new CalendarDayEdit(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent calendar and meet a specified type
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="type"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit_ListForCalendarAndType(int calendarId, int type, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarDayEdit> result = new List<CalendarDayEdit>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false,
                       false))
            {
                foreach (DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p =>
                                 p.CalendarID.Equals(calendarId) &&
                                 p.Type.Equals(type)).ToArrayAsync())
                {
                    result.Add(new CalendarDayEdit(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns a collection of all Calendar Day Edits that belong to the parent calendar and fall after a specified date
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> GetCalendarDayEdit_ListForCalendarAfterDate(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<CalendarDayEdit> result = new List<CalendarDayEdit>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false,
                       false))
            {
                // This is strictly after the given value. An edit dated exactly on the date is
                // left out.
                foreach (DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => p.CalendarID.Equals(calendarId) && p.Date > date).ToArrayAsync())
                {
                    result.Add(new CalendarDayEdit(item));
                }
            }
            return result.ToArray();
        }


        /// <summary>
        /// Returns an existing Calendar Day Edit item, identified by it's id
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<CalendarDayEdit> GetCalendarDayEdit(int itemId, int requestorId)
        {
            // Access is checked against the edit itself rather than a calendar, so the requestor
            // needs rights on the school that owns this item.
            await DataAccessSecurity.CheckCalendarDayEditAccess(itemId, requestorId);

            CalendarDayEdit result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false,
                       false))
            {
                // At most one row is read. The result stays null when no edit has that ID.
                foreach (DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync())
                {
                    result = new CalendarDayEdit(item);
                }
            }
            return result;
        }


        /// <summary>
        /// Returns an existing Calendar Day Edit item, identified by it's date and type, 
        /// where there is not an edit of the specified type directly for the date, 
        /// meaning the next consecutive edit of the specified type prior to the date.
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="date"></param>
        /// <param name="type"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<CalendarDayEdit> GetCalendarDayEdit_WithTypeBefore(int calendarId, DateTime date, int type, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            CalendarDayEdit result = null;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false,
                       false))
            {
                // This only looks at edits strictly before the given day, comparing date parts,
                // and takes the latest one. It returns null when no earlier edit of that type
                // exists.
                foreach (DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => p.CalendarID.Equals(calendarId) && p.Date.Date < date && p.Type.Equals(type)).OrderByDescending(p => p.Date).Take(1).ToArrayAsync())
                {
                    result = new CalendarDayEdit(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a new Calendar Day Edit item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static CalendarDayEdit GetNewCalendarDayEdit(string name, int requestorId)
        {
            // The template has calendar ID 0 and type 1. The caller must set the calendar, date
            // and day order before adding it, or the date range and day order checks will reject
            // it.
            return new CalendarDayEdit(
                new DO_CalendarDayEdit()
                {
                    Id = 0,
                    CalendarID = 0,
                    Date = DatesAndTimes.Now,
                    DayOrderNo = 0,
                    Type = 1,
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = requestorId,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = requestorId,
                    RecycledOn = null,
                    RecycledBy = null
                }
            );
        }


        /// <summary>
        /// Adds default timetable cycle start date to the database, for a specific Calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<CalendarDayEdit> AddDefaultCycleStartDate(int calendarId, int requestorId)
        {
            CalendarDayEdit item = null;
            Calendar calendar = await CalendarData.GetCalendar(calendarId, requestorId);
            if (calendar != null)
            {
                // The default cycle starts on the calendar's start date at day order 1, so the
                // first school day of the calendar begins the timetable cycle. The edit holds no
                // record yet, so the add stamps it with its creator.
                item = new CalendarDayEdit()
                {
                    CalendarID = calendarId,
                    Date = calendar.StartDate,
                    Type = 1, // Type 1 is for Timetable Cycle Start Dates.
                    DayOrderNo = 1
                };
            }
            // The calendar's school ID decides which school access is checked when the edit is
            // added.
            if (calendar == null)
                return null;
            return await AddCalendarDayEdit(calendarId, item, calendar.SchoolID, requestorId);
        }


        /// <summary>
        /// Adds a calendar day edit to the database, for a specific calendar
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="item"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<CalendarDayEdit>
            AddCalendarDayEdit(int calendarId, CalendarDayEdit item,
                int schoolId,
                int requestorId)
        {
            // This returns null when the single item was skipped as an existing start-date
            // week-start entry.
            return (await AddCalendarDayEdits(calendarId, new CalendarDayEdit[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Adds calendar day edits to the database, for a specific calendar with optional parent file information
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="items"></param>
        /// <param name="schoolId"></param>
        /// <param name="fileType"></param>
        /// <param name="fileId"></param>
        /// <param name="requestorId"></param>
        /// <param name="skipLinkedData"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<CalendarDayEdit>> AddCalendarDayEdits(int calendarId, IEnumerable<CalendarDayEdit> items, int schoolId, FileType? fileType, int? fileId, int requestorId, bool skipLinkedData = false)
        {
            List<CalendarDayEdit> result = new List<CalendarDayEdit>();

            // An empty input returns an empty list straight away, without the school access check
            // and without opening a context.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                int? dofId = null;
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // Existing edits are loaded once, before any of this batch is added. The
                    // duplicate check above therefore compares only against stored rows, not
                    // against other items in the same batch.
                    DO_CalendarDayEdit[] existingDayEdits = await db.DO_CalendarDayEdits.Where(a => a.CalendarID.Equals(calendarId)).ToArrayAsync();
                    // Bulk additions and their follow-on changes can run long, so the command
                    // timeout is raised to 300 seconds for this context.
                    db.Database.SetCommandTimeout(300);
                    foreach (var item in items.GroupBy(a => a.CalendarID).Select(b => new { CalendarID = b.Key, Edits = b.ToArray() }))
                    {
                        Calendar calendar = await CalendarData.GetCalendar(item.CalendarID, requestorId);

                        // The first calendar processed supplies the file ID used for logging.
                        // Later groups keep that value.
                        dofId = dofId ?? calendar.DOFID;

                        foreach (CalendarDayEdit edit in item.Edits)
                        {
                            // Initial handling: Calendar Week Start entry for the calendar start date
                            if (edit.Date.Date == calendar.StartDate && edit.Type == 1 && existingDayEdits.FirstOrDefault(x => x.Type == edit.Type && x.Date.Date == edit.Date.Date) != null)
                                continue;

                            // Only new items (ID 0 or below) may be added. Changes to stored edits
                            // go through the update path.
                            if (edit.ID > 0)
                                throw new InvalidInputException("An existing calendar day edit cannot be added, it must be updated");

                            // Both bounds are inclusive. An edit dated exactly on the calendar's
                            // start or end date is accepted.
                            if (edit.Date < calendar.StartDate || edit.Date > calendar.EndDate)
                                throw new ArgumentOutOfRangeException(
                                    $"The date {edit.Date:dd/MM/yyyy} for this Calendar Day Edit does not fall between the Calendar start and end dates of {calendar.StartDate:dd/MM/yyyy} and {calendar.EndDate:dd/MM/yyyy}");

                            // The day order number must exist among the days of the calendar's
                            // linked archive group. For example, DayOrderNo 7 fails when that
                            // group has only days 1 to 5.
                            if (!await TDArchiveData.Days_CheckOrderInGroup(calendar.ArchiveGroupID, edit.DayOrderNo, requestorId))
                            {
                                throw new ArgumentOutOfRangeException($"The Timetable Day Order No {edit.DayOrderNo} is invalid as it is not contained in a linked Timetable Archive");
                            }

                            // Types 1 to 4 are the only accepted values. Type 1 marks a timetable
                            // cycle start, Type 2 a closure.
                            if (edit.Type < 1 || edit.Type > 4)
                                throw new ArgumentOutOfRangeException(
                                    "The valid value range for a Calendar Day Edit Type is between 1 and 4");

                            // Creation and edit stamps are set only for items that carry no data
                            // yet. Items that already have data keep their own stamps.
                            if (!edit.HasData)
                            {
                                edit.CreatedOn = DatesAndTimes.Now;
                                edit.CreatedBy = requestorId;
                                edit.EditedOn = DatesAndTimes.Now;
                                edit.EditedBy = requestorId;
                            }
                            DO_CalendarDayEdit data = edit.CalendarDayEditData;
                            db.DO_CalendarDayEdits.Add(data);
                            // Closures (Type 2) trigger closure changes on the same context
                            // before saving, so both are saved together in one call.
                            if (data.Type == 2)
                                await ApplyClosureChanges(calendarId, data.Date, requestorId, db);
                            result.Add(new CalendarDayEdit(data));
                        }
                        // The log call receives the day edits collected so far in this call, all
                        // on the same context, so they are saved together with the additions.
                        await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarDayEdit, FileType.DOF, dofId, "ID", null, "Date", "ID", "DayOrderNo", result.ToArray(), requestorId, schoolId, db);
                    }
                    // Saving must come before the all-day changes, so that those changes see the
                    // new rows and their generated IDs.
                    await db.SaveChangesAsync();
                    // Callers adding many batches can pass skipLinkedData to skip this step and
                    // apply the linked changes once themselves.
                    if (!skipLinkedData)
                        await ApplyAllDayChanges(calendarId, requestorId, db);
                    // IDs are only known after SaveChangesAsync, so each returned item is
                    // refreshed to pick them up.
                    foreach (CalendarDayEdit date in result)
                        date.RefreshIDs();
                }
            }
            return result;
        }


        /// <summary>
        /// Updates an existing calendar day edit item in the database
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="item"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task<CalendarDayEdit> UpdateCalendarDayEdit(int calendarId, CalendarDayEdit item, int requestorId)
        {
            return (await UpdateCalendarDayEdits(calendarId, new CalendarDayEdit[] { item }, null, null, requestorId, false)).FirstOrDefault();
        }

    }
}
