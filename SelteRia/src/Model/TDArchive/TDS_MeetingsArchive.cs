/*
 * Pairs a serializable meeting model, with its code, name, decimal load and order, with its
 * Archive_Meeting entity. The internal constructor copies the fields in and keeps the entity.
 * MeetingsData writes them back to the same entity, and RefreshIds copies its ID.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_MeetingsArchive
    {
        private Archive_Meeting meetings = null;

        /// <summary>
        /// Creates the entity on first read and rewrites its fields on every read, returning the
        /// same instance; ID is not copied.
        /// </summary>
        internal Archive_Meeting MeetingsData
        {
            get
            {
                if (this.meetings == null) { this.meetings = new Archive_Meeting(); }
                this.meetings.Archive_TDID = this.TDArchiveID;
                this.meetings.Code = this.Code;
                this.meetings.Name = this.Name;
                this.meetings.Load = this.Load;
                this.meetings.Order = this.Order;
                return this.meetings;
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
        public decimal Load { get; set; }
        [DataMember]
        public int Order { get; set; }

        public TDS_MeetingsArchive() : base() { }
        internal TDS_MeetingsArchive(Archive_Meeting meetings)
        {
            this.ID = meetings.ID;
            this.TDArchiveID = meetings.Archive_TDID;
            this.Code = meetings.Code;
            this.Name = meetings.Name;
            this.Load = meetings.Load;
            this.Order = meetings.Order;
            this.meetings = meetings;
        }

        /// <summary>
        /// Requires the entity to be held, from the internal constructor or a read of MeetingsData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.meetings.ID;
        }
    }
}
