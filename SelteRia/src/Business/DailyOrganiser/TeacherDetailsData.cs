/*
 * Reads and writes a calendar's teacher details and each teacher's per-cycle uncounted values.
 * Every public method first runs a DataAccessSecurity check for the requestor, then opens its own
 * primary TDSContext and disposes it before returning. Most teacher-detail reads go through the
 * DO_GetTeacherDetails stored procedure, and each list method filters its result differently in
 * memory. Add, recycle, restore and delete write an entry through Log.MultiLog after the change.
 * The add paths then call DO_ReleaseTeacherCache so later reads see the new rows.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherDetailsData
    {
        /// <summary>
        /// Counts every DO_TeacherDetails row for the calendar. It applies no recycled, archived or
        /// deleted filter, so the count can be higher than what the list methods return.
        /// </summary>
        public static async Task<int> GetTeacherDetailCount(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var response = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The query runs synchronously inside the async method. The only awaited step is
                // the access check.
                response = db.DO_TeacherDetails
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .Count();
            }
            return response;
        }
        /// <summary>
        /// Lists the calendar's details for one day that are neither recycled, archived nor
        /// soft-deleted. Rows that DeleteTeacherDetails marks with IsDeleted (the isOtherTeacher
        /// path) drop out here.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> GetOtherTeacherDetail_List(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var response = new List<TeacherDetail>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // WaitAndUnwrapException blocks until the stored procedure finishes and rethrows
                // its own exception instead of an AggregateException. The date is cut to midnight
                // first, so the time of day never changes the result.
                response = db.StoredProcedures.DO_GetTeacherDetails(calendarId, date.Date).WaitAndUnwrapException()
                    .Where(a => !a.RecycledOn.HasValue && !a.ArchiveId.HasValue && !a.IsDeleted)
                    .Select(a => new TeacherDetail(a)).ToList();
            }
            return response.ToArray();
        }
        /// <summary>
        /// Same call shape as the date-free overload, but it keeps only rows that are not recycled
        /// and do have an ArchiveId. Paging happens after that filter.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> GetTeacherDetails_List(int calendarId, DateTime date, int requestorId, int? page = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var response = new List<TeacherDetail>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = (await db.StoredProcedures.DO_GetTeacherDetails(calendarId, date.Date))
                    .Where(a => !a.RecycledOn.HasValue && a.ArchiveId.HasValue);
                // Paging runs only when both values are given, and page counts from zero. For
                // example, page 2 with pageSize 10 skips 20 rows and returns rows 21 to 30. If
                // either value is null, every filtered row is returned.
                if (page.HasValue && pageSize.HasValue)
                {
                    // ToArray runs the filter and paging once, so the later Select works on the
                    // materialised page.
                    query = query.Skip(page.Value * pageSize.Value).Take(pageSize.Value).ToArray();
                }
                response = query.Select(a => new TeacherDetail(a)).ToList();
            }
            return response.ToArray();
        }

        /// <summary>
        /// Returns every non-recycled detail for the calendar on the given day, whether archived or
        /// soft-deleted, with the same zero-based optional paging.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> GetTeacherDetails_ListForCalendar(int calendarId, DateTime date, int requestorId, int? page = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var response = new List<TeacherDetail>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = (await db.StoredProcedures.DO_GetTeacherDetails(calendarId, date.Date))
                    .Where(a => !a.RecycledOn.HasValue);
                if (page.HasValue && pageSize.HasValue)
                {
                    query = query.Skip(page.Value * pageSize.Value).Take(pageSize.Value).ToArray();
                }
                response = query.Select(a => new TeacherDetail(a)).ToList();
            }
            return response.ToArray();
        }
        /// <summary>
        /// Passes null instead of a date to the stored procedure and keeps only non-recycled rows.
        /// The add and reorder methods call this overload to reload the rows they just saved, so
        /// its filter decides what they return.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> GetTeacherDetails_List(int calendarId, int requestorId, int? page = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var response = new TeacherDetail[0];
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = (await db.StoredProcedures.DO_GetTeacherDetails(calendarId, null))
                    .Where(a => !a.RecycledOn.HasValue);
                if (page.HasValue && pageSize.HasValue)
                {
                    query = query.Skip(page.Value * pageSize.Value).Take(pageSize.Value).ToArray();
                }
                response = query.Select(a => new TeacherDetail(a)).ToArray();
            }
            return response;
        }
        /// <summary>
        /// Loads one detail by id. First throws if the id has no DO_TeacherDetails row or if the
        /// stored procedure does not return it.
        /// </summary>
        public static async Task<TeacherDetail> GetTeacherDetails(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherBatch(itemId, requestorId);
            TeacherDetail response;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The stored procedure is keyed by calendar, so the item's calendar id is read
                // first.
                var calendarId = db.DO_TeacherDetails
                    .Where(a => a.Id == itemId)
                    .Select(a => a.CalendarID).First();
                // Fetches the whole calendar's list with no date and picks out the one row. This
                // costs a full calendar read for a single item.
                response = db.StoredProcedures.DO_GetTeacherDetails(calendarId, null).WaitAndUnwrapException()
                    .Where(a => a.Id == itemId)
                    .Select(a => new TeacherDetail(a)).First();
            }
            return response;
        }
        /// <summary>
        /// Builds an unsaved blank detail with zero ids, an empty Teacher and Person, and audit
        /// fields stamped for the requestor. Nothing touches the database, and the name argument is
        /// not read.
        /// </summary>
        public static TeacherDetail GetNewTeacherDetail(string name, int requestorId)
        {
            var t = new DO_TeacherDetail
            {
                Id = 0, SchoolID = 0, CalendarID = 0, TeacherID = 0, Order = 0,
                Teacher = new Teacher { Eligible = false, Priority = 0, Uncounted = 0, CycleLimit = 0, OverallLimit = 0, Person = new Person() }
            };
            t.CreatedOn = DatesAndTimes.Now;
            t.CreatedBy = requestorId;
            t.EditedOn = DatesAndTimes.Now;
            t.EditedBy = requestorId;
            t.RecycledOn = null;
            t.RecycledBy = null;
            return new TeacherDetail(t, null);
        }
        /// <summary>
        /// Single-item wrapper over AddTeacherDetails with no file type or file id. Returns null if
        /// the list call returns nothing.
        /// </summary>
        public static async Task<TeacherDetail> AddTeacherDetail(TeacherDetail item, int schoolId, int calendarId, int requestorId)
        {
            return (await AddTeacherDetails(new[] { item }, schoolId, calendarId, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Inserts new details at the end of the calendar's ordering, together with one
        /// SchoolPerson link per teacher. It then reloads the saved rows, logs them and releases
        /// the teacher cache. An empty input returns an empty list with no access check and no
        /// database work.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> AddTeacherDetails(IEnumerable<TeacherDetail> items, int schoolId, int calendarId, FileType? fileType, int? fileId, int requestorId)
        {
            var response = new List<TeacherDetail>();
            if (items.Any())
            {
                var dbItems = new List<DO_TeacherDetail>();
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Value on DOFID, and FirstAsync, both throw if the calendar is missing or has
                    // no DOF id. This happens before any item is added.
                    var dofId = await db.DO_Calendars
                            .Where(p => p.Id.Equals(calendarId))
                            .Select(p => p.DOFID.Value)
                            .FirstAsync();
                    // Reads the current highest Order. FirstOrDefaultAsync gives 0 when the
                    // calendar has no details, so the first new item gets Order 1. If the highest
                    // is 5, two new items get 6 and 7.
                    int nextOrder = await db.DO_TeacherDetails
                        .Where(p => p.CalendarID.Equals(calendarId))
                        .OrderByDescending(p => p.Order)
                        .Select(p => p.Order)
                        .FirstOrDefaultAsync();
                    foreach (var item in items)
                    {
                        // A positive ID here throws before SaveChanges, so nothing in this batch
                        // is written. Items already added exist only in the context, which is
                        // disposed.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing teacher detail cannot be added, it must be updated");
                        }
                        // Audit fields are stamped only when the item reports no data. Otherwise
                        // the caller's values are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                            item.RecycledOn = null;
                            item.RecycledBy = null;
                        }
                        // School, calendar and order are always overwritten, so values the caller
                        // set for these are ignored.
                        item.SchoolID = schoolId;
                        item.CalendarID = calendarId;
                        item.Order = ++nextOrder;
                        // The entity comes from the item's TeacherDetailData. Its Teacher.Person
                        // is also used for the SchoolPerson row below, so both inserts share one
                        // Person object.
                        var data = item.TeacherDetailData;
                        db.DO_TeacherDetails.Add(data);
                        //addSchoolPerson
                        db.SchoolPeople.Add(new SchoolPerson { Person = data.Teacher.Person, SchoolID = schoolId });
                        dbItems.Add(data);
                    }
                    // The first save makes EF fill in the generated Ids on dbItems. The reload
                    // below needs those Ids to find the new rows.
                    await db.SaveChangesAsync();
                    // Reloads through the date-free list and keeps only the new ids. A new row
                    // that the stored procedure does not return is missing from the response.
                    response = (await GetTeacherDetails_List(calendarId, requestorId)).Where(a => dbItems.Select(b => b.Id).Contains(a.ID)).ToList();
                    // The log entry is written through the same context, so the second SaveChanges
                    // is needed to persist it.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TeacherDetails, FileType.DOF, dofId, "ID", null, "{FirstName} {LastName}", "Code", "ID", response.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    // The cache release uses the first item's CalendarID. Earlier in this method
                    // that was set to the calendarId argument.
                    await db.StoredProcedures.DO_ReleaseTeacherCache(items.First().CalendarID);
                }
            }
            return response;
        }
        /// <summary>
        /// Single-item wrapper over UpdateTeacherDetails_List. Returns null if that call returns
        /// nothing.
        /// </summary>
        public static async Task<TeacherDetail> UpdateTeacherDetail(int calendarId, DateTime date, TeacherDetail item, int requestorId)
        {
            return (await UpdateTeacherDetails_List(calendarId, new[] { item }, date, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Upserts the uncounted value and cycle limit for a teacher, keyed by the start of the
        /// cycle that contains the given date. The date is first mapped to a DO_CalendarDays row,
        /// and that row's CycleStart becomes the stored date. FirstAsync throws if the calendar has
        /// no day for the date.
        /// </summary>
        private static async Task<List<TeacherUncounted>> UpdateTeacherUncounted(int calendarId, DateTime date, int teacherId, decimal uncounted, decimal? cycleLimit, int requestorId, TDSContext db)
        {
            var response = new List<TeacherUncounted>();
            var cycleStart = await db.DO_CalendarDays
                .Where(a => a.CalendarID == calendarId && a.Date.Date == date.Date)
                .Select(a => a.CycleStart.Date)
                .FirstAsync();
            // The existing row is matched on teacher and cycle-start date only. If one exists it
            // is updated, otherwise a new one is added.
            var existing = await db.DO_TeacherUncounteds
                .Where(a => a.TeacherID == teacherId && a.Date.Date == cycleStart.Date)
                .FirstOrDefaultAsync();
            if (existing != null)
            {
                // The update goes through the public UpdateTeacherUncounted, which opens its own
                // context and runs its own access check. The passed db is used only for lookups.
                var item = new TeacherUncounted(existing);
                item.Uncounted = uncounted;
                item.CycleLimit = cycleLimit;
                response = (await UpdateTeacherUncounted(new List<TeacherUncounted> { item }, requestorId)).ToList();
            }
            else
            {
                // The add path needs the calendar's school id for AddTeacherUncounted's school
                // access check.
                var schoolId = await db.DO_Calendars
                    .Where(p => p.Id.Equals(calendarId))
                    .Select(p => p.SchoolID)
                    .FirstAsync();
                response.Add(await AddTeacherUncounted(new TeacherUncounted { CalendarID = calendarId, Date = cycleStart, Uncounted = uncounted, CycleLimit = cycleLimit, TeacherID = teacherId }, calendarId, schoolId, requestorId));
            }
            return response;
        }
        /// <summary>
        /// Writes new Order values onto existing details and audit-stamps them. It returns the
        /// reloaded details for the first item's calendar, keeping only the given ids. Any item
        /// with ID 0 throws. Changes to earlier items are not saved in that case, because
        /// SaveChanges comes after the loop.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> Teachers_UpdateOrders(IEnumerable<TeacherDetail> items, int requestorId)
        {
            if (items.Any())
            {
                await DataAccessSecurity.CheckTeacherBatch(items.Select(p => p.ID).ToArray(), requestorId);
                int? dofId = null;
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    var logs = new TypedLogChangeSetCollection<TeacherDetail>();
                    foreach (var item in items)
                    {
                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new teacher detail cannot be updated");
                        }
                        // First throws if an id has no row. Each item is a separate query.
                        var dItem = db.DO_TeacherDetails.Where(p => p.Id.Equals(item.ID)).First();
                        dItem.Order = item.Order;
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        // Keeps the DOF id of the first item's calendar. Later items do not change
                        // it.
                        dofId = dofId.HasValue ? dofId : dItem.Calendar.DOFID;
                    }
                    // FirstOrDefault gives 0 when no calendar has this DOF id, so schoolId is 0,
                    // not null, in that case.
                    int? schoolId = db.DO_Calendars.Where(a => a.DOFID.Equals(dofId)).Select(a => a.SchoolID).FirstOrDefault();
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherDetails, FileType.DOF, dofId, logs, requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                }
            }
            // The reload uses the CalendarID the caller put on the first item, not one read from
            // the database.
            return items.Any() ? (await GetTeacherDetails_List(items.Select(a => a.CalendarID).First(), requestorId)).Where(a => items.Select(a => a.ID).Contains(a.ID)).ToList() : new List<TeacherDetail>();
        }
        /// <summary>
        /// Single-calendar wrapper that returns every uncounted row for the calendar.
        /// </summary>
        public static async Task<ICollection<TeacherUncounted>> GetTeacherUncounted_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetTeacherUncounted_ListForCalendars(new int[] { calendarId }, requestorId);
        }
        

        /// <summary>
        /// Returns all uncounted rows, for all dates and teachers, whose calendar is in the given
        /// list. Access is checked for the whole list first.
        /// </summary>
        public static async Task<ICollection<TeacherUncounted>> GetTeacherUncounted_ListForCalendars(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            var response = new List<TeacherUncounted>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in await db.DO_TeacherUncounteds
                    .Where(p => calendarIds.Contains(p.Calendar.Id))
                    .ToArrayAsync())
                {
                    response.Add(new TeacherUncounted(item));
                }
            }
            return response.ToArray();
        }
        /// <summary>
        /// Single-item wrapper. Returns null only if nothing is returned.
        /// </summary>
        public static async Task<TeacherUncounted> AddTeacherUncounted(TeacherUncounted item, int calendarId, int schoolId, int requestorId)
        {
            return (await AddTeacherUncounted(new[] { item }, calendarId, schoolId, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Inserts new uncounted rows for one calendar and returns them with their generated ids.
        /// The calendarId argument replaces each item's CalendarID, and dates are cut to midnight.
        /// An empty input returns an empty array without a school access check.
        /// </summary>
        public static async Task<IEnumerable<TeacherUncounted>> AddTeacherUncounted(IEnumerable<TeacherUncounted> items, int calendarId, int schoolId, int requestorId)
        {
            var response = new TeacherUncounted[0];
            if (items.Any())
            {
                var dbItems = new List<DO_TeacherUncounted>();
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    foreach (var item in items)
                    {
                        // A positive ID throws before SaveChanges, so no row in the batch is
                        // stored.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing teacher uncounted cannot be added, it must be updated");
                        }
                        var data = new DO_TeacherUncounted
                        {
                            CalendarID = calendarId,
                            TeacherID = item.TeacherID,
                            Date = item.Date.Date,
                            Uncounted = item.Uncounted,
                            CycleLimit = item.CycleLimit,
                            CreatedOn = DatesAndTimes.Now,
                            CreatedBy = requestorId,
                            EditedOn = DatesAndTimes.Now,
                            EditedBy = requestorId
                        };
                        db.DO_TeacherUncounteds.Add(data);
                        dbItems.Add(data);
                    }
                    await db.SaveChangesAsync();
                }
                // The response is built from the saved entities after the context is disposed.
                // Their Ids were filled in by SaveChanges.
                response = dbItems.Select(item => new TeacherUncounted()
                {
                    ID = item.Id,
                    CalendarID = item.CalendarID,
                    TeacherID = item.TeacherID,
                    Date = item.Date.Date,
                    Uncounted = item.Uncounted,
                    CycleLimit = item.CycleLimit,
                    CreatedOn = item.CreatedOn,
                    CreatedBy = item.CreatedBy,
                    EditedOn = item.EditedOn,
                    EditedBy = item.EditedBy,
                }).ToArray();
            }
            return response;
        }

        /// <summary>
        /// Single-item wrapper over the batch update. The calendar and school arguments are not
        /// passed on.
        /// </summary>
        public static async Task<TeacherUncounted> UpdateTeacherUncounted(TeacherUncounted item, int calendarId, int schoolId, int requestorId)
        {
            return (await UpdateTeacherUncounted(new[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updates Uncounted and CycleLimit on existing rows, matched by id, and returns the
        /// updated rows. An input whose id has no database row is left out by the join, so it
        /// neither fails nor appears in the response.
        /// </summary>
        public static async Task<IEnumerable<TeacherUncounted>> UpdateTeacherUncounted(IEnumerable<TeacherUncounted> items, int requestorId)
        {
            var response = new List<TeacherUncounted>();
            if (items.Any())
            {
                var ids = items.Select(a => a.ID).ToArray();
                await DataAccessSecurity.CheckHasAccessToTeacherUncounteds(ids, requestorId);
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    var dbData = db.DO_TeacherUncounteds.Where(a => ids.Contains(a.Id)).ToArray();
                    foreach (var (input, exist) in items.Join(dbData, a => a.ID, b => b.Id, (a, b) => (input: a, exist: b)))
                    {
                        exist.Uncounted = input.Uncounted;
                        exist.CycleLimit = input.CycleLimit;
                        exist.EditedOn = DatesAndTimes.Now;
                        exist.EditedBy = requestorId;

                        // The caller's objects also get the new edit stamp, so callers holding
                        // these items see the change.
                        input.EditedOn = DatesAndTimes.Now;
                        input.EditedBy = requestorId;

                        response.Add(new TeacherUncounted(exist));
                    }
                    await db.SaveChangesAsync();
                }
            }
            return response;
        }
        /// <summary>
        /// Hard-deletes uncounted rows by id after the access check. Ids with no row are ignored.
        /// </summary>
        public static async Task DeleteTeacherUncounted(int[] ids, int requestorId)
        {
            await DataAccessSecurity.CheckHasAccessToTeacherUncounteds(ids, requestorId);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var temp = await db.DO_TeacherUncounteds
                    .Where(p => ids.Contains(p.Id))
                    .ToArrayAsync();
                db.DO_TeacherUncounteds.RemoveRange(temp);
                await db.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Single-item wrapper. It goes to AddTeacherDetails, not to the list overload of this
        /// name.
        /// </summary>
        public static async Task<TeacherDetail> AddTeacherDetailNG(TeacherDetail item, int schoolId, int calendarId, int requestorId)
        {
            return (await AddTeacherDetails(new[] { item }, schoolId, calendarId, null, null, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Same flow as AddTeacherDetails: order from the current maximum, SchoolPerson link,
        /// reload, log, second save and cache release. It differs in taking calendarId before
        /// schoolId and in opening the context with the extra constructor arguments.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> AddTeacherDetailNG(IEnumerable<TeacherDetail> items, int calendarId, int schoolId, int requestorId)
        {
            var response = new TeacherDetail[0];
            if (items.Any())
            {
                var dbItems = new List<DO_TeacherDetail>();
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
                {
                    var dofId = await db.DO_Calendars
                            .Where(p => p.Id == calendarId)
                            .Select(p => p.DOFID.Value)
                            .FirstAsync();
                    // As in AddTeacherDetails, 0 is the default when there are no rows, so
                    // numbering starts at 1.
                    int nextOrder = await db.DO_TeacherDetails
                        .Where(p => p.CalendarID == calendarId)
                        .OrderByDescending(p => p.Order)
                        .Select(p => p.Order)
                        .FirstOrDefaultAsync();
                    foreach (var item in items)
                    {
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing teacher detail cannot be added, it must be updated");
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                            item.RecycledOn = null;
                            item.RecycledBy = null;
                        }
                        item.SchoolID = schoolId;
                        item.CalendarID = calendarId;
                        item.Order = ++nextOrder;
                        var data = item.TeacherDetailData;
                        db.DO_TeacherDetails.Add(data);
                        //addSchoolPerson
                        db.SchoolPeople.Add(new SchoolPerson { Person = data.Teacher.Person, SchoolID = schoolId });
                        dbItems.Add(data);
                    }
                    await db.SaveChangesAsync();
                    var details = await GetTeacherDetails_List(calendarId, requestorId);
                    response = details.Where(a => dbItems.Select(b => b.Id).Contains(a.ID)).ToArray();
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TeacherDetails, FileType.DOF, dofId, "ID", null, "{FirstName} {LastName}", "Code", "ID", response, requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    await db.StoredProcedures.DO_ReleaseTeacherCache(items.First().CalendarID);
                }
            }
            return response;
        }
        /// <summary>
        /// Delegates to CreateImportedTeacherDetails with the single item and returns its first
        /// result or null.
        /// </summary>
        public static async Task<TeacherDetail> UpdateTeacherDetailNG(TeacherDetail item, int calendarId, int schoolId, int requestorId)
        {
            return (await CreateImportedTeacherDetails(new[] { item }, calendarId, schoolId, requestorId)).FirstOrDefault();
        }
        /// <summary>
        /// Single-id wrapper over RecycleTeacherDetails.
        /// </summary>
        public static async Task RecycleTeacherDetail(int itemId, int requestorId)
        {
            await RecycleTeacherDetails(new [] { itemId }, requestorId);
        }
        /// <summary>
        /// Soft-recycles details by setting RecycledOn and RecycledBy. The list methods hide these
        /// rows because they filter on RecycledOn. Ids with no row are skipped.
        /// </summary>
        public static async Task RecycleTeacherDetails(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherBatch(itemIds, requestorId);
            int? dofId = null;
            var items = new List<TeacherDetail>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in await db.DO_TeacherDetails.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new TeacherDetail(item, null));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                    // Looks up the DOF id only until a non-null value is found. The log then uses
                    // the first calendar that has one.
                    dofId = dofId.HasValue ? dofId : (await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync());
                }
                await db.SaveChangesAsync();
            }
            // The log call runs after the context is disposed and is given no context.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.TeacherDetails, FileType.DOF, dofId, "ID", "ID", "ID", "ID", items.ToArray(), requestorId);
        }
        /// <summary>
        /// Single-id wrapper over RestoreTeacherDetails.
        /// </summary>
        public static async Task RestoreTeacherDetail(int itemId, int requestorId)
        {
            await RestoreTeacherDetails(new[] { itemId }, requestorId);
        }
        /// <summary>
        /// Reverses recycling by clearing RecycledOn and RecycledBy, so the rows show up again in
        /// the list methods. The DOF id lookup and logging work as in recycle.
        /// </summary>
        public static async Task RestoreTeacherDetails(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherBatch(itemIds, requestorId);
            int? dofId = null;
            var items = new List<TeacherDetail>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in await db.DO_TeacherDetails.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new TeacherDetail(item, null));
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                    dofId = dofId.HasValue ? dofId : (await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync());
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.TeacherDetails, FileType.DOF, dofId, "ID", "ID", "ID", "ID", items.ToArray(), requestorId);
        }
        /// <summary>
        /// Single-id wrapper over DeleteTeacherDetails.
        /// </summary>
        public static async Task DeleteTeacherDetail(int itemId, bool isOtherTeacher, int requestorId)
        {
            await DeleteTeacherDetails(new[] { itemId }, isOtherTeacher, requestorId);
        }
        /// <summary>
        /// When isOtherTeacher is true, rows are only flagged IsDeleted and stay in the table,
        /// where GetOtherTeacherDetail_List filters them out. Otherwise the rows are removed.
        /// Either way the items are logged as deleted.
        /// </summary>
        public static async Task DeleteTeacherDetails(IEnumerable<int> itemIds, bool isOtherTeacher, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherBatch(itemIds, requestorId);
            int? dofId = null;
            var items = new List<TeacherDetail>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var temp = await db.DO_TeacherDetails.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach (var item in temp)
                {
                    items.Add(new TeacherDetail(item, null));
                    dofId = dofId.HasValue ? dofId : (await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync());
                    // The flag is set on every row. On the removal path it has no lasting effect,
                    // because the same rows are then removed.
                    item.IsDeleted = true;
                }
                if (!isOtherTeacher)
                {
                    db.DO_TeacherDetails.RemoveRange(temp);
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherDetails, FileType.DOF, dofId, "ID", "ID", "ID", "ID", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Moves details to the emergency list. It removes the DO_TeacherDetails rows, builds an
        /// EmergencyTeacher from each row, then adds them through EmergencyTeacherData. The removal
        /// is saved and its context disposed before the add starts, so if the add throws, the
        /// details are already gone.
        /// </summary>
        public static async Task ConvertTeacherDetailsToEmergency(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherBatch(itemIds, requestorId);
            var schoolId = 0;
            var calendarId = 0;
            var addTeachers = new List<EmergencyTeacher>();
            //remove from teacher detail
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (var item in await db.DO_TeacherDetails.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    // School and calendar come from the last row read, and that one pair is used
                    // for the whole add. With no matching rows both stay 0 and an empty list is
                    // passed on.
                    schoolId = item.SchoolID;
                    calendarId = item.CalendarID;
                    addTeachers.Add(new EmergencyTeacher(item));
                    db.DO_TeacherDetails.Remove(item);
                }
                await db.SaveChangesAsync();
            }
            //add to emergency
            await EmergencyTeacherData.AddEmergencyTeachers(addTeachers, schoolId, calendarId, null, null, requestorId);
        }
    }
}
