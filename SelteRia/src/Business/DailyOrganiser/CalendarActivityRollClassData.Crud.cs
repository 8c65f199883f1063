/*
 * Reads, adds, updates and deletes the roll-class rows attached to calendar activities. Each
 * method checks the requestor's access first and opens its own context on the primary connection.
 * Reads reach the school or calendar by joining roll classes to their activity, and the date-based
 * reads also join the activity's day rows. Add and update find the calendar and its DOFID through
 * the first item's activity, hand the batch and the same context to Log before one
 * SaveChangesAsync, and reject items whose ID does not fit the operation. Delete repeats its load,
 * log and save cycle when a concurrency error occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData;
using SelteRia.Model.Daily;
using static SelteRia.Logging.Log;

namespace SelteRia.Business.DailyOrganiser;

/// <summary>
/// Static helpers with no shared state; every call runs on a fresh TDSContext.
/// </summary>
public class CalendarActivityRollClassData
{
    public static async Task<int> GetCalendarActivityRollClassCount(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
        // Counts roll classes whose activity's calendar belongs to the school. Rows with no
        // matching activity or calendar fall out of the inner joins.
        return await
            (from p in db.DO_CalendarActivityRollClasses
             join q in db.DO_CalendarActivities
                 on p.CalendarActivityID equals q.Id
             join r in db.DO_Calendars
                 on q.CalendarID equals r.Id
             where r.SchoolID == schoolId
             select p)
                .CountAsync();
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_List(int schoolId, bool notRecycled, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

        // Rows are fetched in one query and wrapped afterwards, so the wrapper constructor runs in
        // memory rather than in the database query.
        var items = await
            (from p in db.DO_CalendarActivityRollClasses
             join q in db.DO_CalendarActivities
                 on p.CalendarActivityID equals q.Id
             join r in db.DO_Calendars
                 on q.CalendarID equals r.Id
             where r.SchoolID == schoolId
             select p)
                .ToArrayAsync();

        var result = new List<CalendarActivityRollClass>();
        foreach (var item in items)
        {
            result.Add(new CalendarActivityRollClass(item));
        }

        return result;
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_List(int calendarId, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

        // This is the method-syntax form of the activity join: each roll class is paired with its
        // activity, filtered by calendar, and only the roll-class side is kept.
        var items = await db.DO_CalendarActivityRollClasses
                .Join(db.DO_CalendarActivities, p => p.CalendarActivityID, q => q.Id, (p, q) => new { p, q })
                .Where(p => p.q.CalendarID == calendarId)
                .Select(p => p.p)
                .ToArrayAsync();

        var result = new List<CalendarActivityRollClass>();
        foreach (var item in items)
        {
            result.Add(new CalendarActivityRollClass(item));
        }

        return result;
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForActivities(IEnumerable<int> activityIds, int requestorId)
    {
        await DataAccessSecurity.ValidateUserAccessToCalendarActivities(activityIds, requestorId);
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

        // activityIds is turned into an array inside the expression so it becomes a list for the
        // Contains filter; an empty list yields no rows.
        var items = await db.DO_CalendarActivityRollClasses
            .Join(db.DO_CalendarActivities, p => p.CalendarActivityID, q => q.Id, (p, q) => new
            {
                p,
                q,
            })
                .Where(p => activityIds.ToArray().Contains(p.q.Id))
                .Select(p => p.p)
                .ToArrayAsync();

        var result = new List<CalendarActivityRollClass>();
        foreach (var item in items)
        {
            result.Add(new CalendarActivityRollClass(item));
        }

        return result.ToArray();
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendar(int calendarId, int requestorId)
    {
        // The single-calendar overloads put the id into a one-element array and delegate to the
        // plural method, which does the access check.
        return await GetCalendarActivityRollClass_ListForCalendars(new int[] { calendarId }, requestorId);
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendars(int[] calendarIds, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
        var result = new List<CalendarActivityRollClass>();
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

        // Applies the same filter as the single-calendar list, but over a set of calendar ids.
        var items = await db.DO_CalendarActivityRollClasses
                .Join(db.DO_CalendarActivities, p => p.CalendarActivityID, q => q.Id, (p, q) => new
                {
                    p,
                    q,
                })
                .Where(p => calendarIds.Contains(p.q.CalendarID))
                .Select(p => p.p)
                .ToArrayAsync();

        foreach (var item in items)
        {
            result.Add(new CalendarActivityRollClass(item));
        }

        return result.ToArray();
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendar(int calendarId, DateTime date, int requestorId)
    {
        return await GetCalendarActivityRollClass_ListForCalendars(new int[] { calendarId }, date, requestorId);
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendars(int[] calendarIds, DateTime date, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
        var result = new List<CalendarActivityRollClass>();
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

        // Joining to day rows means a roll class is returned once per matching day row of its
        // activity, and not at all when the activity has no day on that date. Together, the two
        // bounds require an exact Date match.
        var items = await
            (from p in db.DO_CalendarActivityRollClasses
             join q in db.DO_CalendarActivities
                 on p.CalendarActivityID equals q.Id
             join r in db.DO_CalendarActivityDays
                 on q.Id equals r.CalendarActivityID
             where calendarIds.Contains(q.CalendarID) &&
                     r.Date >= date && r.Date <= date
             select p)
                .ToArrayAsync();

        foreach (var item in items)
        {
            result.Add(new CalendarActivityRollClass(item));
        }

        return result;
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendar(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
    {
        return await GetCalendarActivityRollClass_ListForCalendars(new int[] { calendarId }, startDate, endDate, requestorId);
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> GetCalendarActivityRollClass_ListForCalendars(int[] calendarIds, DateTime startDate, DateTime endDate, int requestorId)
    {
        await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
        var result = new CalendarActivityRollClass[] { };
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

        // Both bounds are inclusive. As with the single date, each roll class comes back once for
        // every day row of its activity in the range, so an activity with days on three dates
        // inside the range yields each of its roll classes three times.
        var items = await
            (from p in db.DO_CalendarActivityRollClasses
             join q in db.DO_CalendarActivities
                 on p.CalendarActivityID equals q.Id
             join r in db.DO_CalendarActivityDays
                 on q.Id equals r.CalendarActivityID
             where calendarIds.Contains(q.CalendarID) &&
                     r.Date >= startDate && r.Date <= endDate
             select p)
                .ToArrayAsync();

        foreach (var item in items)
        {
            // Each append copies the array and keeps the query order.
            result = result.Append(new CalendarActivityRollClass(item)).ToArray();
        }

        return result;
    }

    public static async Task<CalendarActivityRollClass> GetCalendarActivityRollClass(int itemId, int requestorId)
    {
        await DataAccessSecurity.ValidateUserAccessToCalendarActivityRollClasses(itemId, requestorId);
        CalendarActivityRollClass result = null;
        using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);

        // Take(1) keeps at most one row; the loop leaves result null when the id is not found.
        var items = await db.DO_CalendarActivityRollClasses
            .Where(p => p.Id.Equals(itemId))
            .Take(1)
            .ToArrayAsync();

        foreach (var item in items)
        {
            result = new CalendarActivityRollClass(item);
        }

        return result;
    }

    public static CalendarActivityRollClass GetNewCalendarActivityRollClass(string name, int requestorId)
    {
        // Creates an unsaved roll class with zero or null values, and with creation and edit
        // stamps set to now and the requestor.
        return new CalendarActivityRollClass(new DO_CalendarActivityRollClass()
        {
            #region Model Properties
            CalendarActivityID = 0,
            RollClassCode = null,
            Order = 0,
            CreatedOn = DatesAndTimes.Now,
            CreatedBy = requestorId,
            EditedOn = DatesAndTimes.Now,
            EditedBy = requestorId,
            RecycledOn = null,
            RecycledBy = null
            #endregion
        });
    }

    public static async Task<CalendarActivityRollClass> AddCalendarActivityRollClass(CalendarActivityRollClass item, int schoolId, int requestorId)
    {
        // Single-item wrapper with no file type or file id. The batch gives back one wrapper per
        // item, so FirstOrDefault returns the added one.
        return (await AddCalendarActivityRollClasses(new CalendarActivityRollClass[] { item }, schoolId, null, null, requestorId)).FirstOrDefault();
    }

    public static async Task<IEnumerable<CalendarActivityRollClass>> AddCalendarActivityRollClasses(IEnumerable<CalendarActivityRollClass> items, int schoolId, FileType? fileType, int? fileId, int requestorId)
    {
        var result = new List<CalendarActivityRollClass>();
        // An empty batch returns an empty list without any access check or database work.
        if (items.Any())
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // Activity access is checked for every item's CalendarActivityID, in addition to the
            // school check.
            await DataAccessSecurity.ValidateUserAccessToCalendarActivities(items.Select(p => p.CalendarActivityID).ToArray(), requestorId);
            int? dofId = null;

            // just a calendarid cache
            int calendarId = 0;

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            foreach (var item in items)
            {
                // A positive ID aborts the batch with InvalidInputException. Since saving only
                // happens after the loop, rows added to the context earlier in this call are never
                // written.
                if (item.ID > 0)
                {
                    throw new InvalidInputException("An existing calendar activity RollClass cannot be added, it must be updated");
                }

                // Only items whose HasData is false get fresh stamps; the others keep the values
                // they carry.
                if (!item.HasData)
                {
                    item.CreatedOn = DatesAndTimes.Now;
                    item.CreatedBy = requestorId;

                    item.EditedOn = DatesAndTimes.Now;
                    item.EditedBy = requestorId;
                }

                var data = item.CalendarActivityRollClassData;
                db.DO_CalendarActivityRollClasses.Add(data);
                result.Add(new CalendarActivityRollClass(data));

                // After the first successful lookup, later items reuse that calendar id without
                // querying their own activity, so the whole batch is logged under one calendar's
                // DOFID.
                calendarId = calendarId > 0
                    ? calendarId
                    : await db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID)).Select(a => a.CalendarID).FirstOrDefaultAsync();
                // First throws InvalidOperationException when no calendar has that id, as happens
                // when the activity lookup above returned 0.
                dofId = dofId.HasValue
                    ? dofId
                    : db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).First();
            }


            // Logs the RollClassCode of each wrapper before the save, passing this context and the
            // school id given by the caller.
            await Log.MultiLog(Operation.Add,
                               Log.DataType.CalendarActivityRollClass,
                               FileType.DOF,
                               dofId,
                               "ID",
                               null,
                               "{RollClassCode}",
                               "RollClassCode",
                               "RollClassCode",
                               result.ToArray(),
                               requestorId,
                               schoolId,
                               db: db);

            // One save writes every added row; RefreshIDs runs afterwards, once the database has
            // assigned the keys.
            await db.SaveChangesAsync();

            foreach (var item in result)
                item.RefreshIDs();
        }

        return result;
    }

    public static async Task<ICollection<CalendarActivityRollClass>> UpdateCalendarActivityRollClasses(IEnumerable<CalendarActivityRollClass> items, int requestorId)
    {
        var result = new List<CalendarActivityRollClass>();
        if (items.Any())
        {
            // Access is checked on the roll-class ids themselves, not on their activities.
            await DataAccessSecurity.ValidateUserAccessToCalendarActivityRollClasses(items.Select(p => p.ID).ToArray(), requestorId);
            // just a calendarid cache
            int calendarId = 0;

            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary);
            var logs = new TypedLogChangeSetCollection<CalendarActivityRollClass>();
            foreach (var item in items)
            {
                // The cached calendar id comes from the first item whose activity lookup gives a
                // non-zero value. The calendar row itself is re-read for every item to fill dofId
                // and schoolId.
                calendarId = calendarId > 0
                        ? calendarId
                        : db.DO_CalendarActivities.Where(a => a.Id.Equals(item.CalendarActivityID)).Select(a => a.CalendarID).FirstOrDefault();
                var calendar = db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstOrDefault();
                var dofId = calendar?.DOFID;
                var schoolId = calendar?.SchoolID;
                // An ID of 0 rejects the whole batch; nothing is written, since SaveChangesAsync
                // only follows the loop.
                if (item.ID == 0)
                {
                    throw new InvalidInputException("A new calendar activity RollClass cannot be updated, it must be inserted");
                }

                var changeSet = new TypedLogChangeSet<CalendarActivityRollClass>(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dofId, schoolId);
                logs.Add(changeSet);

                // Take(1).Single() throws if the ID has no stored row, aborting the batch before
                // any save.
                var dItem = db.DO_CalendarActivityRollClasses
                    .Where(p => p.Id.Equals(item.ID))
                    .Take(1)
                    .Single();

                // Only RollClassCode and Order are passed to the change set; the activity link is
                // not among them.
                changeSet.LoggedChange(dItem, item, "RollClassCode");
                changeSet.LoggedChange(dItem, item, "Order");

                dItem.EditedOn = DatesAndTimes.Now;
                dItem.EditedBy = requestorId;

                // The returned wrapper is built from the stored row after the logged changes and
                // the edit stamps.
                result.Add(new CalendarActivityRollClass(dItem));
            }

            // The change sets are handed to the log with this context, and then one
            // SaveChangesAsync follows.
            await Log.LogTypedChangeSet(Operation.Edit, Log.DataType.CalendarActivityRollClass, null, null, logs, requestorId, db: db);

            await db.SaveChangesAsync();
        }
        return result;
    }

    public static async Task DeleteCalendarActivityRollClasss_V3(IEnumerable<int> itemIds, int requestorId)
    {
        await DataAccessSecurity.ValidateUserAccessToCalendarActivityRollClasses(itemIds, requestorId);
        int? dofId = null;
        var loggedItems = new List<CalendarActivityRollClass>();
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // Use the try and then repeat loop to allow us to repeat the query if we encounter a concurrency error.
            var saved = false;
            // attempts drops after every pass, whether it succeeded or not. The loop stops once
            // saved is true or after five passes, and a fifth concurrency failure ends the method
            // without raising.
            var attempts = 5;
            do
            {
                try
                {
                    // The rows are re-read on every pass, so a retry works on whatever is still
                    // stored.
                    var dItems = await db.DO_CalendarActivityRollClasses
                        .Where(p => itemIds.Contains(p.Id))
                        .ToArrayAsync();
                    foreach (var item in dItems)
                    {
                        {
                            loggedItems.Add(new CalendarActivityRollClass(item));
                            // The left join to day rows keeps an activity that has no days; only
                            // the Activity side is used, to reach its calendar.
                            var activity = await (from a in db.DO_CalendarActivities
                                                  join b in db.DO_CalendarActivityDays
                                                      on a.Id equals b.CalendarActivityID into days
                                                  from b in days.DefaultIfEmpty()
                                                  where a.Id == item.CalendarActivityID
                                                  select new { Activity = a, ActivityDay = b }).FirstOrDefaultAsync();
                            // The DOFID is read from the calendar of the first roll class
                            // processed and reused for every later row and pass.
                            dofId = dofId is not null ? dofId : db.DO_Calendars.First(a => a.Id == activity.Activity.CalendarID).DOFID;
                        }
                    }
                    // Rows are removed and logged before the save, so a concurrency conflict
                    // raised by SaveChangesAsync is caught below and leaves saved false.
                    db.DO_CalendarActivityRollClasses.RemoveRange(dItems);
                    await Log.MultiLog(Operation.Delete,
                                   Log.DataType.CalendarActivityRollClass,
                                   FileType.DOF,
                                   dofId,
                                   "ID",
                                   "{RollClassCode}",
                                   "RollClassCode",
                                   "RollClassCode",
                                   loggedItems.ToArray(),
                                   requestorId,
                                   db: db);

                    await db.SaveChangesAsync();
                    saved = true;
                }
                catch (DbUpdateConcurrencyException)
                {
                }
                attempts--;
            } while (!saved && attempts > 0);
        }
    }
}
