/*
 * Reads, creates, edits and deletes emergency-teacher availability rows per calendar. Each public
 * call first passes a DataAccessSecurity check and then works in its own TDSContext. Single-item
 * methods wrap the batch methods, so the add, update and delete rules live in the batch versions.
 * Writes that mark a teacher unavailable, and every delete, also call
 * TeacherReplacementData.UpdateReplacementCode on the same context, so replacement-code changes
 * are saved by the same SaveChangesAsync as the availability rows. Add and update pass the context
 * to their log call before saving, while delete logs only after its context has been saved and
 * disposed.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using static SelteRia.Logging.Log;

namespace SelteRia.Business.DailyOrganiser
{
    public class EmergencyTeacherAvailableData
    {
        /// <summary>
        /// Counts rows for one calendar on one day by comparing only the date parts, so a row
        /// stored at 09:30 matches a request for 00:00 on the same day; rows with RecycledOn set
        /// are not excluded here, unlike the date list reader.
        /// </summary>
        public static async Task<int> GetEmergencyTeacherAvailabilityCount(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var result = 0;
            using (var db = new TDSContext())
            {
                result = await db.DO_EmergencyTeacherAvailabilities.Where(p => p.CalendarID == calendarId && p.Date.Date == date.Date).CountAsync();
            }
            return result;
        }


        /// <summary>
        /// Single-calendar form of the date list; the access check runs inside the array overload.
        /// </summary>
        public static async Task<IEnumerable<EmergencyTeacherAvailability>> GetEmergencyTeacherAvailability_ListForCalendar(int calendarId, DateTime date, int requestorId)
        {
            return await GetEmergencyTeacherAvailability_ListForCalendars(new int[] { calendarId }, date, requestorId);
        }


        public static async Task<IEnumerable<EmergencyTeacherAvailability>> GetEmergencyTeacherAvailability_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            var result = new EmergencyTeacherAvailability[0];
            using (var db = new TDSContext())
            {
                // The match on Date is exact, including time of day, so the caller's date must
                // carry the same time part as the stored rows (for example midnight) to find them;
                // rows with RecycledOn set are left out.
                result = await db.DO_EmergencyTeacherAvailabilities.Where(p => 
                    calendarIds.Contains(p.CalendarID) && p.Date.Equals(date) && !p.RecycledOn.HasValue).Select(p => new EmergencyTeacherAvailability(p)).ToArrayAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<EmergencyTeacherAvailability>> GetEmergencyTeacherAvailability_ListForCalendar(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            var result = new EmergencyTeacherAvailability[0];

            using (var db = new TDSContext())
            {
                // Returns every non-recycled row of the calendar with no date limit.
                result = await db.DO_EmergencyTeacherAvailabilities.Where(p => 
                    p.CalendarID == calendarId && !p.RecycledOn.HasValue).Select(p => new EmergencyTeacherAvailability(p)).ToArrayAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<EmergencyTeacherAvailability>> GetEmergencyTeacherAvailability_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            return await GetEmergencyTeacherAvailability_ListForCalendars(new int[] {calendarId}, startDate, endDate, requestorId);
        }

        public static async Task<IEnumerable<EmergencyTeacherAvailability>> GetEmergencyTeacherAvailability_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            var result = new EmergencyTeacherAvailability[0];

            using (var db = new TDSContext())
            {
                // Both bounds are inclusive and compared with time of day, so an endDate at 00:00
                // leaves out rows later that same day; recycled rows are not filtered in this
                // range query.
                result = await db.DO_EmergencyTeacherAvailabilities.Where(p => 
                    calendarIds.Contains(p.CalendarID) && p.Date >= startDate && p.Date <= endDate
                ).Select(p => new EmergencyTeacherAvailability(p)).ToArrayAsync();
            }
            return result;
        }


        public static async Task<EmergencyTeacherAvailability> GetEmergencyTeacherAvailability(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckAccessToEmergencyTeacherAvailability(itemId, requestorId);

            EmergencyTeacherAvailability result;
            using (var db = new TDSContext())
            {
                // Returns null when no row has this id, once the access check has passed.
                result = await db.DO_EmergencyTeacherAvailabilities.Where(p => p.Id.Equals(itemId)).Select(p => new EmergencyTeacherAvailability(p)).FirstOrDefaultAsync();
            }
            return result;
        }

        public static EmergencyTeacherAvailability GetNewEmergencyTeacherAvailability(string name, int requestorId)
        {
            // Builds an unsaved template with Id 0, which AddEmergencyTeacherAvailabilities
            // accepts; its CalendarID of 0 is replaced by the calendar passed to add.
            return new EmergencyTeacherAvailability(new DO_EmergencyTeacherAvailability()
            {
                Id = 0,
                CalendarID = 0,
                Date = DatesAndTimes.Now,
                TimeframeOrderNo = 0,
                EmergencyTeacherID = 0,
                IsAvailable = true,
                AllDay = false,
                TimeframeIndexes = 0,

                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null,
            });
        }


        public static async Task<EmergencyTeacherAvailability> AddEmergencyTeacherAvailability(EmergencyTeacherAvailability item, int calendarId, int schoolId, int requestorId)
        {
            // Passes null for the file type and id; the batch returns one entry per added item, so
            // FirstOrDefault yields the added item.
            return (await AddEmergencyTeacherAvailabilities(new[] { item }, calendarId, null, null, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<EmergencyTeacherAvailability>> AddEmergencyTeacherAvailabilities(IEnumerable<EmergencyTeacherAvailability> items, int calendarId, FileType? fileType, int? fileId, int schoolId, int requestorId)
        {
            var result = new List<EmergencyTeacherAvailability>();
            // An empty batch returns an empty list without the access check or any database work.
            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
                int? dofId = null;
                using (var db = new TDSContext())
                {
                    foreach (var item in items)
                    {
                        // A positive ID marks an existing row; the exception aborts the whole
                        // batch, and rows already added to this context are discarded with it
                        // because no save has run yet.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing attendance changes cannot be added, it must be updated");
                        }
                        // Every item is forced onto the calendar that was access-checked, whatever
                        // CalendarID it carried.
                        item.CalendarID = calendarId;
                        // Only when HasData is false are the created and edited stamps set to now
                        // and the requestor; otherwise the item's own stamps are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        var data = item.EmergencyTeacherAvailabilityData;
                        db.DO_EmergencyTeacherAvailabilities.Add(data);
                        // The returned wrapper is built from the entity just added to the context,
                        // which is what RefreshIDs works from after the save.
                        result.Add(new EmergencyTeacherAvailability(data));
                        // The DOF id is looked up only while it is still null; every item has the
                        // same calendarId, so the first non-null result serves the whole batch and
                        // is used for the log.
                        dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();

                        // Only unavailable rows touch replacement codes, using this context so the
                        // change is saved with the new rows; a teacher for whom
                        // GetEmergencyTeacher returns null is skipped.
                        if (!item.IsAvailable)
                        {
                            var emergencyTeacher = await EmergencyTeacherData.GetEmergencyTeacher(item.EmergencyTeacherID, requestorId);
                            if(emergencyTeacher != null ) await TeacherReplacementData.UpdateReplacementCode(item.CalendarID, item.Date, item.TimeframeOrderNo, emergencyTeacher.Code, requestorId, db);

                        }
                    }
                    // The log call receives this context and runs before SaveChangesAsync, and it
                    // always records FileType.DOF with the looked-up DOF id.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.EmergencyTeacherAvailability, FileType.DOF, dofId, "ID", null, "{EmergencyTeacherID} {Date}", "ID", "IsAvailable", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    // Ids are refreshed only after the save, when the database has assigned them.
                    foreach (var item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }
            return result;
        }


        public static async Task<EmergencyTeacherAvailability> UpdateEmergencyTeacherAvailability(EmergencyTeacherAvailability item, int requestorId)
        {
            return (await UpdateEmergencyTeacherAvailabilities(new[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<EmergencyTeacherAvailability>> UpdateEmergencyTeacherAvailabilities(IEnumerable<EmergencyTeacherAvailability> items, FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<EmergencyTeacherAvailability>();
            // An empty batch returns an empty list without the access check or any database work.
            if (items.Any())
            {
                // Access to every id in the batch is checked before any row is read.
                await DataAccessSecurity.CheckAccessToEmergencyTeacherAvailability(items.Select(p => p.ID).ToArray(), requestorId);
                using (var db = new TDSContext())
                {
                    var logs = new TypedLogChangeSetCollection<EmergencyTeacherAvailability>();
                    foreach (var item in items)
                    {
                        // The calendar is read per item, so items in one batch may belong to
                        // different calendars, each change set carrying its own DOF and school id.
                        var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                        int? dofId = calendar.DOFID;
                        int? schoolId = calendar.SchoolID;

                        // ID 0 marks an unsaved row; the exception stops the batch before
                        // SaveChangesAsync, so nothing from it is stored.
                        if (item.ID == 0) throw new InvalidInputException("A new emergency teacher availabilities cannot be updated, it must be inserted");
                        var changeSet = new TypedLogChangeSet<EmergencyTeacherAvailability>(
                            item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                        logs.Add(changeSet);

                        // dItem is tracked by this context, so changes made to it here are written
                        // by SaveChangesAsync.
                        var dItem = await db.DO_EmergencyTeacherAvailabilities.Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();
                        // Only these eight property names are passed to LoggedChange with the
                        // stored row and the incoming item; no other property of item is
                        // referenced in this loop.
                        changeSet.LoggedChange(dItem, item, "Date");
                        changeSet.LoggedChange(dItem, item, "TimeframeOrderNo");
                        changeSet.LoggedChange(dItem, item, "IsAvailable");
                        changeSet.LoggedChange(dItem, item, "CalendarActivityTeacherID");
                        changeSet.LoggedChange(dItem, item, "CalendarActivityTimeframeID");
                        changeSet.LoggedChange(dItem, item, "EmergencyTeacherID");
                        changeSet.LoggedChange(dItem, item, "AllDay");
                        changeSet.LoggedChange(dItem, item, "TimeframeIndexes");

                        // Edit stamps go on the stored row, not on the incoming item.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        // The result is built from the stored row after the changes, not from the
                        // caller's item.
                        result.Add(new EmergencyTeacherAvailability(dItem));

                        // The replacement update uses the incoming item's calendar, date and
                        // timeframe, not the values the stored row held before this edit.
                        if (!item.IsAvailable)
                        {
                            var emergencyTeacher = await EmergencyTeacherData.GetEmergencyTeacher(item.EmergencyTeacherID, requestorId);
                            if (emergencyTeacher != null) await TeacherReplacementData.UpdateReplacementCode(item.CalendarID, item.Date, item.TimeframeOrderNo, emergencyTeacher.Code, requestorId, db);
                        }
                    }
                    // Unlike add, the log gets the caller's fileType and fileId; it runs on this
                    // context before the save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.EmergencyTeacherAvailability, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();
                    foreach(var item in result) item.RefreshIDs();
                }
            }
            return result;
        }


        public static async Task DeleteEmergencyTeacherAvailability(int itemId, int requestorId)
        {
             await DeleteEmergencyTeacherAvailabilities(new int[] { itemId }, requestorId);
        }

        public static async Task DeleteEmergencyTeacherAvailabilities(IEnumerable<int> itemIds, int requestorId)
        {
            // Ids with no matching row are skipped without error; only rows found by the query are
            // removed and logged.
            await DataAccessSecurity.CheckAccessToEmergencyTeacherAvailability(itemIds, requestorId);
            int? dofId = null;
            var count = itemIds.Count();
            var items = new List<EmergencyTeacherAvailability>();

            using (var db = new TDSContext())
            {
                // Rows are loaded into an array first, so the per-row queries below run only after
                // this query has completed.
                var temp = await db.DO_EmergencyTeacherAvailabilities.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach (var item in temp)
                {
                    items.Add(new EmergencyTeacherAvailability(item));
                    // The DOF id comes from the first row whose calendar yields one and is used
                    // for the whole log, even when the ids span several calendars.
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();

                    // Every deleted row, available or not, triggers a replacement-code update on
                    // this context before it is removed.
                    var emergencyTeacher = await EmergencyTeacherData.GetEmergencyTeacher(item.EmergencyTeacherID, requestorId);
                    if (emergencyTeacher != null) await TeacherReplacementData.UpdateReplacementCode(item.CalendarID, item.Date, item.TimeframeOrderNo, emergencyTeacher.Code, requestorId, db);
                }

                db.DO_EmergencyTeacherAvailabilities.RemoveRange(temp);

                await db.SaveChangesAsync();
            }

            // The log runs after the context is disposed and is not given it, so it is only
            // reached once the delete has been saved.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.EmergencyTeacherAvailability, FileType.DOF, dofId, "ID", "{EmergencyTeacherID} {Date}", "ID", "IsAvailable", items.ToArray(), requestorId);
        }


        /// <summary>
        /// Follows the same steps as DeleteEmergencyTeacherAvailabilities, but reads teachers
        /// through GetEmergencyTeacherDetails and queries calendars synchronously.
        /// </summary>
        public static async Task DeleteEmergencyTeacherAvailabilities_V3(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckAccessToEmergencyTeacherAvailability(itemIds, requestorId);
            int? dofId = null;
            var count = itemIds.Count();
            var items = new List<EmergencyTeacherAvailability>();

            using (var db = new TDSContext())
            {
                // temp is a query rather than an array, so it is executed by the foreach and
                // enumerated again when passed to RemoveRange.
                var temp = db.DO_EmergencyTeacherAvailabilities.Where(p => itemIds.Contains(p.Id));
                foreach (var item in temp)
                {
                    items.Add(new EmergencyTeacherAvailability(item));
                    // The DOF id is fetched synchronously and only while it is still null.
                    dofId ??= db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefault();

                    var emergencyTeacher = await EmergencyTeacherData.GetEmergencyTeacherDetails(item.EmergencyTeacherID, requestorId);
                    if (emergencyTeacher != null)
                    {
                        await TeacherReplacementData.UpdateReplacementCode(item.CalendarID, item.Date, item.TimeframeOrderNo, emergencyTeacher.Code, requestorId, db);
                    }
                }

                db.DO_EmergencyTeacherAvailabilities.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // Logged after the context is disposed, with FileType.DOF and the first DOF id found.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.EmergencyTeacherAvailability, FileType.DOF, dofId, "ID", "{EmergencyTeacherID} {Date}", "ID", "IsAvailable", items.ToArray(), requestorId);
        }

    }
}
