/*
 * Reads, counts, adds, edits, recycles, restores and deletes load adjustment rows through static
 * async methods. Every method runs a DataAccessSecurity check (school, calendar or item) before it
 * opens its own TDSContext. Each write loads or builds DO_LoadAdjustment entities, saves them and
 * calls Log.MultiLog or Log.LogTypedChangeSet for an audit trail. Recycling sets or clears
 * RecycledOn/RecycledBy and keeps the row. Deleting removes it. Update and delete also run
 * DO_ReleaseTeacherCache once for each calendar they touched.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser;

/// <summary>
/// Has no instance state: each method creates and disposes its own context, so calls do not share
/// tracked entities.
/// </summary>
public class LoadAdjustmentData
{
    /// <summary>
    /// The school access check runs before the query, so a refused requestor never reaches the
    /// database. The result counts only rows that are not recycled and whose calendar belongs to
    /// the school.
    /// </summary>
    public static async Task<int> GetLoadAdjustmentCount(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        
        using TDSContext db = new(TDSContext.ConnectionType.Primary_ReadOnly);
        // The filter goes through the Calendar navigation, so EF joins to the calendar table
        // instead of the caller passing calendar ids. The count runs synchronously and is wrapped
        // with Task.FromResult below.
        var count = db.DO_LoadAdjustments.Count(p => p.RecycledOn == null && p.Calendar.SchoolID.Equals(schoolId));

        return await Task.FromResult(count);
    }
    
    /// <summary>
    /// Holds the same filter as the count above, so the list length matches GetLoadAdjustmentCount
    /// for the same school at the same moment.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_List(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        List<LoadAdjustment> result = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary_ReadOnly);
        foreach (var item in await db.DO_LoadAdjustments.Where(p => p.RecycledOn == null && p.Calendar.SchoolID.Equals(schoolId)).ToArrayAsync())
            result.Add(new LoadAdjustment(item));

        return result.ToArray();
    }

    /// <summary>
    /// With notRecycled true, only rows with a null RecycledOn pass. With it false, the
    /// `!notRecycled` term is already true, so recycled rows come back as well.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_List(int calendarId, bool notRecycled, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

        List<LoadAdjustment> result = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary_ReadOnly);
        foreach (var item in await db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId) && (!notRecycled || p.RecycledOn == null)).ToArrayAsync())
            result.Add(new LoadAdjustment(item));

        return result.ToArray();
    }

    /// <summary>
    /// Uses the same calendar check and the same recycled filter as the calendar overload of
    /// GetLoadAdjustment_List.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForCalendar(int calendarId, bool notRecycled, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

        List<LoadAdjustment> result = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary_ReadOnly);
        foreach (var item in await db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId) && (!notRecycled || p.RecycledOn == null)).ToArrayAsync())
            result.Add(new LoadAdjustment(item));

        return result.ToArray();
    }

    /// <summary>
    /// Both sides are cut to their date part before they are compared, so a row stamped in the
    /// afternoon matches a date argument at midnight of the same day. The time of day in either
    /// value has no effect.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForCalendar(int calendarId, DateTime date, bool notRecycled, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

        List<LoadAdjustment> result = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary_ReadOnly);
        foreach (var item in await db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId) && p.Date.Date.Equals(date.Date) && (!notRecycled || p.RecycledOn == null)).ToArrayAsync())
            result.Add(new LoadAdjustment(item));

        return result.ToArray();
    }

    /// <summary>
    /// One access call covers the whole array. No recycled filter is applied, so recycled rows are
    /// included for every listed calendar.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForCalendars(int[] calendarIds, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

        List<LoadAdjustment> result = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        foreach (var item in await db.DO_LoadAdjustments.Where(p => calendarIds.Contains(p.CalendarID)).ToArrayAsync())
            result.Add(new LoadAdjustment(item));

        return result.ToArray();
    }

    /// <summary>
    /// TeacherCode must match exactly, and recycled rows are included. An empty result means the
    /// teacher has no rows in that calendar, not that access was refused, because refusal comes
    /// from the check.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> GetLoadAdjustment_ListForTeacher(int calendarId, string teacherCode, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

        List<LoadAdjustment> result = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        foreach (var item in await db.DO_LoadAdjustments.Where(p => p.CalendarID.Equals(calendarId) && p.TeacherCode.Equals(teacherCode)).ToArrayAsync())
            result.Add(new LoadAdjustment(item));

        return result.ToArray();
    }

    /// <summary>
    /// The check is made on the item itself rather than its calendar. If no row has that Id, the
    /// loop body never runs and null is returned.
    /// </summary>
    public static async Task<LoadAdjustment?> GetLoadAdjustment(int itemId, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemId, requestorId);

        LoadAdjustment? result = null;

        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        foreach (var item in await db.DO_LoadAdjustments.Where(p => p.Id.Equals(itemId)).Take(1).ToArrayAsync())
            result = new LoadAdjustment(item);

        return result;
    }

    /// <summary>
    /// Builds an entity that is not saved and is not attached to any context. Id 0 is what
    /// AddLoadAdjustments requires, because it rejects any ID above zero. CalendarID 0 and
    /// TeacherCode null must be set by the caller before adding.
    /// </summary>
    public static LoadAdjustment GetNewLoadAdjustment(string name, int requestorId)
    {
        return new LoadAdjustment(new DO_LoadAdjustment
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
        });
    }

    /// <summary>
    /// Wraps the single item in a one-element batch with no file type or file id. FirstOrDefault
    /// gives back the wrapper built for that item.
    /// </summary>
    public static async Task<LoadAdjustment?> AddLoadAdjustment(LoadAdjustment item, int schoolId, int requestorId)
    {
        return (await AddLoadAdjustments([item], schoolId, null, null, requestorId)).FirstOrDefault();
    }

    /// <summary>
    /// An empty input returns an empty list without any access check or database work. Otherwise
    /// the school and every distinct calendar are checked first. All entities are then queued and
    /// logged, and everything is written by a single SaveChangesAsync. A validation throw partway
    /// through the loop therefore leaves nothing saved.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> AddLoadAdjustments(IEnumerable<LoadAdjustment> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
    {
        List<LoadAdjustment> result = [];

        if (items.Any())
        {
            int? dofId = null;
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int[] itemCalendarIds = items.Select(p => p.CalendarID).Distinct().ToArray();
            await DataAccessSecurity.CheckCalendarAccess(itemCalendarIds, requestorId);

            Dictionary<int, List<DateTime>> calendarIds = new();

            using TDSContext db = new(TDSContext.ConnectionType.Primary);

            // Confirms that every requested calendar exists and belongs to schoolId by comparing
            // counts. For example, ids {3,5} with only calendar 3 in the school give 1 against 2,
            // so the call throws.
            if (await db.DO_Calendars.CountAsync(a => itemCalendarIds.Contains(a.Id) && a.SchoolID.Equals(schoolId)) != itemCalendarIds.Length)
                throw new InvalidInputException("A load adjustment can only be added to a calendar of the given school");
            
            foreach (LoadAdjustment item in items)
            {
                // Only items with ID 0 or below may be added. Edits of stored rows must go through
                // UpdateLoadAdjustments.
                if (item.ID > 0)
                    throw new InvalidInputException("An existing load adjustment cannot be added, it must be updated");

                // Items without HasData get fresh created and edited stamps for the requestor.
                // Other items keep the stamps they already carry.
                if (!item.HasData)
                {
                    item.CreatedOn = DatesAndTimes.Now;
                    item.CreatedBy = requestorId;
                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                // Collects each distinct date under its calendar. For example, three items on
                // calendar 4 dated D, D and E give the entry 4 → [D, E].
                if (!calendarIds.ContainsKey(item.CalendarID))
                    calendarIds.Add(item.CalendarID, []);

                if (!calendarIds[item.CalendarID].Contains(item.Date))
                    calendarIds[item.CalendarID].Add(item.Date);

                DO_LoadAdjustment data = item.LoadAdjustmentData;
                db.DO_LoadAdjustments.Add(data);
                result.Add(new LoadAdjustment(data));

                // The `??=` stops the lookup once a non-null DOFID is found. In practice the first
                // item's calendar usually decides the DOF used in the log. If that calendar's
                // DOFID is null, the next item's calendar is queried.
                dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
            }

            // The log call runs before SaveChangesAsync and receives the same context, along with
            // the unsaved result wrappers.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", null, "{Date} {TeacherCode}", "TeacherCode", "Count", result.ToArray(), requestorId, schoolId, db);

            await db.SaveChangesAsync();

            // Runs after the save so that keys the database generated on insert exist when
            // RefreshIDs is called on each wrapper.
            foreach (LoadAdjustment item in result)
                item.RefreshIDs();
        }

        return result;
    }

    /// <summary>
    /// Sends one item through the batch path with no file type or file id.
    /// </summary>
    public static async Task<LoadAdjustment?> UpdateLoadAdjustment(LoadAdjustment item, int requestorId)
    {
        return (await UpdateLoadAdjustments([item], null, null, requestorId)).FirstOrDefault();
    }

    /// <summary>
    /// Checks access to the items and to their target calendars before any row is loaded. Each row
    /// is then changed in the shared context, and all of them are saved together. After the save,
    /// the teacher cache of every calendar that was touched is released.
    /// </summary>
    public static async Task<IEnumerable<LoadAdjustment>> UpdateLoadAdjustments(IEnumerable<LoadAdjustment> items, FileType? fileType, int? fileId, int requestorId)
    {
        List<LoadAdjustment> result = [];

        if (items.Any())
        {
            await DataAccessSecurity.CheckLoadAdjustmentAccess(items.Select(p => p.ID).ToArray(), requestorId);
            await DataAccessSecurity.CheckCalendarAccess(items.Select(p => p.CalendarID).Distinct().ToArray(), requestorId);

            Dictionary<int, List<DateTime>> calendarIds = new();

            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            
            TypedLogChangeSetCollection<LoadAdjustment> logs = new();
            
            foreach (LoadAdjustment item in items)
            {
                // The calendar is looked up again for every item, even when several items share
                // it, so that each change set gets its own DOFID and SchoolID.
                DO_Calendar? calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();
                int? dofId = calendar?.DOFID;
                int? schoolId = calendar?.SchoolID;

                // An ID of 0 marks an item that is not stored yet, so it must go through
                // AddLoadAdjustments instead.
                if (item.ID == 0)
                    throw new InvalidInputException("A new load adjustment cannot be updated, it must be inserted");

                TypedLogChangeSet<LoadAdjustment> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                logs.Add(changeSet);
				
                //  Cache calendarID for update at end of function
                if (!calendarIds.ContainsKey(item.CalendarID))
                    calendarIds.Add(item.CalendarID, []);

                if (!calendarIds[item.CalendarID].Contains(item.Date))
                    calendarIds[item.CalendarID].Add(item.Date);

                DO_LoadAdjustment? dItem = await db.DO_LoadAdjustments.Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();

                // Apart from the edit stamps below, these five calls are the only place where the
                // incoming item and the stored row dItem meet before saving. The first call passes
                // "CalendarID" twice.
                changeSet.LoggedChange(dItem, item, "CalendarID", "CalendarID");
                changeSet.LoggedChange(dItem, item, "Date");
                changeSet.LoggedChange(dItem, item, "TeacherCode");
                changeSet.LoggedChange(dItem, item, "Count");
                changeSet.LoggedChange(dItem, item, "Notes");

                dItem!.EditedOn = DatesAndTimes.Now;
                dItem!.EditedBy = requestorId;

                result.Add(new LoadAdjustment(dItem));
            }

            // This call takes the caller's fileType and fileId, while add, recycle, restore and
            // delete always log under FileType.DOF with a looked-up DOFID.
            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.LoadAdjustment, fileType, fileId, logs, requestorId, db);
            
            await db.SaveChangesAsync();

            // The procedure runs once for each distinct calendar and only after the save. For
            // example, five items spread over two calendars lead to two calls.
            foreach (int calendarId in calendarIds.Keys)
            {
                await db.StoredProcedures.DO_ReleaseTeacherCache(calendarId);
            }

            foreach (LoadAdjustment item in result)
                item.RefreshIDs();
        }

        return result;
    }

    /// <summary>
    /// Recycles a single item through the batch path.
    /// </summary>
    public static async Task RecycleLoadAdjustment(int itemId, int requestorId)
    {
        await RecycleLoadAdjustments([itemId], requestorId);
    }

    /// <summary>
    /// Ids with no matching row are skipped without error. The ones found are marked with the
    /// current time and the requestor, and then saved together.
    /// </summary>
    public static async Task RecycleLoadAdjustments(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemIds, requestorId);

        int? dofId = null;
        List<LoadAdjustment> items = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        foreach (DO_LoadAdjustment item in await db.DO_LoadAdjustments.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
        {
            items.Add(new LoadAdjustment(item));

            item.RecycledOn = DatesAndTimes.Now;
            item.RecycledBy = requestorId;
            
            dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
        }

        await db.SaveChangesAsync();

        // Logging here comes after the save, unlike in the add path, and no context is passed to
        // it.
        await Log.MultiLog(Log.Operation.Recycle, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", "{Date} {TeacherCode}", "TeacherCode", "Count", items.ToArray(), requestorId);
    }

    /// <summary>
    /// Restores a single item through the batch path.
    /// </summary>
    public static async Task RestoreLoadAdjustment(int itemId, int requestorId)
    {
        await RestoreLoadAdjustments([itemId], requestorId);
    }

    /// <summary>
    /// Mirrors recycling: both recycle fields of each matched row are cleared, so the row passes
    /// the notRecycled filters again.
    /// </summary>
    public static async Task RestoreLoadAdjustments(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemIds, requestorId);
        
        int? dofId = null;
        List<LoadAdjustment> items = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        foreach (DO_LoadAdjustment item in await db.DO_LoadAdjustments.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
        {
            items.Add(new LoadAdjustment(item));

            item.RecycledOn = null;
            item.RecycledBy = null;

            dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
        }

        await db.SaveChangesAsync();

        await Log.MultiLog(Log.Operation.Restore, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", "{Date} {TeacherCode}", "TeacherCode", "Count", items.ToArray(), requestorId);
    }

    /// <summary>
    /// Deletes a single item through the batch path.
    /// </summary>
    public static async Task DeleteLoadAdjustment(int itemId, int requestorId)
    {
        await DeleteLoadAdjustments([itemId], requestorId);
    }
    
    /// <summary>
    /// Removes the rows for good, unlike recycling. Each row's calendar and date are gathered
    /// first, because the calendars are needed after the save to release their teacher caches.
    /// </summary>
    public static async Task DeleteLoadAdjustments(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckLoadAdjustmentAccess(itemIds, requestorId);
        
        int? dofId = null;
        List<LoadAdjustment> items = [];
        
        Dictionary<int, List<DateTime>> calendarIds = new();
        
        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        
        DO_LoadAdjustment[] temp = await db.DO_LoadAdjustments.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
        DO_LoadAdjustment? onlyItem = null;

        foreach (DO_LoadAdjustment item in temp)
        {
            items.Add(new LoadAdjustment(item));

            if (onlyItem == null && temp.Count() == 1)
                onlyItem = item;
            
            if (!calendarIds.ContainsKey(item.CalendarID))
                calendarIds.Add(item.CalendarID, []);

            if (!calendarIds[item.CalendarID].Contains(item.Date))
                calendarIds[item.CalendarID].Add(item.Date);

            dofId ??= await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
        }
        
        // Every fetched row is removed in one call and saved once. The cache release and the log
        // call come after this, and the method then calls SaveChangesAsync a second time.
        db.DO_LoadAdjustments.RemoveRange(temp);
        await db.SaveChangesAsync();

        foreach (int calendarId in calendarIds.Keys)
        {
            await db.StoredProcedures.DO_ReleaseTeacherCache(calendarId);
        }

        await Log.MultiLog(Log.Operation.Delete, Log.DataType.LoadAdjustment, FileType.DOF, dofId, "ID", "{Date} {TeacherCode}", "TeacherCode", "Count", items.ToArray(), requestorId);
        
        await db.SaveChangesAsync();
    }
}
