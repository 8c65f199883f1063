/*
 * Reads, counts, creates, edits and removes bulletin messages tied to calendars, turning database
 * rows into model objects through the model's row-wrapping constructor. Every read, edit and
 * delete calls a DataAccessSecurity check before it opens its own short-lived database context;
 * AddBulletinMessages checks only when it has items to add. The single-item add, update and delete
 * methods pass a one-element collection to their batch versions. Batch writes save in steps: a
 * save makes the row changes, the log step follows, and adds save a second time afterwards; update
 * logs before its single save, and delete logs after its context is closed.
 */
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.ImportExport;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Security;

namespace SelteRia.Business.DailyOrganiser
{
    using Model = SelteRia.Model.Daily;
    using DBModel = SelteRia.DBData.Primary.Model;
    using Errors = ZenvaFen.Security.Errors;

    public class BulletinData
    {
        public static async Task<IEnumerable<Model.BulletinMessage>> GetBulletinMessageList(int calendarId, int requestorId)
        {
            // The access check is awaited before the context is created, so the query starts only
            // after the check's task has completed.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            Model.BulletinMessage[] result = [];

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Read only data with async
                result = await db.DO_BulletinMessages.Where(a => a.Calendar.Id == calendarId).Select(a => new Model.BulletinMessage(a)).ToArrayAsync();

            return result.ToArray();
        }

        public static async Task<int> GetBulletinMessageCount(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            int result = 0;

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Read only data with async
                result = await db.DO_BulletinMessages.CountAsync(a => a.Calendar.Id == calendarId);

            return result;
        }

        public static async Task<IEnumerable<Model.BulletinMessage>> GetBulletinMessageList(int calendarId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            Model.BulletinMessage[] result = [];

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Read only data with async
                result = await db.DO_BulletinMessages.Where(a => a.Calendar.Id == calendarId && a.RecycledOn.HasValue != notRecycled).Select(a => new Model.BulletinMessage(a)).ToArrayAsync();

            return result;
        }

        public static async Task<IEnumerable<Model.BulletinMessage>> GetBulletinMessage_ListForCalendars(int[] calendarIds, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarIds, requestorId);

            Model.BulletinMessage[] result = [];

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Read only data with async
                result = await db.DO_BulletinMessages.Where(a => calendarIds.Contains(a.Calendar.Id)).Select(a => new Model.BulletinMessage(a)).ToArrayAsync();

            return result;
        }

        public static async Task<Model.BulletinMessage?> GetBulletinMessage(int itemId, int requestorId)
        {
            await DataAccessSecurity.CanAccessBulletin(itemId, requestorId);

            Model.BulletinMessage? result = null;

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Read only data with async
                result = await db.DO_BulletinMessages.Where(a => a.Id == itemId).Select(a => new Model.BulletinMessage(a)).FirstOrDefaultAsync();

            return result;
        }

        public static Model.BulletinMessage GetNewBulletinMessage(string name, int requestorId)
        {
            // Builds an unsaved message in memory only. Its Id of 0 is what lets
            // AddBulletinMessages accept it and makes UpdateBulletinMessages reject it; the
            // calendar is set when it is added.
            return new Model.BulletinMessage(new DBModel.DO_BulletinMessage() { Id = 0, CalendarID = 0, Heading = name, Content = null, OnNewPage = false, Active = true, Order = 0, CreatedOn = DatesAndTimes.Now, CreatedBy = requestorId, EditedOn = DatesAndTimes.Now, EditedBy = requestorId, RecycledOn = null, RecycledBy = null });
        }

