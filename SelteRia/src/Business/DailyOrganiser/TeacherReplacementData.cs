/*
 * Reads and changes teacher replacement rows, the cover entries held against teacher absences,
 * through short-lived TDSContext instances, and wraps each entity in a TeacherReplacement object
 * for callers. Most public methods run a DataAccessSecurity check by school, calendar or
 * replacement id, and filter rows through the replacement's absence and that absence's calendar.
 * Writes stamp EditedOn and EditedBy, collect field changes in typed change sets and hand them to
 * Log on the same context before SaveChangesAsync. Assigning a teacher also handles duplicate rows
 * chained by DuplicateTeacherReplacementID and may add an emergency teacher availability row for
 * the absence's date.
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

public partial class TeacherReplacementData
{
    #region public methods
    /// <summary>
    /// Counts every replacement in the school, recycled ones included.
    /// </summary>
    public static async Task<int> GetTeacherReplacementCount(int schoolId, int requestorId)
    {
        // The count is taken in the database by CountAsync, so no rows are loaded, and a school
        // with no replacements gives 0.
        int returnCount = 0;

        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // A replacement is counted for a school through its absence's calendar, so the school
            // is the one of the calendar the absence sits on, not anything stored on the
            // replacement row itself.
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence).ThenInclude(a => a.Calendar)
                .Where(a => a.TeacherAbsence.Calendar.SchoolID == schoolId)
                .CountAsync();

            returnCount = items;
        }

        return returnCount;

    }


    /// <summary>
    /// Uses the same school filter as the count, with recycled rows kept; each row is projected
    /// into a TeacherReplacement inside the query, and a school with no rows gives an empty list
    /// rather than null.
    /// </summary>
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
            // Worked case: with notRecycled true, a row whose RecycledOn is set is dropped and a
            // row with RecycledOn null is kept; with notRecycled false the bracket is true for
            // every row, so only the school filter applies.
            var items = await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence).ThenInclude(a => a.Calendar)
                .Where(a => a.TeacherAbsence.Calendar.SchoolID == schoolId && (!notRecycled || a.RecycledOn == null))
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();

            returnData.AddRange(items);
        }

        return returnData;
    }

    /// <summary>
    /// Wraps the id in a one-element array so the calendar-array overload does both the access
    /// check and the query.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendar(int calendarId, int requestorId)
    {
        return await GetTeacherReplacement_ListForCalendars(new[] { calendarId }, requestorId);
    }

    /// <summary>
    /// Returns replacements of absences on any of the given calendars, recycled ones included; the
    /// access check covers every calendar passed, and an empty array matches no row.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int[] calendarIds, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
            // The query is awaited inside the using block, so the rows are read while the context
            // is still open; returning the task without awaiting it here would let the context be
            // disposed first.
            return await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence)
                .Where(a => calendarIds.Contains(a.TeacherAbsence.CalendarID))
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();
        }
    }


    /// <summary>
    /// Wraps one teacher id in an array and uses the list overload, so the access check is done
    /// there on the calendars of the rows found.
    /// </summary>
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
            // A replacement matches when some teacher detail row on the same calendar as its
            // absence has a teacher whose code equals the absence's TeacherCode and whose
            // TeacherID is in the list. Example: teacherIds [7], with teacher 7 holding code "AB"
            // on calendar 3, matches replacements of the "AB" absences on calendar 3.
            DO_TeacherReplacement[] items = await db.DO_TeacherReplacements.Where(a=> db.DO_TeacherDetails.Any(t => t.CalendarID == a.TeacherAbsence.CalendarID && t.Teacher.Code == a.TeacherAbsence.TeacherCode && teacherIds.Contains(t.TeacherID)))
                .ToArrayAsync();
            // Distinct keeps each calendar once in the access check, however many of the teacher's
            // replacements sit on it.
            int[] calendarIds = items.Select(a => a.TeacherAbsence.CalendarID).Distinct().ToArray();

            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            
                // The rows are wrapped only after the access check has been awaited, so the result
                // is built from rows whose calendars were checked.
                foreach(var item in items)
                {
                    returnData.Add(new TeacherReplacement(item));
                }
            
        }

        return returnData;
    }

    /// <summary>
    /// Wraps one teacher id in an array and uses the list overload for the query and the access
    /// check.
    /// </summary>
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
                // Unlike the absence-side lookup, this matches ReplacementTeacherCode, so it finds
                // rows where these teachers cover someone else. Example: teacher 7 with code "AB"
                // on calendar 3 matches replacements of calendar 3 absences whose
                // ReplacementTeacherCode is "AB".
                DO_TeacherReplacement[] items = await db.DO_TeacherReplacements.Where(a => db.DO_TeacherDetails.Any(t => t.CalendarID == a.TeacherAbsence.CalendarID && t.Teacher.Code == a.ReplacementTeacherCode && teacherIds.Contains(t.TeacherID)))
                .ToArrayAsync();

                int[] calendarIds = items.Select(a => a.TeacherAbsence.Calendar.Id).Distinct().ToArray();
                // As in the absence-side lookup, rows are read first and the check runs on the
                // calendars they belong to, so an empty result checks an empty set.
                await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

                foreach (var item in items)
                {
                    returnData.Add(new TeacherReplacement(item));
                }
            
        }

        return returnData;
    }

    /// <summary>
    /// Wraps the calendar id in an array so the single-date array overload does the check and the
    /// query.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendar(int calendarId, 
        DateTime date, int requestorId)
    {
        return await GetTeacherReplacement_ListForCalendars(new[] { calendarId }, date, requestorId);
    }

    /// <summary>
    /// The absence Date is compared with ==, so a date value that carries a time of day only
    /// matches absences stored with that same time.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int[] calendarIds,
        DateTime date, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            return await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence)
                .Where(a => calendarIds.Contains(a.TeacherAbsence.CalendarID) && a.TeacherAbsence.Date == date)
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();
        }
    }


    /// <summary>
    /// Wraps calendarId in an array and uses the date-range overload below.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int calendarId, DateTime startDate, DateTime endDate, 
        int requestorId)
    {
        return await GetTeacherReplacement_ListForCalendars(new[] { calendarId }, startDate, endDate, requestorId);
    }

    /// <summary>
    /// Both ends of the range are inclusive: a start and end with the same value return that day's
    /// absences, as the single-date overload does.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> GetTeacherReplacement_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, 
        int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            return await db.DO_TeacherReplacements.Include(a => a.TeacherAbsence)
                .Where(a => calendarIds.Contains(a.TeacherAbsence.CalendarID) && a.TeacherAbsence.Date >= startDate && a.TeacherAbsence.Date <= endDate)
                .Select(a => new TeacherReplacement(a)).ToArrayAsync();
        }
    }

    /// <summary>
    /// Access is checked on the replacement id itself before loading; when no row has that id,
    /// FirstOrDefaultAsync gives null.
    /// </summary>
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
        // Id 0 marks the row as not yet stored: the update methods throw on such an item, and the
        // add methods insert it. CreatedOn and EditedOn each read DatesAndTimes.Now separately, so
        // the two stamps can differ slightly.
        return new TeacherReplacement(new DO_TeacherReplacement()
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
    }

    /// <summary>
    /// Adds one item through the list method, which checks school access, and returns the wrapper
    /// for that item.
    /// </summary>
    public static async Task<TeacherReplacement> AddTeacherReplacement( TeacherReplacement item, int schoolId, int requestorId)
    {
        var returnItems = await AddTeacherReplacements(new [] { item}, schoolId, requestorId);
        return returnItems.FirstOrDefault();
    }

    /// <summary>
    /// Adds each item and links its duplicates; returns the added replacements with their new ids.
    /// </summary>
    public static async Task<IEnumerable<TeacherReplacement>> AddTeacherReplacements(IEnumerable<TeacherReplacement> items, int schoolId, int requestorId)
    {
        // Access is checked against the schoolId argument; the calendars of the items' absences
        // are not compared with it here.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        List<TeacherReplacement> result = new List<TeacherReplacement>();

        // An empty input opens no context and returns an empty list.
        if (items.Any())
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {

                foreach (TeacherReplacement item in items)
                {
                    // TeacherReplacementData gives the entity that is handed to the context for
                    // insert.
                    DO_TeacherReplacement temp = item.TeacherReplacementData;
                    db.DO_TeacherReplacements.Add(temp);
                    result.Add(new TeacherReplacement(temp));

                    // No save happens per item; all added rows and their duplicate links go to the
                    // database in the single SaveChangesAsync below.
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

                // RefreshIDs is called after the save, once the database has assigned keys to the
                // added rows.
                foreach (TeacherReplacement item in result)
                    item.RefreshIDs();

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

                // Each item costs two queries, its calendar and any existing row with its ID,
                // before anything is saved; the calendar supplies the DOF id for the change set
                // and may be null.
                foreach (TeacherReplacement item in items)
                {
                    var calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == item.CalendarID);

                    // An item whose ID finds a stored row takes the edit branch; an item whose ID
                    // finds none goes to the insert branch.
                    var dItem = await db.DO_TeacherReplacements.FirstOrDefaultAsync(a => a.Id == item.ID);

                    DO_TeacherReplacement temp = item.TeacherReplacementData;

                    if (dItem != null)
                    {
                        // The change set is keyed by the item ID and uses the TimeframeOrderNo
                        // text for both labels; when no calendar matched, its DOF id is null.
                        TypedLogChangeSet<TeacherReplacement> changeSet = new TypedLogChangeSet<TeacherReplacement>(item.ID,
                            item.TimeframeOrderNo.ToString(), item.TimeframeOrderNo.ToString(),
                            item, FileType.DOF, calendar?.DOFID, schoolId);

                        // Each LoggedChange names one property compared between the stored row and
                        // the incoming item.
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

                        // In the edit branch the result wraps the stored entity dItem, not the
                        // incoming item.
                        result.Add(new TeacherReplacement(dItem));
                    }
                    else
                    {
                        // These stamps overwrite whatever create and edit values the item arrived
                        // with.
                        temp.CreatedBy = requestorId;
                        temp.CreatedOn = DatesAndTimes.Now;
                        temp.EditedBy = requestorId;
                        temp.EditedOn = DatesAndTimes.Now;

                        db.DO_TeacherReplacements.Add(temp);
                        result.Add(new TeacherReplacement(temp));
                    }



                    // Duplicates are linked to temp, the item's own entity, in both the edit and
                    // the insert branch.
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

    /// <summary>
    /// Updates one item through the list method, passing no file type or file id for the log.
    /// </summary>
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
            // Every ID, including any 0, is checked in one call before the context is opened.
            await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(items.Select(p => p.ID).ToArray(), requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {

                TypedLogChangeSetCollection<TeacherReplacement> logs = new TypedLogChangeSetCollection<TeacherReplacement>();

                foreach (TeacherReplacement item in items)
                {
                    // The calendar is looked up before the ID 0 test, so this query runs even for
                    // an item that then throws.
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

                    // The change set is tagged FileType.DOF with the DOF id found above, whatever
                    // fileType was passed; fileType and fileId go to LogTypedChangeSet once for
                    // the whole batch.
                    TypedLogChangeSet<TeacherReplacement> changeSet = new TypedLogChangeSet<TeacherReplacement>(item.ID,
                        item.TimeframeOrderNo.ToString(), item.TimeframeOrderNo.ToString(),
                        item, FileType.DOF, dofId, schoolId);

                    // The change set joins the collection before its changes are recorded; the
                    // collection is logged once, after the loop.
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

                    // Edit stamps are set after the changes are recorded, so EditedOn and EditedBy
                    // are not among the logged properties.
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new TeacherReplacement(dItem));

                }

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, fileType, fileId, logs, requestorId, db);

                await db.SaveChangesAsync();

                // IDs are refreshed only after the save has returned.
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
                    // Here the ID 0 test comes before any query, so an item that cannot be updated
                    // costs no database round trip.
                    if (item.ID == 0)
                    {
                        throw new InvalidInputException("A new teacher absence replacement cannot be updated, it must be inserted");
                    }

                    // With no calendar matching the item's CalendarID, the DOF and school in the
                    // change set stay null; this method does not fall back to the absence's
                    // calendar.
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

                    // Edit stamps are set on the stored row after its changes are recorded, as in
                    // UpdateTeacherReplacements.
                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new TeacherReplacement(dItem));

                }

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, fileType, fileId, logs, requestorId, db);

                // The log written above and the edits are saved by this one call.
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

                    // The calendar lookup above already ran for an item that throws here.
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

                    // Only these two properties are compared and logged; other fields the item
                    // carries are not looked at.
                    changeSet.LoggedChange(dItem, item, nameof(dItem.Load), nameof(item.Load));
                    changeSet.LoggedChange(dItem, item, nameof(dItem.InitialLoad), nameof(item.InitialLoad));

                    dItem.EditedOn = DatesAndTimes.Now;
                    dItem.EditedBy = requestorId;

                    result.Add(new TeacherReplacement(dItem));

                }

                // fileType and fileId are passed to the log for the whole batch, while each change
                // set keeps FileType.DOF.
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
        // All ids are checked once, before the retry loop; retries do not repeat the check.
        await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(itemIds, requestorId);

        List<TeacherReplacement> items = new List<TeacherReplacement>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
        {
            bool done = false;
            // count starts at 5 and is decremented at the top of each try, so the loop runs at
            // most five times; after the fifth failed try count is 0 and the loop ends without
            // raising.
            int count = 5;
            while (done == false && count > 0)
            {
                count--;
                try
                {
                    // Rows are read again on each try; ids with no row are skipped, and if none
                    // match, RemoveRange gets an empty array.
                    var temp = await db.DO_TeacherReplacements.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();

                    // items is not cleared between tries, so a retry adds the same rows again to
                    // the log list.
                    foreach (var item in temp)
                        items.Add(new TeacherReplacement(item));

                    // let the constraint chuck an error if there is a work item related to this that needs to be deleted first.

                    db.DO_TeacherReplacements.RemoveRange(temp);

                    // The absence ids of the rows being deleted are used only to find a calendar
                    // for the log's DOF id.
                    int[] absenceIds = temp.Select(a => a.TeacherAbsenceID).Distinct().ToArray();

                    var calendar = await db.DO_TeacherAbsences.Include(a => a.Calendar).Where(a => absenceIds.Contains(a.Id))
                        .Select(a => a.Calendar).FirstOrDefaultAsync();

                    // The delete is logged through db before SaveChangesAsync, with the wrapped
                    // rows in items and the field names given as strings.
                    await Log.MultiLog(Log.Operation.Delete, Log.DataType.TeacherReplacement, FileType.DOF, calendar?.DOFID, "ID", "{ReplacementTeacherCode}", "ReplacementTeacherCode", "TimeframeOrderNo",
                        items.ToArray(), requestorId, db);

                    await db.SaveChangesAsync();
                    // done is set only after a save that did not throw; a concurrency failure
                    // leaves it false, so the loop tries again.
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
        // Wraps one assignment in an array for the list overload.
        await AssignReplacementTeacher(calendarId, date, new[] { replacment },
            requestorId);
    }
    /// <summary>
    /// Sets the code on the still-assigned replacements of each absence whose timeframes match the
    /// absence. The code is written only when the absence's
    /// calendar is calendarId. Each replacement is saved on its own.
    /// </summary>
    public static async Task AssignReplacementTeacher(int calendarId, DateTime date, IEnumerable<ReplacementTeacherAssignment> replacements,
        int requestorId)
    {
        List<TeacherReplacement> returnData = new List<TeacherReplacement>();

        // The calendar check covers calendarId; the next check covers the ids in the assignments.
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
        // ReplacementID is checked as a teacher absence ID, and the same value picks the absence
        // and, later, the replacement row.
        await DataAccessSecurity.CheckUserHasAccessTeacherAbsencesAsync(replacements.Select(a => a.ReplacementID).ToArray(), requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var calendar = await db.DO_Calendars.Where(a => a.Id == calendarId).FirstOrDefaultAsync();
            var orgCalendar = await db.DO_Calendars.Where(a => a.DOFID == calendar.DOFID && a.Id != calendar.Id)
                .FirstOrDefaultAsync();

            // Each assignment ends with its own SaveChangesAsync, so a failure on a later one
            // leaves earlier ones saved.
            foreach (var replacement in replacements)
            {
                // Matches absences by Id == ReplacementID, so at most one absence is loaded, with
                // its calendar and replacement rows.
                var teacherAbsences = await db.DO_TeacherAbsences.Include(a => a.Calendar).Include(a => a.DO_TeacherReplacements)
                    .Where(a => a.Id == replacement.ReplacementID).ToArrayAsync();

                foreach (var teacherAbsence in teacherAbsences)
                {
                    // A calendar here holds no timeframe flags of its own, so the timeframes are
                    // matched against the absence's; an unassigned row is a recycled one.
                    var updates = teacherAbsence.DO_TeacherReplacements.Where(a => a.RecycledOn == null &&
                        a.TimeframeIndexes == teacherAbsence.TimeframeIndexes).Select(a => new
                    {
                        Absence = teacherAbsence,
                        Replacement = a
                    });

                    // The code may be null, as DeleteReplacementTeacher passes, in which case no
                    // emergency teacher matches and the codes are cleared.
                    var useTeacherCode = replacement.TeacherCode;

                    // The procedure is called for every absence with the method's calendarId and
                    // date, not the absence's own calendar and date.
                    var emergencyTeacher =
                        await db.StoredProcedures.DO_GetEmergencyTeacherDetails(calendarId, date);

                    // Picking a standing emergency teacher of the calendar with no availability row on the
                    // absence's date creates one for that date and timeframe; Single throws if the
                    // code matches more than one emergency entry. The teacher hears of the
                    // assignment through the teacher-change emails (TeacherChangesData).
                    if (emergencyTeacher.Any(a => a.Code.Equals(useTeacherCode) && !a.RecycledOn.HasValue))
                    {
                            // Looks for an existing availability of this teacher on the absence's
                            // calendar and date, matched by teacher code.
                            var emp = await db.DO_EmergencyTeacherAvailabilities.Where(a =>
                                a.CalendarID == teacherAbsence.CalendarID && a.Date == teacherAbsence.Date &&
                                a.EmergencyTeacher.Teacher.Code.Equals(useTeacherCode)).FirstOrDefaultAsync();

                            if (emp == null)
                            {
                                var emergencyTeacher2 = emergencyTeacher.Where(a=>a.Code.Equals(useTeacherCode) && !a.RecycledOn.HasValue).Single();

                                // The new availability copies the absence's calendar, date,
                                // timeframe order, indexes and AllDay, and is marked available.
                                emp = new DO_EmergencyTeacherAvailability()
                                {
                                    Id = 0,
                                    CalendarID = teacherAbsence.CalendarID,
                                    EmergencyTeacherID = emergencyTeacher2.Id,
                                    Date = teacherAbsence.Date,
                                    TimeframeOrderNo = teacherAbsence.TimeframeOrderNo,
                                    TimeframeIndexes = teacherAbsence.TimeframeIndexes,
                                    AllDay = teacherAbsence.AllDay,
                                    IsAvailable = true,
                                    CreatedOn = DatesAndTimes.Now,
                                    CreatedBy = requestorId,
                                    EditedOn = DatesAndTimes.Now,
                                    EditedBy = requestorId
                                };

                                // The row is only added to the context here; it is saved with the
                                // replacement changes at the end of this assignment.
                                db.DO_EmergencyTeacherAvailabilities.Add(emp);
                            }
                    }

                    foreach (var update in updates)
                    {

                        if (update.Absence.Calendar.Id == calendarId)
                        {
                            update.Replacement.ReplacementTeacherCode = replacement.TeacherCode;
                        }

                        // Edit stamps are set on every matched row, even when the absence's
                        // calendar is not calendarId and the code is left unchanged.
                        update.Replacement.EditedOn = DatesAndTimes.Now;
                        update.Replacement.EditedBy = requestorId;

                        // Only a primary row (no DuplicateTeacherReplacementID) with
                        // AllInComposite clears its duplicates: a duplicate repeating a code
                        // already kept is marked Obsolete; any other is unassigned, and a
                        // non-empty code is then recorded as kept.
                        if (replacement.AllInComposite && update.Replacement.DuplicateTeacherReplacementID == null)
                        {

                            // kept starts with the assigned code, so a duplicate holding the same
                            // code is marked Obsolete; with a null or empty code kept starts
                            // empty.
                            List<string> kept = new List<string>();

                            if (!string.IsNullOrEmpty(replacement.TeacherCode))
                            {
                                kept.Add(replacement.TeacherCode);
                            }

                            // Only duplicates one level down are taken: rows of the loaded absence
                            // whose DuplicateTeacherReplacementID is this row's Id and which are
                            // not recycled.
                            DO_TeacherReplacement[] duplicates = update.Absence.DO_TeacherReplacements.Where(a =>
                                    a.DuplicateTeacherReplacementID == update.Replacement.Id && a.RecycledOn == null)
                                .ToArray();

                            // Worked case: with kept ["AB"] and duplicate codes "AB", "CD", "",
                            // "CD" in that order, the first becomes Obsolete, "CD" is added to
                            // kept and recycled, the empty one is recycled, and the last "CD"
                            // becomes Obsolete.
                            foreach (DO_TeacherReplacement duplicate in duplicates)
                            {
                                if (!string.IsNullOrEmpty(duplicate.ReplacementTeacherCode))
                                {
                                    if (kept.Contains(duplicate.ReplacementTeacherCode))
                                    {
                                        // The continue skips the recycle stamps, so an Obsolete
                                        // duplicate keeps RecycledOn null; AssignCount and
                                        // AssignNote then leave it unchanged.
                                        duplicate.Obsolete = true;
                                        continue;
                                    }

                                    kept.Add(duplicate.ReplacementTeacherCode);
                                }

                                duplicate.RecycledOn = DatesAndTimes.Now;
                                duplicate.RecycledBy = requestorId;
                            }
                        }
                    }
                }

                // Composite assignments also delete every chained duplicate of the replacement,
                // depth first.
                if (replacement.AllInComposite)
                {
                    // FirstAsync throws when no replacement has this id; here ReplacementID is
                    // used as a replacement key.
                    var temp = await db.DO_TeacherReplacements.Where(a => a.Id == replacement.ReplacementID)
                        .FirstAsync();

                    // The collected codes start with the replacement's own teacher code.
                    await RemoveDuplicateReplacement(temp, new[] { temp.ReplacementTeacherCode }, db);
                }
                

                // Saves this assignment's code changes, recycle and obsolete marks, deletions and
                // any new availability together.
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
        // ToList copies the codes, so codes a nested call adds stay in that call and do not reach
        // the caller's list.
        List<string?> codes = teacherCodes.ToList();

        // Each level runs its own query for rows whose DuplicateTeacherReplacementID equals this
        // row's Id; a row with no such children ends the recursion.
        foreach (var duplicate in await db.DO_TeacherReplacements.Where(a => a.DuplicateTeacherReplacementID == replacement.Id).ToArrayAsync())
        {
            // Recursing before Remove marks the deeper rows first: for a chain A to B to C, C is
            // marked for deletion, then B, then A.
            await RemoveDuplicateReplacement(duplicate, codes, db);

            if (duplicate.ReplacementTeacherCode?.Length > 0 &&
                !codes.Contains(duplicate.ReplacementTeacherCode))
                codes.Add(duplicate.ReplacementTeacherCode);

            // Remove only marks the row; the caller's SaveChangesAsync performs the delete.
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

            // A missing id or an Obsolete duplicate returns 0 with no change and no log.
            if (rep == null || rep.Obsolete)
                return 0M;

            // Count is left as stored; the new value goes to CountEdit.
            rep.Editted = true;
            rep.CountEdit = countVal;

            rep.Load = Math.Max(rep.InitialLoad, countVal);

            rep.EditedBy = requestorId;
            rep.EditedOn = DatesAndTimes.Now;

            if (inlieu >= 0.00M)
                rep.InLieu = inlieu;

            // The DOF and school in the log come from the calendarId argument, not from the
            // replacement's own absence.
            var calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId);

            TypedLogChangeSetCollection<DO_TeacherReplacement> logs = new TypedLogChangeSetCollection<DO_TeacherReplacement>();

            TypedLogChangeSet<DO_TeacherReplacement> changeSet = new TypedLogChangeSet<DO_TeacherReplacement>(rep.Id,
                null, null,
                rep, FileType.DOF, calendar?.DOFID, calendar?.SchoolID);

            logs.Add(changeSet);

            // Logged as a change from Count to CountEdit on the same row, so the log compares the
            // stored count with the new edited one.
            changeSet.LoggedChange(rep, rep, nameof(rep.Count), nameof(rep.CountEdit));

            // The log goes through db before the save, so it is part of the same SaveChangesAsync
            // as the edited row.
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

            // Obsolete rows are those marked by AssignReplacementTeacher while clearing
            // duplicates.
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

            // As in AssignCount, the log's DOF and school come from the calendarId argument.
            var calendar = await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId);

            TypedLogChangeSetCollection<DO_TeacherReplacement> logs = new TypedLogChangeSetCollection<DO_TeacherReplacement>();

            TypedLogChangeSet<DO_TeacherReplacement> changeSet = new TypedLogChangeSet<DO_TeacherReplacement>(rep.Id,
                null, null,
                rep, FileType.DOF, calendar?.DOFID, calendar?.SchoolID);

            logs.Add(changeSet);

            // The before value is the copy taken above, since rep already holds the new note.
            changeSet.LoggedChange(oldData, rep, nameof(rep.Notes), nameof(rep.Notes));

            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherReplacement, FileType.DOF, calendar?.DOFID, logs, requestorId, db);

            await db.SaveChangesAsync();
            // Returns the note now stored, the same value that was passed in.
            return rep.Notes;
        }
    }

    /// <summary>
    /// Sets the code on the replacements of the absences in the timeframe on the date. A calendar
    /// covers its whole date range, so no partner or split calendar is looked up. Changes are not
    /// saved here.
    /// </summary>
    public static async Task UpdateReplacementCode(int calendarId, DateTime date, int timeframeOrderNo, string replacementCode, int requestorId, TDSContext? db)
    {
        // Uses the caller's context with no access check or save; it matches every replacement of
        // the absences on that calendar, date and timeframe order, recycled rows and duplicates
        // included.
        var teacherReplacements = await db.DO_TeacherReplacements.Where(a => a.TeacherAbsence.CalendarID == calendarId &&
            a.TeacherAbsence.Date == date && a.TeacherAbsence.TimeframeOrderNo == timeframeOrderNo).ToArrayAsync();

        foreach (var replacement in teacherReplacements)
        {
            // The code is written whatever the row held before, with no change log.
            replacement.ReplacementTeacherCode = replacementCode;
            replacement.EditedOn = DatesAndTimes.Now;
            replacement.EditedBy = requestorId;
        }
    }

    /// <summary>
    /// Clearing a teacher is an assignment with a null code, so the same duplicate handling
    /// applies.
    /// </summary>
    public static async Task DeleteReplacementTeacher(int calendarId, DateTime date, int repId, bool allInComp, int requestorId)
    {
        // repId is checked here as a replacement id; AssignReplacementTeacher then checks the same
        // value as an absence id.
        await DataAccessSecurity.CheckUserHasAccess_TeacherReplacements(repId, requestorId);

        // With a null code, kept starts empty in the duplicate handling: for duplicates "AB",
        // "AB", the first is recorded and recycled and the second is marked Obsolete.
        await AssignReplacementTeacher( calendarId, date,new ReplacementTeacherAssignment()
        {
            ReplacementID = repId,
            AllInComposite = allInComp,
            TeacherCode = null
        }, requestorId);
    }


    /// <summary>
    /// The cover figures of the teachers come from the teacher details procedure over the teacher
    /// cache; releasing the calendar's cache has them recomputed with the date's changes. Nothing
    /// runs when teacherCode is null or empty.
    /// </summary>
    public static async Task SetReplacementCounts(int calendarId, DateTime date, string? teacherCode = null, TDSContext db = null)
    {
        // The procedure is given only calendarId, so teacherCode decides whether it runs but not
        // what it releases; date is not used.
        if (teacherCode?.Length > 0)
            await db.StoredProcedures.DO_ReleaseTeacherCache(calendarId);
    }
    #endregion
}
