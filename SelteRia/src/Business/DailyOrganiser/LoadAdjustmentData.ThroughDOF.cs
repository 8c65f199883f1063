/*
 * Reads and writes load adjustment records that belong to daily organiser calendars. Methods count
 * or list records by school, calendar, calendar and day, several calendars or teacher, fetch one
 * by id, build an unsaved blank, and add, update, recycle, restore or delete records. Each method
 * that reads or writes the database first awaits a DataAccessSecurity check and then opens its own
 * tracking TDSContext on the primary connection, disposing it before returning. The single-item
 * write methods wrap the batch ones. Add and update pass the context to Log before calling
 * SaveChangesAsync and then call RefreshIDs on what they return, while recycle, restore and delete
 * log after saving.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Messaging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser;
/// <summary>
/// Stateless static access layer; every call opens and disposes its own context, so nothing is
/// shared between calls.
/// </summary>
public class LoadAdjustmentData
{
    /// <summary>
    /// Counts adjustments whose calendar's DOF belongs to the school; there is no RecycledOn
    /// filter, so recycled rows are counted too.
    /// </summary>
    public static async Task<int> GetLoadAdjustmentCount(int schoolId, int requestorId)
    {
        // The access check is awaited before the context is created, so no query runs until it
        // completes.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        int returnValue = 0;
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            returnValue = await (from p in db.DO_LoadAdjustments
                                 join q in db.DO_Calendars on p.CalendarID equals q.Id
                                 where q.DOF.SchoolID.Equals(schoolId)
                                 select p).CountAsync();
        }
        return returnValue;
    }

    /// <summary>
    /// Lists every adjustment for the school through the calendar join, recycled or not, each
    /// wrapped in a LoadAdjustment.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_List(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        List<LoadAdjustment> returnValue = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await (from p in db.DO_LoadAdjustments
                                                      join q in db.DO_Calendars on p.CalendarID equals q.Id
                                                      where q.DOF.SchoolID.Equals(schoolId)
                                                      select p).ToArrayAsync())
            {
                returnValue.Add(new LoadAdjustment(item));
            }
        }
        return returnValue.ToArray();
    }

    /// <summary>
    /// The filter RecycledOn.HasValue != notRecycled selects one side only: notRecycled true keeps
    /// rows with no RecycledOn, false keeps only recycled rows, and there is no value that returns
    /// both.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_List(int calendarId, bool notRecycled, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
        List<LoadAdjustment> returnValue = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await (from p in db.DO_LoadAdjustments
                                                      join q in db.DO_Calendars on p.CalendarID equals q.Id
                                                      where q.Id.Equals(calendarId) && p.RecycledOn.HasValue != notRecycled
                                                      select p).ToArrayAsync())
            {
                returnValue.Add(new LoadAdjustment(item));
            }
        }
        return returnValue.ToArray();
    }

    /// <summary>
    /// Runs the same query and filter as the calendar overload of GetLoadAdjustment_List.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForCalendar(int calendarId, bool notRecycled, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
        List<LoadAdjustment> returnValue = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await (from p in db.DO_LoadAdjustments
                                                      join q in db.DO_Calendars on p.CalendarID equals q.Id
                                                      where q.Id.Equals(calendarId) && p.RecycledOn.HasValue != notRecycled
                                                      select p).ToArrayAsync())
            {
                returnValue.Add(new LoadAdjustment(item));
            }
        }
        return returnValue.ToArray();
    }

    /// <summary>
    /// Keeps adjustments on one calendar day: the bounds are midnight of the given date inclusive
    /// to the next midnight exclusive, so a date of 3 March at 14:30 matches 3 March 00:00 up to
    /// but not including 4 March 00:00.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForCalendar(int calendarId, DateTime date, bool notRecycled, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
        List<LoadAdjustment> returnValue = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await (from p in db.DO_LoadAdjustments
                                                      join q in db.DO_Calendars on p.CalendarID equals q.Id
                                                      where q.Id.Equals(calendarId) && p.RecycledOn.HasValue != notRecycled && p.Date >= new DateTime(date.Year, date.Month, date.Day) && p.Date < new DateTime(date.Year, date.Month, date.Day).AddDays(1)
                                                      select p).ToArrayAsync())
            {
                returnValue.Add(new LoadAdjustment(item));
            }
        }
        return returnValue.ToArray();
    }

    /// <summary>
    /// Filters on CalendarID directly with no join and no recycled filter; an empty calendarIds
    /// array matches no rows and yields an empty result.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForCalendars(int[] calendarIds, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
        List<LoadAdjustment> result = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await db.DO_LoadAdjustments.Where(p => calendarIds.Contains(p.CalendarID)).ToArrayAsync())
            {
                result.Add(new LoadAdjustment(item));
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Matches on calendar and exact teacher code with no recycled filter, so recycled adjustments
    /// for the teacher are included.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForTeacher(int calendarId, string teacherCode, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
        List<LoadAdjustment> result = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId) && p.TeacherCode.Equals(teacherCode)).ToArrayAsync())
            {
                result.Add(new LoadAdjustment(item));
            }
        }
        return result.ToArray();
    }
    /// <summary>
    /// Returns null when no row has the id; Take(1) means the loop assigns result at most once.
    /// </summary>
    public static async Task<LoadAdjustment?> GetLoadAdjustment(int itemId, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemId, requestorId);
        LoadAdjustment? result = null;
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await db.DO_LoadAdjustments.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync())
            {
                result = new LoadAdjustment(item);
            }
        }
        return result;
    }
    /// <summary>
    /// Builds an in-memory blank that is never saved here; Id 0 is what AddLoadAdjustments accepts
    /// and UpdateLoadAdjustments rejects, and CalendarID 0 must be replaced before adding so the
    /// calendar access check and DOF lookup refer to a real calendar.
    /// </summary>
    public static LoadAdjustment GetNewLoadAdjustment(string name, int requestorId)
    {
        DO_LoadAdjustment? data = new()
        {
            Id = 0,
            CalendarID = 0,
            Date = DatesAndTimes.Now,
            TeacherCode = null,
            Count = 0,
            Notes = null,
            CreatedOn = DatesAndTimes.Now,
            CreatedBy = requestorId,
            EditedOn = DatesAndTimes.Now,
            EditedBy = requestorId,
            RecycledOn = null,
            RecycledBy = null
        };
        return new LoadAdjustment(data);
    }
    /// <summary>
    /// Forwards one item with null file type and file id and returns the single added wrapper, or
    /// null if nothing came back.
    /// </summary>
    public static async Task<LoadAdjustment?> AddLoadAdjustment(LoadAdjustment item, int schoolId, int requestorId)
    {
        return (await AddLoadAdjustments(new LoadAdjustment[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
    }
    /// <summary>
    /// An empty items sequence returns an empty list before any access check or context is created.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> AddLoadAdjustments(IEnumerable<LoadAdjustment> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
    {
        List<LoadAdjustment> result = new();
        if (items.Any())
        {
            int? dofId = null;
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // Access is checked once per distinct calendar in the batch, not once per item.
            await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);
            using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
            {
                foreach (LoadAdjustment item in items)
                {
                    // Any item with a positive ID aborts the whole batch; because SaveChangesAsync
                    // has not run yet, items already added to the context in this loop are
                    // discarded with it.
                    if (item.ID > 0)
                    {
                        throw new InvalidInputException("An existing load adjustment cannot be added, it must be updated");
                    }
                    else if (!item.HasData)
                    {
                        // Only when HasData is false are the create and edit stamps set to now and
                        // the requestor; otherwise the values already on the item are kept.
                        item.CreatedOn = DatesAndTimes.Now;
                        item.CreatedBy = requestorId;
                        item.EditedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                    }
                    // The entity behind the item is added to the context, and the returned wrapper
                    // is built from that same entity object, which EF fills with generated keys
                    // when it saves.
                    DO_LoadAdjustment? data = item.LoadAdjustmentData;
                    _ = db.DO_LoadAdjustments.Add(data);
                    result.Add(new LoadAdjustment(data));
                    // Because of ??=, the DOF id comes from the first item whose calendar yields a
                    // non-null value and is then reused for the whole batch's log entry.
                    dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }
                // The log call gets this context and is awaited before SaveChangesAsync, so
                // anything it stages on db is saved in the same call as the new rows.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", null, "{Date} {TeacherCode}", "TeacherCode", "Count", result.ToArray(), requestorId, schoolId, db);
                await db.SaveChangesAsync();
                // RefreshIDs runs only after the save, once the database has assigned ids.
                foreach (LoadAdjustment item in result)
                {
                    item.RefreshIDs();
                }
            }
        }
        return result;
    }
    public static async Task<LoadAdjustment?> UpdateLoadAdjustment(LoadAdjustment item, int requestorId)
    {
        return (await UpdateLoadAdjustments(new LoadAdjustment[] { item }, null, null, requestorId)).FirstOrDefault();
    }
    /// <summary>
    /// Access is checked both on the adjustment ids being edited and on the calendars the items now
    /// point to.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> UpdateLoadAdjustments(IEnumerable<LoadAdjustment> items, FileType? fileType, int? fileId, int requestorId)
    {
        List<LoadAdjustment> result = new();
        if (items.Any())
        {
            await DataAccessSecurity.CheckLoadAdjustmentAccess(items.Select(p => p.ID).ToArray(), requestorId);
            await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);
            // Collects each calendar touched by the batch, with the distinct dates seen for it;
            // after saving, only the calendar keys are used.
            Dictionary<int, List<DateTime>> calendarIds = new();
            using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
            {
                TypedLogChangeSetCollection<LoadAdjustment> logs = new();
                foreach (LoadAdjustment item in items)
                {
                    // The calendar is looked up per item to give each change set its own DOF and
                    // school ids.
                    DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                    int? dofId = calendar?.DOFID;
                    int? schoolId = calendar?.SchoolID;
                    // An ID of 0 throws before anything is saved, so a single new item in the
                    // batch cancels the whole update.
                    if (item.ID == 0)
                    {
                        throw new InvalidInputException("A new load adjustment cannot be updated, it must be inserted");
                    }
                    // The item's ID serves as the change set key and as both label strings.
                    TypedLogChangeSet<LoadAdjustment> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                    logs.Add(changeSet);
                    if (!calendarIds.ContainsKey(item.CalendarID))
                    {
                        calendarIds.Add(item.CalendarID, new List<DateTime>());
                    }
                    if (!calendarIds[item.CalendarID].Contains(item.Date))
                    {
                        calendarIds[item.CalendarID].Add(item.Date);
                    }
                    // Loads the tracked stored row; only the five fields passed to LoggedChange
                    // below, plus the edit stamps, are touched on it here.
                    DO_LoadAdjustment? dItem = await db.DO_LoadAdjustments.Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();
                    changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                    changeSet.LoggedChange(dItem, item, "Date");
                    changeSet.LoggedChange(dItem, item, "TeacherCode");
                    changeSet.LoggedChange(dItem, item, "Count");
                    changeSet.LoggedChange(dItem, item, "Notes");
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;
                    // The result is built from the stored entity after these steps, not from the
                    // incoming item.
                    result.Add(new LoadAdjustment(dItem));
                }
                // This log uses the caller's fileType and fileId, while each change set itself was
                // created with FileType.DOF and the calendar's DOF id.
                await Log.LogTypedChangeSet<LoadAdjustment>(Log.Operation.Edit, Log.DataType.LoadAdjustment, fileType, fileId, logs, requestorId, db);
                await db.SaveChangesAsync();
                // After the save, DO_ReleaseTeacherCache runs once for each distinct calendar in
                // the batch, however many items shared it.
                foreach (int calendarId in calendarIds.Keys)
                {
                    await db.StoredProcedures.DO_ReleaseTeacherCache(calendarId);
                }
                foreach (LoadAdjustment item in result)
                {
                    item.RefreshIDs();
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Recycles one adjustment through the batch method.
    /// </summary>
    public static async Task RecycleLoadAdjustment(int itemId, int requestorId)
    {
        await RecycleLoadAdjustments(new int[] { itemId }, requestorId);
    }

    /// <summary>
    /// Recycling is a soft delete that stamps RecycledOn and RecycledBy; ids with no matching row
    /// are skipped without error.
    /// </summary>
    public static async Task RecycleLoadAdjustments(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemIds, requestorId);
        int? dofId = null;
        List<LoadAdjustment> items = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            // Each row is wrapped for the log before its recycle stamps are set.
            foreach (DO_LoadAdjustment item in await db.DO_LoadAdjustments.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
            {
                items.Add(new LoadAdjustment(item));
                item.RecycledOn = DatesAndTimes.Now;
                item.RecycledBy = requestorId;
                // As with add, the DOF id for the log comes from the first calendar lookup that
                // returns a value.
                dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
            }
            await db.SaveChangesAsync();
        }
        // Logging runs after the context is disposed and is not given a context, so it is not part
        // of the same save as the recycle stamps.
        await Log.MultiLog(Log.Operation.Recycle, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", "{Date} {TeacherCode}", "TeacherCode", "Count", items.ToArray(), requestorId);
    }

    /// <summary>
    /// Restores one adjustment through the batch method.
    /// </summary>
    public static async Task RestoreLoadAdjustment(int itemId, int requestorId)
    {
        await RestoreLoadAdjustments(new int[] { itemId }, requestorId);
    }

    /// <summary>
    /// Undoes recycling by clearing RecycledOn and RecycledBy; ids with no matching row are
    /// skipped.
    /// </summary>
    public static async Task RestoreLoadAdjustments(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemIds, requestorId);
        int? dofId = null;
        List<LoadAdjustment> items = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            foreach (DO_LoadAdjustment item in await db.DO_LoadAdjustments.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
            {
                items.Add(new LoadAdjustment(item));
                item.RecycledOn = null;
                item.RecycledBy = null;
                dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
            }
            // The cleared stamps are saved before the log call below, which runs outside the
            // context.
            await db.SaveChangesAsync();
        }
        await Log.MultiLog(Log.Operation.Restore, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", "{Date} {TeacherCode}", "TeacherCode", "Count", items.ToArray(), requestorId);
    }

    /// <summary>
    /// Deletes one adjustment through the batch method.
    /// </summary>
    public static async Task DeleteLoadAdjustment(int itemId, int requestorId)
    {
        await DeleteLoadAdjustments(new int[] { itemId }, requestorId);
    }

    /// <summary>
    /// Permanently removes the rows, unlike recycling; ids with no matching row are skipped.
    /// </summary>
    public static async Task DeleteLoadAdjustments(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemIds, requestorId);
        int? dofId = null;
        List<LoadAdjustment> items = new();
        using (TDSContext db = new(TDSContext.ConnectionType.Primary, noTracking: false, truncateLongStrings: false))
        {
            // The rows are loaded into an array so the same tracked entities can be wrapped for
            // the log and then passed to RemoveRange.
            DO_LoadAdjustment[] temp = await db.DO_LoadAdjustments.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
            foreach (DO_LoadAdjustment item in temp)
            {
                items.Add(new LoadAdjustment(item));
                dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
            }
            db.DO_LoadAdjustments.RemoveRange(temp);
            await db.SaveChangesAsync();
            // The log call runs after the removal is saved, and a second SaveChangesAsync follows
            // it inside the same context.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", "{Date} {TeacherCode}", "TeacherCode", "Count", items.ToArray(), requestorId);
            await db.SaveChangesAsync();
        }
    }
}
