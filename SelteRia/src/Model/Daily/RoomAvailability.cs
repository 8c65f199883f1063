/*
 * Records whether a room is available on a date, for one timeframe or all day. It also holds a
 * reason, optional links to calendar activity rows, audit stamps and the room replacements
 * attached to it. The object keeps the stored record it was built from. RoomAvailabilityData
 * writes the current values onto that record, or onto a new one. GetRoomAvailabilityData also adds
 * creation and edit stamps when the record has no creation time. After a save, RefreshIDs pulls
 * the assigned ID back and asks each replacement to refresh its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class RoomAvailability
    {
        // Not serialised. Used to store the full object to avoid having to re-fetch the DO from the Repo.
        private SelteRia.DBData.Primary.Model.DO_RoomAvailability? roomAvailability;

        /// <summary>
        /// Every read overwrites the kept record's fields with this object's values. On an object
        /// built without a record, the first read creates one.
        /// </summary>
        internal SelteRia.DBData.Primary.Model.DO_RoomAvailability RoomAvailabilityData
        {
            get
            {
                if (roomAvailability == null) roomAvailability = new SelteRia.DBData.Primary.Model.DO_RoomAvailability();

                roomAvailability.Id = ID;
                roomAvailability.CalendarID = CalendarID;
                roomAvailability.Date = Date;
                roomAvailability.TimeframeOrderNo = TimeframeOrderNo;
                roomAvailability.RoomCode = RoomCode;
                roomAvailability.RoomAvailabilityReasonID = RoomAvailabilityReasonID;
                roomAvailability.Available = Available;
                roomAvailability.AllDay = AllDay;
                roomAvailability.TimeframeIndexes = TimeframeIndexes;

                roomAvailability.CreatedOn = CreatedOn;
                roomAvailability.CreatedBy = CreatedBy;
                roomAvailability.EditedOn = EditedOn;
                roomAvailability.EditedBy = EditedBy;
                roomAvailability.RecycledOn = RecycledOn;
                roomAvailability.RecycledBy = RecycledBy;

                roomAvailability.CalendarActivityRoomID = CalendarActivityRoomID;
                roomAvailability.CalendarActivityTimeframeID = CalendarActivityTimeframeID;
                roomAvailability.GroupRowID = GroupRowID;

                return roomAvailability;
            }
        }

        /// <summary>
        /// Returns the record ready for saving. Reading RoomAvailabilityData first guarantees that
        /// a record exists, so HasData here depends only on CreatedOn. A record with a real
        /// CreatedOn is returned as is. One still at DateTime.MinValue gets userID as creator and
        /// editor, and ZenvaFen.DatesAndTimes.Now for both stamps.
        /// </summary>
        public SelteRia.DBData.Primary.Model.DO_RoomAvailability GetRoomAvailabilityData(int userID)
        {
            SelteRia.DBData.Primary.Model.DO_RoomAvailability availData = RoomAvailabilityData;

            if (HasData) return availData;

            // The stamps go onto the record only, and this object's CreatedOn stays at MinValue.
            // Another read of RoomAvailabilityData therefore resets them, and another call here
            // stamps them again.
            availData.CreatedBy = userID;
            availData.CreatedOn = ZenvaFen.DatesAndTimes.Now;
            availData.EditedBy = userID;
            availData.EditedOn = ZenvaFen.DatesAndTimes.Now;

            return availData;
        }


        /// <summary>
        /// Needs both a kept record and a set CreatedOn. A record that RoomAvailabilityData created
        /// for a new object still counts as no data, because CreatedOn is MinValue.
        /// </summary>
        internal bool HasData { get { return roomAvailability != null && CreatedOn != DateTime.MinValue; } }

        [DataMember, Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string RoomCode { get; set; } = null!;
        [DataMember]
        public int TimeframeOrderNo { get; set; }
        [DataMember]
        public int RoomAvailabilityReasonID { get; set; }
        [DataMember]
        public int? CalendarActivityRoomID { get; set; }
        [DataMember]
        public int? CalendarActivityTimeframeID { get; set; }
        [DataMember]
        public string? GroupRowID { get; set; }
        [DataMember]
        public bool Available { get; set; }

        [DataMember]
        public bool Obsolete { get; set; }

        [DataMember]
        public bool AllDay { get; set; }

        [DataMember]
        public long TimeframeIndexes { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public int CreatedBy { get; set; }
        [DataMember]
        public DateTime EditedOn { get; set; }
        [DataMember]
        public int EditedBy { get; set; }
        [DataMember]
        public DateTime? RecycledOn { get; set; }
        [DataMember]
        public int? RecycledBy { get; set; }

        [DataMember]
        public List<RoomReplacement> Replacements { get; set; } = null!;

        public RoomAvailability()
        {
            // Both constructors run this, so Replacements is an empty list, not null, right after
            // construction.
            Replacements = new List<RoomReplacement>();
        }

        /// <summary>
        /// The record must not be null. It is kept so that later writes reuse the same object.
        /// </summary>
        public RoomAvailability(SelteRia.DBData.Primary.Model.DO_RoomAvailability roomAvailability) : this()
        {
            ID = roomAvailability.Id;
            // A null CalendarID on the record becomes 0 here.
            CalendarID = roomAvailability.CalendarID.GetValueOrDefault();
            // Date keeps only the day part, so a stored value at 14:45 becomes midnight of the
            // same date.
            Date = roomAvailability.Date.Date;
            TimeframeOrderNo = roomAvailability.TimeframeOrderNo;
            RoomCode = roomAvailability.RoomCode;
            RoomAvailabilityReasonID = roomAvailability.RoomAvailabilityReasonID;
            AllDay = roomAvailability.AllDay;
            TimeframeIndexes = roomAvailability.TimeframeIndexes;
            Available = roomAvailability.Available;
            // SpecifyKind relabels the stamps as UTC without moving their clock values.
            CreatedOn = DateTime.SpecifyKind(roomAvailability.CreatedOn, DateTimeKind.Utc);
            CreatedBy = roomAvailability.CreatedBy;
            EditedOn = DateTime.SpecifyKind(roomAvailability.EditedOn, DateTimeKind.Utc);
            EditedBy = roomAvailability.EditedBy;
            RecycledOn = roomAvailability.RecycledOn == null ? null : DateTime.SpecifyKind(roomAvailability.RecycledOn!.Value, DateTimeKind.Utc);
            RecycledBy = roomAvailability.RecycledBy;

            CalendarActivityRoomID = roomAvailability.CalendarActivityRoomID;
            CalendarActivityTimeframeID = roomAvailability.CalendarActivityTimeframeID;
            GroupRowID = roomAvailability.GroupRowID;
            // Keeping the record makes HasData true once CreatedOn is set, and gives RefreshIDs
            // the place to read the assigned ID from.
            this.roomAvailability = roomAvailability;
        }

        /// <summary>
        /// The Repo will assign an ID to the DO on saves.
        /// This method will refresh the ID of this Transport Object when this DO has been saved to the Database/Repo.
        /// </summary>
        internal void RefreshIDs()
        {
            // Throws if no record is held. It must run after the record has been saved, so that
            // the ID read here is the one the store assigned.
            ID = roomAvailability!.Id;

            // Refresh the IDs of the replacement records
            foreach (RoomReplacement replacement in Replacements)
            {
                // Each replacement refreshes its own ID in turn, and an empty list does nothing.
                replacement.RefreshIDs();
            }
        }
    }

}
