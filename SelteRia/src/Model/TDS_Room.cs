/*
 * Serializable view of a room, filled either from a live Room entity or from a SystemLog_Room
 * snapshot whose columns carry a Room_ prefix. Only the live-entity constructor keeps the entity
 * and relabels its timestamps as UTC, and RoomData then updates that same instance. The snapshot
 * constructor leaves the reference null, so RoomData builds a new Room instead. RefreshIds reads
 * the ID back from whichever Room the instance holds.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_Room
    {
        #region Properties
        [DataMember]
        public Guid? RoomKey { get; set; }

        /// <summary>
        /// Declared as long rather than int, and virtual, so a subclass may override it.
        /// </summary>
        [DataMember]
        public virtual long ID { get; protected internal set; }

        [DataMember]
        public int SchoolID { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public int Site { get; set; }

        [DataMember]
        public int Number { get; set; }

        [DataMember]
        public int Capacity { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public int CreatedBy { get; protected internal set; }

        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [DataMember]
        public int EditedBy { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }
        #endregion

        #region Constructors
        public TDS_Room()
        {

        }

        internal TDS_Room(Room room)
        {
            ID = room.ID;
            RoomKey = room.Key;
            SchoolID = room.SchoolID;
            Code = room.Code;
            Name = room.Name;
            Notes = room.Notes;
            Site = room.Site;
            Number = room.Number;
            Capacity = room.Capacity;
            CreatedOn = DateTime.SpecifyKind(room.CreatedOn, DateTimeKind.Utc);
            CreatedBy = room.CreatedBy;
            EditedOn = DateTime.SpecifyKind(room.EditedOn, DateTimeKind.Utc);
            EditedBy = room.EditedBy;
            RecycledBy = room.RecycledBy;
            // A null value stays null; any other value is relabeled UTC without moving the time of
            // day.
            RecycledOn = room.RecycledOn != null
                             ? DateTime.SpecifyKind((DateTime) room.RecycledOn, DateTimeKind.Utc)
                             : null;

            this.room = room;
        }

        internal TDS_Room(SystemLog_Room room)
        {
            ID = room.Room_ID;
            RoomKey = room.Room_Key;
            SchoolID = room.Room_SchoolID;
            Code = room.Room_Code;
            Name = room.Room_Name;
            Notes = room.Room_Notes;
            Site = room.Room_Site;
            Number = room.Room_Number;
            Capacity = room.Room_Capacity;
            // Timestamps are copied as they are, so their DateTime kind is whatever the snapshot
            // holds.
            CreatedOn = room.Room_CreatedOn;
            CreatedBy = room.Room_CreatedBy;
            EditedOn = room.Room_EditedOn;
            EditedBy = room.Room_EditedBy;
            RecycledBy = room.Room_RecycledBy;
            RecycledOn = room.Room_RecycledOn;

            // Ensure that this data model is not accidentally used
            this.room = null;
        }
        #endregion

        #region Data Model
        private Room room;
        /// <summary>
        /// ID is not copied into the entity, so a new Room keeps its default key and an existing
        /// one keeps its own.
        /// </summary>
        internal Room RoomData
        {
            get
            {
                if (room == null)
                {
                    room = new Room();
                }

                room.Key = RoomKey;
                room.SchoolID = SchoolID;
                room.Code = Code;
                room.Name = Name;
                room.Notes = Notes;
                room.Site = Site;
                room.Number = Number;
                room.Capacity = Capacity;
                room.CreatedOn = CreatedOn;
                room.CreatedBy = CreatedBy;
                room.EditedOn = EditedOn;
                room.EditedBy = EditedBy;
                room.RecycledBy = RecycledBy;
                room.RecycledOn = RecycledOn;
                return room;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Throws NullReferenceException while room is null, as after the snapshot constructor when
        /// RoomData has not been read yet.
        /// </summary>
        internal void RefreshIds()
        {
            ID = room.ID;
        }
        #endregion
    }
}
