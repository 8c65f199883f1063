/*
 * Moves one timeframe order number attached to a calendar activity day between callers and a
 * DO_CalendarActivityTimeframe record. The record constructor copies the record's fields and
 * stores the record. Data returns that stored record, or a new one, after overwriting its fields
 * from this object. RefreshIDs then takes the saved Id back into ID.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CalendarActivityTimeframe
    {
        [JsonProperty("Id")] [DataMember] public int ID { get; set; }
        [DataMember] public int CalendarActivityDayID { get; set; }
        [DataMember] public int TimeframeOrderNo { get; set; }
        /// <summary>
        /// Key is not serialized and is not part of the record mapping.
        /// </summary>
        public Guid? Key { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public DateTime EditedOn { get; set; }
        [DataMember] public int EditedBy { get; set; }
        [DataMember] public DateTime? RecycledOn { get; set; }
        [DataMember] public int? RecycledBy { get; set; }
        private DO_CalendarActivityTimeframe calendarActivityTimeframe;
        /// <summary>
        /// Overwrites the Id, day id, order number and audit fields of the held record on each
        /// read, then returns the same instance.
        /// </summary>
        internal DO_CalendarActivityTimeframe CalendarActivityTimeframeData
        {
            get
            {
                if (calendarActivityTimeframe == null)
                {
                    calendarActivityTimeframe = new DO_CalendarActivityTimeframe();
                }
                calendarActivityTimeframe.Id = ID;
                calendarActivityTimeframe.CalendarActivityDayID = CalendarActivityDayID;
                calendarActivityTimeframe.TimeframeOrderNo = TimeframeOrderNo;
                calendarActivityTimeframe.CreatedOn = CreatedOn;
                calendarActivityTimeframe.CreatedBy = CreatedBy;
                calendarActivityTimeframe.EditedOn = EditedOn;
                calendarActivityTimeframe.EditedBy = EditedBy;
                calendarActivityTimeframe.RecycledOn = RecycledOn;
                calendarActivityTimeframe.RecycledBy = RecycledBy;
                return calendarActivityTimeframe;
            }
        }
        /// <summary>
        /// True once the record constructor has run or Data has been read at least once.
        /// </summary>
        internal bool HasData
        {
            get
            {
                return calendarActivityTimeframe != null;
            }
        }
        public CalendarActivityTimeframe()
        {
        }
        /// <summary>
        /// The record is stored, so a later read of Data updates this same record and does not
        /// create a new one.
        /// </summary>
        public CalendarActivityTimeframe(DO_CalendarActivityTimeframe calendarActivityTimeframe) : this()
        {
            ID = calendarActivityTimeframe.Id;
            CalendarActivityDayID = calendarActivityTimeframe.CalendarActivityDayID;
            TimeframeOrderNo = calendarActivityTimeframe.TimeframeOrderNo;
            CreatedOn = DateTime.SpecifyKind(calendarActivityTimeframe.CreatedOn, DateTimeKind.Utc);
            CreatedBy = calendarActivityTimeframe.CreatedBy;
            EditedOn = DateTime.SpecifyKind(calendarActivityTimeframe.EditedOn, DateTimeKind.Utc);
            EditedBy = calendarActivityTimeframe.EditedBy;
            // Only a present RecycledOn is marked UTC. Null passes through unchanged.
            RecycledOn = calendarActivityTimeframe.RecycledOn == null ? null : DateTime.SpecifyKind(calendarActivityTimeframe.RecycledOn.Value, DateTimeKind.Utc);
            RecycledBy = calendarActivityTimeframe.RecycledBy;
            this.calendarActivityTimeframe = calendarActivityTimeframe;
        }
        /// <summary>
        /// Uses the stored record's Id, so it must follow the record constructor or a read of Data.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = calendarActivityTimeframe.Id;
        }
    }
}
