/*
 * Serializable model of a WP_StreamGroup database record, linking a stream to a group with a sort
 * order and audit columns. The data constructor copies each column, marks the timestamps as UTC
 * and keeps the record. The internal Data property writes the current values back onto that
 * record, or onto a new one if none is held. ID is not written back, and RefreshIDs reads it from
 * the record.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using WP_StreamGroup_Data = SelteRia.DBData.Primary.Model.WP_StreamGroup;

namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_StreamGroup
    {
        /// <summary>
        /// The record this model wraps. It is null after the parameterless constructor until Data
        /// is first read.
        /// </summary>
        private WP_StreamGroup_Data data;
        internal WP_StreamGroup_Data Data
        {
            get
            {
                if (this.data == null)
                {
                    this.data = new WP_StreamGroup_Data();
                }

                // Every settable column except ID is pushed onto the record on each read, so the
                // record's own ID is left as the database gave it.
                this.data.WP_FileID = this.FileID;
                this.data.WP_StreamID = this.StreamID;
                this.data.WP_GroupID = this.GroupID;
                this.data.Order = this.Order;
                this.data.CreatedOn = this.CreatedOn;
                this.data.CreatedBy = this.CreatedBy;
                this.data.EditedOn = this.EditedOn;
                this.data.EditedBy = this.EditedBy;
                this.data.RecycledOn = this.RecycledOn;
                this.data.RecycledBy = this.RecycledBy;

                return this.data;
            }
        }

        /// <summary>
        /// True after the data constructor or after the first read of Data.
        /// </summary>
        public bool HasData => this.data != null;

        [DataMember]
        public long ID { get; protected internal set; }
        [DataMember]
        public int FileID { get; protected internal set; }
        [DataMember]
        public long StreamID { get; set; }
        [DataMember]
        public long GroupID { get; set; }
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; protected internal set; }

        /// <summary>
        /// Leaves every property at its type default, with no record held.
        /// </summary>
        public WP_StreamGroup()
        {

        }

        public WP_StreamGroup(WP_StreamGroup_Data data)
        {
            this.ID = data.ID;
            this.FileID = data.WP_FileID;
            this.StreamID = data.WP_StreamID;
            this.GroupID = data.WP_GroupID;
            this.Order = data.Order;
            // Marks the stored times as UTC without shifting them; for example, 14:00 with no kind
            // becomes 14:00 UTC.
            this.CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = data.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            this.EditedBy = data.EditedBy;
            this.RecycledOn = data.RecycledOn.HasValue
                ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc)
                : null;
            this.RecycledBy = data.RecycledBy;

            // Keeping the record lets Data update the same instance instead of creating a new one.
            this.data = data;
        }

        /// <summary>
        /// Copies the record's ID into ID so that an ID the record receives after construction can
        /// be read here. It requires a held record.
        /// </summary>
        public void RefreshIDs()
        {
            ID = data.ID;
        }
    }
}
