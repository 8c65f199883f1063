/*
 * Builds room transfer objects from database room rows, then builds archive rows from those
 * objects. Both list mappers number items from 1 in input order. That number becomes RoomNo on the
 * transfer object and Order on the archive row. Each transfer object gets a fresh Guid, which its
 * archive row keeps as RoomKey, so mapping the same rooms again produces new keys.
 */
using System;
using System.Collections.Generic;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class Room
    {
        #region Properties

        public string RoomCode { get; set; }
        public string RoomName { get; set; }
        public int RoomSeats { get; set; }
        public int SiteNo { get; set; }
        public string RoomNotes { get; set; }
        public int RoomNo { get; set; }
        /// <summary>
        /// Set from Guid.NewGuid in MapRoom, not read from the source row.
        /// </summary>
        public Guid MyGuid { get; set; }

        /// <summary>
        /// Neither mapper here fills this list, so it stays null after MapRoom.
        /// </summary>
        public IEnumerable<RoomUnavailable> RoomPeriodsUnavailable { get; set; }

        #endregion

        #region Regular Mapping

        public static IEnumerable<Room> MapRooms(IEnumerable<TDS_Room> rooms, int site)
        {
            int index = 1;
            List<Room> locations = new List<Room>();

            foreach (var room in rooms)
            {
                locations.Add(MapRoom(room, site, index));
                index++;
            }

            return locations;
        }

        /// <summary>
        /// The caller supplies the index; MapRooms passes 1, 2, 3 and so on, one per room.
        /// </summary>
        public static Room MapRoom(TDS_Room room, int site, int index)
        {
            return new Room()
            {
                MyGuid = Guid.NewGuid(),
                RoomCode = room.Code,
                RoomName = room.Name,
                RoomSeats = room.Capacity,
                SiteNo = room.Site,
                RoomNotes = room.Notes,
                RoomNo = index
            };
        }

        #endregion

        #region Archive Mapping

        /// <summary>
        /// Order restarts at 1 for each call, so two calls for the same archive give duplicate
        /// Order values.
        /// </summary>
        public static IEnumerable<TDS_RoomsArchive> MapArchiveRooms(IEnumerable<Room> rooms, int archiveId)
        {
            int index = 1;
            List<TDS_RoomsArchive> locations = new List<TDS_RoomsArchive>();

            foreach (var room in rooms)
            {
                locations.Add(MapArchiveRoom(room, index, archiveId));
                index++;
            }

            return locations;
        }

        /// <summary>
        /// The room's own RoomNo is not copied; Order comes only from the index argument.
        /// </summary>
        public static TDS_RoomsArchive MapArchiveRoom(Room room, int index, int archiveId)
        {
            return new TDS_RoomsArchive()
            {
                TDArchiveID = archiveId,
                Code = room.RoomCode,
                Name = room.RoomName,
                Seats = room.RoomSeats,
                SiteNo = room.SiteNo,
                Notes = room.RoomNotes,
                Order = index,
                RoomKey = room.MyGuid
            };
        }

        #endregion
    }
}
