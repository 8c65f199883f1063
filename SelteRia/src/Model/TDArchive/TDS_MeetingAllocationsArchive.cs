/*
 * Pairs a serializable meeting-to-period allocation with its Archive_MeetingAllocation entity. The
 * internal constructor copies the entity's fields in and keeps the entity. MeetingAllocationsData
 * writes them back to that entity, and RefreshIds copies its ID.
 */
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_MeetingAllocationsArchive
    {
        private Archive_MeetingAllocation meetingAllocations = null;

        /// <summary>
        /// Creates the entity on first read, then rewrites period, meeting, manual flag, order and
        /// archive link on every read. ID is not copied, so the entity keeps its own key.
        /// </summary>
        internal Archive_MeetingAllocation MeetingAllocationsData
        {
            get
            {
                if (this.meetingAllocations == null) { this.meetingAllocations = new Archive_MeetingAllocation(); }
                this.meetingAllocations.Archive_TDID = this.TDArchiveID;
                this.meetingAllocations.PeriodID = this.PeriodID;
                this.meetingAllocations.MeetingID = this.MeetingID;
                this.meetingAllocations.Manual = this.Manual;
                this.meetingAllocations.Order = this.Order;
                return this.meetingAllocations;
            }
        }

        /// <summary>
        /// Publicly settable, though RefreshIds still overwrites it with the entity's ID.
        /// </summary>
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int TDArchiveID { get; set; }

        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public int MeetingID { get; set; }
        [DataMember]
        public bool Manual { get; set; }
        [DataMember]
        public int Order { get; set; }

        public TDS_MeetingAllocationsArchive() : base() { }
        internal TDS_MeetingAllocationsArchive(Archive_MeetingAllocation meetingAllocations)
        {
            this.ID = meetingAllocations.ID;
            this.TDArchiveID = meetingAllocations.Archive_TDID;
            this.PeriodID = meetingAllocations.PeriodID;
            this.MeetingID = meetingAllocations.MeetingID;
            this.Manual = meetingAllocations.Manual;
            this.Order = meetingAllocations.Order;
            this.meetingAllocations = meetingAllocations;
        }

        /// <summary>
        /// Requires the entity to be held, from the internal constructor or a read of
        /// MeetingAllocationsData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = meetingAllocations.ID;
        }
    }
}
