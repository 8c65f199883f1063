/*
 * Holds one archived meeting-unavailability row (meeting, period and reason text) as a
 * serializable contract, copying from an Archive_MeetingUnavailable in the internal constructor
 * and writing the three values back through MeetingUnavailablesData onto the kept entity or a new
 * one.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_MeetingUnavailablesArchive
    {
        /// <summary>
        /// Kept so that MeetingUnavailablesData updates the same entity it was read from rather
        /// than creating a second one.
        /// </summary>
        Archive_MeetingUnavailable meetingUnavailables;

        [DataMember]
        public int MeetingID { get; set; }
        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public string Reason { get; set; }
        public TDS_MeetingUnavailablesArchive() { }

        internal TDS_MeetingUnavailablesArchive(Archive_MeetingUnavailable meetingUnavailables)
        {
            this.MeetingID = meetingUnavailables.MeetingID;
            this.PeriodID = meetingUnavailables.PeriodID;
            this.Reason = meetingUnavailables.Reason;
            this.meetingUnavailables = meetingUnavailables;
        }

        /// <summary>
        /// Reason is copied as it stands, null included.
        /// </summary>
        internal Archive_MeetingUnavailable MeetingUnavailablesData
        {
            get
            {
                if (this.meetingUnavailables == null)
                {
                    this.meetingUnavailables = new Archive_MeetingUnavailable();
                }
                this.meetingUnavailables.MeetingID = this.MeetingID;
                this.meetingUnavailables.PeriodID = this.PeriodID;
                this.meetingUnavailables.Reason = this.Reason;
                return this.meetingUnavailables;
            }
        }
    }
}
