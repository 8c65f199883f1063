/*
 * Moves one edited calendar day, with its date, order number and type, between callers and a
 * DO_CalendarDayEdit record. The record constructor copies the record's fields and keeps the
 * record. Data writes the fields back onto that record, or onto a new one, and returns it.
 * RefreshIDs reads the saved Id back.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CalendarDayEdit
    {
        [JsonProperty("Id")] [DataMember] public int ID { get; set; }
        [DataMember] public int CalendarID { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public int DayOrderNo { get; set; }
        [DataMember] public int Type { get; set; }
        /// <summary>
        /// The audit setters are protected internal, so only this assembly or derived types can
        /// assign these values.
        /// </summary>
        [DataMember] public DateTime CreatedOn { get; protected internal set; }
        [DataMember] public int CreatedBy { get; protected internal set; }
        [DataMember] public DateTime EditedOn { get; protected internal set; }
        [DataMember] public int EditedBy { get; protected internal set; }
        [DataMember] public DateTime? RecycledOn { get; protected internal set; }
        [DataMember] public int? RecycledBy { get; protected internal set; }
        private DO_CalendarDayEdit calendarDayEdit;
        /// <summary>
        /// The returned record is the same instance on every read, with all its fields overwritten
        /// from this object first.
        /// </summary>
        internal DO_CalendarDayEdit CalendarDayEditData
        {
            get
            {
                if (calendarDayEdit == null)
                {
                    calendarDayEdit = new DO_CalendarDayEdit();
                }
                calendarDayEdit.Id = ID;
                calendarDayEdit.CalendarID = CalendarID;
                calendarDayEdit.Date = Date;
                calendarDayEdit.DayOrderNo = DayOrderNo;
                calendarDayEdit.Type = Type;
                calendarDayEdit.CreatedOn = CreatedOn;
                calendarDayEdit.CreatedBy = CreatedBy;
                calendarDayEdit.EditedOn = EditedOn;
                calendarDayEdit.EditedBy = EditedBy;
                calendarDayEdit.RecycledOn = RecycledOn;
                calendarDayEdit.RecycledBy = RecycledBy;
                return calendarDayEdit;
            }
        }
        /// <summary>
        /// True once a record is held, either from the record constructor or from a first read of
        /// Data.
        /// </summary>
        public bool HasData
        {
            get
            {
                return calendarDayEdit != null;
            }
        }
        public CalendarDayEdit()
        {
        }
        public CalendarDayEdit(DO_CalendarDayEdit calendarDayEdit) : this()
        {
            ID = calendarDayEdit.Id;
            CalendarID = calendarDayEdit.CalendarID;
            // Date is copied as stored, with no SpecifyKind, unlike the audit timestamps below.
            Date = calendarDayEdit.Date;
            DayOrderNo = calendarDayEdit.DayOrderNo;
            Type = calendarDayEdit.Type;
            CreatedOn = DateTime.SpecifyKind(calendarDayEdit.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarDayEdit.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarDayEdit.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarDayEdit.EditedBy;
            RecycledOn = calendarDayEdit.RecycledOn == null ? null : DateTime.SpecifyKind(calendarDayEdit.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarDayEdit.RecycledBy;
            this.calendarDayEdit = calendarDayEdit;
        }
        /// <summary>
        /// Requires a held record, so call it after the record constructor or a read of Data.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarDayEdit.Id;
        }
    }
}
