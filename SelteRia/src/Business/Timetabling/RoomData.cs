/*
 * Reads, creates, updates and deletes timetable rooms that belong to a timetable file, opening an
 * Entity Framework context for each call. Each method that queries the database first awaits a
 * DataAccessSecurity check, either for the file or for the room ids. The single-item add, update
 * and delete methods wrap their batch versions. The batch add and update methods validate each
 * item, then either throw on the first invalid one or, when given a consumption id and a logger,
 * log it and skip it. Writes are staged on one context, logged through Log with that context, and
 * then saved in one SaveChangesAsync call, while deletes are logged after saving.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;

namespace SelteRia.Business.Timetabling
{
    public class RoomData
    {
        /// <summary>
        /// Counts every room row with this file id. RecycledOn is not filtered here, so recycled
        /// rooms are included, unlike the list method below.
        /// </summary>
        public async static Task<int> GetTT_RoomCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int response = 0;

            using (TDSContext db = new TDSContext())
            {
                response = await db.TT_Rooms
                    .Where(p => p.TT_FileID == fileId)
                    .CountAsync();
            }

            return response;
        }

        /// <summary>
        /// Returns the file's non-recycled rooms, each paired with its unavailable periods. Both
        /// queries are read into arrays first, so the join and the paging are done in memory, not
        /// in SQL.
        /// </summary>
        public async static Task<IEnumerable<TT_Room>> GetTT_Rooms_List(int fileId, int requestorId, int? page = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            List<TT_Room> items = new List<TT_Room>();

            using (TDSContext db = new TDSContext())
            {
                var roomItems = await db.TT_Rooms
                    .Where(a => a.TT_FileID == fileId
                        && !a.RecycledOn.HasValue)
                    .ToArrayAsync();

                var unavailables = await db.TT_RoomUnavailables
                    .Where(a => a.TT_FileID == fileId)
                    .ToArrayAsync();

                // A left outer join. Unavailables are grouped by room first, so each room matches
                // at most one group, and DefaultIfEmpty gives null for a room with none. Every
                // room therefore yields exactly one row, so the paging below counts rooms.
                var qry = roomItems.GroupJoin(
                    unavailables
                        .GroupBy(a => a.TT_RoomID)
                        .Select(b => new
                        {
                            TT_RoomID = b.Key,
                            Unavailables = b.ToArray()
                        }),
                    a => a.ID,
                    b => b.TT_RoomID,
                    (a, b) => new { a, b })
                    .SelectMany(a => a.b.DefaultIfEmpty(), (a, b) => new { Room = a.a, Unavailables = b });

                // Paging applies only when both values are given, and page is zero-based: page 2
                // with pageSize 10 skips 20 rooms and takes the next 10. There is no OrderBy, so
                // rows keep the order the array query returned.
                if (page.HasValue && pageSize.HasValue)
                {
                    qry = qry.Skip(page.Value * pageSize.Value).Take(pageSize.Value);
                }

                foreach (var item in qry)
                {
                    // A room with no group gets an empty array instead of null, so callers can
                    // enumerate its unavailables without a null check.
                    items.Add(new TT_Room(
                        item.Room,
                        item.Room.Room,
                        item.Unavailables?.Unavailables ?? new DBData.Primary.Model.TT_RoomUnavailable[] { }));
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// notRecycled picks which rooms are returned: true keeps rows with no RecycledOn, and
        /// false keeps only recycled rows. Ids that match no row are absent from the result, so it
        /// can be shorter than itemIds.
        /// </summary>
        public async static Task<IEnumerable<TT_Room>> GetTT_Rooms_List(IEnumerable<long> itemIds, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckTTRoomAccess(itemIds, requestorId);

            List<TT_Room> items = new List<TT_Room>();

            using (TDSContext db = new TDSContext())
            {
                var qry = await db.TT_Rooms.Where(p => itemIds.ToArray().Contains(p.ID) && p.RecycledOn.HasValue != notRecycled).ToArrayAsync();
                foreach (var item in qry)
                {
                    items.Add(new TT_Room(item));
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Returns null when no room has this id. The access check still runs first.
        /// </summary>
        public async static Task<TT_Room> GetTT_Room(long itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTRoomAccess(itemId, requestorId);

            TT_Room response = null;

            using (TDSContext db = new TDSContext())
            {
                var qry = await db.TT_Rooms.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();
                if (qry != null)
                {
                    response = new TT_Room(qry);
                }
            }

            return response;
        }

        /// <summary>
        /// Builds an unsaved room in memory with the given code, an empty name and notes, zero
        /// capacity, and creation and edit stamps for the requestor. Nothing is written and no
        /// access check is made. The room still needs a name before AddTT_Rooms will accept it.
        /// </summary>
        public static TT_Room GetNewTT_Room(string code, int requestorId)
        {
            return new TT_Room(new DBData.Primary.Model.TT_Room
            {
                Room = new DBData.Primary.Model.Room
                {
                    Code = code,
                    Name = "",
                    Notes = string.Empty,
                    Capacity = 0,
                    CreatedBy = requestorId,
                    EditedBy = requestorId,
                    CreatedOn = DatesAndTimes.Now,
                    EditedOn = DatesAndTimes.Now
                }
            });
        }

        /// <summary>
        /// Without a consumption id, an invalid room throws inside AddTT_Rooms rather than being
        /// skipped, so the result here is the added room.
        /// </summary>
        public async static Task<TT_Room> AddTT_Room(TT_Room item, int fileId, int requestorId)
        {
            return (await AddTT_Rooms(new TT_Room[] { item }, fileId, requestorId))
                .FirstOrDefault();
        }

        /// <summary>
        /// Validates each incoming room, stages the valid ones on one context and saves them
        /// together. An empty input returns an empty list without an access check or any database
        /// call.
        /// </summary>
        public async static Task<IEnumerable<TT_Room>> AddTT_Rooms(IEnumerable<TT_Room> items, int fileId, int requestorId, int? consumptionId = null, ILogger errorLogger = null)
        {
            var response = new List<TT_Room>();

            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (TDSContext db = new TDSContext())
                {
                    db.Database.SetCommandTimeout(600);

                    // Looked up once for the whole batch and stamped on every added room. If no
                    // file row matches, this is the type's default value.
                    var schoolId = await db.TT_Files
                        .Where(a => a.ID == fileId)
                        .Select(a => a.SchoolID)
                        .FirstOrDefaultAsync();

                    foreach (var item in items)
                    {
                        var exceptionMessage = string.Empty;

                        // The checks run in order and build one message, so every problem with an
                        // item is reported together. This first check assigns the message, and
                        // each later check appends with a leading space, which Trim removes if
                        // that text starts the message.
                        if (item.ID > 0)
                        {
                            exceptionMessage = "An existing room cannot be added, it must be updated.";
                        }

                        // EXCEPTIONS
                        if (response.Any(r => r.Code == item.Code) || await db.TT_Rooms
                            .Where(a => a.Room.Code == item.Code
                                && a.TT_FileID == fileId
                                && !a.RecycledOn.HasValue)
                            .AnyAsync())
                        {
                            // A code counts as taken if an earlier item in this same batch was
                            // accepted with it, or if a non-recycled room in this file already has
                            // it in the database. For example, with two items both coded R101 in
                            // one batch, the first is accepted and the second is rejected.
                            exceptionMessage += " The given code is currently in use by another room, please enter a unique name.";
                        }

                        if (item.Code == null || item.Code.Length == 0)
                        {
                            exceptionMessage += " Rooms must have a code.";
                        }

                        // A null code fails this length test because the null-conditional
                        // comparison is false, so it only produces the missing-code message.
                        if (item.Code?.Length > 30)
                        {
                            exceptionMessage += " Room codes may only be up to 30 characters long.";
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            exceptionMessage += " Rooms must have a name.";
                        }

                        if (item.Name?.Length > 60)
                        {
                            exceptionMessage += " Room names may only be up to 60 characters long.";
                        }

                        if (item.Notes.Length > 80)
                        {
                            exceptionMessage += " Room notes may only be up to 80 characters long.";
                        }

                        // A non-empty message causes a skip only during an import, which means a
                        // consumption id and a logger were both passed. Otherwise an exception is
                        // thrown, and only a valid item goes on to be added.
                        if (!string.IsNullOrEmpty(exceptionMessage)
                            && consumptionId.HasValue
                            && errorLogger != null)
                        {
                            errorLogger.LogWarning(
                                $"LISS Provider: ({CallContext.GetData("dbName")}) " +
                                $"{consumptionId.Value}, " +
                                $"Message: Room was skipped due to {exceptionMessage.Trim()}");

                            // The skipped item is neither added to the context nor returned.
                            continue;
                        }
                        else if (!string.IsNullOrEmpty(exceptionMessage))
                        {
                            // Throwing here leaves the whole batch unsaved, because
                            // SaveChangesAsync below has not yet run.
                            throw new Exception(exceptionMessage.Trim());
                        }
                        else
                        {
                            // Creation and edit details are stamped only when HasData is false.
                            // Otherwise the values already on the item are kept.
                            if (!item.HasData)
                            {
                                item.CreatedOn = DatesAndTimes.Now;
                                item.CreatedBy = requestorId;
                                item.EditedOn = DatesAndTimes.Now;
                                item.EditedBy = requestorId;
                            }

                            item.SchoolID = schoolId;
                            item.FileID = fileId;

                            // Takes the highest Number among this file's rooms in the database,
                            // recycled ones included, and adds one. For example, a highest of 7
                            // gives 8. The Any check makes a file with no rooms start at 1 instead
                            // of calling MaxAsync over no rows.
                            item.Number = await db.TT_Rooms
                                .Where(a => a.TT_FileID.Equals(fileId))
                                .AnyAsync()
                                ? await db.TT_Rooms
                                    .Where(a => a.TT_FileID.Equals(fileId))
                                    .Select(a => a.Room.Number)
                                    .MaxAsync() + 1
                                : 1;

                            // The response wraps the same entity that is added to the context.
                            var data = item.Data;

                            db.TT_Rooms.Add(data);

                            response.Add(new TT_Room(data));
                        }
                    }

                    // Called before SaveChangesAsync with the same context, and passed only the
                    // accepted rooms.
                    await Log.MultiLog(
                        Log.Operation.Add,
                        Log.DataType.TTRoom,
                        null,
                        null,
                        "RoomID",
                        null,
                        "{Name}",
                        "Code",
                        "Code",
                        response
                            .ToArray(),
                        requestorId,
                        schoolId,
                        db);

                    await db.SaveChangesAsync();

                    foreach (var item in response)
                    {
                        // Runs after the save, once Entity Framework has filled in the
                        // database-generated keys on the added entities.
                        item.RefreshIDs();
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Wraps UpdateTT_Rooms for one room. Without a consumption id, an invalid room throws
        /// instead of being skipped.
        /// </summary>
        public async static Task<TT_Room> UpdateTT_Room(TT_Room item, int requestorId)
        {
            return (await UpdateTT_Rooms(new TT_Room[] { item }, requestorId))
                .FirstOrDefault();
        }

        /// <summary>
        /// Validates each room against its stored row, records changes for the edit log, syncs its
        /// unavailable periods, and then saves the whole batch at once. An empty input returns an
        /// empty list with no access check.
        /// </summary>
        public async static Task<IEnumerable<TT_Room>> UpdateTT_Rooms(IEnumerable<TT_Room> items, int requestorId, int? consumptionId = null, ILogger errorLogger = null)
        {
            var result = new List<TT_Room>();

            if (items.Any())
            {
                // The access check covers every incoming id before any row is loaded.
                await DataAccessSecurity.CheckTTRoomAccess(items.Select(p => p.ID).ToArray(), requestorId);
                List<DBData.Primary.Model.TT_Room> dbItems = new List<DBData.Primary.Model.TT_Room>();

                using (TDSContext db = new TDSContext())
                {
                    db.Database.SetCommandTimeout(600);

                    TypedLogChangeSetCollection<TT_Room> logs = new TypedLogChangeSetCollection<TT_Room>();

                    foreach (var item in items)
                    {
                        string exceptionMessage = string.Empty;

                        // The stored row is loaded first because its file id scopes the code check
                        // and its Room supplies the old values for the change log.
                        var temp = await db.TT_Rooms.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();
                        var dItem = temp;

                        // EXCEPTIONS
                        if (item.ID == 0)
                        {
                            exceptionMessage = "A new room cannot be updated, it must be inserted.";
                        }

                        // Uniqueness is checked within the stored row's file and excludes the room
                        // itself, so keeping an unchanged code passes.
                        if (await db.TT_Rooms
                            .Where(a => a.Room.Code == item.Code
                                && a.TT_FileID == dItem.TT_FileID
                                && a.ID != item.ID
                                && !a.RecycledOn.HasValue)
                            .AnyAsync())
                        {
                            exceptionMessage += " The given code is currently in use by another room, please enter a unique name.";
                        }

                        if (item.Code == null || item.Code.Length == 0)
                        {
                            exceptionMessage += " Rooms must have a code.";
                        }

                        if (item.Code?.Length > 30)
                        {
                            exceptionMessage += " Room codes may only be up to 30 characters long.";
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            exceptionMessage += " Rooms must have a name.";
                        }

                        if (item.Name?.Length > 60)
                        {
                            exceptionMessage += " Room names may only be up to 60 characters long.";
                        }

                        if (item.Notes.Length > 80)
                        {
                            exceptionMessage += " Room notes may only be up to 80 characters long.";
                        }

                        // With a consumption id and a logger, an invalid room is only logged and
                        // never reaches the else branch. It is left out of the change log, the
                        // unavailable sync and the result.
                        if (!string.IsNullOrEmpty(exceptionMessage)
                            && consumptionId.HasValue
                            && errorLogger != null)
                        {
                            errorLogger.LogWarning(
                                $"LISS Provider: ({CallContext.GetData("dbName")}) " +
                                $"{consumptionId.Value}, " +
                                $"Message: Room with id = {item.ID} was skipped due to {exceptionMessage.Trim()}");
                        }
                        else if (!string.IsNullOrEmpty(exceptionMessage))
                        {
                            throw new Exception(exceptionMessage.Trim());
                        }
                        else
                        {
                            TypedLogChangeSet<TT_Room> changeSet = new TypedLogChangeSet<TT_Room>(
                            item.ID,
                            item.ID.ToString(),
                            item.ID.ToString(),
                            item);

                            logs.Add(changeSet);
                            
                            // Compares these five fields of the stored Room with the incoming item
                            // for the edit log.
                            changeSet.LoggedChange(dItem.Room, item, nameof(TT_Room.Code));
                            changeSet.LoggedChange(dItem.Room, item, nameof(TT_Room.Name));
                            changeSet.LoggedChange(dItem.Room, item, nameof(TT_Room.Capacity));
                            changeSet.LoggedChange(dItem.Room, item, nameof(TT_Room.Site));
                            changeSet.LoggedChange(dItem.Room, item, nameof(TT_Room.Notes));
                            
                            // These are the period ids the room should keep. Any stored
                            // unavailable row whose period is missing from this list is removed
                            // below.
                            var unavailableLinkIds = item.Unavailables.Select(a => a.PeriodID).ToArray();
                            
                            var existingUnavailables = await db.TT_RoomUnavailables.Where(a => a.TT_RoomID.Equals(item.ID)).ToArrayAsync();
                            
                            // Three steps sync the unavailable rows. Matching periods take the
                            // inbound reason, inbound entries with LinkID 0 are added, and stored
                            // rows for periods no longer listed are deleted. For example, with
                            // stored periods 3 and 5 and inbound periods 5 and a new 8, period 5
                            // is updated, 8 is added and 3 is removed.
                            foreach (var subItem in existingUnavailables.Join(item.Unavailables, a => a.TT_PeriodID, b => b.PeriodID, (a, b) => new { Exitsing = a, Inbound = b }))
                            {
                                subItem.Exitsing.Reason = subItem.Inbound.Reason;
                            }
                            
                            foreach (var subItem in item.Unavailables
                                .Where(a => a.LinkID == 0))
                            {
                                // The new row is linked through the stored entity rather than an
                                // id, and takes its file id from the incoming item.
                                db.TT_RoomUnavailables.Add(new DBData.Primary.Model.TT_RoomUnavailable
                                {
                                    TT_FileID = item.FileID,
                                    TT_PeriodID = subItem.PeriodID,
                                    TT_Room = dItem,
                                    Reason = subItem.Reason
                                });
                            }
                            
                            // This query reads the database, so the rows added just above are not
                            // in it. Their periods are also in the keep list.
                            var removeUnavailables = db.TT_RoomUnavailables.Where(a => a.TT_RoomID.Equals(item.ID) && !unavailableLinkIds.Contains(a.TT_PeriodID));
                            db.TT_RoomUnavailables.RemoveRange(await removeUnavailables.ToArrayAsync());

                            dbItems.Add(dItem);
                        }
                    }

                    await Log.LogTypedChangeSet(
                        Log.Operation.Edit,
                        Log.DataType.TTRoom,
                        null,
                        null,
                        logs,
                        requestorId,
                        db: db);

                    // One save covers every valid room in the batch together with its unavailable
                    // rows.
                    await db.SaveChangesAsync();

                    // Results are built from the stored entities after the save, so they show the
                    // saved values rather than the incoming objects.
                    foreach (var dItem in dbItems)
                    {
                        var item = new TT_Room(dItem);
                        item.RefreshIds();
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deleting one id goes through the batch method, so an id that matches no room is simply
        /// ignored.
        /// </summary>
        public async static Task DeleteTT_Room(long itemId, int requestorId)
        {
            await DeleteTT_Rooms(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Removes the rows outright rather than setting RecycledOn. Ids that match no row are
        /// ignored.
        /// </summary>
        public async static Task DeleteTT_Rooms(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTTRoomAccess(itemIds, requestorId);

            List<TT_Room> items = new List<TT_Room>();

            using (TDSContext db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);

                var temp = await db.TT_Rooms.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
                // Each room is wrapped before removal so that the delete log below still has its
                // values.
                foreach (var item in temp)
                {
                    items.Add(new TT_Room(item));
                }
                db.TT_Rooms.RemoveRange(temp);

                await db.SaveChangesAsync();
            }

            // Logged after the save and without a context, so a failed save throws before anything
            // is logged.
            await Log.MultiLog(
                Log.Operation.Delete,
                Log.DataType.TTRoom,
                null,
                null,
                "ID",
                "{Name}",
                "ID",
                "ID",
                items.ToArray(),
                requestorId);
        }
    }
}
