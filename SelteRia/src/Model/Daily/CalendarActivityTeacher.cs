/*
 * Moves one teacher assigned to a calendar activity day between callers and a
 * DO_CalendarActivityTeacher record. Construction from a record copies its fields, marks its
 * timestamps as UTC and keeps the record. The Data property writes this object's fields onto that
 * held record, or onto a new one if none is held, and returns it for saving. After a save,
 * RefreshIDs copies the record's Id back into ID.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CalendarActivityTeacher
    {
        [JsonProperty("Id")] [DataMember] public int ID { get; set; }
        [DataMember] public int CalendarActivityDayID { get; set; }
        [DataMember] public string TeacherCode { get; set; }
        [DataMember] public string TeacherName { get; set; }
        [DataMember] public int Order { get; set; }
        [DataMember] public bool Additional { get; set; }
        /// <summary>
        /// Key is left out of serialization and out of the record mapping, so it is only meaningful
        /// within this object.
        /// </summary>
        public Guid? Key { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public DateTime EditedOn { get; set; }
        [DataMember] public int EditedBy { get; set; }
        [DataMember] public DateTime? RecycledOn { get; set; }
        [DataMember] public int? RecycledBy { get; set; }
        private DO_CalendarActivityTeacher calendarActivityTeacher;
        /// <summary>
        /// The same record instance is returned on every read, refreshed field by field from this
        /// object, including Additional and TeacherName.
        /// </summary>
        internal DO_CalendarActivityTeacher CalendarActivityTeacherData
        {
            get
            {
                if (calendarActivityTeacher == null)
                {
                    calendarActivityTeacher = new DO_CalendarActivityTeacher();
                }
                calendarActivityTeacher.Id = ID;
                calendarActivityTeacher.CalendarActivityDayID = CalendarActivityDayID;
                calendarActivityTeacher.TeacherCode = TeacherCode;
                calendarActivityTeacher.TeacherName = TeacherName;
                calendarActivityTeacher.Order = Order;
                calendarActivityTeacher.Additional = Additional;
                calendarActivityTeacher.CreatedOn = CreatedOn;
                calendarActivityTeacher.CreatedBy = CreatedBy;
                calendarActivityTeacher.EditedOn = EditedOn;
                calendarActivityTeacher.EditedBy = EditedBy;
                calendarActivityTeacher.RecycledOn = RecycledOn;
                calendarActivityTeacher.RecycledBy = RecycledBy;
                return calendarActivityTeacher;
            }
        }
        /// <summary>
        /// False only for an object built with the empty constructor whose Data has never been
        /// read.
        /// </summary>
        internal bool HasData
        {
            get
            {
                return calendarActivityTeacher != null;
            }
        }
        public CalendarActivityTeacher()
        {
        }
        public CalendarActivityTeacher(DO_CalendarActivityTeacher calendarActivityTeacher) : this()
        {
            ID = calendarActivityTeacher.Id;
            CalendarActivityDayID = calendarActivityTeacher.CalendarActivityDayID;
            TeacherCode = calendarActivityTeacher.TeacherCode;
            TeacherName = calendarActivityTeacher.TeacherName;
            Order = calendarActivityTeacher.Order;
            Additional = calendarActivityTeacher.Additional;
            // The record's timestamps get Kind Utc here, but Data writes them back as they are,
            // with no change of kind.
            CreatedOn = DateTime.SpecifyKind(calendarActivityTeacher.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivityTeacher.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivityTeacher.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivityTeacher.EditedBy;
            // A null RecycledOn on the record stays null here instead of becoming a default date.
            RecycledOn = calendarActivityTeacher.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivityTeacher.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivityTeacher.RecycledBy;
            this.calendarActivityTeacher = calendarActivityTeacher;
        }
        /// <summary>
        /// Reads the Id from the held record. This throws if no record exists yet, so read Data or
        /// use the record constructor first.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivityTeacher.Id;
        }
    }
}
