/*
 * Adds timetable file data, an ID, a room ID and a list of unavailable slots to the room model it
 * derives from. The constructors read a stored timetable room row and its room, hand the room to
 * the base, copy the audit fields and convert each unavailable row. The Data property writes the
 * file ID, audit fields and room data back onto the held row, creating it if absent.
 */
using System.Collections.Generic;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_Room : TDS_Room
    {
        private DBData.Primary.Model.TT_Room data;
        internal DBData.Primary.Model.TT_Room Data
        {
            get
            {
                if (data == null) data = new DBData.Primary.Model.TT_Room();

                data.TT_FileID = FileID;
                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy = EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy = RecycledBy;
                data.Room = RoomData;

                return data;
            }
        }

        public bool HasData => data != null;

        [System.Runtime.Serialization.DataMember]
        public long ID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int FileID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int RoomID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<RoomUnavailable> Unavailables { get; protected internal set; }

        public TT_Room()
        {
            Unavailables = new List<RoomUnavailable>();
        }

        /// <summary>
        /// Takes the room and the unavailable rows from the entity's navigation properties, so both
        /// must be loaded.
        /// </summary>
        public TT_Room(DBData.Primary.Model.TT_Room ttRoom) : this(ttRoom, ttRoom.Room, ttRoom.TT_RoomUnavailables) { }

        public TT_Room(DBData.Primary.Model.TT_Room ttRoom, DBData.Primary.Model.Room room, IEnumerable<DBData.Primary.Model.TT_RoomUnavailable> unavailables) : base(room)
        {
            Unavailables = new List<RoomUnavailable>();
            ID = ttRoom.ID;
            // Read from ttRoom.Room, not from the room argument, so ttRoom.Room must be non-null
            // here.
            RoomID = ttRoom.Room.ID;
            FileID = ttRoom.TT_FileID;
            EditedOn = ttRoom.EditedOn;
            EditedBy = ttRoom.EditedBy;
            RecycledOn = ttRoom.RecycledOn;
            RecycledBy = ttRoom.RecycledBy;
            foreach (var a in unavailables)
            {
                Unavailables.Add(new RoomUnavailable(a));
            }

            this.data = ttRoom;
        }


        public void RefreshIDs()
        {
            ID = data.ID;
            // Also reads data.Room, so both data and its Room must be set.
            RoomID = data.Room.ID;
        }
    }
}
