/*
 * Reads, creates, updates and deletes yard duty cancellation rows through short-lived TDSContext
 * instances, wrapping each DO_YardDutyCancellations entity in a YardDutyCancellation model. Apart
 * from the count, every query or write first awaits a DataAccessSecurity check on the school,
 * calendars, teachers or item ids it touches, and only then opens a context. Single-item methods
 * delegate to their array or list counterparts, so the filtering and checks live in one place.
 * Write methods validate each item, add or remove entities, write a Log entry and save. The add
 * overload that takes a TDSContext leaves saving to its caller.
 */
#nullable enable

using System.Threading.Channels;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Immutable;
using System.Collections;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model.Daily;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using Services = Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Holds only static methods, and each one creates and disposes its own context unless a
    /// context is passed in.
    /// </summary>
    public class YardDutyCancellationData
    {

        /// <summary>
        /// Counts every row whose calendar belongs to schoolId, recycled ones included. The
        /// counting is done by the database through CountAsync.
        /// </summary>
        public static async Task<int> GetYardDutyCancellationCount(int schoolId, int requestorId)
        {
            using TDSContext db = new();

            return await db.DO_YardDutyCancellations.Where(p => p.Calendar.SchoolID == schoolId).CountAsync();
        }

        /// <summary>
        /// Returns every cancellation for the school's calendars, recycled or not, after the school
        /// access check has been awaited.
        /// </summary>
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_List(int schoolId, int requestorId)
        {
            YardDutyCancellation[] result = [];

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext db = new(TDSContext.ConnectionType.Archive);
            result = await db.DO_YardDutyCancellations
                .Where(p => p.Calendar.SchoolID == schoolId)
                .Select(p =>  new YardDutyCancellation(p))
                .ToArrayAsync();

            return result;
        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_List(int schoolId, bool notRecycled, int requestorId)
        {
            YardDutyCancellation[] result = [];

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext db = new(TDSContext.ConnectionType.Archive);
            // When notRecycled is true, only rows with a null RecycledOn are kept. When it is
            // false, the condition reduces to true and recycled rows come back as well, just as in
            // the two-argument overload.
            result = await db.DO_YardDutyCancellations
                .Where(p => p.Calendar.SchoolID == schoolId && (notRecycled ? p.RecycledOn == null : true))
                .Select(p => new YardDutyCancellation(p))
                .ToArrayAsync();

            return result;
        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_List(DateTime date, int schoolId, bool notRecycled, int requestorId)
        {
            YardDutyCancellation[] result = [];

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using TDSContext db = new(TDSContext.ConnectionType.Archive);
            // Compares against date.Date, so the time part of the argument is dropped: an argument
            // of 10:30 on a day matches rows stored at midnight of that day, but not rows whose
            // own Date carries a time.
            result = await db.DO_YardDutyCancellations
                .Where(p => p.Date == date.Date && p.Calendar.SchoolID == schoolId && (notRecycled ? p.RecycledOn == null : true))
                .Select(p => new YardDutyCancellation(p))
                .ToArrayAsync();

            return result;
        }

        /// <summary>
        /// Wraps the single id in a one-element array, so the calendar check and the query exist
        /// only in the plural overload.
        /// </summary>
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForCalendar(int calendarId, int requestorId)
        {
            return await GetYardDutyCancellation_ListForCalendars([calendarId], requestorId);
        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForCalendars(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            YardDutyCancellation[] result = [];

            using TDSContext db = new();
            // With an empty calendarIds array, the Contains filter matches no rows and the result
            // is empty.
            result = await db.DO_YardDutyCancellations
                .Where(p => calendarIds.Contains(p.CalendarID))
                .Select(p => new YardDutyCancellation(p))
                .ToArrayAsync();

            return result;
        }

        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForTeacher(int teacherId, int requestorId)
        {
            return await GetYardDutyCancellation_ListForTeachers([teacherId], requestorId);
        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForTeachers(int[] teacherIds, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherAccess(teacherIds, requestorId);

            List<YardDutyCancellation> result = [];

            using TDSContext db = new(TDSContext.ConnectionType.Archive);

            // A cancellation stores a teacher code rather than a teacher id, so it is matched
            // through DO_TeacherDetails. A row qualifies when some detail in the same calendar has
            // a teacher with that code and a TeacherID in teacherIds. Rows with a null TeacherCode
            // never match.
            return await db.DO_YardDutyCancellations
                .Where(p => p.TeacherCode != null &&
                       db.DO_TeacherDetails.Any(t => t.CalendarID == p.CalendarID && t.Teacher.Code == p.TeacherCode && teacherIds.Contains(t.TeacherID)))
                .Select(p => new YardDutyCancellation(p))
                .ToArrayAsync();

        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetYardDutyCancellation_ListForCalendars([calendarId], date, requestorId);
        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            YardDutyCancellation[] result = [];

            using TDSContext db = new();
            // Unlike the school overload, this compares the full DateTime. The argument must
            // therefore carry the same time part as the stored Date: an argument at 14:00 will not
            // match a row stored at midnight.
            result = await db.DO_YardDutyCancellations
                .Where(p => calendarIds.Contains(p.CalendarID) && p.Date.Equals(date))
                .Select(p => new YardDutyCancellation(p))
                .ToArrayAsync();

            return result;
        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetYardDutyCancellation_ListForCalendars([calendarId], startDate, endDate, requestorId);
        }
        public static async Task<IEnumerable<YardDutyCancellation>> GetYardDutyCancellation_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            YardDutyCancellation[] result = [];

            using TDSContext db = new();
            // Both bounds are inclusive. If endDate is at midnight, rows later that same day are
            // excluded when their Date carries a time.
            result = await db.DO_YardDutyCancellations
                .Where(p => calendarIds.Contains(p.CalendarID) && p.Date >= startDate && p.Date <= endDate)
                .Select(p => new YardDutyCancellation(p))
                .ToArrayAsync();

            return result;
        }

        public static async Task<YardDutyCancellation?> GetYardDutyCancellation(int itemId, int requestorId)
        {
            await DataAccessSecurity.DataAccessSecurityYardDutyCancellation(itemId, requestorId);

            YardDutyCancellation? result = null;

            using TDSContext db = new();
            // FirstOrDefaultAsync returns null when no row has this id, which is why the return
            // type is nullable.
            result = await db.DO_YardDutyCancellations
                .Where(a => a.Id == itemId)
                .Select(a => new YardDutyCancellation(a))
                .FirstOrDefaultAsync();

            return result;
        }



        /// <summary>
        /// Builds an unsaved model with Id 0 and zero placeholder keys, which is the state the add
        /// methods accept, since they reject any ID above zero.
        /// </summary>
        public static YardDutyCancellation GetNewYardDutyCancellation(string name, int requestorId)
        {
            return new (new ()
            {
                Id = 0,
                CalendarID = 0,
                Date = DatesAndTimes.Now,
                TimeframeOrderNo = 0,
                CancellationReasonID = 0,
                Order = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null,
            });
        }
        /// <summary>
        /// Passes a one-item list with no file type or file id. The ! holds because the plural
        /// method returns one model per input item or throws.
        /// </summary>
        public static async Task<YardDutyCancellation> AddYardDutyCancellation(int calendarId, YardDutyCancellation item, int schoolId, int requestorId)
        {
            return (await AddYardDutyCancellations(calendarId, [item], schoolId, null, null, requestorId)).FirstOrDefault()!;
        }
        public static async Task<IEnumerable<YardDutyCancellation>> AddYardDutyCancellations(int calendarId, IEnumerable<YardDutyCancellation> items, int schoolId, FileType? fileType, int? fileId, int requestorId, bool updateStats = true)
        {
            List<YardDutyCancellation> result = [];

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // Access is checked for each distinct CalendarID carried by the items, so one batch
            // may span several calendars.
            await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

            using TDSContext db = new(TDSContext.ConnectionType.Archive);

            foreach (var item in items)
            {
                // An ID above zero marks a saved row, and one such item aborts the whole batch.
                // Because SaveChangesAsync comes after the loop, nothing from that batch is
                // persisted.
                if (item.ID > 0)
                {
                    throw new InvalidInputException("An existing yard duty cancellation cannot be added, it must be updated");
                }

                // Items without HasData get their creation and edit stamps set to now and the
                // requestor; items with it keep their own audit values.
                if (!item.HasData)
                {
                    item.CreatedOn = DatesAndTimes.Now;
                    item.CreatedBy = requestorId;
                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                var data = item.YardDutyCancellationData;

                db.DO_YardDutyCancellations.Add(data);

                // The result receives a fresh wrapper around the tracked entity, not the caller's
                // item.
                result.Add(new YardDutyCancellation(data));
            }

            // The log is written before SaveChangesAsync, so the logged models still hold the IDs
            // they had before saving. The same db is passed to the log call.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.YardDutyCancellation, fileType, fileId, "ID", null, "{AreaName} {TimeframeOrderNo}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

            await db.SaveChangesAsync();

            // Keys generated by the database exist only after the save, so each returned model is
            // refreshed afterwards.
            foreach (var item in result)
            {
                item.RefreshIDs();
            }
            return result;
        }
        public static async Task<IEnumerable<YardDutyCancellation>> AddYardDutyCancellations_V3(IEnumerable<YardDutyCancellation> items, int requestorId, int schoolId)
        {
            List<YardDutyCancellation> result = [];

            Dictionary<int, List<DateTime>> calendarIds = [];

            // With empty input, the method returns an empty list and skips even the access checks.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

                int? dofId = null;

                using TDSContext db = new();

                foreach (var item in items)
                {

                    if (item.ID > 0)
                    {
                        throw new InvalidInputException("An existing yard duty cancellation cannot be added, it must be updated");
                    }

                    if (!item.HasData)
                    {
                        item.CreatedOn = DatesAndTimes.Now;
                        item.CreatedBy = requestorId;
                        item.EditedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                    }

                    if (!calendarIds.ContainsKey(item.CalendarID))
                    {
                        calendarIds.Add(item.CalendarID, new List<DateTime>());
                    }

                    if (!calendarIds[item.CalendarID].Contains(item.Date))
                    {
                        calendarIds[item.CalendarID].Add(item.Date);
                    }

                    var data = item.YardDutyCancellationData;

                    db.DO_YardDutyCancellations.Add(data);

                    result.Add(new YardDutyCancellation(data));

                    // The DOFID is looked up synchronously from the item's calendar until one
                    // lookup gives a non-null value. After that, ?? skips the query, and the whole
                    // batch is logged under that first value.
                    dofId = dofId ?? db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefault();
                }

                // Logged with FileType.DOF and that id, before the save, as in the other add path.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.YardDutyCancellation, FileType.DOF, dofId, nameof(YardDutyCancellation.ID), null, "{AreaName} {TimeframeOrderNo}", nameof(YardDutyCancellation.ID), nameof(YardDutyCancellation.ID), result.ToArray(), requestorId, schoolId, db);

                await db.SaveChangesAsync();

                foreach (var item in result)
                {
                    item.RefreshIDs();
                }
            }

            return result;
        }

        public static async Task<IEnumerable<YardDutyCancellation>> UpdateYardDutyCancellations_V3(IEnumerable<YardDutyCancellation> items, int requestorId)
        {
            List<YardDutyCancellation> result = [];
            // With empty input, the method returns an empty list without any access check.
            if (items.Any())
            {
                var ids = items.Select(p => p.ID).ToArray();
                // Access is checked for all item ids together before the context is opened.
                await DataAccessSecurity.DataAccessSecurityYardDutyCancellation(ids, requestorId);


                using TDSContext db = new(TDSContext.ConnectionType.Primary, false, true);

                // DOFID and SchoolID come from the first item's calendar only, and every change
                // set and the log entry in the batch are labelled with those two values.
                var parentIds = db.DO_Calendars.Where(a => a.Id == items.First().CalendarID).Select(a=>new Tuple<int?,int?>(a.DOFID,a.SchoolID)).FirstOrDefault();

                // All stored rows are fetched in one query and then matched to items in memory by
                // Id.
                var ydCans = await db.DO_YardDutyCancellations.Where(p => ids.Contains(p.Id)).ToArrayAsync();

                TypedLogChangeSetCollection<YardDutyCancellation> logs = [];

                foreach (var item in items)
                {
                    // A zero ID throws mid-loop. Because saving comes after the loop, no edit in
                    // the batch is persisted.
                    if (item.ID == 0) throw new InvalidInputException("A new yard duty cancellation cannot be updated, it must be inserted");
                    TypedLogChangeSet<YardDutyCancellation> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, parentIds!.Item1, parentIds.Item2);
                    logs.Add(changeSet);

                    var ydCan = ydCans.FirstOrDefault(a => a.Id == item.ID);

                    // Each LoggedChange call receives the stored entity, the incoming model and
                    // one property name. Only these five properties are passed, so a change to any
                    // other property is not handed to the change set here.
                    changeSet.LoggedChange(ydCan, item, nameof(YardDutyCancellation.Date));
                    changeSet.LoggedChange(ydCan, item, nameof(YardDutyCancellation.TimeframeOrderNo));
                    changeSet.LoggedChange(ydCan, item, nameof(YardDutyCancellation.TeacherCode));                 
                    changeSet.LoggedChange(ydCan, item, nameof(YardDutyCancellation.AreaName));
                    changeSet.LoggedChange(ydCan, item, nameof(YardDutyCancellation.CancellationReasonID));



                    // The edit stamps are set for every item, whether or not any of the five
                    // properties differed.
                    ydCan!.EditedOn = DatesAndTimes.Now;
                    ydCan.EditedBy = requestorId;

                    result.Add(new YardDutyCancellation(ydCan));
                }

                // All change sets go out in one log call before the save, under the DOFID taken
                // from the first item's calendar.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.YardDutyCancellation, FileType.DOF, parentIds!.Item1, logs, requestorId, db);

                await db.SaveChangesAsync();

                foreach (var item in result) item.RefreshIDs();

            }

            return result;
        }

        /// <summary>
        /// Adds to a context supplied by the caller and never calls SaveChangesAsync. The rows are
        /// persisted only when the caller saves useDb, and IDs are not refreshed here.
        /// </summary>
        public static async Task<IEnumerable<YardDutyCancellation>> AddYardDutyCancellations(int calendarId, TDSContext useDb, IEnumerable<YardDutyCancellation> items, int schoolId, int requestorId)
        {
            List<YardDutyCancellation> result = [];

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

            // The DOFID comes from the calendarId argument, not from the items' own CalendarIDs,
            // and it labels the log entry for the whole batch.
            int? dofId = await useDb.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).FirstOrDefaultAsync();

            foreach (var item in items)
            {
                if (item.ID > 0)
                {
                    throw new InvalidInputException("An existing yard duty cancellation cannot be added, it must be updated");
                }

                if (!item.HasData)
                {
                    item.CreatedOn = DatesAndTimes.Now;
                    item.CreatedBy = requestorId;
                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                var data = item.YardDutyCancellationData;    

                useDb.DO_YardDutyCancellations.Add(data);

                result.Add(new YardDutyCancellation(data));
            }

            // Unlike the other add paths, useDb is not passed to the log call.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.YardDutyCancellation, FileType.DOF, dofId, "ID", null, "{AreaName} {TimeframeOrderNo}", "ID", "ID", result.ToArray(), requestorId, schoolId);

            return result;
        }


        public static async Task DeleteYardDutyCancellation(int itemId, int requestorId)
        {
            await DeleteYardDutyCancellations([itemId], requestorId);
        }
        public static async Task DeleteYardDutyCancellations(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.DataAccessSecurityYardDutyCancellation(itemIds, requestorId);

            List<YardDutyCancellation> items = [];
            int? dofId = null;

            using TDSContext db = new();
            // Duplicate or unknown ids do not change the result: Contains matches each existing
            // row once, and unknown ids match nothing.
            var temp = await db.DO_YardDutyCancellations
                .Where(p => itemIds.Contains(p.Id))
                .ToArrayAsync();

            // Models are built from the rows before RemoveRange, so the log still has their values
            // after deletion. The DOFID lookup runs per row until one lookup gives a non-null
            // value.
            foreach (var item in temp)
            {
                items.Add(new YardDutyCancellation(item));
                dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
            }

            db.DO_YardDutyCancellations.RemoveRange(temp);

            // Rows are deleted before the log is written, so a save that throws leaves no delete
            // log entry.
            await db.SaveChangesAsync();

            await Log.MultiLog(Log.Operation.Delete, Log.DataType.YardDutyCancellation, FileType.DOF, dofId, nameof(YardDutyCancellation.ID), "{AreaName} {TimeframeOrderNo}", nameof(YardDutyCancellation.ID), nameof(YardDutyCancellation.ID), items.ToArray(), requestorId);

        }
        public static async Task DeleteYardDutyCancellations_V3(IEnumerable<int> itemIds, int requestorId, bool updateStats = true)
        {
            await DataAccessSecurity.DataAccessSecurityYardDutyCancellation(itemIds, requestorId);

            List<YardDutyCancellation> removed = [];
            int? dofId = null;

            using (TDSContext db = new())
            {
                var records = await db.DO_YardDutyCancellations
                    .Where(p => itemIds.Contains(p.Id))
                    .ToArrayAsync();

                foreach (var record in records)
                {
                    removed.Add(new YardDutyCancellation(record));
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(record.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }

                db.DO_YardDutyCancellations.RemoveRange(records);

                await db.SaveChangesAsync();
            }

            // The log call takes no context, so it runs only after the using block above has saved
            // and disposed its context.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.YardDutyCancellation, FileType.DOF, dofId, nameof(YardDutyCancellation.ID), "{AreaName} {TimeframeOrderNo}", nameof(YardDutyCancellation.ID), nameof(YardDutyCancellation.ID), removed.ToArray(), requestorId);
        }
    }
}

#nullable disable
