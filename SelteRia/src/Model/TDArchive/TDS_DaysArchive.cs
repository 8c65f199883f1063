/*
 * Pairs a serializable timetable-day model with its Archive_Day entity. The internal constructor
 * copies code, name, order and DayKey in and keeps the entity. DayData writes them back to that
 * same entity, and RefreshIds copies the entity's ID.
 */
using System;

using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_DaysArchive
    {
        private Archive_Day day = null;

        /// <summary>
        /// Creates the entity on first read and rewrites its fields on every read, leaving the
        /// entity's own ID unchanged.
        /// </summary>
        internal Archive_Day DayData
        {
            get
            {
                if (this.day == null) { this.day = new Archive_Day(); }
                this.day.Archive_TDID = this.TDArchiveID;
                this.day.Code = this.Code;
                this.day.Name = this.Name;
                this.day.Order = this.Order;
                this.day.DayKey = this.DayKey;
                return this.day;
            }
        }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// Optional GUID that is serialized and copied both ways; a null value stays null.
        /// </summary>
        [DataMember]
        public Guid? DayKey { get; set; }

        public TDS_DaysArchive() : base() { }
        internal TDS_DaysArchive(Archive_Day day)
        {
            this.ID = day.ID;
            this.TDArchiveID = day.Archive_TDID;
            this.Code = day.Code;
            this.Name = day.Name;
            this.Order = day.Order;
            this.DayKey = day.DayKey;
            this.day = day;
        }

        /// <summary>
        /// Requires the entity to be held, from the internal constructor or a read of DayData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = day.ID;
        }
    }
}