        public static async Task<Model.BulletinMessage?> AddBulletinMessage(Model.BulletinMessage item, int calendarId, int schoolId, int requestorId)
        {
            // With one item the batch returns one result unless it throws, so FirstOrDefault
            // yields that item.
            return (await AddBulletinMessages([item], calendarId, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<Model.BulletinMessage>> AddBulletinMessages(IEnumerable<Model.BulletinMessage> items, int calendarId, int schoolId, int requestorId)
        {
            List<Model.BulletinMessage> result = [];

            // An empty input skips the access check and all database work and returns an empty
            // list.
            if (items.Any())
            {
                //Access check
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Modifying data
                {
                    // FirstAsync throws if no calendar has this id; the looked-up DOFID is used
                    // only for logging.
                    int? dofId = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).Select(a => a.DOFID).FirstAsync();

                    foreach (Model.BulletinMessage item in items)
                    {
                        // Any positive ID is refused before the save, so one existing message
                        // aborts the whole batch with nothing written.
                        if (item.ID > 0) throw new Errors.InvalidInputException("An existing bulletin message cannot be added, it must be updated");

                        // Creation and edit stamps are filled in only when HasData is false;
                        // otherwise the item's own values are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        DBModel.DO_BulletinMessage data = item.BulletinMessageData;
                        // The calendarId argument overrides whatever calendar the item carried, so
                        // every added row lands in the same calendar.
                        data.CalendarID = calendarId;
                        db.DO_BulletinMessages.Add(data);
                        result.Add(new Model.BulletinMessage(data));
                    }

                    // The first save inserts the rows, so any keys generated on insert are on the
                    // tracked entities before RefreshIDs runs.
                    await db.SaveChangesAsync();

                    foreach (Model.BulletinMessage res in result) res.RefreshIDs();

                    //Log
                    foreach (Model.BulletinMessage[] item in result.GroupBy(a => a.CalendarID).Select(b => b.ToArray()))
                        await Log.MultiLog(Log.Operation.Add, Log.DataType.BulletinMessage, FileType.DOF, dofId, nameof(Model.BulletinMessage.ID), null, "{" + nameof(Model.BulletinMessage.Heading) + "}", nameof(Model.BulletinMessage.ID), nameof(Model.BulletinMessage.Heading), item, requestorId, schoolId, db);

                    // The log call is handed the same context, and this second save persists any
                    // changes it made there.
                    await db.SaveChangesAsync();
                }
            }

            return result;
        }

        public static async Task<Model.BulletinMessage?> UpdateBulletinMessage(Model.BulletinMessage item, int requestorId)
        {
            return (await UpdateBulletinMessages([item], requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<Model.BulletinMessage>> UpdateBulletinMessages(IEnumerable<Model.BulletinMessage> items, int requestorId)
        {
            List<Model.BulletinMessage> result = [];

            if (items.Any())
            {
                //Access check
                await DataAccessSecurity.CanAccessBulletin(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Modifying data
                {
                    //Logging collection
                    TypedLogChangeSetCollection<Model.BulletinMessage> logs = [];

                    //Loop items and update
                    foreach (Model.BulletinMessage item in items)
                    {
                        // Only an ID of exactly 0 is refused here.
                        if (item.ID == 0) throw new Errors.InvalidInputException("A new bulletin message cannot be updated, it must be inserted");

                        var dItem = await db.DO_BulletinMessages.FirstOrDefaultAsync(a => a.Id == item.ID);

                        //Logging
                        TypedLogChangeSet<Model.BulletinMessage> changeSet = new(item.ID, item.ID.ToString(), item.ID.ToString(), item, FileType.DOF, dItem.Calendar.DOFID, dItem.Calendar.SchoolID);
                        logs.Add(changeSet);
                        changeSet.LoggedChange(dItem, item, nameof(Model.BulletinMessage.CalendarID));
                        changeSet.LoggedChange(dItem, item, nameof(Model.BulletinMessage.Heading));
                        changeSet.LoggedChange(dItem, item, nameof(Model.BulletinMessage.Content));
                        changeSet.LoggedChange(dItem, item, nameof(Model.BulletinMessage.OnNewPage));
                        changeSet.LoggedChange(dItem, item, nameof(Model.BulletinMessage.Active));
                        changeSet.LoggedChange(dItem, item, nameof(Model.BulletinMessage.Order));

                        // Edit stamps are set for every item, whether or not LoggedChange recorded
                        // any difference.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        result.Add(new Model.BulletinMessage(dItem));
                    }

                    //Log
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.BulletinMessage, FileType.DOF, null, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    foreach (Model.BulletinMessage res in result) res.RefreshIDs();
                }
            }

            return result;
        }

        public static async Task DeleteBulletinMessageAsync(int itemId, int requestorId)
        {
            await DeleteBulletinMessages([itemId], requestorId);
        }

        public static async Task DeleteBulletinMessages(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.CanAccessBulletin(itemIds, requestorId);

            DBModel.DO_BulletinMessage[] items = [];
            int? dofId = null;

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) //Modifying data
            {
                // IDs with no matching row are skipped; if none match, nothing is removed, dofId
                // stays null and the log loop below has no groups.
                items = await db.DO_BulletinMessages.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();

                if (items.Any())
                {
                    db.DO_BulletinMessages.RemoveRange(items);
                    await db.SaveChangesAsync();

                    //Ordering
                    int order = 1;
                    // Renumbering and the DOF lookup use the calendar of the first removed row.
                    int calendarId = items.FirstOrDefault()?.CalendarID ?? 0;

                    // Remaining messages in that calendar are renumbered from 1 in their current
                    // Order: orders 2, 5 and 9 become 1, 2 and 3. This runs after the delete is
                    // saved so removed rows are not counted.
                    foreach (var item in await db.DO_BulletinMessages.Where(p => p.CalendarID == calendarId).OrderBy(p => p.Order).ToArrayAsync())
                        item.Order = order++;

                    //Get DOF reference
                    dofId = (await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId))!.DOFID;

                    await db.SaveChangesAsync();
                }
            }

            //Log
            foreach (DBModel.DO_BulletinMessage[] item in items.GroupBy(a => a.CalendarID).Select(b => b.ToArray()))
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.BulletinMessage, FileType.DOF, dofId, nameof(DBModel.DO_BulletinMessage.Id), "{" + nameof(DBModel.DO_BulletinMessage.Heading) + "}", nameof(DBModel.DO_BulletinMessage.Id), nameof(DBModel.DO_BulletinMessage.Heading), item, requestorId);
        }
    }
}
