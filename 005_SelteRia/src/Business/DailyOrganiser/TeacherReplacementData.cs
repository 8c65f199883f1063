using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser;

public partial class TeacherReplacementData
{
    #region public methods
    /// <summary>
    /// Counts every replacement in the school, recycled ones included.
    /// </summary>
    public static async Task<int> GetTeacherReplacementCount(int schoolId, int requestorId)
    {
        int returnCount = 0;

        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence).ThenInclude(a => a.Calendar)
                .Where(a => a.TeacherAbsence.Calendar.SchoolID == schoolId)
                .CountAsync();

            returnCount = items;
        }

        return returnCount;

    }


    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_List(int schoolId, int requestorId)
    {
        List<TeacherReplacement> returnData = new List<TeacherReplacement>();

        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence).ThenInclude(a => a.Calendar)
                .Where(a => a.TeacherAbsence.Calendar.SchoolID == schoolId)
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();

            returnData.AddRange(items);
        }

        return returnData;
    }

    /// <summary>
    /// With notRecycled true, recycled rows are left out; with false, all rows are returned.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_List(int schoolId, bool notRecycled, int requestorId)
    {
        List<TeacherReplacement> returnData = new List<TeacherReplacement>();

        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence).ThenInclude(a => a.Calendar)
                .Where(a => a.TeacherAbsence.Calendar.SchoolID == schoolId && (!notRecycled || a.RecycledOn == null))
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();

            returnData.AddRange(items);
        }

        return returnData;
    }

    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendar(int calendarId, int requestorId)
    {
        return await GetTeacherReplacement_ListForCalendars(new[] { calendarId }, requestorId);
    }

    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int[] calendarIds, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence)
                .Where(a => calendarIds.Contains(a.TeacherAbsence.CalendarID))
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();

            return items;
        }
    }


    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForTeacher(int teacherId, int requestorId)
    {
        return await GetTeacherReplacement_ListForTeachers(new[] { teacherId }, requestorId);
    }
    /// <summary>
    /// Access is checked on the calendars of the rows found, so the rows are read before the check;
    /// an empty result checks an empty set.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForTeachers(int[] teacherIds, int requestorId)
    {
        List<TeacherReplacement> returnData = new List<TeacherReplacement>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            DO_TeacherReplacement[] items = await db.DO_TeacherReplacements.Where(a=> db.DO_TeacherDetails.Any(t => t.CalendarID == a.TeacherAbsence.CalendarID && t.Teacher.Code == a.TeacherAbsence.TeacherCode && teacherIds.Contains(t.TeacherID)))
                .ToArrayAsync();
            int[] calendarIds = items.Select(a => a.TeacherAbsence.CalendarID).Distinct().ToArray();

            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            
                foreach(var item in items)
                {
                    returnData.Add(new TeacherReplacement(item));
                }
            
        }

        return returnData;
    }

    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplaced_ListForTeacher(int teacherId, int requestorId)
    {
        return await GetTeacherReplaced_ListForTeachers(new[] { teacherId }, requestorId);
    }
    /// <summary>
    /// Lists rows where these teachers are the replacement, checked on their absences' calendars.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplaced_ListForTeachers(int[] teacherIds, int requestorId)
    {
        List<TeacherReplacement> returnData = new List<TeacherReplacement>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
                DO_TeacherReplacement[] items = await db.DO_TeacherReplacements.Where(a => db.DO_TeacherDetails.Any(t => t.CalendarID == a.TeacherAbsence.CalendarID && t.Teacher.Code == a.ReplacementTeacherCode && teacherIds.Contains(t.TeacherID)))
                .ToArrayAsync();

                int[] calendarIds = items.Select(a => a.TeacherAbsence.Calendar.Id).Distinct().ToArray();
                await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

                foreach (var item in items)
                {
                    returnData.Add(new TeacherReplacement(item));
                }
            
        }

        return returnData;
    }

    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendar(int calendarId, 
        DateTime date, int requestorId)
    {
        return await GetTeacherReplacement_ListForCalendars(new[] { calendarId }, date, requestorId);
    }

    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int[] calendarIds,
        DateTime date, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence)
                .Where(a => calendarIds.Contains(a.TeacherAbsence.CalendarID) && a.TeacherAbsence.Date == date)
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();

            return items;
        }
    }


    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int calendarId, DateTime startDate, DateTime endDate, 
        int requestorId)
    {
        return await GetTeacherReplacement_ListForCalendars(new[] { calendarId }, startDate, endDate, requestorId);
    }

    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, 
        int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence)
                .Where(a => calendarIds.Contains(a.TeacherAbsence.CalendarID) && a.TeacherAbsence.Date >= startDate && a.TeacherAbsence.Date <= endDate)
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();

            return items;
        }
    }

    public static async Task<TeacherReplacement> GetTeacherReplacement(int itemId, int requestorId)
    {
        await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(itemId, requestorId);

        TeacherReplacement returnItem;

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
        {
            returnItem = await db.DO_TeacherReplacements.Where(a => a.Id == itemId)
                .Select(a => new TeacherReplacement(a)).FirstOrDefaultAsync();
        }

        return returnItem;
    }

    /// <summary>
    /// Builds an unsaved blank row stamped with the requestor; nothing is written.
    /// </summary>
    public static TeacherReplacement GetNewTeacherReplacement(int requestorId)
    {
        TeacherReplacement returnItem = new TeacherReplacement(new DO_TeacherReplacement()
        {
            Id = 0,
            TeacherAbsenceID = 0,
            DuplicateTeacherReplacementID = 0,
            GroupRowID = null,
            ReplacementTeacherCode = null,
            NotRequired = false,
            Count = 0M,
            Notes = null,
            TimeframeIndexes = 0,
            CreatedOn = DatesAndTimes.Now,
            CreatedBy = requestorId,
            EditedOn = DatesAndTimes.Now,
            EditedBy = requestorId,
            RecycledOn = null,
            RecycledBy = null
        });

        return returnItem;
    }

    public static async Task<TeacherReplacement> AddTeacherReplacement( TeacherReplacement item, int schoolId, int requestorId)
    {
        var returnItems = await AddTeacherReplacements(new [] { item}, schoolId, requestorId);
        return returnItems.FirstOrDefault();
    }

    /// <summary>
    /// Adds each item and links its duplicates; the result list is always returned empty.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> AddTeacherReplacements(IEnumerable<TeacherReplacement> items, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        List<TeacherReplacement> result = new List<TeacherReplacement>();

        if (items.Any())
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {

                foreach (TeacherReplacement item in items)
                {
                    DO_TeacherReplacement temp = item.TeacherReplacementData;
                    db.DO_TeacherReplacements.Add(temp);

                    foreach(TeacherReplacement dupe in item.Duplicates)
                    {
                        DO_TeacherReplacement demp = dupe.TeacherReplacementData;

                        demp.InverseDuplicateTeacherReplacement.Add(temp);
                        db.DO_TeacherReplacements.Add(temp);
                    }
                }

                try
                {
                    await db.SaveChangesAsync();
                }
                catch (DbUpdateConcurrencyException conex)
                {

                }

            }
        }

        return result;
    }

    /// <summary>
    /// An item whose ID already exists is treated as an edit, gets new edit stamps and is logged;
    /// otherwise it is inserted with create and edit stamps. Duplicates are linked to the item's
    /// own row.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> AddTeacherReplacements_V3(IEnumerable<TeacherReplacement> items, int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        List<TeacherReplacement> result = new List<TeacherReplacement>();

        if (items.Any())
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {

                foreach (TeacherReplacement item in items)
                {
                    var calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == item.CalendarID);

                    var dItem = await db.DO_TeacherReplacements.FirstOrDefaultAsync(a => a.Id == item.ID);

                    DO_TeacherReplacement temp = item.TeacherReplacementData;

                    if (dItem != null)
                    {
                        TypedLogChangeSet<TeacherReplacement> changeSet = new TypedLogChangeSet<TeacherReplacement>(item.ID,
                            item.TimeframeOrderNo.ToString(), item.TimeframeOrderNo.ToString(),
                            item, FileType.DOF, calendar?.DOFID, schoolId);

                        changeSet.LoggedChange(dItem, item, nameof(dItem.GroupRowID));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.YardDutyAreaCode));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.ReplacementTeacherCode));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.NotRequired));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Count));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Uncount));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.InLieu));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.CountEdit));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Editted));
                        changeSet.LoggedChange(dItem, item, nameof(dItem.Notes));

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new TeacherReplacement(dItem));
                    }
                    else
                    {
                        temp.CreatedBy = requestorId;
                        temp.CreatedOn = DatesAndTimes.Now;
                        temp.EditedBy = requestorId;
                        temp.EditedOn = DatesAndTimes.Now;

                        db.DO_TeacherReplacements.Add(temp);
                        result.Add(new TeacherReplacement(temp));
                    }



                    foreach (TeacherReplacement dupe in item.Duplicates)
                    {
                        DO_TeacherReplacement demp = dupe.TeacherReplacementData;

                        demp.InverseDuplicateTeacherReplacement.Add(temp);
                    }
                }

                try
                {
                    await db.SaveChangesAsync();

                    // IDs are refreshed only after a successful save, so new rows show their
                    // database keys.
                    foreach (TeacherReplacement item in result)
                        item.RefreshIDs();
                }
                catch (DbUpdateConcurrencyException conex)
                {

                }

            }
        }

        return result;
    }

    public static async Task<TeacherReplacement?> UpdateTeacherReplacement(TeacherReplacement item, int requestorId)
    {
        var returnItems = await UpdateTeacherReplacements(new[] { item }, null, null, requestorId);
        return returnItems.FirstOrDefault();
    }

    /// <summary>
    /// New items (ID 0) throw; one such item stops the whole batch before anything is saved. The
    /// log is written before SaveChanges through the same context.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> UpdateTeacherReplacements(IEnumerable<TeacherReplacement> items, FileType? fileType, int? fileId, int requestorId)
    {
        List<TeacherReplacement> result = new List<TeacherReplacement>();

        if (items.Any())
        {
            await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(items.Select(p => p.ID).ToArray(), requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {

                TypedLogChangeSetCollection<TeacherReplacement> logs = new TypedLogChangeSetCollection<TeacherReplacement>();

                foreach (TeacherReplacement item in items)
                {
                    var calendar = await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefaultAsync();

                    int? dofId = calendar?.DOFID;
                    int? schoolId = calendar?.SchoolID;

                    if (item.ID == 0)
                    {
                        throw new InvalidInputException("A new teacher absence replacement cannot be updated, it must be inserted");
                    }

                    DO_TeacherReplacement dItem = await db.DO_TeacherReplacements.Where(p => p.Id.Equals(item.ID)).FirstOrDefaultAsync();

                    var absence = dItem.TeacherAbsence;

                    // When the item's CalendarID matches no calendar, the DOF and school are taken
                    // from the stored absence's calendar.
                    if (dofId == null)
                    {
                        dofId = absence.Calendar.DOFID;
                        schoolId = absence.Calendar.SchoolID;
                    }

                    TypedLogChangeSet<TeacherReplacement> changeSet = new TypedLogChangeSet<TeacherReplacement>(item.ID,
                        item.TimeframeOrderNo.ToString(), item.TimeframeOrderNo.ToString(),
                        item, FileType.DOF, dofId, schoolId);

                    logs.Add(changeSet);

                    changeSet.LoggedChange(dItem, item, nameof(dItem.TeacherAbsenceID), nameof(item.TeacherAbsenceID));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.DuplicateTeacherReplacementID), nameof(item.DuplicateTeacherReplacementID));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.GroupRowID));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.YardDutyAreaCode));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.ReplacementTeacherCode));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.NotRequired));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Count));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.CountEdit));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Editted));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Notes));

                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new TeacherReplacement(dItem));

                }

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, fileType, fileId, logs, requestorId, db);

                await db.SaveChangesAsync();

                foreach (TeacherReplacement item in result)
                    item.RefreshIDs();
            }
        }

        return result;
    }


    /// <summary>
    /// Like UpdateTeacherReplacements, but it also logs Load, Uncount and InLieu and does not
    /// refresh IDs afterwards.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> UpdateTeacherReplacements_V3(IEnumerable<TeacherReplacement> items, FileType? fileType, int? fileId, int requestorId)
    {
        List<TeacherReplacement> result = new List<TeacherReplacement>();

        if (items.Any())
        {
            await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(items.Select(p => p.ID).ToArray(), requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {

                TypedLogChangeSetCollection<TeacherReplacement> logs = new TypedLogChangeSetCollection<TeacherReplacement>();

                foreach (TeacherReplacement item in items)
                {
                    if (item.ID == 0)
                    {
                        throw new InvalidInputException("A new teacher absence replacement cannot be updated, it must be inserted");
                    }

                    var calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == item.CalendarID);

                    DO_TeacherReplacement dItem = await db.DO_TeacherReplacements.FirstOrDefaultAsync(a => a.Id == item.ID);

                    TypedLogChangeSet<TeacherReplacement> changeSet = new TypedLogChangeSet<TeacherReplacement>(item.ID,
                        item.TimeframeOrderNo.ToString(), item.TimeframeOrderNo.ToString(),
                        item, FileType.DOF, calendar?.DOFID, calendar?.SchoolID);

                    logs.Add(changeSet);

                    changeSet.LoggedChange(dItem, item, nameof(dItem.GroupRowID));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.YardDutyAreaCode));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.ReplacementTeacherCode));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.NotRequired));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Load));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Count));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Uncount));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.InLieu));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.CountEdit));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Editted));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Notes));

                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new TeacherReplacement(dItem));

                }

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, fileType, fileId, logs, requestorId, db);

                await db.SaveChangesAsync();
            }
        }

        return result;
    }


    /// <summary>
    /// Logs and applies only Load and InitialLoad; Single throws when the ID is not found.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> UpdateTeacherReplacementsInitialLoad(IEnumerable<TeacherReplacement> items, FileType? fileType, int? fileId, int requestorId)
    {
        List<TeacherReplacement> result = new List<TeacherReplacement>();

        if (items.Any())
        {
            await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(items.Select(p => p.ID).ToArray(), requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {

                TypedLogChangeSetCollection<TeacherReplacement> logs = new TypedLogChangeSetCollection<TeacherReplacement>();

                foreach (TeacherReplacement item in items)
                {
                    var calendar =  db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).FirstOrDefault();

                    int? dofId = calendar?.DOFID;
                    int? schoolId = calendar?.SchoolID;

                    if (item.ID == 0)
                    {
                        throw new InvalidInputException("A new teacher absence replacement cannot be updated, it must be inserted");
                    }

                    DO_TeacherReplacement dItem = db.DO_TeacherReplacements.Where(p => p.Id.Equals(item.ID)).Take(1).Single();

                    var absence = dItem.TeacherAbsence;

                    if(dofId == null)
                    {
                        dofId = absence.Calendar.DOFID;
                        schoolId = absence.Calendar.SchoolID;
                    }

                    TypedLogChangeSet<TeacherReplacement> changeSet = new TypedLogChangeSet<TeacherReplacement>(item.ID,
                        item.TimeframeOrderNo.ToString(), item.TimeframeOrderNo.ToString(),
                        item, FileType.DOF, dofId, schoolId);

                    logs.Add(changeSet);

                    changeSet.LoggedChange(dItem, item, nameof(dItem.Load), nameof(item.Load));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.InitialLoad), nameof(item.InitialLoad));

                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new TeacherReplacement(dItem));

                }

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, fileType, fileId, logs, requestorId, db);

                await db.SaveChangesAsync();
            }
        }

        return result;
    }


    /// <summary>
    /// Tries up to five times, skipping concurrency failures; the log uses the DOF of the first
    /// matching absence's calendar. Rows with dependants make the delete fail as the database
    /// constraint requires.
    /// </summary>
    public static async Task DeleteTeacherReplacements_V3(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(itemIds, requestorId);

        List<TeacherReplacement> items = new List<TeacherReplacement>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
            bool done = false;
            int count = 5;
            while (done == false && count > 0)
            {
                count--;
                try
                {
                    var temp = await db.DO_TeacherReplacements.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();

                    // items is not cleared between tries, so a retry adds the same rows again to
                    // the log list.
                    foreach (var item in temp)
                        items.Add(new TeacherReplacement(item));

                    // let the constraint chuck an error if there is a work item related to this that needs to be deleted first.

                    db.DO_TeacherReplacements.RemoveRange(temp);

                    int[] absenceIds = temp.Select(a => a.TeacherAbsenceID).Distinct().ToArray();

                    var calendar = await db.DO_TeacherAbsences.Include(a => a.Calendar).Where(a => absenceIds.Contains(a.Id))
                        .Select(a => a.Calendar).FirstOrDefaultAsync();

                    await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherReplacement, FileType.DOF, calendar?.DOFID, "ID", "{ReplacementTeacherCode}", "ReplacementTeacherCode", "TimeframeOrderNo",
                        items.ToArray(), requestorId, db);

                    await db.SaveChangesAsync();
                    done = true;
                }
                catch (DbUpdateConcurrencyException conex)
                {

                }
            }

        }
    }

    /// <summary>
    /// Assigns one teacher to a replacement; see the list overload.
    /// </summary>
    public static async Task AssignReplacementTeacher(int calendarId, DateTime date, ReplacementTeacherAssignment replacment,
        int requestorId)
    {
        await AssignReplacementTeacher(calendarId, date, new[] { replacment },
            requestorId);
    }
    /// <summary>
    /// Sets the code on the still-assigned replacements of each absence whose timeframes match the
    /// absence or a TF1 to TF6 flag of its calendar. The code is written only when the absence's
    /// calendar is calendarId. Each replacement is saved on its own.
    /// </summary>
    public static async Task AssignReplacementTeacher(int calendarId, DateTime date, IEnumerable<ReplacementTeacherAssignment> replacements,
        int requestorId)
    {
        List<TeacherReplacement> returnData = new List<TeacherReplacement>();

        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
        // ReplacementID is checked as a teacher absence ID, and the same value picks the absence
        // and, later, the replacement row.
        await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(replacements.Select(a => a.ReplacementID).ToArray(), requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var calendar = await db.DO_Calendars.Where(a => a.Id == calendarId).FirstOrDefaultAsync();
            var orgCalendar = await db.DO_Calendars.Where(a => a.DOFID == calendar.DOFID && a.Id != calendar.Id)
                .FirstOrDefaultAsync();

            foreach (var replacement in replacements)
            {
                var teacherAbsences = await db.DO_TeacherAbsences.Include(a => a.Calendar).Include(a => a.TeacherReplacements)
                    .Where(a => a.Id == replacement.ReplacementID).ToArrayAsync();

                foreach (var teacherAbsence in teacherAbsences)
                {
                    var updates = teacherAbsence.TeacherReplacements.Where(a => a.UnassignedOn == null && (
                        a.TimeframeIndexes == teacherAbsence.TimeframeIndexes ||
                        a.TimeframeIndexes == teacherAbsence.Calendar.TF1TimeframeIndexFlag ||
                        a.TimeframeIndexes == teacherAbsence.Calendar.TF2TimeframeIndexFlag ||
                        a.TimeframeIndexes == teacherAbsence.Calendar.TF3TimeframeIndexFlag ||
                        a.TimeframeIndexes == teacherAbsence.Calendar.TF4TimeframeIndexFlag ||
                        a.TimeframeIndexes == teacherAbsence.Calendar.TF5TimeframeIndexFlag ||
                        a.TimeframeIndexes == teacherAbsence.Calendar.TF6TimeframeIndexFlag)).Select(a => new
                    {
                        Absence = teacherAbsence,
                        Replacement = a
                    });

                    var useTeacherCode = replacement.TeacherCode;

                    var emergencyTeacher =
                        await db.DO_GetEmergencyTeacherDetails(calendar.SchoolID, date, teacherAbsence.TeacherID);

                    // Picking an emergency teacher with no availability row for the absent
                    // teacher's date creates one for the single absence date and sends a
                    // notification; Single throws if the code matches more than one emergency
                    // entry.
                    if (emergencyTeacher.Any(a => a.Code.Equals(useTeacherCode) && a.IsEmergency))
                    {
                            var emp = await db.DO_EmergencyTeacherAvailabilities.Where(a =>
                                a.DateFrom <= teacherAbsence.Date && a.DateTo >= teacherAbsence.Date &&
                                a.Emergency_TeacherID == teacherAbsence.TeacherID &&
                                a.ReplacementTeacher.MasterTeacher.Code.Equals(useTeacherCode)).FirstOrDefaultAsync();

                            if (emp == null)
                            {
                                var emergencyTeacher2 = emergencyTeacher.Where(a=>a.Code.Equals(useTeacherCode) && a.IsEmergency).Single();

                                emp = new DO_EmergencyTeacherAvailability()
                                {
                                    ID = 0,
                                    ReplacementTeacherCode = useTeacherCode,
                                    Description = useTeacherCode,
                                    Paid_TeacherID = teacherAbsence.TeacherID,
                                    DateFrom = emergencyTeacher2.AbsenceDate,
                                    DateTo = emergencyTeacher2.AbsenceDate,
                                    Updated = true,
                                    CreatedBy = requestorId
                                };

                                db.DO_EmergencyTeacherAvailabilities.Add(emp);

                                var tr = await db.DO_TeacherReplacements.Where(a => a.Id == replacement.ReplacementID)
                                    .FirstAsync();

                                tr.Emergency_Teacher = emp; 
                                var update2 =
                                    new KeyValuePair<DO_TeacherAbsence, DO_TeacherReplacement>(teacherAbsence, tr);
                                await ReplacementTeacherNotification(update2, requestorId);
                            }
                    }

                    foreach (var update in updates)
                    {

                        if (update.Absence.Calendar.Id == calendarId)
                        {
                            update.Replacement.ReplacementTeacherCode = replacement.TeacherCode;
                            update.Replacement.DateAssigned = DatesAndTimes.Now;
                        }

                        update.Replacement.EditedOn = DatesAndTimes.Now;
                        update.Replacement.EditedBy = requestorId;

                        update.Replacement.AllInComposite = replacement.AllInComposite;

                        // Only a primary row (no DuplicateTeacherReplacementID) with
                        // AllInComposite clears its duplicates: a duplicate repeating a code
                        // already kept is marked Obsolete; any other is unassigned, and a
                        // non-empty code is then recorded as kept.
                        if (replacement.AllInComposite && update.Replacement.DuplicateTeacherReplacementID == null)
                        {

                            List<string> kept = new List<string>();

                            if (!string.IsNullOrEmpty(replacement.TeacherCode))
                            {
                                kept.Add(replacement.TeacherCode);
                            }

                            DO_TeacherReplacement[] duplicates = update.Absence.TeacherReplacements.Where(a =>
                                    a.DuplicateTeacherReplacementID == update.Replacement.Id && a.UnassignedOn == null)
                                .ToArray();

                            foreach (DO_TeacherReplacement duplicate in duplicates)
                            {
                                if (!string.IsNullOrEmpty(duplicate.ReplacementTeacherCode))
                                {
                                    if (kept.Contains(duplicate.ReplacementTeacherCode))
                                    {
                                        duplicate.Obsolete = true;
                                        continue;
                                    }

                                    kept.Add(duplicate.ReplacementTeacherCode);
                                }

                                duplicate.UnassignedOn = DatesAndTimes.Now;
                                duplicate.UnassignedBy = requestorId;
                            }
                        }
                    }
                }

                // Composite assignments also delete every chained duplicate of the replacement,
                // depth first.
                if (replacement.AllInComposite)
                {
                    var temp = await db.DO_TeacherReplacements.Where(a => a.Id == replacement.ReplacementID)
                        .FirstAsync();

                    await RemoveDuplicateReplacement(temp, new[] { temp.ReplacementTeacherCode }, db);
                }
                

                await db.SaveChangesAsync();
            }
        }
    }


    /// <summary>
    /// Deletes all duplicates linked to the replacement, deepest first; codes collects the teacher
    /// codes seen along the way.
    /// </summary>
    private static async Task RemoveDuplicateReplacement(DO_TeacherReplacement replacement, IEnumerable<string?> teacherCodes, TDSContext db)
    {
        List<string?> codes = teacherCodes.ToList();

        foreach (var duplicate in await db.DO_TeacherReplacements.Where(a => a.DuplicateTeacherReplacementID == replacement.Id).ToArrayAsync())
        {
            await RemoveDuplicateReplacement(duplicate, codes, db);

            if (duplicate.ReplacementTeacherCode?.Length > 0 &&
                !codes.Contains(duplicate.ReplacementTeacherCode))
                codes.Add(duplicate.ReplacementTeacherCode);

            db.DO_TeacherReplacements.Remove(duplicate);
        }
    }

    /// <summary>
    /// Stores the edited count, raises Load to at least the initial load, e.g. initial 1 and count
    /// 0.5 gives Load 1, and sets InLieu only when the value given is zero or more; the default -1
    /// leaves it unchanged. Missing or obsolete rows return 0.
    /// </summary>
    public static async Task<decimal> AssignCount(int calendarId, DateTime date, int replacementId, decimal countVal,
        int requestorId, decimal inlieu = -1.00M)
    {
        int result = 0;

        await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(new[] { replacementId }, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
            var rep = await db.DO_TeacherReplacements.Where(a => a.Id == replacementId).FirstOrDefaultAsync();

            if (rep == null || rep.Obsolete)
                return 0M;

            rep.Editted = true;
            rep.CountEdit = countVal;

            rep.Load = Math.Max(rep.InitialLoad, countVal);

            rep.EditedBy = requestorId;
            rep.EditedOn = DatesAndTimes.Now;

            if (inlieu >= 0.00M)
                rep.InLieu = inlieu;

            var calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId);

            TypedLogChangeSetCollection<DO_TeacherReplacement> logs = new TypedLogChangeSetCollection<DO_TeacherReplacement>();

            TypedLogChangeSet<DO_TeacherReplacement> changeSet = new TypedLogChangeSet<DO_TeacherReplacement>(rep.Id,
                null, null,
                rep, FileType.DOF, calendar?.DOFID, calendar?.SchoolID);

            logs.Add(changeSet);

            // Logged as a change from Count to CountEdit on the same row, so the log compares the
            // stored count with the new edited one.
            changeSet.LoggedChange(rep, rep, nameof(rep.Count), nameof(rep.CountEdit));

            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, FileType.DOF, calendar?.DOFID, logs, requestorId, db);

            await db.SaveChangesAsync();
            // Returns the stored Count cut to an int, not the new CountEdit; e.g. 1.5 comes back
            // as 1.
            result = (int)rep.Count;
        }

        return result;
    }

    /// <summary>
    /// Missing or obsolete rows return an empty string and are not changed.
    /// </summary>
    public static async Task<string> AssignNote(int calendarId, DateTime date, int replacementId, string note, int requestorId)
    {
        await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(new[] { replacementId }, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
            var rep = await db.DO_TeacherReplacements.Where(a => a.Id == replacementId).FirstOrDefaultAsync();

            if (rep == null || rep.Obsolete)
                return string.Empty;

            // The old notes are copied before the overwrite so the log has a before value.
            DO_TeacherReplacement oldData = new DO_TeacherReplacement()
            {
                Notes = rep.Notes
            };

            rep.Notes = note;

            rep.EditedBy = requestorId;
            rep.EditedOn = DatesAndTimes.Now;

            var calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId);

            TypedLogChangeSetCollection<DO_TeacherReplacement> logs = new TypedLogChangeSetCollection<DO_TeacherReplacement>();

            TypedLogChangeSet<DO_TeacherReplacement> changeSet = new TypedLogChangeSet<DO_TeacherReplacement>(rep.Id,
                null, null,
                rep, FileType.DOF, calendar?.DOFID, calendar?.SchoolID);

            logs.Add(changeSet);

            changeSet.LoggedChange(oldData, rep, nameof(rep.Notes), nameof(rep.Notes));

            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, FileType.DOF, calendar?.DOFID, logs, requestorId, db);

            await db.SaveChangesAsync();
            return rep.Notes;
        }
    }

    /// <summary>
    /// Sets the code on replacements for one timeframe on the date, in this calendar and its
    /// partner for the same DOF; when there are no absences there and this is the original
    /// calendar, the timeframe number is passed to the split calendars. Changes are not saved here.
    /// </summary>
    public static async Task UpdateReplacementCode(int calendarId, DateTime date, int timeframeOrderNo, string replacementCode, int requestorId, TDSContext? db)
    {
        // this is because to split a yard duty, we get the calendar to create one new calendar with a modified settings
        // then a second calendar exactly the same as the original but without the timeframe, so this assignment needs to work on both of them.
        var calendar2 = await db.DO_Calendars.Where(a => a.Id == calendarId)
            .FirstOrDefaultAsync();

        var related = await db.DO_Calendars.Where(a => a.DOFID == calendar2.DOFID && a.Id != calendarId && a.Date == date)
            .FirstOrDefaultAsync();

        // The same order number can map to different absolute indexes on the two calendars, so
        // both are matched.
        var tfi = TimeframeUtility.ToTimeframeIndexAbsolute(calendar2, timeframeOrderNo);
        var tfii = TimeframeUtility.ToTimeframeIndexAbsolute(related, timeframeOrderNo);

        // The query uses related.Id, so there must be a related calendar for the date.
        var teacherAbsenceQry = db.DO_TeacherAbsences.Where(a => a.Date == date &&
                                                                 (a.Calendar.Id == calendarId ||
                                                                  a.Calendar.Id == related.Id)
                                                                 && (a.TimeframeIndexes == tfi || a.TimeframeIndexes == tfii));

        if (teacherAbsenceQry.Any())
        {
            
            var teacherReplacementQry = db.DO_TeacherReplacements.Where(a =>
                teacherAbsenceQry.Any(t => t.Id == a.TeacherAbsenceID) &&
                (a.TimeframeIndexes == tfi || a.TimeframeIndexes == tfii));

            var teacherReplacements = await teacherReplacementQry.ToArrayAsync();

            foreach (var replacement in teacherReplacements)
            {
                if (replacement != null)
                {
                    replacement.ReplacementTeacherCode = replacementCode;
                    replacement.DateAssigned = DatesAndTimes.Now;
                }
            }

            

            return;
        }
        else if (calendar2.IsOriginal)
        {

            var others = await db.DO_Calendars
                .Where(a => a.DOFID == calendar2.DOFID && a.Date == date && a.Id != calendar2.Id).ToArrayAsync();

            // The order number is walked through the other calendars, subtracting each one's
            // timeframe count; e.g. order 5 with counts 3 and 4 becomes 2 on the second calendar.
            // The first match recurses and stops.
            foreach (var other in others)
            {
                if (timeframeOrderNo <= other.TimeframesCount)
                {
                    await UpdateReplacementCode(other.Id, date, timeframeOrderNo, replacementCode, requestorId, db);
                    return;
                }
                else
                {
                    timeframeOrderNo -= other.TimeframesCount;
                }
            }

            return;
        }

        // Fallback for a calendar that is not original: match only this calendar and its own
        // index.
        teacherAbsenceQry = db.DO_TeacherAbsences.Where(a => a.Date == date && (a.Calendar.Id == calendarId));
        if (teacherAbsenceQry.Any())
        {
            var teacherReplacementQry = db.DO_TeacherReplacements.Where(a =>
                teacherAbsenceQry.Any(t => t.Id == a.TeacherAbsenceID) &&
                (a.TimeframeIndexes == tfi));

            var teacherReplacements = await teacherReplacementQry.ToArrayAsync();

            foreach (var replacement in teacherReplacements)
            {
                if (replacement != null)
                {
                    replacement.ReplacementTeacherCode = replacementCode;
                    replacement.DateAssigned = DatesAndTimes.Now;
                }
            }
        }

        return;
    }

    /// <summary>
    /// Clearing a teacher is an assignment with a null code, so the same duplicate handling
    /// applies.
    /// </summary>
    public static async Task DeleteReplacementTeacher(int calendarId, DateTime date, int repId, bool allInComp, int requestorId)
    {
        await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(repId, requestorId);

        await AssignReplacementTeacher( calendarId, date,new ReplacementTeacherAssignment()
        {
            ReplacementID = repId,
            AllInComposite = allInComp,
            TeacherCode = null
        }, requestorId);
    }


    /// <summary>
    /// Recomputes the cover figures for the date on the in-memory TeacherDetail list, doing the
    /// full work only for the teacherCode given; nothing runs when teacherCode is null or empty.
    /// Changes go into db but are not saved here, so the caller must save.
    /// </summary>
    public static async Task SetReplacementCounts(int calendarId, DateTime date, string? teacherCode, TDSContext db)
    {
        var calendar = await db.DO_Calendars.Include(a => a.School).FirstOrDefaultAsync(a => a.Id == calendarId);
        var cycleInfo = CalendarData.GetCycleInfo(calendar, date, calendar.School);

        if (teacherCode?.Length > 0)
        {
            var teachers = (await GetTeacherDetails(calendarId, date)).ToList();
            // A teacher with nothing assigned on the date is added with all figures at zero so the
            // later steps still produce a row for them.
            if (teachers.FirstOrDefault(a => a.Code == teacherCode) == null)
            {
                // the teacher on this date does not have anything assigned, but needs to remain on the list

                teachers.Add(new Model.Daily.TeacherDetail()
                {
                    Code = teacherCode,
                    Absent = 0,
                    Alternative_Count = 0,
                    AM_Alternative_Count = 0,
                    AM_Alternative_Load = 0,
                    AM_Flexible_Count = 0,
                    AM_Flexible_Load = 0,
                    AM_Replacement_Count = 0,
                    AM_Replacement_Load = 0,
                    AM_Scheduled_Count = 0,
                    AM_Scheduled_Load = 0,
                    AM_Teacher_Count = 0,
                    AM_Teacher_Load = 0,
                    AM_Timetabled_Count = 0,
                    AM_Timetabled_Load = 0,
                    AM_Untimetabled_Count = 0,
                    AM_Untimetabled_Load = 0,
                    Code_Letters2 = 0,
                    MR_Absent_Count = 0,
                    MR_Alternative_Count = 0,
                    MR_Flexible_Count = 0,
                    MR_ReplaceBy_Count = 0,
                    MR_ReplaceBy_CountNotRequired = 0,
                    MR_Scheduled_Count = 0,
                    MR_Timetabled_Count = 0,
                    MR_Untimetabled_Count = 0,
                    Non_Timetabled = 0,
                    PM_Alternative_Count = 0,
                    PM_Alternative_Load = 0,
                    PM_Flexible_Count = 0,
                    PM_Flexible_Load = 0,
                    PM_Replacement_Count = 0,
                    PM_Replacement_Load = 0,
                    PM_Scheduled_Count = 0,
                    PM_Scheduled_Load = 0,
                    PM_Teacher_Count = 0,
                    PM_Teacher_Load = 0,
                    PM_Timetabled_Count = 0,
                    PM_Timetabled_Load = 0,
                    PM_Untimetabled_Count = 0,
                    PM_Untimetabled_Load = 0,
                    Replacement_Count = 0,
                    Scheduled = 0,
                    Spare = 0,
                    Untimetabled = 0,
                    Total = 0,
                    Timetabled = 0,
                    Uncounted = 0,
                    YD_AM_Count = 0,
                    YD_MR_Count = 0,
                    YD_PM_Count = 0,
                    YD_Total = 0

                });
            }

            var uncounts = await db.DO_TeacherUncounteds.Where(a => a.Calendar_TeacherID == teacherCode && a.Uncounted > 0.00M)
                .ToArrayAsync();

            var calendars = await db.DO_Calendars.Where(c => c.Date == date)
                .ToArrayAsync();

            int[] calendarIds = calendars.Select(a => a.Id).ToArray();

            var absences = await db.DO_TeacherAbsences.Where(t => t.Date == date && !t.MasterTeacher.AbsenceTeacher && calendarIds.Contains(t.Calendar.Id))
                .ToArrayAsync();

            // Replacements by this teacher on the date that are counted and still assigned:
            // non-duplicates, duplicates on this date's calendars under another DOF, and any row
            // whose calendar uses the All or All2FirstContacts strategy.
            var replaceBys = await db.DO_TeacherReplacements.Where(t =>
                    t.TeacherAbsence.Calendar.Date == date && t.ReplacementTeacherCode == teacherCode && t.Count != -1 &&
                    (
                    (t.DuplicateTeacherReplacementID == null
                     ||
                     (
                        calendarIds.Contains(t.TeacherAbsence.CalendarID)
                        &&
                        t.TeacherAbsence.Calendar.DOFID != calendar.DOFID
                        )
                     )
                        ||
                    (
                        t.TeacherAbsence.Calendar.TeacherAssignmentsStrategy == Model.Interface.TeacherAssignmentsStrategy.All 
                        ||
                        t.TeacherAbsence.Calendar.TeacherAssignmentsStrategy == Model.Interface.TeacherAssignmentsStrategy.All2FirstContacts
                        )
                     )    
                    
                    && t.UnassignedOn == null)
                .ToArrayAsync();


            // Only the named teacher's load and teacher count are rebuilt here; additional classes
            // on any calendar of the date add to the AM or PM teacher count.
            foreach (var teacher in teachers)
            {
                if (teacher.Code == teacherCode)
                {

                    var calAdd = await db.DO_CalendarAdditionalClasses
                        .Where(p => calendarIds.Contains(p.CalendarID) && p.TeacherCode == teacher.Code)
                        .ToArrayAsync();

                    var detail = await db.DO_GetTeacherDetails(calendarId, date, false);
                    SelteRia.DBData.Primary.SPModels.DO_GetTeacherDetailResult detail2 = null;
                    if(detail != null)
                        detail2 = detail.Where(a => a.Code == teacherCode).FirstOrDefault();
                    
                    if (detail2 != null)
                    {
                        // A negative Total1 is floored at zero so the clamps below never get a
                        // negative upper bound.
                        var loading = Math.Max(detail2.Total1.Value, 0);
                        teacher.AM_Teacher_Load = teacher.PM_Teacher_Load = loading;

                         // Replacement load is half the teacher load in each session; e.g. a
                         // Total1 of 3 gives a teacher load of 3 for AM and PM and a replacement
                         // load of 1.5 for each.
                         teacher.AM_Replacement_Load = decimal.Divide(loading,2);
                        teacher.PM_Replacement_Load = teacher.AM_Replacement_Load;


                    }

                    // The replacement and alternative counts are zeroed so they are rebuilt from
                    // replaceBys below and not added to stale values.
                    teacher.AM_Replacement_Count = 0;
                    teacher.PM_Replacement_Count = 0;

                    teacher.AM_Alternative_Count = 0;
                    teacher.PM_Alternative_Count = 0;

                    foreach (var c in calAdd)
                    {
                        if (c.AM)
                        {
                            teacher.AM_Teacher_Count += c.Count;
                        }
                        else
                        {
                            teacher.PM_Teacher_Count += c.Count;
                        }
                    }

                }
            }

            var dofYds = (await GetCalendarYardDutyGroupsForDisplay(calendarId, date)).ToArray();
            var dofUses = (await GetCalendarUsageGroupsForDisplay(calendarId, date)).ToArray();

            foreach (var teacher in teachers)
            {

                var useYds = dofYds.Where(a => a.TeacherCode == teacher.Code).ToArray();
                var useUses = dofUses.Where(a => a.TeacherCode == teacher.Code).ToArray();

                if (teacher.Code == teacherCode)
                {

                    // Absences sharing a GroupAssigned on the same date are skipped after the
                    // first; lastChecked is keyed by date so the groups of one date do not affect
                    // another.
                    Dictionary<DateTime, List<string?>> lastChecked = new Dictionary<DateTime, List<string?>>();
                    foreach (var item in absences)
                    {
                        if (!lastChecked.ContainsKey(item.Date))
                            lastChecked.Add(item.Date, new List<string?>());


                        if (item.GroupAssigned?.Length > 0 && lastChecked[item.Date].Any(a => a == item.GroupAssigned))
                            continue;

                        var import = await db.DO_TeacherReplacements
                            .Where(a => a.TeacherAbsenceID == item.Id && a.UnassignedOn == null)
                            .ToArrayAsync();

                        foreach (var code in import)
                        {
                            if (code.ReplacementTeacherCode?.Length > 0)
                            {
                                // Only assigned rows have InitialLoad reset from their timeframe
                                // flags; unassigned rows keep whatever value they had.
                                code.InitialLoad = TimeframeIndexesNum.FromTFIFlag(code.TimeframeIndexes);
                            }
                        }


                        var itemsONAM = item.TimeframeIndexesNum.Any(a => (Timeframe.TF1_INDEX_ABSOLUTE | Timeframe.TF2_INDEX_ABSOLUTE) == 0);
                        var itemsReplacements =
                            import.Where(a => a.TimeframeIndexesNum.Any(b => (Timeframe.TF1_INDEX_ABSOLUTE | Timeframe.TF2_INDEX_ABSOLUTE) == 0) != itemsONAM);

                        // With AllInComposite the slots run from TF1 to TF4; otherwise from the
                        // absence's lowest slot to a top that depends on AM coverage and on
                        // existing replacements, where TF0 is used when replacements already
                        // exist.
                        var scheduledMin = item.AllInComposite ? Timeframe.TF1_INDEX_ABSOLUTE : item.TimeframeIndexesNum.Min();
                        var scheduledMax = item.AllInComposite ? Timeframe.TF4_INDEX_ABSOLUTE : itemsONAM ? (itemsReplacements.Any() ? Timeframe.TF0_INDEX_ABSOLUTE : item.TimeframeIndexesNum.Max()) : Timeframe.TF4_INDEX_ABSOLUTE;

                        var isFrequent = (Timeframe.TF1_INDEX_ABSOLUTE | Timeframe.TF2_INDEX_ABSOLUTE | Timeframe.TF3_INDEX_ABSOLUTE | Timeframe.TF4_INDEX_ABSOLUTE) == itemsReplacements.Select(a => a.TimeframeIndexes).Aggregate(0L, (a, b) => a | b);

                        // curSplit holds the top slot of each existing replacement that stays
                        // split; with no replacements it holds only scheduledMax, so that slot is
                        // not added again below.
                        var curSplit = itemsReplacements.Any() ? itemsReplacements.Where(t=>UsingNonCombinedTimeframesOnly(calendar, t) || (calendar.IsRDOF) || ((isFrequent && calendar.IsOriginal) && t.TimeframeIndexesNum.Max() == Timeframe.TF4_INDEX_ABSOLUTE))
                            .Select(t => t.TimeframeIndexesNum.Max()).ToArray() : new[] { scheduledMax };

                        // The start drops to TF1 when the lowest split is TF2 and the range is
                        // wider than one slot; the extra TF1 row is then added separately below.
                        int scheduledMin1 = itemsReplacements.Any() ? (curSplit.Min() == Timeframe.TF2_INDEX_ABSOLUTE && scheduledMax > scheduledMin ? Timeframe.TF1_INDEX_ABSOLUTE : scheduledMin) : scheduledMin;
                        int max = curSplit.Any() ? Math.Max(curSplit.Max(), scheduledMin) : scheduledMax;

                        // With all four slots already covered on an original calendar, curSplit is
                        // cleared so every slot from the start to max is added again.
                        if ((!curSplit.Any() || curSplit.First() == Timeframe.TF4_INDEX_ABSOLUTE) && isFrequent && calendar.IsOriginal)
                        {
                            curSplit = Array.Empty<int>();
                        }

                        if (scheduledMin != scheduledMin1)
                        {
                            if (!curSplit.Contains(Timeframe.TF2_INDEX_ABSOLUTE))
                            { 
                                item.TeacherReplacements.Add(new DO_TeacherReplacement()
                                {
                                    Count = itemsONAM ? 1 : 0.50M,
                                    EditedOn = DatesAndTimes.Now,
                                    Editted = false,
                                    Id = 0,
                                    ReplacementTeacherCode = null,
                                    TimeframeIndexes = item.AllInComposite ? TimeframeIndexesNum.FromSingle(Timeframe.TF1_INDEX_ABSOLUTE, Timeframe.TF2_INDEX_ABSOLUTE) : Timeframe.TF1_INDEX_ABSOLUTE.ToTFIArrayAbsolute(),
                                    NotRequired = false,
                                    UnassignedOn = null,
                                    UnassignedBy = null
                                });
                            }
                        }

                        // One unassigned replacement row is added for each slot from the start to
                        // max that curSplit does not hold; Count is 1 when itemsONAM holds and
                        // 0.50 otherwise.
                        while (scheduledMin1 <= max)
                        {

                            
                            if (!curSplit.Contains(scheduledMin1))
                            {
                                item.TeacherReplacements.Add(new DO_TeacherReplacement()
                                {
                                    Count = itemsONAM ? 1 : 0.50M,
                                    EditedOn = DatesAndTimes.Now,
                                    Editted = false,
                                    Id = 0,
                                    ReplacementTeacherCode = null,
                                    TimeframeIndexes = scheduledMin1.ToTFIArrayAbsolute(),
                                    NotRequired = false,
                                    UnassignedOn = null,
                                    UnassignedBy = null
                                });
                            }

                            scheduledMin1++;
                        }
                        }

                    List<DO_TeacherReplacement> reps = new List<DO_TeacherReplacement>();
                    foreach (DO_TeacherReplacement rep in replaceBys.Where(a => a.ReplacementTeacherCode == teacher.Code))
                    {
                        var tfis = PresenterTimeframeIndexes.OnAbsolutes(rep.TimeframeIndexes);
                        // A replacement covering only TF3 adds its whole Count to AM and one
                        // covering only TF4 adds it to PM; a mix adds 0.50 per TF3 or TF4 slot,
                        // e.g. TF3 with TF4 adds 0.50 to each.
                        if (tfis.Length == 1 && tfis[0] == Timeframe.TF3_INDEX_ABSOLUTE)
                        {
                            teacher.AM_Replacement_Count += rep.Count;
                            reps.Add(rep);
                        }
                        else if (tfis.Length == 1 && tfis[0] == Timeframe.TF4_INDEX_ABSOLUTE)
                        {
                            reps.Add(rep);
                            teacher.PM_Replacement_Count += rep.Count;
                        }
                        else if (tfis.Length > 0)
                        {

                            short match = 0;
                            short others = 0;

                            foreach (short tfiAbsolute in tfis)
                            {

                                if (tfiAbsolute == Timeframe.TF3_INDEX_ABSOLUTE)
                                {
                                    teacher.AM_Replacement_Count += 0.50M;
                                    match++;
                                }
                                else if (tfiAbsolute == Timeframe.TF4_INDEX_ABSOLUTE)
                                {
                                    teacher.PM_Replacement_Count += 0.50M;
                                    match++;
                                }
                                else
                                {
                                    others++;
                                }
                            }

                            // A mixed replacement is kept in reps only when every slot is TF3 or
                            // TF4; one with any other slot still adds its halves to the counts but
                            // is not used when yard duties are checked.
                            if (match > 0 && others == 0)
                            {
                                reps.Add(rep);
                            }
                        }
                    }

                    // The counts are clamped to the session replacement load before yard duties
                    // are read, so a teacher's replacements never count above half the loading;
                    // they are clamped again below for every teacher.
                    teacher.AM_Replacement_Count = teacher.AM_Replacement_Count.Clamp(0, teacher.AM_Replacement_Load);
                    teacher.PM_Replacement_Count = teacher.PM_Replacement_Count.Clamp(0, teacher.PM_Replacement_Load);

                    foreach (CalendarYardDutyGroup yds in useYds)
                    {
                            if (TimeframeIndexesNum.Any(yds.TimeframeIndexesNum, Timeframe.TF3_INDEX_ABSOLUTE) && TimeframeIndexesNum.Any(yds.TimeframeIndexesNum, Timeframe.TF4_INDEX_ABSOLUTE) == false)
                            {
                                // An AM-only yard duty is counted only if no kept replacement has
                                // Count 0.5 and touches TF4.
                                if (reps.Any(rep => rep.Count == 0.5M && TimeframeIndexesNum.Any(rep.TimeframeIndexes, Timeframe.TF4_INDEX_ABSOLUTE))
                                == false)
                                {
                                    // Scheduled duties add to the flexible count and load, while
                                    // unscheduled ones add to the scheduled count; YD_AM_Count
                                    // gets the duty count either way.
                                    teacher.AM_Flexible_Count += yds.IsScheduled ? yds.Count : 0;
                                    teacher.AM_Scheduled_Count += yds.IsScheduled ? 0 : yds.Count;
                                    teacher.YD_AM_Count += yds.Count;

                                    teacher.AM_Flexible_Load += yds.IsScheduled ? yds.Count : 0;
                                }

                            
                        }
                            else if(yds.TimeframeIndexesNum.Any(a=> a == Timeframe.TF3_INDEX_ABSOLUTE) == false)
                        {
                            teacher.PM_Flexible_Count += yds.IsScheduled ? yds.Count : 0;
                            teacher.PM_Scheduled_Count += yds.IsScheduled ? 0 : yds.Count;
                            teacher.YD_PM_Count += yds.Count;

                            teacher.PM_Flexible_Load += yds.IsScheduled ? yds.Count : 0;
                        }
                        

                    }

                    foreach (CalendarUsageGroup uses in useUses)
                    {
                        teacher.YD_MR_Count += uses.Count;
                    }
                }



                // These clamps run for every teacher in the list, not only the named one.
                teacher.AM_Teacher_Count = teacher.AM_Teacher_Count.Clamp(0, teacher.AM_Teacher_Load);
                teacher.PM_Teacher_Count = teacher.PM_Teacher_Count.Clamp(0, teacher.PM_Teacher_Load);

                teacher.AM_Replacement_Count = teacher.AM_Replacement_Count.Clamp(0, teacher.AM_Replacement_Load);
                teacher.PM_Replacement_Count = teacher.PM_Replacement_Count.Clamp(0, teacher.PM_Replacement_Load);

                teacher.AM_Alternative_Count = teacher.AM_Alternative_Count.Clamp(0, teacher.AM_Teacher_Load);
                teacher.PM_Alternative_Count = teacher.PM_Alternative_Count.Clamp(0, teacher.PM_Teacher_Load);

                teacher.AM_Flexible_Count = teacher.AM_Flexible_Count.Clamp(0, teacher.AM_Flexible_Load);
                teacher.PM_Flexible_Count = teacher.PM_Flexible_Count.Clamp(0, teacher.PM_Flexible_Load);

                teacher.Replacement_Count = teacher.AM_Replacement_Count + teacher.PM_Replacement_Count;

                teacher.AM_Timetabled_Count = teacher.AM_Timetabled_Count.Clamp(0, teacher.AM_Teacher_Load);
                teacher.PM_Timetabled_Count = teacher.PM_Timetabled_Count.Clamp(0, teacher.PM_Teacher_Load);

                // Untimetabled is what remains of the load after the larger of (teacher count plus
                // absent minus replacement) and the timetabled count, less scheduled and flexible;
                // e.g. load 4, teacher 1, absent 1, replacement 0.5, timetabled 2, scheduled 0.5,
                // flexible 0 gives 4 - max(1.5, 2) - 0.5 = 1.5.
                teacher.AM_Untimetabled_Count = teacher.AM_Teacher_Load - Math.Max(teacher.AM_Teacher_Count + (teacher.AM_Absent_Count - teacher.AM_Replacement_Count), teacher.AM_Timetabled_Count)
                    - teacher.AM_Scheduled_Count - teacher.AM_Flexible_Count;
                teacher.PM_Untimetabled_Count = teacher.PM_Teacher_Load - Math.Max(teacher.PM_Teacher_Count + (teacher.PM_Absent_Count - teacher.PM_Replacement_Count), teacher.PM_Timetabled_Count)
                        - teacher.PM_Scheduled_Count - teacher.PM_Flexible_Count;

                // Timetabled is recomputed from the untimetabled figure just derived, so the four
                // AM parts always add back up to AM_Teacher_Load; this must run after the
                // untimetabled step.
                teacher.AM_Timetabled_Count = teacher.AM_Teacher_Load - teacher.AM_Untimetabled_Count - teacher.AM_Scheduled_Count - teacher.AM_Flexible_Count;
                teacher.PM_Timetabled_Count = teacher.PM_Teacher_Load - teacher.PM_Untimetabled_Count - teacher.PM_Scheduled_Count - teacher.PM_Flexible_Count;

                teacher.Untimetabled = teacher.AM_Untimetabled_Count + teacher.PM_Untimetabled_Count;
                // Total is two per cycle day, e.g. a 10-day cycle gives 20.
                teacher.Total = 2 * cycleInfo.LengthDays;



                teacher.Absent = teacher.AM_Absent_Count + teacher.PM_Absent_Count;

                if (teacher.Code == teacherCode)
                {
                    teacher.AM_Scheduled_Load = cycleInfo.AMScheduledLoad;
                    teacher.PM_Scheduled_Load = cycleInfo.PMScheduledLoad;
                    teacher.Scheduled = teacher.AM_Scheduled_Count + teacher.PM_Scheduled_Count;

                    // Flexible time is the school's flexible end minus the type-4 arrive end,
                    // floored at zero; e.g. end 15.50 and arrive end 15.00 give 0.50, while 14.75
                    // against 15.00 gives 0.00 rather than a negative count.
                    decimal flex = Math.Max(DecimalHours.Parse(calendar.School.FlexibleEnd)  - DecimalHours.Parse(cycleInfo.PortionPeriodTimeEndArriveType4), 0.00M);

                    teacher.AMU_Count = 0;
                    teacher.PMU_Count = 0;
                    teacher.FlexCount = flex;
                    
                    teacher.AMU_Before = DecimalHours.Parse(calendar.School.CheckinEnd);
                    teacher.PMUAfter = DecimalHours.Parse(calendar.School.AfternoonStart);
                    teacher.FlexBefore = DecimalHours.Parse(calendar.School.FlexibleEnd);





                    // un-counts
                    foreach (var uncount in uncounts.Where(a => a.Calendar_TeacherID == teacherCode && a.Date == date))
                    {
                        

                        var tfis = PresenterTimeframeIndexes.OnAbsolutes(uncount.TimeframeIndexes);
                        // An uncount over TF1 or TF2 adds to the PM untimetabled and absent
                        // counts, each capped at the PM teacher load; e.g. load 2, current 1.5,
                        // uncounted 1 gives 2.
                        if (tfis.Count(a => a >= Timeframe.TF1_INDEX_ABSOLUTE && a <= Timeframe.TF2_INDEX_ABSOLUTE) > 0)
                        {
                            teacher.PM_Untimetabled_Count = Math.Min(teacher.PM_Untimetabled_Count + uncount.Uncounted, teacher.PM_Teacher_Load);
                            teacher.PM_Absent_Count = Math.Min(teacher.PM_Absent_Count + uncount.Uncounted, teacher.PM_Teacher_Load);
                        }
                        if (tfis.Count(a => a == Timeframe.TF3_INDEX_ABSOLUTE) > 0)
                        {
                            // The AM uncount loading comes from the day pattern's end time, type 4
                            // when WasCollege holds for the timetable date and type 1 otherwise;
                            // AMU_Before keeps the later of the school check-in end and this
                            // value.
                            var loading = teacher.WasCollege( uncount.TimetableDate) ? DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeEndArriveType4)
                                    : DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeEndArriveType1);
                            teacher.AMU_Count += loading;
                            teacher.AMU_Before = Math.Max(teacher.AMU_Before.Value, loading);
                        }

                        if (tfis.Count(a => a == Timeframe.TF4_INDEX_ABSOLUTE) > 0)
                        {
                            // The PM uncount loading comes from the start time, type 4 or type 2
                            // the same way; PMUAfter keeps the earlier of the afternoon start and
                            // this value.
                            var loading = teacher.WasCollege(uncount.TimetableDate) ? DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeStartArriveType4)
                                    : DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeStartArriveType2);

                            teacher.PMU_Count += loading;
                            teacher.PMUAfter = Math.Min(teacher.PMUAfter.Value, loading);
                        }
                    }
                }
            }
        }
    }
    #endregion
}
