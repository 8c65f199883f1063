/*
 * Updates and deletes batches of calendar day edit rows for one calendar, writing audit entries
 * and then rebuilding the shared calendar-day cache for that calendar. Both methods check the
 * requestor's access to the ids, look up the DOF id through the calendar for auditing, load the
 * matching rows by id and save. Updates record field changes before saving, while deletes log the
 * removed rows after the context is closed.
 */
using static SelteRia.Business.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using final = SelteRia.DBData.Primary;
using inter = SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using ZenvaFen;
using SelteRia.Logging;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarDayEditData
    {

        public static async Task<IEnumerable<CalendarDayEdit>> UpdateCalendarDayEditsNG(IEnumerable<CalendarDayEdit> items, int calendarId, int schoolId, int requestorId)
        {

            // An empty input skips the access check, database work and cache refresh, and is
            // returned as given.
            if (items.Any())
            {
                int[] ids = items.Select(a => a.ID).ToArray();

                await DataAccessSecurity.CheckCalendarDayEditAccess(ids, requestorId);

                using (var db = new final.TDSContext(final.TDSContext.ConnectionType.Primary, false, true))
                {

                    var logger = new TypedLogChangeSetCollection<CalendarDayEdit>();

                    //for auditing
                    //we need the id of the dof file which is not directly on the class so we need to look it up via the supplied calendar id
                    int? dofId = (await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId))?.DOFID;

                    var dbData = await db.DO_CalendarDayEdits.Where(a => ids.Contains(a.Id)).ToArrayAsync();

                    // The join keeps only input items whose id matches a loaded row, so unknown
                    // ids get no change set and no stamp.
                    foreach (var item in items.Join(dbData, a => a.ID, b => b.Id, (a, b) => new { input = a, exist = b }))
                    {
                        var changeSet = new TypedLogChangeSet<CalendarDayEdit>(item.input.ID, item.input.ID.ToString(), item.input.ID.ToString(), item.input, FileType.DOF, dofId, schoolId);
                        logger.Add(changeSet);

                        changeSet.LoggedChange(item.exist, item.input, "Date");
                        changeSet.LoggedChange(item.exist, item.input, "DayOrderNo");
                        changeSet.LoggedChange(item.exist, item.input, "Type");

                        // Only the edit stamp is set directly here; the three fields above are
                        // passed to the change set.
                        item.exist.EditedOn = DatesAndTimes.Now;
                        item.exist.EditedBy = requestorId;

                    }
                    // The audit is written through the same context before SaveChangesAsync.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.CalendarDayEdit, FileType.DOF, dofId, logger, requestorId, db);
                    await db.SaveChangesAsync();

                    //update the shared cache
                    await CalendarDaysData.SetDOCalendarDays(calendarId);

                }

            }
            // Returns the input sequence itself, not the rows read back from the database.
            return items;

        }


        public static async Task DeleteCalendarDayEditsNG(IEnumerable<int> itemIds, int calendarId, int requestorId)
        {

            // Unlike the update, there is no empty check, so an empty id list still runs the
            // access check, save and cache refresh.
            await DataAccessSecurity.CheckCalendarDayEditAccess(itemIds, requestorId);

            List<inter.DO_CalendarDayEdit> edits = new List<inter.DO_CalendarDayEdit>();

            //for auditing
            //we need the id of the dof file which is not directly on the class so we need to look it up via the supplied calendar id
            int? dofId;

            using (var db = new final.TDSContext(final.TDSContext.ConnectionType.Primary, false, false))
            {
                // A missing calendar leaves dofId null, and the deletion is still logged with it.
                dofId = db.DO_Calendars.FirstOrDefault(a => a.Id == calendarId)?.DOFID;


                var temp = await db.DO_CalendarDayEdits.Where(a => itemIds.Contains(a.Id)).ToArrayAsync();

                db.DO_CalendarDayEdits.RemoveRange(temp);

                // The removed entities are kept so they can be logged after the context is
                // disposed.
                edits.AddRange(temp);

                await db.SaveChangesAsync();

                //update the shared cache
                await CalendarDaysData.SetDOCalendarDays(calendarId);

            }

            // Runs only after the save and the cache refresh have finished.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.CalendarDayEdit, FileType.DOF, dofId, "Id", "Date", "Id", "DayOrderNo", edits.ToArray(), requestorId);



        }
    }
}
