/*
 * Pairs a serializable period-allocation model with its Archive_Allocation entity. The internal
 * constructor copies the entity's fields in and keeps the entity. AllocationData writes the
 * model's fields back to that entity, and RefreshIds reads its ID.
 */
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_AllocationsArchive
    {
        private Archive_Allocation allocation = null;

        /// <summary>
        /// Creates the entity on first read, then rewrites its fields from the model on every read
        /// and returns the same instance. ID is not copied, so the entity's own key is left
        /// untouched.
        /// </summary>
        internal Archive_Allocation AllocationData
        {
            get
            {
                if (this.allocation == null) { this.allocation = new Archive_Allocation(); }
                this.allocation.Archive_TDID = this.TDArchiveID;
                this.allocation.PeriodID = this.PeriodID;
                this.allocation.ClassGroupID = this.ClassGroupID;
                this.allocation.Manual = this.Manual;
                this.allocation.Order = this.Order;
                return this.allocation;
            }
        }

        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int TDArchiveID { get; set; }

        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public int ClassGroupID { get; set; }
        [DataMember]
        public bool Manual { get; set; }
        [DataMember]
        public int Order { get; set; }

        public TDS_AllocationsArchive() : base() { }
        internal TDS_AllocationsArchive(Archive_Allocation allocation)
        {
            this.ID = allocation.ID;
            this.TDArchiveID = allocation.Archive_TDID;
            this.PeriodID = allocation.PeriodID;
            this.ClassGroupID = allocation.ClassGroupID;
            this.Manual = allocation.Manual;
            this.Order = allocation.Order;
            this.allocation = allocation;
        }

        /// <summary>
        /// The entity must already be held, from the internal constructor or a read of
        /// AllocationData.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = allocation.ID;
        }
    }
}
