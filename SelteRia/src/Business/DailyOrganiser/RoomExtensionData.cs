/*
 * Static data-access operations for a daily-organiser calendar's room extensions: count, list,
 * fetch, insert or update, recycle, restore and delete. Each public method awaits a
 * DataAccessSecurity check for the requestor before touching the database, then opens its own
 * primary TDSContext, so no state is shared between calls. Single-item methods wrap the id or item
 * in an array and delegate to the batch method. Batch writes stamp the requestor and
 * DatesAndTimes.Now, save, and log under the DOF id of the first processed item's calendar.
 */
using System;
using static SelteRia.Business.ImportExport;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;

using Model = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business.DailyOrganiser
{
    public class RoomExtensionData
    {
        /// <summary>
        /// Counts Archive_Rooms rows whose Archive_TDID equals the ID of an archive that
        /// TDArchiveData.GetValidArchives returns for this calendar and date, built on the same
        /// context.
        /// </summary>
        public static async Task<int> GetRoomExtensionCount(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            int count = 0;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                count = await (from p in db.Archive_Rooms
                               join q in TDArchiveData.GetValidArchives(calendarId, date, db, false) on p.Archive_TDID equals q.ID
                               select p).CountAsync();
            }

            return count;
        }

        /// <summary>
        /// The calendar's room extensions, recycled ones included, with their archived rooms'
        /// codes and names.
        /// </summary>
        public static async Task<IEnumerable<RoomExtension>> GetRoomExtension_List(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Include(Room) loads the linked room so the RoomExtension constructor can read
                // its code and name. Rows are materialised while the context is still open, and
                // only then projected in memory.
                var data = await db.DO_RoomExtensions.Include(p => p.Room).Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();
                return data.Select(p => new RoomExtension(p)).ToArray();
            }
        }

        /// <summary>
        /// Null when no room extension has that id.
        /// </summary>
        public static async Task<RoomExtension> GetRoomExtension(int itemId, int requestorId)
        {
            // The single id is checked through the same batch validator the write methods use.
            await DataAccessSecurity.ValidateRoomExtensionAccess(new int[] { itemId }, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                DO_RoomExtension item = await db.DO_RoomExtensions.Include(p => p.Room).Where(p => p.Id.Equals(itemId)).FirstOrDefaultAsync();
                return item == null ? null : new RoomExtension(item);
            }
        }

        /// <summary>
        /// Passes no file type or file id, and returns the one result, or null when the batch
        /// returns none.
        /// </summary>
        public static async Task<RoomExtension> UpdateRoomExtension(RoomExtension item, int calendarId, int requestorId)
        {
            return (await UpdateRoomExtensions(new RoomExtension[] { item }, calendarId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Upsert: each item's row is looked up by ID and, if missing, created with creator,
        /// calendar and RoomID. RoomID is set only on a new row, so an existing row keeps its room.
        /// ExamCapacity is the one property handed to the change set.
        /// </summary>
        public static async Task<IEnumerable<RoomExtension>> UpdateRoomExtensions(IEnumerable<RoomExtension> items, int calendarId, FileType? fileType, int? fileId, int requestorId)
        {
            List<RoomExtension> result = new List<RoomExtension>();

            // An empty input returns an empty list with no access check and no database work.
            if (items.Any())
            {
                // Both the items' ids and the target calendar must pass, because a new row is
                // created under calendarId.
                await DataAccessSecurity.ValidateRoomExtensionAccess(items.Select(p => p.ID).ToArray(), requestorId);
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

                int? dofId = null;

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    TypedLogChangeSetCollection<RoomExtension> logs = new TypedLogChangeSetCollection<RoomExtension>();

                    foreach (RoomExtension item in items)
                    {
                        // The change set is keyed by the incoming item's ID, name and code text,
                        // and added to the collection before the row is loaded.
                        TypedLogChangeSet<RoomExtension> changeSet = new TypedLogChangeSet<RoomExtension>(item.ID, item.Name.ToString(), item.Code.ToString(), item);
                        logs.Add(changeSet);

                        DO_RoomExtension dItem = await (from p in db.DO_RoomExtensions.Where(p => p.Id.Equals(item.ID)) select p).FirstOrDefaultAsync();
                        if (dItem == null)
                        {
                            dItem = new DO_RoomExtension()
                            {
                                CreatedBy = requestorId,
                                CreatedOn = DatesAndTimes.Now,
                                CalendarID = calendarId,
                                RoomID = item.RoomID
                            };

                            // The new row has no Id until SaveChangesAsync runs. That is why the
                            // result items are refreshed after saving.
                            db.DO_RoomExtensions.Add(dItem);
                        }

                        changeSet.LoggedChange(dItem, item, nameof(RoomExtension.ExamCapacity));

                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;

                        // The result is built from the row before saving, so for new rows it does
                        // not yet hold the saved Id.
                        result.Add(new RoomExtension(dItem));

                        //grab DOF id once
                        dofId = dofId ?? await (from a in db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)) select a.DOFID).FirstOrDefaultAsync();
                    }

                    // The log call is given the same context and awaited before SaveChangesAsync.
                    // The dofId comes from the first item's own CalendarID, not from the
                    // calendarId argument.
                    await Log.LogTypedChangeSet<RoomExtension>(Log.Operation.Edit, Log.DataType.RoomExtension, FileType.DOF, dofId, logs, requestorId, db);
                    await db.SaveChangesAsync();

                    //necessary to repopulate after Save call above
                    foreach (RoomExtension item in result)
                    {
                        item.RefreshIDs();
                    }


                }
            }
            return result;
        }

        public static async Task RecycleRoomExtension(int itemId, int requestorId)
        {
            await RecycleRoomExtensions(new int[] { itemId }, requestorId);
        }


        /// <summary>
        /// Soft delete: rows stay but get RecycledOn and RecycledBy. Ids with no row are skipped,
        /// and a duplicate id matches its row only once.
        /// </summary>
        public static async Task RecycleRoomExtensions(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.ValidateRoomExtensionAccess(itemIds, requestorId);

            int? dofId = null;
            List<RoomExtension> items = new List<RoomExtension>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Contains on the id list becomes a single set query in Entity Framework, so all
                // rows are fetched in one round trip.
                var temp = await (from p in db.DO_RoomExtensions where itemIds.Contains(p.Id) select p).ToArrayAsync();
                foreach (DO_RoomExtension item in temp)
                {
                    // The snapshot is taken before the recycle stamps are set, so the log records
                    // each item as it was before recycling.
                    items.Add(new RoomExtension(item));

                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;

                    //grab DOF id once
                    dofId = dofId ?? await (from a in db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)) select a.DOFID).FirstOrDefaultAsync();
                }

                // Logging runs after this save and after the context is disposed, so a logging
                // failure does not undo the recycle.
                await db.SaveChangesAsync();
            }

            // The interpolated string yields "{Code}", because each doubled brace is a literal
            // brace around nameof(RoomExtension.Code). If no ids matched, dofId stays null and an
            // empty array is logged.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.RoomExtension,
               FileType.DOF, dofId,
               nameof(RoomExtension.ID),
               $"{{{nameof(RoomExtension.Code)}}}",
               nameof(RoomExtension.Code),
               nameof(RoomExtension.ExamCapacity),
               items.ToArray(), requestorId);
        }

        public static async Task RestoreRoomExtension(int itemId, int requestorId)
        {
            await RestoreRoomExtensions(new int[] { itemId }, requestorId);
        }


        /// <summary>
        /// Reverses recycling by clearing both recycle fields. The shared pattern is an id check, a
        /// single fetch, a save, and then MultiLog.
        /// </summary>
        public static async Task RestoreRoomExtensions(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.ValidateRoomExtensionAccess(itemIds, requestorId);
            int? dofId = null;
            List<RoomExtension> items = new List<RoomExtension>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var temp = await (from p in db.DO_RoomExtensions where itemIds.Contains(p.Id) select p).ToArrayAsync();
                foreach (DO_RoomExtension item in temp)
                {
                    // Snapshot before clearing, so the logged items still carry the recycle stamps
                    // being removed.
                    items.Add(new RoomExtension(item));
                    item.RecycledOn = null;
                    item.RecycledBy = null;

                    //grab DOF id once
                    dofId = dofId ?? await (from a in db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)) select a.DOFID).FirstOrDefaultAsync();
                }

                await db.SaveChangesAsync();
            }

            // Logged after the context is disposed, with the same id, "{Code}" caption and
            // Code/ExamCapacity fields as recycle.
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.RoomExtension,
                FileType.DOF, dofId,
                nameof(RoomExtension.ID),
                $"{{{nameof(RoomExtension.Code)}}}",
                nameof(RoomExtension.Code),
                nameof(RoomExtension.ExamCapacity),
                items.ToArray(), requestorId);
        }

        public static async Task DeleteRoomExtension(int itemId, int requestorId)
        {
            await DeleteRoomExtensions(new int[] { itemId }, requestorId);
        }


        /// <summary>
        /// Hard delete: the fetched rows are removed with RemoveRange. Ids without a row are
        /// skipped.
        /// </summary>
        public static async Task DeleteRoomExtensions(IEnumerable<int> itemIds, int requestorId)
        {
            await DataAccessSecurity.ValidateRoomExtensionAccess(itemIds, requestorId);
            int? dofId = null;
            List<RoomExtension> items = new List<RoomExtension>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var temp = await (from p in db.DO_RoomExtensions where itemIds.Contains(p.Id) select p).ToArrayAsync();
                foreach (var item in temp)
                {
                    // Each row is copied into a RoomExtension before removal, so its code and
                    // capacity can still be logged after the rows are gone.
                    items.Add(new RoomExtension(item));

                    //grab DOF id once
                    dofId = dofId ?? await (from a in db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)) select a.DOFID).FirstOrDefaultAsync();
                }

                // RemoveRange only marks the tracked rows; they leave the database at the
                // following SaveChangesAsync.
                db.DO_RoomExtensions.RemoveRange(temp);
                await db.SaveChangesAsync();
            }

            // Logging follows a successful save, so a failed delete throws before any delete entry
            // is written.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.RoomExtension,
                FileType.DOF, dofId,
                nameof(RoomExtension.ID),
                $"{{{nameof(RoomExtension.Code)}}}",
                nameof(RoomExtension.Code),
                nameof(RoomExtension.ExamCapacity),
                items.ToArray(), requestorId);
        }
    }
}
