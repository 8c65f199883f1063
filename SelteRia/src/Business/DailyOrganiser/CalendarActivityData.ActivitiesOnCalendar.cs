/*
 * Reads and updates calendar activity rows for the daily organiser. The read checks calendar
 * access, then returns the activities of one type on that calendar. The save checks access to
 * every submitted ID and loads the matching rows in one query. For each item it builds a change
 * set and stamps edit details on the tracked row. It then writes the log through the same context
 * and saves with one SaveChangesAsync call.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen.Security.Errors;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarActivityData
    {
        ///<summary> Gets a list of activities that are itemised on the printed calendars </summary>
        public async Task<IEnumerable<CalendarActivity>> GetActivitiesOnCalendar(int calendarId, int type, int requestorId)
        {
            //access checking
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // The join keeps only activities whose calendar row exists, and ToArrayAsync runs
                // the query before the context is disposed.
                return await (from a in db.DO_CalendarActivities
                                     join c in db.DO_Calendars on a.CalendarID equals c.Id
                                     where c.Id.Equals(calendarId) && a.ActivityType.Equals(type)
                                     select new CalendarActivity(a)).ToArrayAsync();
            }
        }
        ///<summary> Saves all the modifed calendar activities. 
        /// Only use this to save existing rows; changing the order on the calendar </summary>
        public async Task<IEnumerable<Model.Daily.CalendarActivity>> Save(IEnumerable<Model.Daily.CalendarActivity> items, int requestorId)
        {
            var results = new List<Model.Daily.CalendarActivity>();
            // An empty sequence skips the access check and the database and returns an empty list.
            if (items.Any())
            {
                //access checking
                await DataAccessSecurity.ValidateUserAccessToCalendarActivities(items.Select(p => p.ID).ToArray(), requestorId);

                //placeholders defined here for access outside of using
                bool logChange = false;
                int? logFileID = null;
                Dictionary<int, List<DateTime>> placed = new Dictionary<int, List<DateTime>>();
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    var log = new TypedLogChangeSetCollection<Model.Daily.CalendarActivity>();

                    // One query loads every row whose Id is among the submitted IDs. If an ID has
                    // no matching row, First in the loop throws.
                    var allItems = await (from a in db.DO_CalendarActivities where items.Select(i=>i.ID).ToArray().Contains(a.Id) select a).ToArrayAsync();
                    foreach (var item in items)
                    {
                        // An ID of 0 aborts the whole batch. Nothing is saved, because
                        // SaveChangesAsync is never reached.
                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new calendar activity cannot be updated, it must be inserted");
                        }

                        //update by calendar activity id
                        DO_CalendarActivity dA = allItems.First(d => d.Id == item.ID);
                        // The first non-null DOFID found is kept for every later change set. While
                        // it stays null, each item's calendar is tried in turn.
                        logFileID = logFileID ?? dA.Calendar.DOFID;
                        var changeSet = new TypedLogChangeSet<Model.Daily.CalendarActivity>(item.ID, item.Name, item.Code, item, ImportExport.FileType.DOF, logFileID, dA.Calendar.SchoolID);
                        log.Add(changeSet);

                        // The non-short-circuit | makes LoggedChange run for every item, even
                        // after an earlier item has set logChange to true.
                        logChange = changeSet.LoggedChange(dA, item, "Order") | logChange;

                        dA.EditedOn = DatesAndTimes.Now;
                        dA.EditedBy = requestorId;

                        results.Add(new Model.Daily.CalendarActivity(dA));
                    }

                    //logging
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarActivity, log, requestorId, db);
                    // The log is written through the same context before this single save.
                    await db.SaveChangesAsync();
                }
            }

            return results;
        }
    }
}
