using System;


using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    /// <summary>
    /// One filter on a saved query. Which date fields apply depends on the field it points to.
    /// </summary>
    [DataContract]
    public class NORLAVEX_QueryFilter
    {
        private QueryFilter filter;

        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The id number of the field polymorphic on the field and data type eg showing Comparison : is{parameter.Name:else}
        /// </summary>
        [DataMember]
        public int QueryFieldID { get; set; }

        /// <summary>
        /// for datetime fields
        /// </summary>
        [DataMember]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// For datetime fields
        /// </summary>
        [DataMember]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// For datetime fields
        /// </summary>
        [DataMember]
        public int? LastXDays { get; set; }

        /// <summary>
        /// Recorded to note when this entity object was created
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        /// <summary>
        /// Recorded to note the user responsible for creating this entity object
        /// </summary>
        [DataMember]
        public int CreatedBy { get; protected internal set; }

        /// <summary>
        /// Recorded to note the date of the last edit to this entity object
        /// </summary>
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        /// <summary>
        /// Recorded to note the user responsible for editing this entity object
        /// </summary>
        [DataMember]
        public int EditedBy { get; protected internal set; }

        /// <summary>
        /// We do not want to remove a row from the database. When data 
        /// is no longer accessible because it is unneccesary or pre-archived we mark a row for recycling.
        /// </summary>
        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        [DataMember]
        public IEnumerable<TDS_QueryFilterItem> Items { get; internal set; }

        public NORLAVEX_QueryFilter() { }

        /// <summary>
        /// The record is not kept, so HasData is false and QueryFilterData starts a new record.
        /// Items starts as an empty list.
        /// </summary>
        public NORLAVEX_QueryFilter(QueryFilter filter)
        {
            this.ID = filter.ID;
            this.Name = filter.Name;
            this.QueryFieldID = filter.QueryFieldID;
            // Unlike the audit dates, the filter dates are copied without setting Kind.
            this.StartDate = filter.StartDate;
            this.EndDate = filter.EndDate;
            this.LastXDays = filter.LastXDays;
            this.Items = new List<TDS_QueryFilterItem>();
            this.CreatedOn = DateTime.SpecifyKind(filter.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = filter.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(filter.EditedOn, DateTimeKind.Utc);
            this.EditedBy = filter.EditedBy;
            this.RecycledOn = filter.RecycledOn.HasValue ? DateTime.SpecifyKind(filter.RecycledOn.Value, DateTimeKind.Utc) : null;
            this.RecycledBy = filter.RecycledBy;
        }

        /// <summary>
        /// ID and Items are not copied onto the record. Each call after the first returns the same
        /// QueryFilter instance.
        /// </summary>
        internal DBData.Primary.Model.QueryFilter QueryFilterData
        {
            get
            {
                if (filter == null)
                {
                    filter = new QueryFilter();
                }
                filter.Name = this.Name;
                filter.QueryFieldID = this.QueryFieldID;
                filter.StartDate = this.StartDate;
                filter.EndDate = this.EndDate;
                filter.LastXDays = this.LastXDays;
                filter.CreatedBy = this.CreatedBy;
                filter.CreatedOn = this.CreatedOn;
                filter.EditedOn = this.EditedOn;
                filter.EditedBy = this.EditedBy;
                filter.RecycledBy = this.RecycledBy;
                filter.RecycledOn = this.RecycledOn;
                return filter;
            }
        }

        public bool HasData => filter != null;

        /// <summary>
        /// Needs QueryFilterData read first, or filter is null and this throws.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = filter.ID;
        }
    }
}
