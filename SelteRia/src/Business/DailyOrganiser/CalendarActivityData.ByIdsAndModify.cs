/*
 * Reads calendar activities for one or more calendars and inserts or updates a batch of them. The
 * read methods check the requestor's calendar access first, then map each database row to a
 * CalendarActivity. ModifyCalendarActivity loads all existing rows for the batch in one query,
 * then saves each item on its own. It records an add or update entry in a change-set collection,
 * which is written once after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class CalendarActivityData
    {
        /// <summary>
        /// 根据ID集合查来CalendarActivity模型
        /// </summary>
        public async Task<IEnumerable<CalendarActivity>> GetCalendarActivitiesByIds(int[] calendarIds, DateTime startDate, DateTime endDate,int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);
            TDSContext context = TDSContext.Create();
            // The rows are materialised with ToArrayAsync and then copied into a list.
            return (await context.DO_CalendarActivity.WhereIn(t => t.Calendar_Id, calendarIds.ToList()).Select(t => t.ToDbModel<DO_CalendarActivity, CalendarActivity>()).ToArrayAsync()).ToList();

        }

        /// <summary>
        /// 根据Id和Type查找CalendarActivity模型
        /// </summary>
        public async Task<IEnumerable<CalendarActivity>> GetCalendarActivitiesByIdType(int calendarId, int type, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            TDSContext context = TDSContext.Create();
            return (await context.DO_CalendarActivity.Where(t => t.Calendar_Id == calendarId && t.Type == type).Select(t => t.ToDbModel<DO_CalendarActivity, CalendarActivity>()).ToArrayAsync()).ToList();

        }

        /// <summary>
        /// 更新或新增Calendar_Activity
        /// </summary>
        public async Task<IEnumerable<CalendarActivity>> ModifyCalendarActivity(IEnumerable<CalendarActivity> items, int requestorId)
        {
            List<CalendarActivity> result = new List<CalendarActivity>();

            TDSContext context = TDSContext.Create();
            TypedLogChangeSetCollection<CalendarActivity> scs = NORLAVEXLogChangeUtility.CreateCalendarActivityCollection(context, requestorId);
            // One query fetches every stored row whose ID is in the batch, so the loop does no
            // per-item lookups.
            DO_CalendarActivity[] currentItems = await context.DO_CalendarActivity.WhereIn(t => t.Id, items.Select(t => t.Id).ToList()).ToArrayAsync();

            foreach (CalendarActivity item in items)
            {
                DO_CalendarActivity currentItem = currentItems.FirstOrDefault(t => t.Id == item.Id);
                // The change set is fetched under the incoming ID, before an insert replaces it.
                TypedLogChangeSet<CalendarActivity> sc = scs.GetLogChangeSet(item.Id);

                if (currentItem == null)
                {
                    DO_CalendarActivity doItem = item.ToDbModel<CalendarActivity, DO_CalendarActivity>();
                    doItem.GroupRemark = Setting.Default.CalendarActivityGroupVersion;
                    // Resetting the ID lets the database assign the key.
                    doItem.Id = 0;
                    context.DO_CalendarActivity.Add(doItem);
                    // Saving each insert at once makes the generated ID available for the next
                    // line and for the log entry.
                    await context.SaveChangesAsync();
                    item.Id = doItem.Id;
                    sc.Log(enumActionType.ADD, item);
                }
                else
                {
                    PropertyUpdateCollection pc = currentItem.UpdateModel(item);
                    context.DO_CalendarActivity.Update(currentItem);
                    await context.SaveChangesAsync();
                    sc.Log(enumActionType.UPDATE, currentItem, pc.OldObject, pc.Columns);
                }

                result.Add(item);
            }

            // Log entries are written only here. If an item throws mid-loop, the earlier items
            // stay saved but none of their entries are logged.
            scs.SaveChanges();

            return result;
        }
    }
}
