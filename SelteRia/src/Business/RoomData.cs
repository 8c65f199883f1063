/*
 * Manages a school's rooms: counting, listing, reading, checking codes, adding, updating, deleting
 * and archiving them, and importing them from a TDF file. A room belongs to a school through
 * SchoolRoom link rows, and every query here finds rooms through that link by school ID. Each
 * method opens its own primary TDSContext and materialises results before disposing it. Add,
 * update, delete, archive and import all end by calling UpdateOrders, which renumbers the school's
 * non-archived rooms to 1..n in their current Number order. Several methods first call
 * DataAccessSecurity with the requestor before touching data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.DataManagers;
using SelteRia.Model;
using ZenvaFen.Security.Errors;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace SelteRia.Business
{
    public class RoomData
    {
        /// <summary>
        /// Counts the school's room links whose room is not archived.
        /// </summary>
        public static async Task<int> CountRoom(int schoolId, int requestorId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolRooms.Include(a => a.Room).CountAsync(a => a.SchoolID == schoolId && !a.Room.IsArchived);
            }
        }

        /// <summary>
        /// ToArrayAsync runs the query while the context is still open; returning the deferred
        /// query would leave it bound to a disposed context.
        /// </summary>
        public static async Task<IEnumerable<Room>> GetRoomList(int schoolId, int requestorId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolRooms.Include(a => a.Room).Where(a => a.SchoolID == schoolId && !a.Room.IsArchived).Select(a => a.Room).ToArrayAsync();
            }
        }

        /// <summary>
        /// The archived counterpart of GetRoomList, filtered on IsArchived instead of its negation.
        /// </summary>
        public static async Task<IEnumerable<Room>> GetRoomArchives(int schoolId, int requestorId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolRooms.Include(a => a.Room).Where(a => a.SchoolID == schoolId && a.Room.IsArchived).Select(a => a.Room).ToArrayAsync();
            }
        }

        /// <summary>
        /// Returns true when another non-archived room in the same school has the code, ignoring
        /// case; for example "b12" matches a stored "B12" with a different ID. Passing the room's
        /// own ID excludes it, and archived rooms never block a code.
        /// </summary>
        public static async Task<bool> CodeInUse(string code, int id, int schoolId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolRooms.Include(a => a.Room).AnyAsync(a => a.SchoolID == schoolId && a.RoomID != id && !a.Room.IsArchived && a.Room.Code.ToLower() == code.ToLower());
            }
        }

        /// <summary>
        /// The access check runs before the query, which returns the room linked under roomId in
        /// any school, or null when no link exists.
        /// </summary>
        public static async Task<Room> GetRoom(int roomId, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(roomId, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				return await ctx.SchoolRooms.Include(a => a.Room).Where(a => a.RoomID == roomId).Select(a => a.Room).FirstOrDefaultAsync();
			}
        }

        public static async Task<IEnumerable<Room>> AddRoom(IEnumerable<Room> items, int schoolId, int requestorId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // One item with an ID above zero rejects the whole batch before anything is saved.
                if(items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");

                // A null Code or Name throws NullReferenceException here rather than
                // InvalidInputException.
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each room must have a code with at least 1 character");
                if (items.Any(a => a.Name.Length < 1)) throw new InvalidInputException("Each room must have a name with at least 1 characters");

                var codes = items.Select(a => a.Code).ToArray();
                // This duplicate test within the batch is case-sensitive, so "A1" and "a1" both
                // pass, unlike CodeInUse.
                if(codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each room must have a unique code");

                //Check for existing matches
                if(await ctx.SchoolRooms.Include(a => a.Room).AnyAsync(a => a.SchoolID == schoolId && !a.Room.IsArchived && codes.Contains(a.Room.Code))) throw new InvalidInputException("Each room must have a unique code");

				// campuses[0] below throws IndexOutOfRangeException if the school has no campuses
				// and an item has Site zero or below.
				var campuses = (await CampusData.ListCampus(schoolId, requestorId)).ToArray();

				foreach (var item in items)
                {
                    item.SchoolID = schoolId;
                    // A Site of zero or below falls back to the school's first listed campus.
                    item.Site = item.Site > 0 ? item.Site : campuses[0].ID;
                    item.CreatedBy = requestorId;
                    item.CreatedOn = DateTime.UtcNow;
                    item.EditedBy = requestorId;
                    item.EditedOn = DateTime.UtcNow;
                    item.RecycledBy = null;
                    item.RecycledOn = null;
                    // Without this link the room would be invisible to every school-filtered query
                    // in this class.
                    item.SchoolRooms.Add(new SchoolRoom() { SchoolID = schoolId });
                }
                await ctx.Rooms.AddRangeAsync(items);
                await ctx.SaveChangesAsync();
            }
            // Logging and renumbering happen after the save and outside the disposed context,
            // using the same item objects.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.Room, "ID", "Name", "Code", "Code", items, requestorId);

            // Passing items lets UpdateOrders write the final Number values back into the objects
            // returned to the caller.
            await UpdateOrders(schoolId, requestorId, items);

            return items;
        }

        public static async Task<IEnumerable<Room>> UpdateRoom(IEnumerable<Room> items, int schoolId, int requestorId)
        {
            // Access is checked for every item ID before any validation or database read.
            await DataAccessSecurity.CheckRoomAccess(items.Select(a => a.ID), requestorId);

            var logs = new TypedLogChangeSetCollection<Room>();

            var errors = new List<string>();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Only an ID of exactly zero is rejected here; negative IDs pass.
                if (items.Any(a => a.ID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");

                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each room must have a code with at least 1 character");
                if(items.Any(a => a.Name.Length < 1)) throw new InvalidInputException("Each room must have a name with at least 1 characters");

                var codes = items.Select(a => a.Code).ToArray();
                if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each room must have a unique code");

                //Check for existing matches
                var collisions = await ctx.SchoolRooms.Include(a => a.Room).Where(a => a.SchoolID == schoolId && !a.Room.IsArchived && codes.Contains(a.Room.Code)).Select(a => a.Room).ToArrayAsync();
                // A collision is a stored non-archived room carrying an item's code under a
                // different ID; for example, item 5 with "A1" against stored room 7 with "A1"
                // throws, while stored room 5 with "A1" does not.
                if (collisions.Any(a => items.Any(b => b.Code == a.Code && b.ID != a.ID))) throw new InvalidInputException("Each room must have a unique code");

                var ids = items.Select(a => a.ID).ToArray();
                // Only rooms linked to this school are loaded, so an item whose ID is not among
                // them is skipped at the null check without an error.
                var dbItems = await ctx.SchoolRooms.Include(a => a.Room).Where(a => a.SchoolID == schoolId && ids.Contains(a.RoomID)).Select(a => a.Room).ToArrayAsync();

                foreach (var item in items)
                {
                    // Only Code, Name, Notes, Site, Capacity and Number are passed to
                    // LoggedChange; other fields of item are not copied onto the tracked row here.
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    if (dbItem != null)
                    {
                        var changeSet = new TypedLogChangeSet<Room>(item.ID, item.Name, item.ID.ToString(), item);
                        changeSet.LoggedChange(dbItem, item, "Code");
                        changeSet.LoggedChange(dbItem, item, "Name");
                        changeSet.LoggedChange(dbItem, item, "Notes");
                        changeSet.LoggedChange(dbItem, item, "Site");
                        changeSet.LoggedChange(dbItem, item, "Capacity");
                        changeSet.LoggedChange(dbItem, item, "Number");

                        dbItem.EditedBy = requestorId;
                        dbItem.EditedOn = DateTime.UtcNow;
                        dbItem.RecycledBy = null;
                        dbItem.RecycledOn = null;
                        // Saving an edit also restores an archived room and clears its recycled
                        // fields.
                        dbItem.IsArchived = false;
                        logs.Add(changeSet);
                    }
                }
                if (errors.Any()) throw new System.Exception(string.Join('\n', errors));
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Room, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();

            }
            // Renumbering runs after the save and can replace the Number just written.
            await UpdateOrders(schoolId, requestorId, items);

            return items;
        }

        /// <summary>
        /// Loads non-archived rooms ordered by Number and assigns 1, 2, 3 and so on; for example
        /// Numbers 3, 7, 10 become 1, 2, 3. Only rooms whose Number differs get a change set and
        /// new edit stamps, and rooms with equal Numbers have no defined order between them.
        /// </summary>
        public static async Task UpdateOrders(int schoolId, int requestorId, IEnumerable<Room> items = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            var logs = new TypedLogChangeSetCollection<Room>();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var dbItems = await ctx.SchoolRooms.Include(a => a.Room).Where(a => a.SchoolID == schoolId && !a.Room.IsArchived).Select(a => a.Room).OrderBy(a => a.Number).ToArrayAsync();

                int index = 0;
                foreach (var dbItem in dbItems)
                {
                    index++;

                    if (dbItem.Number != index) //Needs updated
                    {
                        var changeSet = new TypedLogChangeSet<Room>(dbItem.ID, dbItem.Name, dbItem.Code, dbItem);
                        changeSet.LoggedChange(dbItem, "Number", index);
                        dbItem.EditedBy = requestorId;
                        dbItem.EditedOn = DateTime.UtcNow;
                        logs.Add(changeSet);

                        // The null-conditional lets callers that pass no items skip the
                        // write-back.
                        var item = items?.FirstOrDefault(a => a.ID == dbItem.ID);
                        if(item != null) item.Number = index;
                    }
                }
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Room, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();

            }


        }

        /// <summary>
        /// Rooms not linked to this school are skipped silently, and the survivors are renumbered
        /// afterwards.
        /// </summary>
        public static async Task DeleteRooms(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(itemIds, requestorId);

            var errors = new List<string>();

            IEnumerable<Room> dbItems;
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                //Room must exist, but it's not an error if not
                dbItems = await ctx.Rooms.Include(a => a.SchoolRooms).Where(a => a.SchoolRooms.Any(b => b.SchoolID == schoolId) && itemIds.Contains(a.ID)).ToArrayAsync();

                foreach (var room in dbItems)
                {
                    // Include loads every link of the room, so links to other schools are removed
                    // too before the room row itself.
                    foreach(var schoolLink in room.SchoolRooms) ctx.SchoolRooms.Remove(schoolLink);
                    ctx.Rooms.Remove(room);
                }
                if (errors.Any()) throw new System.Exception(string.Join('\n', errors));
                await ctx.SaveChangesAsync();
            }
            // dbItems was materialised inside the context, so it can still be logged after
            // disposal.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Room, "ID", "Name", "Code", "Code", dbItems, requestorId);

            await UpdateOrders(schoolId, requestorId);
        }

        /// <summary>
        /// Archived rooms keep their links and their old Number but drop out of UpdateOrders, so
        /// the remaining rooms close the gap.
        /// </summary>
        public static async Task ArchiveRooms(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(itemIds, requestorId);

            var errors = new List<string>();

            IEnumerable<Room> dbItems;
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {

                //Room must exist, but it's not an error if not
                dbItems = await ctx.Rooms.Include(a => a.SchoolRooms).Where(a => a.SchoolRooms.Any(b => b.SchoolID == schoolId) && itemIds.Contains(a.ID)).ToArrayAsync();

                foreach (var room in dbItems)
                {
                    room.EditedBy = requestorId;
                    room.EditedOn = DateTime.UtcNow;
                    room.IsArchived = true;
                }
                if (errors.Any()) throw new System.Exception(string.Join('\n', errors));
                await ctx.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Archive, Log.DataType.Room, "ID", "Name", "Code", "Code", dbItems, requestorId);

            await UpdateOrders(schoolId, requestorId);
        }

        /// <summary>
        /// Reads rooms from the TDF, matches them to the school's stored rooms by code, adds or
        /// updates each, optionally archives stored rooms the file did not match, and returns
        /// insert, update, archive and skip counts.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, Guid authenticationSession, ILogger logger, SchoolSetupOptions options = null)
        {
            var typeName = "Rooms";

            var tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
            var campuses = (await CampusData.ListCampus(schoolId, requestorId)).ToArray();

            var readerWriter = await tdfData.GetReaderWriter();
            var importRooms = readerWriter.ReadRooms();

            var result = new NORLAVEX_ImportLog();

            var addItems = new List<Room>();
            var updItems = new List<Room>();
            var arcItems = new List<Room>();

            var logs = new TypedLogChangeSetCollection<Room>();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Archived rooms are included, so a file row can match and restore one.
                var items = await ctx.Rooms.Include(a => a.SchoolRooms).Where(a => a.SchoolRooms.Any(b => b.SchoolID == schoolId)).ToArrayAsync();

                // Rows with a null or empty code are counted as skipped and removed before
                // matching.
                var skippedItems = importRooms.Where(a => string.IsNullOrEmpty(a.RoomCode));
                if (skippedItems.Any())
                {
                    result.SkippedItems.Add(new NORLAVEX_SkippedRecordCount() { Name = typeName, Count = skippedItems.Count(), Reason = "Empty Codes" });
                    importRooms = importRooms.Except(skippedItems).ToArray();
                }

                // This counter is shared by added and updated rows whose RoomNo is zero or below;
                // rows with RoomNo 0, 5, 0 get 1, 5, 2. Such numbers may collide, and UpdateOrders
                // resolves them afterwards.
                int index = 0;
                foreach (var item in importRooms)
                {
                    // Matching is exact and case-sensitive, and only against stored rooms, so two
                    // file rows with the same new code add two rooms.
                    var match = items.FirstOrDefault(a => a.Code == item.RoomCode);

                    // SiteNo is a 1-based position in the campus list; with three campuses, SiteNo
                    // 2 gives campuses[1].ID and SiteNo 4 or 0 gives 0.
                    var campusId = (item.SiteNo <= 0 || campuses.Length < item.SiteNo) ? 0 : campuses[item.SiteNo - 1].ID;

                    if (match == null)
                    {
                        var newItem = new Room()
                        {
                            SchoolID = schoolId,
                            Code = item.RoomCode,
                            Name = item.RoomName,
                            Notes = item.RoomNotes,
                            Site = campusId,
                            Number = (item.RoomNo <= 0) ? ++index : item.RoomNo,
                            Capacity = item.RoomSeats,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            IsArchived = false,
                            SchoolRooms = new List<SchoolRoom>(1)
                            {
                                new SchoolRoom()
                                {
                                    SchoolID = schoolId
                                }
                            }
                        };
                        ctx.Rooms.Add(newItem);
                        addItems.Add(newItem);
                    }
                    else
                    {
                        var changeSet = new TypedLogChangeSet<Room>(match.ID, match.Name, match.Code, match);
                        changeSet.LoggedChange(match, item, "Code", "RoomCode");
                        // Null name or notes keep the stored value and a zero campus keeps the
                        // stored site, but Capacity is always overwritten.
                        changeSet.LoggedChange(match, "Name", (item.RoomName ?? match.Name));
                        changeSet.LoggedChange(match, "Notes", (item.RoomNotes ?? match.Notes));
                        changeSet.LoggedChange(match, "Site", campusId > 0 ? campusId : match.Site);
                        changeSet.LoggedChange(match, "Number", (item.RoomNo <= 0) ? ++index : item.RoomNo);
                        changeSet.LoggedChange(match, "Capacity", (item.RoomSeats));

                        // A matched room is always un-archived, whatever its previous state.
                        match.IsArchived = false;
                        match.EditedOn = DateTime.UtcNow;
                        match.EditedBy = requestorId;
                        updItems.Add(match);
                        logs.Add(changeSet);
                    }
                }

                //Archive as needed
                if (options?.ArchiveExisting ?? false)
                {
                    // Rooms not matched by the file are archived; ones already archived are
                    // skipped and not counted.
                    foreach (var item in items.Where(a => !updItems.Contains(a)))
                    {
                        if (item.IsArchived) continue;
                        item.IsArchived = true;
                        item.EditedOn = DateTime.UtcNow;
                        item.EditedBy = requestorId;
                        arcItems.Add(item);
                    }
                }

                // Rooms are stored before the add and edit logs are built, and the second save
                // follows the log calls, which receive the same context.
                await ctx.SaveChangesAsync();
                if (addItems.Any())
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.Room, null, null, "ID", "Name", "Code", "Code", addItems, requestorId, ctx);
                if (updItems.Any())
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Room, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();

                result.UpsertCounts.Add(new NORLAVEX_UpsertCount() { Name = typeName, InsertCount = addItems.Count(), UpdateCount = updItems.Count(), ArchiveCount = arcItems.Count() });

            }
            // Renumbering runs after the import context is disposed, so its changes are not in the
            // returned counts.
            await UpdateOrders(schoolId, requestorId);

            return result;
        }
    }
}
