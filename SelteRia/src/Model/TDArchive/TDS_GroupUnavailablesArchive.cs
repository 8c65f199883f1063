/*
 * Pairs a serializable record of a class group being unavailable in a period, with a reason, with
 * its Archive_GroupUnavailable entity. The record carries no ID or archive reference, so the class
 * has no RefreshIds.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_GroupUnavailablesArchive
    {
        private Archive_GroupUnavailable groupUnavailables = null;

        /// <summary>
        /// Creates the entity on first read, then rewrites the group, period and reason on every
        /// read, returning the same instance.
        /// </summary>
        internal Archive_GroupUnavailable GroupUnavailablesData
        {
            get
            {
                if (this.groupUnavailables == null) { this.groupUnavailables = new Archive_GroupUnavailable(); }
                this.groupUnavailables.ClassGroupID = this.ClassGroupID;
                this.groupUnavailables.PeriodID = this.PeriodID;
                this.groupUnavailables.Reason = this.Reason;
                return this.groupUnavailables;
            }
        }

        [DataMember]
        public int ClassGroupID { get; set; }
        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public string Reason { get; set; }

        public TDS_GroupUnavailablesArchive() : base() { }
        internal TDS_GroupUnavailablesArchive(Archive_GroupUnavailable groupUnavailables)
        {
            this.ClassGroupID = groupUnavailables.ClassGroupID;
            this.PeriodID = groupUnavailables.PeriodID;
            this.Reason = groupUnavailables.Reason;
            this.groupUnavailables = groupUnavailables;
        }
    }
}
