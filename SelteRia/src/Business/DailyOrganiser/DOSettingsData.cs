/*
 * Static data-access operations for daily organiser settings records: counting, listing, fetching,
 * building a new unsaved record, adding, updating, recycling, restoring and deleting. Each method
 * that reads or writes stored rows first awaits a DataAccessSecurity check on the calendar, school
 * or setting ids, then opens its own short-lived TDSContext. Stored DO_DOSetting entities are
 * wrapped in DOSetting models on the way out. Single-item methods wrap their argument in a
 * one-element array and delegate to the plural versions. Add and update write their log through
 * the same context before saving, while recycle, restore and delete save first and log afterwards.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    public class DOSettingsData
    {
        /// <summary>
        /// The count runs in the database through CountAsync and is returned only after calendar
        /// access is verified.
        /// </summary>
        public static async Task<int> GetDOSettingCount(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            int result = 0;
            using (TDSContext db = new())
            {
                result = await db.DO_DOSettings.Where(p => p.CalendarID.Equals(calendarId))
                    .CountAsync();
            }
            return result;
        }

        /// <summary>
        /// Returns every setting of the calendar, recycled or not.
        /// </summary>
        public static async Task<IEnumerable<DOSetting>> GetDOSetting_List(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<DOSetting> result = new();
            using (TDSContext db = new())
            {
                foreach (var item in await db.DO_DOSettings.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync())
                    result.Add(new(item));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The filter compares RecycledOn.HasValue with notRecycled: notRecycled = true keeps rows
        /// with no RecycledOn (active ones), and false keeps only recycled rows. This overload also
        /// includes Calendar and uses a context built with explicit constructor arguments.
        /// </summary>
        public static async Task<IEnumerable<DOSetting>> GetDOSetting_List(int calendarId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            List<DOSetting> result = new();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                foreach (var item in await db.DO_DOSettings
                    .Include(a => a.Calendar)
                    .Where(a => a.CalendarID == calendarId &&
                        a.RecycledOn.HasValue != notRecycled)
                    .ToArrayAsync())
                {
                    result.Add(new DOSetting(item));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Access is asserted on the setting id itself rather than on a calendar. Returns null when
        /// no row has the id, because the loop body then never runs.
        /// </summary>
        public static async Task<DOSetting> GetDOSetting(int itemId, int requestorId)
        {
            await DataAccessSecurity.AssertUserHasAccessToDOSettings(itemId, requestorId);
            DOSetting result = null;
            using (TDSContext db = new())
            {
                foreach (var item in await db.DO_DOSettings.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync())
                    result = new(item);
            }
            return result;
        }

        /// <summary>
        /// Id 0 marks the record as new, which AddDOSettings requires. SchoolID 0 is a placeholder
        /// that AddDOSettings overwrites. CreatedOn and EditedOn each read the clock separately.
        /// </summary>
        public static DOSetting GetNewDOSetting(string name, int requestorId)
        {
            return new(new DO_DOSetting()
            {
                Id = 0,
                SchoolID = 0,
                DateFormat = "ddd dd MMM",
                EmergencyTeacherSpareField1 = string.Empty,
                EmergencyTeacherSpareField2 = string.Empty,
                EmergencyTeacherSpareField3 = string.Empty,
                EmergencyTeacherTitle = "Casual",
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            });
        }

        /// <summary>
        /// No file type or file id is passed, and the single added item is returned.
        /// </summary>
        public static async Task<DOSetting> AddDOSetting(DOSetting item, int schoolId, int requestorId)
        {
            return (await AddDOSettings(new DOSetting[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Empty input returns an empty list without running access checks or opening a context.
        /// Any invalid item throws before SaveChangesAsync, so none of the batch is stored.
        /// </summary>
        public static async Task<IEnumerable<DOSetting>> AddDOSettings(IEnumerable<DOSetting> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
        {
            List<DOSetting> result = new();
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).ToArray(), requestorId);

                int? dofId = null;

                using (TDSContext db = new())
                {
                    foreach (DOSetting item in items)
                    {
                        // Only records with ID 0 can be added; for example, an item with ID 5
                        // aborts the whole batch.
                        if (item.ID > 0)
                            throw new InvalidInputException("An existing DOSetting cannot be added, it must be updated");
                        // When HasData is false the audit fields are stamped with the current time
                        // and requestorId. Otherwise, the values already on the item are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        // The school always comes from the argument, whatever the item carried.
                        item.SchoolID = schoolId;
                        DO_DOSetting data = item.DOSettingData;
                        db.DO_DOSettings.Add(data);
                        result.Add(new(data));

                        // The lookup repeats only while dofId is still null, so in practice the
                        // first item's calendar decides it. The whole batch is logged against that
                        // one DOF id.
                        dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                    }
                    // The log is written through the same context before the save, so the log
                    // entries and the new rows go out in one SaveChangesAsync call.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.DOSetting, FileType.DOF, dofId, "ID", null, "ID",
                        "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                    foreach (var date in result)
                        date.RefreshIDs();
                }
            }
            return result;
        }

        public static async Task<DOSetting> UpdateDOSetting(DOSetting item, int requestorId)
        {
            return (await UpdateDOSettings(new DOSetting[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Access is asserted on the item ids. A throw anywhere in the loop happens before the
        /// save, so nothing from the batch is stored.
        /// </summary>
        public static async Task<IEnumerable<DOSetting>> UpdateDOSettings(IEnumerable<DOSetting> items, FileType? fileType, int? fileId, int requestorId)
        {
            List<DOSetting> result = new();
            if (items.Any())
            {
                await DataAccessSecurity.AssertUserHasAccessToDOSettings(items.Select(p => p.ID).ToArray(), requestorId);

                using (TDSContext db = new())
                {
                    TypedLogChangeSetCollection<DOSetting> logs = new();

                    foreach (DOSetting item in items)
                    {
                        // The calendar supplies the DOF and school ids for the change set. Both
                        // are null when no calendar row matches.
                        DO_Calendar calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                        int? dofId = calendar?.DOFID;
                        int? schoolId = calendar?.SchoolID;
                        // Only existing records can be updated; ID 0 means the record has never
                        // been saved.
                        if (item.ID == 0)
                            throw new InvalidInputException("A new DOSetting availabilities cannot be updated, it must be inserted");

                        // Null spare fields become empty strings before the length checks, so they
                        // count as length 0.
                        if (item.EmergencyTeacherSpareField1 == null) item.EmergencyTeacherSpareField1 = string.Empty;
                        if (item.EmergencyTeacherSpareField2 == null) item.EmergencyTeacherSpareField2 = string.Empty;
                        if (item.EmergencyTeacherSpareField3 == null) item.EmergencyTeacherSpareField3 = string.Empty;

                        // Each spare field may hold at most 255 characters, and the title may hold
                        // at most 256.
                        if ((item.EmergencyTeacherSpareField1.Length > 255 || item.EmergencyTeacherSpareField2.Length > 255
                            || item.EmergencyTeacherSpareField3.Length > 255) || item.EmergencyTeacherTitle.Length > 256)
                            throw new InvalidInputException("Casual teacher fields must be less than 256 characters.");
                        // Only these four format strings are accepted. For example, "dd/MM/yyyy"
                        // passes, while "yyyy-MM-dd" is rejected.
                        if (!(new string[] { "ddd dd MMM", "ddd dd MMM yy", "dd/MM/yyyy", "dddd, dd MMMM yyyy" }.Contains(item.DateFormat)))
                            throw new InvalidInputException("Date format selected is not a valid format");

                        TypedLogChangeSet<DOSetting> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                        logs.Add(changeSet);

                        // FirstAsync throws if the row no longer exists.
                        DO_DOSetting dItem = await db.DO_DOSettings.Where(p => p.Id.Equals(item.ID)).FirstAsync();
                        // Only these five fields go through LoggedChange. Apart from that, dItem
                        // is changed here only in EditedOn and EditedBy.
                        changeSet.LoggedChange(dItem, item, nameof(item.DateFormat));
                        changeSet.LoggedChange(dItem, item, nameof(item.EmergencyTeacherSpareField1));
                        changeSet.LoggedChange(dItem, item, nameof(item.EmergencyTeacherSpareField2));
                        changeSet.LoggedChange(dItem, item, nameof(item.EmergencyTeacherSpareField3));
                        changeSet.LoggedChange(dItem, item, nameof(item.EmergencyTeacherTitle));

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        // The returned model is built from the stored entity, but StartDayOrder is
                        // taken from the incoming item.
                        DOSetting temp = new(dItem);
                        temp.StartDayOrder = item.StartDayOrder;

                        result.Add(temp);
                    }

                    // The log uses the caller's fileType and fileId, which are null when reached
                    // through UpdateDOSetting. Logging and saving happen together in the following
                    // SaveChangesAsync.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.DOSetting, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();
                    foreach (var item in result)
                        item.RefreshIDs();
                }
            }
            return result;
        }

        public static async Task RecycleDOSetting(int itemId, int requestorId)
        {
            await RecycleDOSettings(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Ids with no matching row are skipped without error. Each model is created before
        /// RecycledOn and RecycledBy are set on the entity.
        /// </summary>
        public static async Task RecycleDOSettings(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.AssertUserHasAccessToDOSettings(itemIds, requestorId);

            int? dofId = null;
            List<DOSetting> items = new();

            using (TDSContext db = new())
            {
                foreach (var item in await db.DO_DOSettings.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;

                    // As in AddDOSettings, the first calendar that yields a DOF id decides the id
                    // used to log the whole batch.
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                await db.SaveChangesAsync();
            }
            // The log is written after the context is disposed, so it is not passed db and is
            // saved separately from the recycle.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.DOSetting, FileType.DOF, dofId, "ID", "ID", "ID", "ID", items.ToArray(), requestorId);
        }

        public static async Task RestoreDOSetting(int itemId, int requestorId)
        {
            await RestoreDOSettings(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Restoring clears the pair that recycling sets. Unknown ids are skipped in the same way.
        /// </summary>
        public static async Task RestoreDOSettings(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.AssertUserHasAccessToDOSettings(itemIds, requestorId);

            int? dofId = null;
            List<DOSetting> items = new();

            using (TDSContext db = new())
            {
                foreach (var item in await db.DO_DOSettings.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
                {
                    items.Add(new(item));
                    item.RecycledOn = null;
                    item.RecycledBy = null;

                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.DOSetting, FileType.DOF, dofId, "ID", "ID", "ID", "ID", items.ToArray(), requestorId);
        }

        public static async Task DeleteDOSetting(int itemId, int requestorId)
        {
            await DeleteDOSettings(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Rows are removed permanently, unlike recycling. Models are captured before removal so
        /// the log can still describe them.
        /// </summary>
        public static async Task DeleteDOSettings(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.AssertUserHasAccessToDOSettings(itemIds, requestorId);

            int? dofId = null;
            List<DOSetting> items = new();

            using (TDSContext db = new())
            {
                var temp = await db.DO_DOSettings.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach (var item in temp)
                {
                    items.Add(new(item));

                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                // When no ids match, RemoveRange gets an empty array, and the log receives no
                // items and a null DOF id.
                db.DO_DOSettings.RemoveRange(temp);
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.DOSetting, FileType.DOF, dofId, "ID", "ID", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
