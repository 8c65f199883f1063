/*
 * Reads and writes a school's rooms and faculties, turning database rows (Room, Faculty, Archive_
 * entities) into TDS_Room and NORLAVEX_Faculty wrappers on the way out and taking those wrappers
 * back in for saves. Every method that touches the database first awaits a DataAccessSecurity
 * check, then opens its own TDSContext and disposes it before returning. Single-item methods
 * mostly wrap their argument in a one-element array and delegate to a batch method. Removal comes
 * in two strengths: recycling sets RecycledOn and RecycledBy and restoring clears them, while
 * delete removes the rows; the notRecycled flag on the read methods picks which of the two recycle
 * states is returned. The "{New Code}" placeholder created by GetNewRoom is shared with AddRooms
 * and UpdateRooms, which both swap it for the first five characters of the room key.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using Faculty = SelteRia.DBData.Primary.Model.Faculty;
using Room = SelteRia.DBData.Primary.Model.Room;

namespace SelteRia.Business
{
    public partial class TimetableData
    {
        #region Room functions
        /// <summary>
        /// Counts the school's rooms in one recycle state. The filter RecycledOn.HasValue !=
        /// notRecycled keeps unrecycled rows when notRecycled is true, because HasValue false
        /// differs from true. When notRecycled is false it keeps only recycled rows. The query runs
        /// only after the access check has completed.
        /// </summary>
        public static async Task<long> GetRoomCount(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            long rooms = 0;

            using (TDSContext db = new TDSContext())
            {
                rooms = await db.Rooms.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled).Distinct().CountAsync();
            }

            return rooms;
        }

        /// <summary>
        /// Paging applies only when both pageIndex and pageSize are given; if either is null, the
        /// whole filtered set comes back. pageIndex is zero-based, so pageIndex 2 with pageSize 10
        /// skips 20 rows and takes rows 21 to 30.
        /// </summary>
        public static async Task<IEnumerable<TDS_Room>> GetRoomList(int schoolId, bool notRecycled, int requestorId, int? pageIndex = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<TDS_Room> roomList = new List<TDS_Room>();

            using (TDSContext db = new TDSContext())
            {
                IQueryable<Room> query = db.Rooms
                                            .Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled);
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    query = query.Skip((pageIndex.Value) * pageSize.Value).Take(pageSize.Value);
                }

                // The filtered rows are fetched in one query and then each row is wrapped in a new
                // TDS_Room.
                foreach (var item in await query.ToArrayAsync())
                {
                    roomList.Add(new TDS_Room(item));
                }
            }

            return roomList;
        }

        /// <summary>
        /// An empty roomIds returns an empty list without calling the access check or opening a
        /// context. Otherwise only rooms that both match an ID and are in the requested recycle
        /// state come back. The result can therefore be shorter than roomIds, and IDs with no row
        /// are not reported.
        /// </summary>
        public static async Task<IEnumerable<TDS_Room>> GetRoomList(IEnumerable<int> roomIds, bool notRecycled, int requestorId)
        {
            List<TDS_Room> roomList = new List<TDS_Room>();

            if (roomIds.Any())
            {
                await DataAccessSecurity.CheckRoomAccess(roomIds, requestorId);

                using (TDSContext db = new TDSContext())
                {
                    foreach (var item in await db.Rooms.Where(p => roomIds.ToArray().Contains(p.ID) && p.RecycledOn.HasValue != notRecycled).ToArrayAsync())
                    {
                        roomList.Add(new TDS_Room(item));
                    }
                }
            }

            return roomList;
        }

        /// <summary>
        /// Works like the overload above but has no recycle filter, so recycled and active rooms
        /// are both returned. The list is converted to an array before it is returned.
        /// </summary>
        public static async Task<IEnumerable<TDS_Room>> GetRoomList(IEnumerable<int> roomIds, int requestorId)
        {
            List<TDS_Room> roomList = new List<TDS_Room>();

            if (roomIds.Any())
            {
                await DataAccessSecurity.CheckRoomAccess(roomIds, requestorId);

                using (TDSContext db = new TDSContext())
                {
                    foreach (var item in await db.Rooms.Where(p => roomIds.ToArray().Contains(p.ID)).ToArrayAsync())
                    {
                        roomList.Add(new TDS_Room(item));
                    }
                }
            }

            return roomList.ToArray();
        }

        /// <summary>
        /// Always pages, with a zero-based pageIndex: pageIndex 0 with pageSize 25 returns the
        /// first 25 matching rooms. Distinct is applied before Skip and Take.
        /// </summary>
        public static async Task<IEnumerable<TDS_Room>> GetRoomListPaged(int schoolId, bool notRecycled, int pageIndex, int pageSize, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<TDS_Room> roomList = new List<TDS_Room>();

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Rooms.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled).Distinct().Skip(pageIndex * pageSize).Take(pageSize).ToArrayAsync())
                {
                    roomList.Add(new TDS_Room(item));
                }
            }

            return roomList;
        }

        /// <summary>
        /// Returns all rooms for the specified school
        /// </summary>
        /// <param name="schoolId">The school Id to get all rooms for</param>
        /// <param name="notRecycled">Indicates if recycled or un-recycled rooms should be returned - true = un-recycled only, false = recycled only</param>
        /// <returns>A collection of the rooms</returns>
        public static async Task<IEnumerable<TDS_Room>> GetAllRooms(int schoolId, bool notRecycled, int requestorId)
        {
            // Unlike GetRoomList, this has no paging and returns the full filtered set for the
            // school as an array.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<TDS_Room> roomList = new List<TDS_Room>();

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Rooms.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled).ToArrayAsync())
                {
                    roomList.Add(new TDS_Room(item));
                }
            }

            return roomList.ToArray();
        }

        /// <summary>
        /// Returns a collection of rooms from the IDs provided
        /// </summary>
        /// <param name="roomIds">The room Ids to get the details for</param>
        /// <param name="notRecycled">Indicates if recycled or un-recycled rooms should be returned - true = un-recycled only, false = recycled only</param>
        /// <returns>A collection of the rooms</returns>
        public static async Task<IEnumerable<TDS_Room>> GetRoomCollection(IEnumerable<int> roomIds, bool notRecycled, int requestorId)
        {
            // There is no empty-input shortcut here: the access check runs even when roomIds is
            // empty, and the query then returns an empty list.
            await DataAccessSecurity.CheckRoomAccess(roomIds, requestorId);

            List<TDS_Room> roomSet = new List<TDS_Room>();

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Rooms.Where(p => roomIds.ToArray().Contains(p.ID) && p.RecycledOn.HasValue != notRecycled).ToArrayAsync())
                {
                    roomSet.Add(new TDS_Room(item));
                }
            }
            return roomSet;
        }

        /// <summary>
        /// Returns a specified room
        /// </summary>
        /// <param name="roomId">The room Id</param>
        /// <returns>The room</returns>
        public static async Task<TDS_Room> GetRoom(int roomId, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(roomId, requestorId);

            // An ID with no matching row leaves this null, so the caller receives null rather than
            // an exception.
            TDS_Room room = null;

            using (TDSContext db = new TDSContext())
            {
                Room roomData = await db.Rooms.Where(p => p.ID.Equals(roomId)).FirstOrDefaultAsync();
                if (roomData != null)
                {
                    room = new TDS_Room(roomData);
                }
            }

            return room;
        }

        /// <summary>
        /// Returns the name and capacity joined by a semicolon: a room named Lab 1 with capacity 30
        /// gives "Lab 1;30". An unmatched ID gives an empty string, and the string is rebuilt for
        /// each row read, so the last row wins.
        /// </summary>
        public static async Task<string> GetRoomDetails(int roomId, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(roomId, requestorId);

            string roomInfo = string.Empty;

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Rooms.Where(p => p.ID.Equals(roomId)).ToArrayAsync())
                {
                    roomInfo = string.Format("{0};{1}", item.Name, item.Capacity);
                }
            }

            return roomInfo;
        }

        /// <summary>
        /// Builds an unsaved room wrapper with a fresh key, zero capacity and the "{New Code}"
        /// placeholder as its code. It neither touches the database nor runs an access check. The
        /// placeholder is replaced later, when AddRooms or UpdateRooms sees it.
        /// </summary>
        public static TDS_Room GetNewRoom(int schoolId, int requestorId)
        {
            return new TDS_Room(new Room()
            {
                SchoolID = schoolId,
                Key = Guid.NewGuid(),
                Code = "{New Code}",
                Name = "",
                Notes = string.Empty,
                Capacity = 0,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            });
        }

        /// <summary>
        /// Creates a default room through GetNewRoom and saves it with tdsLink set to true, so a
        /// TDSRoom link row is written for it as well.
        /// </summary>
        public async static Task<TDS_Room> AddRoom(int schoolId, int requestorId)
        {
            return await TimetableData.AddRoom(TimetableData.GetNewRoom(schoolId, requestorId), schoolId, true, requestorId);
        }

        /// <summary>
        /// Passes null for fileType and fileId, so the resulting log entry is tied to no import
        /// file.
        /// </summary>
        public async static Task<TDS_Room> AddRoom(TDS_Room room, int schoolId, bool tdsLink, int requestorId)
        {
            return await AddRoom(room, schoolId, null, null, tdsLink, requestorId);
        }

        /// <summary>
        /// Wraps the room in a one-element array. AddRooms returns one wrapper per input room, so
        /// FirstOrDefault yields the saved room unless the call throws.
        /// </summary>
        public async static Task<TDS_Room> AddRoom(TDS_Room room, int schoolId, FileType? fileType, int? fileId, bool tdsLink, int requestorId)
        {
            return (await AddRooms(new TDS_Room[] { room }, schoolId, fileType, fileId, tdsLink, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Stages every room in one context and commits them with a single SaveChangesAsync, so a
        /// failing save writes none of the batch. An empty mRooms returns an empty list without an
        /// access check. The caller's objects are changed in place (audit fields, key, code), while
        /// the returned list holds new wrappers around the same entity rows.
        /// </summary>
        public async static Task<IEnumerable<TDS_Room>> AddRooms(IEnumerable<TDS_Room> mRooms, int schoolId, FileType? fileType, int? fileId, bool tdsLink, int requestorId)
        {
            List<TDS_Room> returnRooms = new List<TDS_Room>();

            if (mRooms.Any())
            {
                 await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (TDSContext db = new TDSContext())
                {
                    foreach (TDS_Room importRoom in mRooms)
                    {
                        // The audit fields are overwritten for every room, so any creator or times
                        // supplied by the caller are replaced by the requestor and the current
                        // time.
                        importRoom.CreatedBy = requestorId;
                        importRoom.CreatedOn = DatesAndTimes.Now;
                        importRoom.EditedBy = requestorId;
                        importRoom.EditedOn = DatesAndTimes.Now;

                        // Rooms arriving without a key get a new one; a key that is already set is
                        // kept.
                        if (importRoom.RoomKey == Guid.Empty)
                        {
                            importRoom.RoomKey = Guid.NewGuid();
                        }
                        // Only a code exactly equal to the placeholder is changed, to the first
                        // five characters of the key's string form: a key printed as 3f2a9c1e-...
                        // gives the code 3f2a9. The key is settled above first, so this never
                        // reads an empty key.
                        if (importRoom.Code == "{New Code}")
                        {
                            importRoom.Code = importRoom.Code.Replace("{New Code}", importRoom.RoomKey.ToString().Substring(0, 5));
                        }

                        Room roomData = importRoom.RoomData;
                        db.Rooms.Add(roomData);

                        // The link row references the Room entity itself rather than an ID,
                        // because the room has no database ID before the save. The context inserts
                        // both rows and fills in the reference.
                        if (tdsLink)
                        {
                            db.TDSRooms.Add(new TDSRoom() { SchoolID = schoolId, Room = roomData });
                        }

                        // The wrapper is built around the entity that was just added, so once the
                        // save has run it sees the generated ID.
                        returnRooms.Add(new TDS_Room(roomData));
                    }

                    // The log call receives the same context before SaveChangesAsync, so anything
                    // it adds to that context is committed together with the rooms. It is given
                    // the caller's room objects, not the returned wrappers.
                    await SelteRia.Logging.Log.MultiLog(Log.Operation.Add, Log.DataType.Room, fileType, fileId, "ID", null, "Name", "Code", "Code", mRooms.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    // Database-generated IDs exist only after SaveChangesAsync, which is why
                    // RefreshIds runs at this point and not inside the loop above.
                    foreach (TDS_Room room in returnRooms)
                    {
                        room.RefreshIds();
                    }

                }
            }

            return returnRooms;
        }

        /// <summary>
        /// Passes null file details and takes the single result of the batch method.
        /// </summary>
        public async static Task<TDS_RoomsArchive> AddArchiveRoom(TDS_RoomsArchive room, int schoolId, int requestorId)
        {
            return await AddArchiveRoom(room, null, null, schoolId, requestorId);
        }

        public async static Task<TDS_RoomsArchive> AddArchiveRoom(TDS_RoomsArchive room, FileType? fileType, int? fileId, int schoolId, int requestorId)
        {
            return (await AddArchiveRooms(new TDS_RoomsArchive[] { room }, fileType, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Unlike AddRooms, nothing is stamped or generated here: archive rows are stored exactly
        /// as given. Access is checked against the distinct archive IDs in the batch, so rooms from
        /// archives 7, 7 and 9 give the check [7, 9]. An empty input returns an empty list without
        /// a check.
        /// </summary>
        public async static Task<IEnumerable<TDS_RoomsArchive>> AddArchiveRooms(IEnumerable<TDS_RoomsArchive> mRooms, FileType? fileType, int? fileId, int schoolId, int requestorId)
        {
            List<TDS_RoomsArchive> returnRooms = new List<TDS_RoomsArchive>();

            if (mRooms.Any())
            {
                await DataAccessSecurity.CheckTDArchivesAccessAsync(mRooms.Select(p => p.TDArchiveID).Distinct().ToArray(), requestorId);

                using (TDSContext db = new TDSContext())
                {
                    foreach (TDS_RoomsArchive importRoom in mRooms)
                    {
                        Archive_Room roomData = importRoom.RoomData;
                        db.Archive_Rooms.Add(roomData);

                        returnRooms.Add(new TDS_RoomsArchive(roomData));
                    }

                    // Logged as RoomArchive through the same context ahead of the single save,
                    // after which RefreshIds picks up the generated IDs.
                    await SelteRia.Logging.Log.MultiLog(Log.Operation.Add, Log.DataType.RoomArchive, fileType, fileId, "ID", null, "Name", "Code", "Code", mRooms.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    foreach (TDS_RoomsArchive room in returnRooms)
                    {
                        room.RefreshIds();
                    }

                }
            }

            return returnRooms;
        }

        /// <summary>
        /// Passes null file details through to the batch update.
        /// </summary>
        public async static Task<TDS_Room> UpdateRoom(TDS_Room room, int requestorId)
        {
            return await UpdateRoom(room, null, null, requestorId);
        }

        public async static Task<TDS_Room> UpdateRoom(TDS_Room room, FileType? fileType, int? fileId, int requestorId)
        {
            return (await UpdateRooms(new TDS_Room[] { room }, fileType, fileId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Loads each stored room by ID and applies the incoming room to it in one context; a
        /// single SaveChangesAsync at the end commits the whole batch. An empty input returns an
        /// empty list without an access check. The returned wrappers are built from the stored
        /// rows, not from the incoming objects.
        /// </summary>
        public async static Task<IEnumerable<TDS_Room>> UpdateRooms(IEnumerable<TDS_Room> rooms, FileType? fileType, int? fileId, int requestorId)
        {
            List<TDS_Room> returnRooms = new List<TDS_Room>();

            if (rooms.Any())
            {
                // Each incoming ID is cast to int for the access check.
                await DataAccessSecurity.CheckRoomAccess(rooms.Select(p => ((int)p.ID)).ToArray(), requestorId);

                using (TDSContext db = new TDSContext())
                {
                    TypedLogChangeSetCollection<TDS_Room> logs = new TypedLogChangeSetCollection<TDS_Room>();

                    foreach (TDS_Room room in rooms)
                    {
                        // The change set is keyed by the incoming room's ID, name and code, so the
                        // log describes the room as it was submitted.
                        TypedLogChangeSet<TDS_Room> changeSet = new TypedLogChangeSet<TDS_Room>(room.ID, room.Name, room.Code, room);
                        Room currRoom = await db.Rooms.Where(p => p.ID.Equals(room.ID)).FirstOrDefaultAsync();
                        if (currRoom != null)
                        {
                            // As in AddRooms, a code still equal to the placeholder becomes the
                            // first five characters of the room key before the Code comparison
                            // below sees it.
                            if (room.Code == "{New Code}")
                            {
                                room.Code = room.Code.Replace("{New Code}", room.RoomKey.ToString().Substring(0, 5));
                            }
                            // Each LoggedChange call receives the stored row, the incoming room
                            // and a property name. The last call pairs the entity's Key with the
                            // wrapper's RoomKey because the two types name that property
                            // differently. The edit stamps are not among these properties and are
                            // set directly below.
                            changeSet.LoggedChange(currRoom, room, "Code");
                            changeSet.LoggedChange(currRoom, room, "Name");
                            changeSet.LoggedChange(currRoom, room, "Site");
                            changeSet.LoggedChange(currRoom, room, "Notes");
                            changeSet.LoggedChange(currRoom, room, "Capacity");
                            changeSet.LoggedChange(currRoom, room, "Key", "RoomKey");

                            currRoom.EditedBy = requestorId;
                            currRoom.EditedOn = DatesAndTimes.Now;

                            returnRooms.Add(new TDS_Room(currRoom));
                        }
                        else
                        {
                            // Throwing here abandons the whole batch: nothing has been saved yet,
                            // so rooms already processed in this call are not written either.
                            throw new KeyNotFoundException("Error: Room not found.");
                        }
                        logs.Add(changeSet);
                    }
                    // The collected change sets are logged through the same context ahead of
                    // SaveChangesAsync.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Room, fileType, fileId, logs, requestorId, db);
                    await db.SaveChangesAsync();
                }
            }
            return returnRooms;
        }

        /// <summary>
        /// Recycling is a soft delete: the row stays, and setting RecycledOn moves it out of the
        /// notRecycled = true results above.
        /// </summary>
        public async static Task RecycleRoom(int roomId, int requestorId)
        {
            await TimetableData.RecycleRooms(new int[] { roomId }, requestorId);
        }

        /// <summary>
        /// IDs with no matching row are skipped. Unlike RestoreRooms and DeleteRooms, this writes
        /// no log entry.
        /// </summary>
        public async static Task RecycleRooms(IEnumerable<int> roomIds, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(roomIds, requestorId);

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in (await db.Rooms.Where(p => roomIds.Contains(p.ID)).ToArrayAsync()))
                {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Marks every room of the school, including rooms already recycled, whose RecycledOn is
        /// overwritten with the current time.
        /// </summary>
        public async static Task RecycleAllRooms(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Rooms.Where(p => p.SchoolID.Equals(schoolId)).ToArrayAsync())
                {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delegates to the batch restore with a one-element array.
        /// </summary>
        public async static Task RestoreRoom(int roomId, int requestorId)
        {
            await TimetableData.RestoreRooms(new int[] { roomId }, requestorId);
        }

        /// <summary>
        /// Clearing both fields returns the rooms to the notRecycled = true set. Logging runs after
        /// the save through an overload that takes no context, so a save that throws leaves nothing
        /// logged.
        /// </summary>
        public async static Task RestoreRooms(IEnumerable<int> roomIds, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(roomIds, requestorId);

            using (TDSContext db = new TDSContext())
            {
                Room[] rooms = (await db.Rooms.Where(p => roomIds.Contains(p.ID)).ToArrayAsync());
                foreach (var item in rooms)
                {
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                await db.SaveChangesAsync();

                // The log receives the loaded entities, which now hold cleared recycle fields.
                await Log.MultiLog(Log.Operation.Restore, Log.DataType.Room, "ID", "{Name}", "Code", "Code", rooms, requestorId);
            }
        }

        /// <summary>
        /// Restores every room of the school, whether or not it was recycled, and then logs all of
        /// them.
        /// </summary>
        public async static Task RestoreAllRooms(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                Room[] rooms = (await db.Rooms.Where(p => p.SchoolID.Equals(schoolId)).ToArrayAsync());
                foreach (var item in rooms)
                {
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                await db.SaveChangesAsync();

                await Log.MultiLog(Log.Operation.Restore, Log.DataType.Room, "ID", "{Name}", "Code", "Code", rooms, requestorId);
            }
        }

        /// <summary>
        /// Delegates to the batch delete with a one-element array.
        /// </summary>
        public async static Task DeleteRoom(int roomId, int requestorId)
        {
            await DeleteRooms(new int[] { roomId }, requestorId);
        }

        /// <summary>
        /// This is a hard delete: matching rows are loaded, removed, saved and then logged. The
        /// removed entity objects still hold their ID, name and code in memory, and those are the
        /// fields named in the log call.
        /// </summary>
        public async static Task DeleteRooms(IEnumerable<int> roomIds, int requestorId)
        {
            await DataAccessSecurity.CheckRoomAccess(roomIds, requestorId);

            using (TDSContext db = new TDSContext())
            {
                Room[] rooms = (await db.Rooms.Where(p => roomIds.Contains(p.ID)).ToArrayAsync());
                db.Rooms.RemoveRange(rooms);
                await db.SaveChangesAsync();

                await Log.MultiLog(Log.Operation.Delete, Log.DataType.Room, "ID", "{Name}", "Code", "Code", rooms, requestorId);
            }
        }

        /// <summary>
        /// Removes every room of the school, recycled or not, and logs them after the save.
        /// </summary>
        public async static Task DeleteAllRooms(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                var rooms = (await db.Rooms.Where(p => p.SchoolID.Equals(schoolId)).ToArrayAsync());
                db.Rooms.RemoveRange(rooms);
                await db.SaveChangesAsync();

                await Log.MultiLog(Log.Operation.Delete, Log.DataType.Room, "ID", "{Name}", "Code", "Code", rooms, requestorId);
            }
        }


        #endregion

        #region Faculty functions

        /// <summary>
        /// Counts faculties in one recycle state using the same HasValue != notRecycled filter as
        /// the room count. It returns int where GetRoomCount returns long.
        /// </summary>
        public async static Task<int> GetFacultyCount(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int faculties = 0;

            using (TDSContext db = new TDSContext())
            {
                faculties = await db.Faculties.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled).Distinct().CountAsync();
            }

            return faculties;
        }

        /// <summary>
        /// There is no empty-input shortcut, so the access check always runs. IDs without a
        /// matching row in the requested state are omitted from the result.
        /// </summary>
        public async static Task<IEnumerable<NORLAVEX_Faculty>> GetFacultyList(IEnumerable<int> facultyIds, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyIds, requestorId);

            List<NORLAVEX_Faculty> facultyList = new List<NORLAVEX_Faculty>();

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Faculties.Where(p => facultyIds.Contains(p.ID) && p.RecycledOn.HasValue != notRecycled).ToArrayAsync())
                {
                    facultyList.Add(new NORLAVEX_Faculty(item));
                }
            }

            return facultyList;
        }

        /// <summary>
        /// pageIndex is zero-based: pageIndex 1 with pageSize 20 skips 20 rows and returns rows 21
        /// to 40.
        /// </summary>
        public async static Task<IEnumerable<NORLAVEX_Faculty>> GetFacultyListPaged(int schoolId, bool notRecycled, int pageIndex, int pageSize, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<NORLAVEX_Faculty> facultyList = new List<NORLAVEX_Faculty>();

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Faculties.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled).Distinct().Skip(pageIndex * pageSize).Take(pageSize).ToArrayAsync())
                {
                    facultyList.Add(new NORLAVEX_Faculty(item));
                }
            }

            return facultyList;
        }

        /// <summary>
        /// There is no recycle filter here, so recycled and active faculties of the school are both
        /// returned.
        /// </summary>
        public async static Task<IEnumerable<NORLAVEX_Faculty>> GetAllFaculties(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            List<NORLAVEX_Faculty> facultyList = new List<NORLAVEX_Faculty>();

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Faculties.Where(p => p.SchoolID.Equals(schoolId)).ToArrayAsync())
                {
                    facultyList.Add(new NORLAVEX_Faculty(item));
                }
            }

            return facultyList;
        }

        /// <summary>
        /// Takes a List and gives the access check an array copy; otherwise it matches
        /// GetFacultyList with a recycle filter.
        /// </summary>
        public async static Task<IEnumerable<NORLAVEX_Faculty>> GetFacultyCollection(List<int> facultyIds, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyIds.ToArray(), requestorId);

            List<NORLAVEX_Faculty> facultySet = new List<NORLAVEX_Faculty>();

            using (TDSContext db = new TDSContext())
            {
                foreach (var faculty in await db.Faculties.Where(p => facultyIds.Contains(p.ID) && p.RecycledOn.HasValue != notRecycled).ToArrayAsync())
                {
                    facultySet.Add(new NORLAVEX_Faculty(faculty));
                }
            }

            return facultySet;
        }

        /// <summary>
        /// Returns null when no faculty has the ID.
        /// </summary>
        public async static Task<NORLAVEX_Faculty> GetFaculty(int facultyId, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyId, requestorId);

            NORLAVEX_Faculty faculty = null;

            using (TDSContext db = new TDSContext())
            {
                var facultyData = await db.Faculties.Where(p => p.ID.Equals(facultyId)).FirstOrDefaultAsync();
                if (facultyData != null)
                {
                    faculty = new NORLAVEX_Faculty(facultyData);
                }
            }

            return faculty;
        }

        /// <summary>
        /// Looks the faculty up by code, and the access check is given the code as well. The query
        /// filters on Code alone, not on school, and returns null when no row matches.
        /// </summary>
        public async static Task<NORLAVEX_Faculty> GetFaculty(string facultyCode, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyCode, requestorId);

            NORLAVEX_Faculty faculty = null;

            using (TDSContext db = new TDSContext())
            {
                var facultyData = await db.Faculties.Where(p => p.Code.Equals(facultyCode)).FirstOrDefaultAsync();
                if (facultyData != null)
                {
                    faculty = new NORLAVEX_Faculty(facultyData);
                }
            }

            return faculty;
        }

        /// <summary>
        /// Returns the code and name joined by a semicolon, such as "SCI;Science"; an unmatched ID
        /// gives an empty string.
        /// </summary>
        public async static Task<string> GetFacultyDetails(int facultyId, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyId, requestorId);

            string facultyInfo = string.Empty;

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Faculties.Where(p => p.ID.Equals(facultyId)).ToArrayAsync())
                {
                    facultyInfo = string.Format("{0};{1}", item.Code, item.Name);
                }
            }

            return facultyInfo;
        }

        /// <summary>
        /// Builds an unsaved faculty with an empty code and name. Unlike GetNewRoom, no key and no
        /// placeholder code are set, and AddFaculty keeps the empty code as it is.
        /// </summary>
        public static NORLAVEX_Faculty GetNewFaculty(int schoolId, int requestorId)
        {
            return new NORLAVEX_Faculty(new Faculty()
            {
                SchoolID = schoolId,
                Code = "",
                Name = "",
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            });
        }


        /// <summary>
        /// Creates a blank faculty for the school and saves it straight away.
        /// </summary>
        public async static Task<NORLAVEX_Faculty> AddFaculty(int schoolId, int requestorId)
        {
            return await TimetableData.AddFaculty(TimetableData.GetNewFaculty(schoolId, requestorId), true, requestorId);
        }

        /// <summary>
        /// Access is checked against the faculty's own SchoolID. The row is saved at once, with no
        /// audit restamp and no log entry. The same object that was passed in is returned after
        /// RefreshIds runs.
        /// </summary>
        public async static Task<NORLAVEX_Faculty> AddFaculty(NORLAVEX_Faculty faculty, bool tdsLink, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(faculty.SchoolID, requestorId);

            using (TDSContext db = new TDSContext())
            {
                db.Faculties.Add(faculty.FacultyData);
                await db.SaveChangesAsync();
                faculty.RefreshIds();
            }
            return faculty;
        }


        /// <summary>
        /// Both the school and the archive are checked before anything is written. The group is
        /// saved immediately because its ID is generated by the save and is the return value. That
        /// ID is what AddArchiveFaculty stores as FacultyGroupID. Order is stored as given.
        /// </summary>
        public async static Task<int> AddArchiveFacultyGroup(SelteRia.Model.IOMapping.FacultyGroup facultyGroup, int schoolId, int requestorId, int tdArchiveId, int order)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, requestorId);

            int faculyGroupId = 0;
            using (TDSContext db = new TDSContext())
            {
                Archive_FacultyGroup facultyGroupArchive = new Archive_FacultyGroup();
                facultyGroupArchive.Archive_TDID = tdArchiveId;
                facultyGroupArchive.Code = facultyGroup.FacultyGroupCode;
                facultyGroupArchive.Name = facultyGroup.FacultyGroupName;
                facultyGroupArchive.Order = order;
                db.Archive_FacultyGroups.Add(facultyGroupArchive);
                await db.SaveChangesAsync();
                faculyGroupId = facultyGroupArchive.ID;
            }
            return faculyGroupId;
        }

        /// <summary>
        /// A null facultyGroupId stores the faculty without a group. The faculty's MyGuid becomes
        /// FacultyKey, and the generated ID is read after the save and returned.
        /// </summary>
        public async static Task<int> AddArchiveFaculty(SelteRia.Model.IOMapping.Faculty faculty, int schoolId, int requestorId, int tdArchiveId, int? facultyGroupId, int order)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, requestorId);

            int facultyId = 0;
            using (TDSContext db = new TDSContext())
            {
                Archive_Faculty facultyArchive = new Archive_Faculty();
                facultyArchive.Archive_TDID = tdArchiveId;
                facultyArchive.FacultyGroupID = facultyGroupId;
                facultyArchive.Code = faculty.FacultyCode;
                facultyArchive.Name = faculty.FacultyName;
                facultyArchive.LoadLimit = faculty.LoadLimit;
                facultyArchive.Order = order;
                facultyArchive.FacultyKey = faculty.MyGuid;

                db.Archive_Faculties.Add(facultyArchive);
                await db.SaveChangesAsync();
                facultyId = facultyArchive.ID;
            }
            return facultyId;
        }

        /// <summary>
        /// Wraps the faculty in a one-element array and returns the single updated result.
        /// </summary>
        public async static Task<NORLAVEX_Faculty> UpdateFaculty(NORLAVEX_Faculty faculty, int requestorId)
        {
            return (await UpdateFaculty(new NORLAVEX_Faculty[] { faculty }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Loads each stored faculty, logs Code and Name through LoggedChange, and sets Key and the
        /// edit stamps. A missing ID throws before any save, so none of the batch is written. Two
        /// saves follow: the first commits the faculty edits and the second commits whatever
        /// logging adds. If logging fails, the edits stay saved.
        /// </summary>
        public async static Task<IEnumerable<NORLAVEX_Faculty>> UpdateFaculty(IEnumerable<NORLAVEX_Faculty> faculty, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(faculty.Select(a => a.ID).ToArray(), requestorId);

            List<NORLAVEX_Faculty> returnFaculties = new List<NORLAVEX_Faculty>();

            using (TDSContext db = new TDSContext())
            {
                TypedLogChangeSetCollection<NORLAVEX_Faculty> logs = new TypedLogChangeSetCollection<NORLAVEX_Faculty>();

                foreach (NORLAVEX_Faculty fac in faculty)
                {
                    // This change set carries the school ID, which the room update does not pass.
                    TypedLogChangeSet<NORLAVEX_Faculty> changeSet = new TypedLogChangeSet<NORLAVEX_Faculty>(fac.ID, string.Format("{0}", fac.Name), fac.Code, fac, null, null, fac.SchoolID);
                    Faculty currFaculty = await db.Faculties.Where(p => p.ID.Equals(fac.ID)).FirstOrDefaultAsync();
                    if (currFaculty != null)
                    {
                        changeSet.LoggedChange(currFaculty, fac, "Code");
                        changeSet.LoggedChange(currFaculty, fac, "Name");
                        // Key is assigned directly rather than being passed to LoggedChange like
                        // Code and Name.
                        currFaculty.Key = fac.FacultyKey;
                        currFaculty.EditedBy = requestorId;
                        currFaculty.EditedOn = DatesAndTimes.Now;

                        returnFaculties.Add(new NORLAVEX_Faculty(currFaculty));

                        logs.Add(changeSet);
                    }
                    else
                    {
                        throw new Exception("Error: Faculty not found.");
                    }
                }
                await db.SaveChangesAsync();

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Faculty, null, null, logs, requestorId, db);

                await db.SaveChangesAsync();

                // The returned wrappers are refreshed only after both saves.
                foreach (NORLAVEX_Faculty fac in returnFaculties)
                {
                    fac.RefreshIds();
                }
            }
            return returnFaculties;
        }

        /// <summary>
        /// Delegates to the batch recycle with a one-element array.
        /// </summary>
        public async static Task RecycleFaculty(int facultyId, int requestorId)
        {
            await RecycleFaculties(new int[] { facultyId }, requestorId);
        }

        /// <summary>
        /// A soft delete as for rooms; unmatched IDs are skipped and no log entry is written.
        /// </summary>
        public async static Task RecycleFaculties(IEnumerable<int> facultyIds, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyIds, requestorId);

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in (await db.Faculties.Where(p => facultyIds.Contains(p.ID)).ToArrayAsync()))
                {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Marks every faculty of the school, overwriting RecycledOn on any that were already
        /// recycled.
        /// </summary>
        public async static Task RecycleAllFaculties(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Faculties.Where(p => p.SchoolID.Equals(schoolId)).ToArrayAsync())
                {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delegates to the batch restore with a one-element array.
        /// </summary>
        public async static Task RestoreFaculty(int facultyId, int requestorId)
        {
            await RestoreFaculties(new int[] { facultyId }, requestorId);
        }

        /// <summary>
        /// Clears the recycle fields in one save; unlike RestoreRooms, nothing is logged.
        /// </summary>
        public async static Task RestoreFaculties(IEnumerable<int> facultyIds, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyIds, requestorId);

            using (TDSContext db = new TDSContext())
            {
                foreach (var item in await db.Faculties.Where(p => facultyIds.Contains(p.ID)).ToArrayAsync())
                {
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delegates to the batch delete with a one-element array.
        /// </summary>
        public async static Task DeleteFaculty(int facultyId, int requestorId)
        {
            await DeleteFaculties(new int[] { facultyId }, requestorId);
        }

        /// <summary>
        /// A hard delete of the matching faculties in one save, with no log entry.
        /// </summary>
        public async static Task DeleteFaculties(IEnumerable<int> facultyIds, int requestorId)
        {
            await DataAccessSecurity.CheckFacultyAccess(facultyIds, requestorId);

            using (TDSContext db = new TDSContext())
            {
                db.Faculties.RemoveRange(await db.Faculties.Where(p => facultyIds.Contains(p.ID)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        #endregion


    }
}
