/*
 * Reads, creates, updates and deletes the per-day rows of calendar activities. Each public method
 * first runs a DataAccessSecurity check for the requestor and then opens its own TDSContext. Reads
 * select DO_CalendarActivityDays by school, calendar, activity, date or date range, reaching the
 * calendar or school through joins on the owning activity, and wrap each row in a
 * CalendarActivityDay. Writes are batched: add, update and delete find the calendar and its DOFID
 * through the owning activity, pass the batch and the same context to the logging calls, and then
 * call SaveChangesAsync once.
 */
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser;

/// <summary>
/// Static helpers with no shared state; every call opens a fresh context.
/// </summary>
public class CalendarActivityDayData
{
  public static async Task<int> GetCalendarActivityDayCount(int schoolId, int requestorId)
  {
    await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
    using var db = new TDSContext();
    // Counts day rows through their activity to the owning calendar. A day whose activity or
    // calendar row is missing drops out of the inner joins and is not counted.
    return await
      (from p in db.DO_CalendarActivityDays
        join q in db.DO_CalendarActivities on p.CalendarActivityID equals q.Id
        join c in db.DO_Calendars on q.CalendarID equals c.Id
        where c.SchoolID == schoolId
        select p)
      .CountAsync();
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_List(
    int calendarId, int requestorId)
  {
    await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
    var result = new List<CalendarActivityDay>();
    using var db = new TDSContext();
    // Filters through the CalendarActivity navigation instead of an explicit join. The rows are
    // materialised first and then wrapped one by one.
    foreach (var item in await db.DO_CalendarActivityDays.Where(p => p.CalendarActivity.CalendarID == calendarId).ToArrayAsync())
      result.Add(new CalendarActivityDay(item));
    return result;
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_List(
    int schoolId,
    bool notRecycled,
    int requestorId)
  {
    await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
    var result = new List<CalendarActivityDay>();
    using var db = new TDSContext();
    // Uses the same joins as the count above, so this list and that count cover the same rows.
    foreach (var item in await
             (from p in db.DO_CalendarActivityDays
               join q in db.DO_CalendarActivities on p.CalendarActivityID equals q.Id
               join c in db.DO_Calendars on q.CalendarID equals c.Id
               where c.SchoolID == schoolId
               select p).ToArrayAsync())
    {
      result.Add(new CalendarActivityDay(item));
    }

    return result;
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_List(
    int calendarId,
    DateTime date,
    bool notRecycled,
    int requestorId)
  {
    await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
    var result = new List<CalendarActivityDay>();
    using var db = new TDSContext();
    // Date is compared for exact equality, so a stored value whose time part differs from that of
    // date does not match.
    foreach (var item in await db.DO_CalendarActivityDays
               .Where(p => p.CalendarActivity.CalendarID == calendarId && p.Date == date).ToArrayAsync())
      result.Add(new CalendarActivityDay(item));
    return result;
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForActivities(
    IEnumerable<int> activityIds, int requestorId)
  {
    await DataAccessSecurity.ValidateUserAccessToCalendarActivities(activityIds, requestorId);
    var result = new CalendarActivityDay[] { };
    using var db = new TDSContext();
    // activityIds is converted to an array inside the query and matched with Contains on the
    // activity id; the CalendarActivityDay wrapping is part of the projection.
    result = await
      (from p in db.DO_CalendarActivityDays
        join q in db.DO_CalendarActivities on p.CalendarActivityID equals q.Id
        where activityIds.ToArray().Contains(q.Id)
        select p).Select(p => new CalendarActivityDay(p)).ToArrayAsync();
    return result;
  }


  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendar(
    int calendarId,
    int requestorId)
  {
    // The single-calendar overloads wrap the id in a one-element array and delegate, so the access
    // check and the query live only in the plural method.
    return await GetCalendarActivityDay_ListForCalendars(new[] { calendarId },
      requestorId);
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendars(
    int[] calendarIds,
    int requestorId)
  {
    await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
    var result = new CalendarActivityDay[] { };
    using var db = new TDSContext();
    result = await
      (from p in db.DO_CalendarActivityDays
        join q in db.DO_CalendarActivities on p.CalendarActivityID equals q.Id
        where calendarIds.Contains(q.CalendarID)
        select p).Select(p => new CalendarActivityDay(p)).ToArrayAsync();
    return result;
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendar(
    int calendarId, DateTime date, int requestorId)
  {
    return await GetCalendarActivityDay_ListForCalendars(new[] { calendarId },
      date, requestorId);
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendars(
    int[] calendarIds, DateTime date, int requestorId)
  {
    await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
    var result = new List<CalendarActivityDay>();
    using var db = new TDSContext();
    foreach (var item in await
             (from p in db.DO_CalendarActivityDays
               join q in db.DO_CalendarActivities on p.CalendarActivityID equals q.Id
               where calendarIds.Contains(q.CalendarID) && p.Date == date
               select p).ToArrayAsync())
      result.Add(new CalendarActivityDay(item));
    return result;
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendar(
    int calendarId, DateTime startDate, DateTime endDate, int requestorId)
  {
    return await GetCalendarActivityDay_ListForCalendars(new[] { calendarId },
      startDate, endDate, requestorId);
  }

  public static async Task<IEnumerable<CalendarActivityDay>> GetCalendarActivityDay_ListForCalendars(
    int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
  {
    await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
    var result = new CalendarActivityDay[] { };
    using var db = new TDSContext();
    // Both bounds are inclusive: with startDate d and endDate two days later, rows dated d, d plus
    // one day and d plus two days are all returned.
    result = await
      (from p in db.DO_CalendarActivityDays
        join q in db.DO_CalendarActivities on p.CalendarActivityID equals q.Id
        where calendarIds.Contains(q.CalendarID) &&
              p.Date >= startDate &&
              p.Date <= endDate
        select p).Select(p => new CalendarActivityDay(p)).ToArrayAsync();

    return result;
  }

  public static async Task<CalendarActivityDay?> GetCalendarActivityDay(int itemId, int requestorId)
  {
    await DataAccessSecurity.CheckAccessCalendarActivityDays(itemId, requestorId);
    CalendarActivityDay? result = null;
    using var db = new TDSContext();
    // Returns null when no row has this id, rather than throwing.
    var data = await db.DO_CalendarActivityDays.FirstOrDefaultAsync(p => p.Id == itemId);
    if (data is not null)
      result = new CalendarActivityDay(data);
    return result;
  }

  /// <summary>
  /// Builds an unsaved item with zero or default values, and with creation and edit stamps set to
  /// now and the requestor.
  /// </summary>
  public static CalendarActivityDay GetNewCalendarActivityDay(string name, int requestorId)
  {
    return new CalendarActivityDay(
      new DO_CalendarActivityDay
      {
        CalendarActivityID = 0,
        Date = default,
        AddTeachers = 0,
        AddRooms = 0,
        StartTime = default,
        EndTime = default,
        Order = 0,
        CreatedOn = DatesAndTimes.Now,
        CreatedBy = requestorId,
        EditedOn = DatesAndTimes.Now,
        EditedBy = requestorId,
        RecycledOn = null,
        RecycledBy = null
      });
  }

  public static async Task<CalendarActivityDay> AddCalendarActivityDay(
    CalendarActivityDay item, int schoolId, int requestorId)
  {
    // Wraps the single item in a batch with no file type or file id. The batch returns one wrapper
    // per item, so FirstOrDefault yields the added item.
    return (await AddCalendarActivityDays(new[] { item }, schoolId,
      null, null, requestorId)).FirstOrDefault();
  }

  public static async Task<IEnumerable<CalendarActivityDay>> AddCalendarActivityDays(
    IEnumerable<CalendarActivityDay> items,
    int schoolId, FileType? fileType, int? fileId, int requestorId)
  {
    var result = new List<CalendarActivityDay>();
    // An empty batch skips the access checks and the database entirely and returns an empty list.
    if (items.Any())
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
      await DataAccessSecurity.ValidateUserAccessToCalendarActivities(
        items.Select(p => p.CalendarActivityID).ToArray(), requestorId);
      int? dofId = null;
      var calendarId = 0;
      using var db = new TDSContext();
      foreach (var item in items)
      {
        // Any positive ID stops the whole batch with InvalidInputException before anything is
        // saved, since SaveChangesAsync is only reached after the loop.
        if (item.ID > 0)
          throw new InvalidInputException("An existing calendar activity Day cannot be added, it must be updated");
        // Stamps are only filled when HasData is false; items that report data keep their own
        // created and edited values.
        if (!item.HasData)
        {
          item.CreatedOn = DatesAndTimes.Now;
          item.CreatedBy = requestorId;
          item.EditedOn = DatesAndTimes.Now;
          item.EditedBy = requestorId;
        }

        var data = item.CalendarActivityDayData;
        db.DO_CalendarActivityDays.Add(data);
        // result gets a new wrapper around the row object just added to the context.
        result.Add(new CalendarActivityDay(data));
        // The calendar id is looked up only while it is still 0. For example, with items on
        // activities 7 and 9 where activity 7 belongs to calendar 3, the second item reuses 3
        // without querying activity 9.
        var c = calendarId > 0
          ? calendarId
          : await db.DO_CalendarActivities
            .Where(a =>a.Id.Equals(item.CalendarActivityID))
            .Select(a=>a.CalendarID)
          .FirstOrDefaultAsync();
        calendarId = c;
        // dofId is read once from the cached calendar. First throws if no calendar row has that
        // id, for example when the activity lookup returned 0.
        dofId ??= db.DO_Calendars
            .Where(a => a.Id.Equals(calendarId))
            .Select(a => a.DOFID)
          .First();
      }

      // The log receives the unsaved wrappers and this context before SaveChangesAsync, with the
      // DOFID found above as the file reference.
      await Log.MultiLog(Log.Operation.Add, Log.DataType.CalendarActivityDay, FileType.DOF, dofId, "ID",
        null, "{Date}", "Date"
        , "Date", result.ToArray(), requestorId, schoolId, db);
      await db.SaveChangesAsync();
      // Runs after the save, once the database has assigned keys to the added rows.
      foreach (var item in result)
        item.RefreshIDs();
    }

    return result;
  }

  public static async Task<ICollection<CalendarActivityDay>> UpdateCalendarActivityDays(
    IEnumerable<CalendarActivityDay> items,
    int requestorId)
  {
    var result = new List<CalendarActivityDay>();
    if (items.Any())
    {
      await DataAccessSecurity.CheckAccessCalendarActivityDays(
        items.Select(p => p.ID).ToArray(), requestorId);
      var calendarId = 0;
      using var db = new TDSContext();
      var logs = new TypedLogChangeSetCollection<CalendarActivityDay>();
      foreach (var item in items)
      {
        // Uses the same calendar-id cache as the add path, but here the calendar row is re-read
        // for every item to get its DOFID and school id for the change set.
        calendarId = calendarId > 0
          ? calendarId
          : db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID))
            .Select(a => a.CalendarID)
            .FirstOrDefault();
        var calendar = db.DO_Calendars
          .Where(a => a.Id.Equals(calendarId)).FirstOrDefault();
        var dofId = calendar?.DOFID;
        var schoolId = calendar?.SchoolID;

        // An ID of 0 rejects the whole batch; nothing is saved because SaveChangesAsync only runs
        // after the loop.
        if (item.ID == 0)
          throw new InvalidInputException("A new calendar activity Day cannot be updated, it must be inserted");
        var changeSet = new TypedLogChangeSet<CalendarActivityDay>(item.ID, item.ID.ToString(),
          item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
        logs.Add(changeSet);
        // Single throws when no stored row has this ID.
        var dItem = db.DO_CalendarActivityDays.Where(p => p.Id.Equals(item.ID)).Take(1).Single();
        // Each listed property is passed to the change set by name; other properties of item do
        // not appear in these calls.
        changeSet.LoggedChange(dItem, item, nameof(item.Date));
        changeSet.LoggedChange(dItem, item, nameof(item.TimetableDayCode));
        changeSet.LoggedChange(dItem, item, nameof(item.AddTeachers));
        changeSet.LoggedChange(dItem, item, nameof(item.AddRooms));
        changeSet.LoggedChange(dItem, item, nameof(item.StartTime));
        changeSet.LoggedChange(dItem, item, nameof(item.EndTime));
        changeSet.LoggedChange(dItem, item, nameof(item.Order));
        dItem.EditedOn = DatesAndTimes.Now;
        dItem.EditedBy = requestorId;
        // The returned wrapper is built from the stored row after these calls and the edit stamps,
        // not from the incoming item.
        result.Add(new CalendarActivityDay(dItem));
      }

      // All change sets go to the log with this context before the single SaveChangesAsync.
      await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivityDay, null, null,
        logs,
        requestorId, db);
      await db.SaveChangesAsync();
    }

    return result;
  }
  #region CRUD Calendar Activity Days

  


  public static async Task DeleteCalendarActivityDays_V3(IEnumerable<int> itemIds,
    int requestorId)
  {
    int? dofId = null;
    var items = new List<CalendarActivityDay>();
    await DataAccessSecurity.CheckAccessCalendarActivityDays(itemIds, requestorId);
    using var db = new TDSContext();
    // Allows up to five attempts. A DbUpdateConcurrencyException lowers retries, and the query,
    // logging and save run again on the same context; after the fifth failure the loop ends and
    // the method returns without raising.
    var retries = 5;
    var concurrencyError = true;
    while (concurrencyError && retries > 0)
    {
      try
      {
        var datas = await db.DO_CalendarActivityDays.Where(p => itemIds.Contains(p.Id))
          .ToArrayAsync();
        foreach (var data in datas)
        {
          items.Add(new CalendarActivityDay(data));
          // dofId comes from the calendar of the first row whose lookup gives a value, and is kept
          // for the rest of the loop and for later attempts.
          dofId ??= await (from a in db.DO_Calendars
                           join b in db.DO_CalendarActivities on a.Id equals b.CalendarID
                           where b.Id == data.CalendarActivityID
                           select a.DOFID)
            .FirstOrDefaultAsync();
        }

        // Rows are marked for removal and logged before SaveChangesAsync, so a concurrency failure
        // during the save reaches the catch below.
        db.DO_CalendarActivityDays.RemoveRange(datas);
        await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarActivityDay, FileType.DOF, dofId,
          "ID", "Date", "Date", "Date", items.ToArray(), requestorId, db);
        await db.SaveChangesAsync();
        concurrencyError = false;
      }
      catch (DbUpdateConcurrencyException)
      {
        retries--;
      }
    }
  }


  public static async Task<IEnumerable<CalendarActivityDay>> CalendarActivityDays_WithRoomsForCalendar(
    int calendarId, DateTime date, int requestorId)
  {
    await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
    var result = new List<CalendarActivityDay>();
    using var db = new TDSContext();
    // Uses the same filter as the calendar-and-date list: day rows are joined to their activity
    // and matched on calendar and exact date.
    var items = await (from dr in db.DO_CalendarActivityDays
                       join a in db.DO_CalendarActivities on dr.CalendarActivityID equals a.Id
                       where a.CalendarID == calendarId && dr.Date == date
                       select dr)
      .ToArrayAsync();
    foreach (var item in items)
    {
      result.Add(new CalendarActivityDay(item));
    }
    return result;
  }
  #endregion
}
