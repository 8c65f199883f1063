/*
 * Moves one teacher-and-room pairing on a calendar activity day between callers and a
 * DO_CalendarActivityTeacherRoomLink record. Construction from a record copies its fields in,
 * marks its timestamps as UTC and keeps the record. The Data property copies the fields back onto
 * that record, or onto a new one, and returns it. RefreshIDs pulls the saved Id back afterwards.
 * Date, SchoolID and Students are data members that the record mapping never touches.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CalendarActivityTeacherRoomLink
    {
        /// <summary>
        /// Serialized as "Id" in JSON, while the record's Id is the source and target of ID.
        /// </summary>
        [JsonProperty("Id")] [DataMember] public int ID { get; set; }
        [DataMember] public int CalendarActivityDayID { get; set; }
        [DataMember] public string TeacherCode { get; set; }
        [DataMember] public string RoomCode { get; set; }
        [DataMember] public int Order { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public DateTime EditedOn { get; set; }
        [DataMember] public int EditedBy { get; set; }
        [DataMember] public DateTime? RecycledOn { get; set; }
        [DataMember] public int? RecycledBy { get; set; }
        private DO_CalendarActivityTeacherRoomLink calendarActivityTeacherRoomLink;
        /// <summary>
        /// Creates the record on first read. Each read then copies all mapped fields onto it, so
        /// the returned record always reflects this object's latest values. Date, SchoolID and
        /// Students are not written to the record.
        /// </summary>
        internal DO_CalendarActivityTeacherRoomLink CalendarActivityTeacherRoomLinkData
        {
            get
            {
                if (calendarActivityTeacherRoomLink == null)
                {
                    calendarActivityTeacherRoomLink = new DO_CalendarActivityTeacherRoomLink();
                }
                calendarActivityTeacherRoomLink.Id = ID;
                calendarActivityTeacherRoomLink.CalendarActivityDayID = CalendarActivityDayID;
                calendarActivityTeacherRoomLink.TeacherCode = TeacherCode;
                calendarActivityTeacherRoomLink.RoomCode = RoomCode;
                calendarActivityTeacherRoomLink.Order = Order;
                calendarActivityTeacherRoomLink.CreatedOn = CreatedOn;
                calendarActivityTeacherRoomLink.CreatedBy = CreatedBy;
                calendarActivityTeacherRoomLink.EditedOn = EditedOn;
                calendarActivityTeacherRoomLink.EditedBy = EditedBy;
                calendarActivityTeacherRoomLink.RecycledOn = RecycledOn;
                calendarActivityTeacherRoomLink.RecycledBy = RecycledBy;
                return calendarActivityTeacherRoomLink;
            }
        }
        /// <summary>
        /// Becomes true as soon as a record is held, including one created just by reading Data.
        /// </summary>
        internal bool HasData
        {
            get
            {
                return calendarActivityTeacherRoomLink != null;
            }
        }
        public CalendarActivityTeacherRoomLink()
        {
        }
        public CalendarActivityTeacherRoomLink(DO_CalendarActivityTeacherRoomLink calendarActivityTeacherRoomLink) : this()
        {
            ID = calendarActivityTeacherRoomLink.Id;
            CalendarActivityDayID = calendarActivityTeacherRoomLink.CalendarActivityDayID;
            TeacherCode = calendarActivityTeacherRoomLink.TeacherCode;
            RoomCode = calendarActivityTeacherRoomLink.RoomCode;
            Order = calendarActivityTeacherRoomLink.Order;
            // SpecifyKind only relabels the kind as UTC. The clock value itself is unchanged.
            CreatedOn = DateTime.SpecifyKind(calendarActivityTeacherRoomLink.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivityTeacherRoomLink.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivityTeacherRoomLink.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivityTeacherRoomLink.EditedBy;
            // RecycledOn is converted only when present, so an unrecycled link keeps a null value.
            RecycledOn = calendarActivityTeacherRoomLink.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivityTeacherRoomLink.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivityTeacherRoomLink.RecycledBy;
            this.calendarActivityTeacherRoomLink = calendarActivityTeacherRoomLink;
        }
        /// <summary>
        /// Depends on a held record, so it is only valid after the record constructor or a read of
        /// Data.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivityTeacherRoomLink.Id;
        }
        /// <summary>
        /// The date of the activity day, the school of its calendar, and the ids of the activity's
        /// students to link to this teacher and room.
        /// </summary>
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public int SchoolID { get; set; }
        /// <summary>
        /// Starts as an empty array, so a newly built link reports zero students rather than null,
        /// and it is never filled from a record.
        /// </summary>
        [DataMember] public int[] Students { get; set; } = [];
    }
}
