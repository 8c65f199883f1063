/*
 * Moves one student's entry on a calendar activity between callers and a
 * DO_CalendarActivityStudent record. The record constructor copies the record's fields in and
 * keeps the record. The Data property creates a record if none is held and copies every field back
 * onto it, returning that same instance each time. RefreshIDs then reads the record's Id back once
 * the record has been saved.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CalendarActivityStudent
    {
        /// <summary>
        /// Named "Id" in JSON but ID in C#, and it maps to the record's Id.
        /// </summary>
        [JsonProperty("Id")] [DataMember] public int ID { get; set; }
        /// <summary>
        /// Nullable here but not on the record. Writing to the record turns null into 0, and
        /// reading that record back gives 0, so a null day id does not survive a round trip.
        /// </summary>
        [DataMember] public int? CalendarActivityDayID { get; set; }
        [DataMember] public int? CalendarActivityTeacherRoomLinkID { get; set; }
        [DataMember] public string StudentCode { get; set; }
        [DataMember] public int Order { get; set; }
        /// <summary>
        /// Key is not a data member and is never copied to or from the record, so it stays on this
        /// object only.
        /// </summary>
        public Guid? Key { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public DateTime EditedOn { get; set; }
        [DataMember] public int EditedBy { get; set; }
        [DataMember] public DateTime? RecycledOn { get; set; }
        [DataMember] public int? RecycledBy { get; set; }
        private DO_CalendarActivityStudent calendarActivityStudent;
        /// <summary>
        /// Every read overwrites all of the held record's fields with this object's current values.
        /// </summary>
        internal DO_CalendarActivityStudent CalendarActivityStudentData
        {
            get
            {
                if (calendarActivityStudent == null)
                {
                    calendarActivityStudent = new DO_CalendarActivityStudent();
                }
                calendarActivityStudent.Id = ID;
                calendarActivityStudent.CalendarActivityDayID = CalendarActivityDayID.GetValueOrDefault();
                calendarActivityStudent.CalendarActivityTeacherRoomLinkID = CalendarActivityTeacherRoomLinkID;
                calendarActivityStudent.StudentCode = StudentCode;
                calendarActivityStudent.Order = Order;
                calendarActivityStudent.CreatedOn = CreatedOn;
                calendarActivityStudent.CreatedBy = CreatedBy;
                calendarActivityStudent.EditedOn = EditedOn;
                calendarActivityStudent.EditedBy = EditedBy;
                calendarActivityStudent.RecycledOn = RecycledOn;
                calendarActivityStudent.RecycledBy = RecycledBy;
                return calendarActivityStudent;
            }
        }
        /// <summary>
        /// True after the record constructor runs, and also after any read of the Data property,
        /// because that read creates a record.
        /// </summary>
        internal bool HasData
        {
            get
            {
                return calendarActivityStudent != null;
            }
        }
        public CalendarActivityStudent()
        {
        }
        public CalendarActivityStudent(DO_CalendarActivityStudent calendarActivityStudent) : this()
        {
            ID = calendarActivityStudent.Id;
            CalendarActivityDayID = calendarActivityStudent.CalendarActivityDayID;
            CalendarActivityTeacherRoomLinkID = calendarActivityStudent.CalendarActivityTeacherRoomLinkID;
            StudentCode = calendarActivityStudent.StudentCode;
            Order = calendarActivityStudent.Order;
            // SpecifyKind marks the stored time as UTC without shifting its value, for example
            // 09:00 stays 09:00 with Kind set to Utc.
            CreatedOn = DateTime.SpecifyKind(calendarActivityStudent.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivityStudent.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivityStudent.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivityStudent.EditedBy;
            RecycledOn = calendarActivityStudent.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivityStudent.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivityStudent.RecycledBy;
            this.calendarActivityStudent = calendarActivityStudent;
        }
        /// <summary>
        /// Needs a held record, so call it only after the record constructor or a read of Data.
        /// Otherwise the field is null.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivityStudent.Id;
        }
    }
}
