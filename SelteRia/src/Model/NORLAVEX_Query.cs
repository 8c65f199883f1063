using System;

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    /// <summary>
    /// Saved report query. Groups and Items are carried here but never written back through
    /// QueryData.
    /// </summary>
    [DataContract]
    public class NORLAVEX_Query
    {

        private Query query;

        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public string Name { get; set; }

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
        public IEnumerable<TDS_QueryGroupField> Groups { get; internal set; }

        [DataMember]
        public IEnumerable<TDS_QueryItem> Items { get; internal set; }

        public NORLAVEX_Query() { }

        /// <summary>
        /// Groups and Items start as empty arrays rather than null. The record itself is kept,
        /// so QueryData returns it with its ID and HasData is true.
        /// </summary>
        public NORLAVEX_Query(Query query)
        {
            this.query = query;
            this.ID = query.ID;
            this.Name = query.Name;
            this.Groups = new TDS_QueryGroupField[0];
            this.Items = new TDS_QueryItem[0];
            this.CreatedOn = DateTime.SpecifyKind(query.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = query.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(query.EditedOn, DateTimeKind.Utc);
            this.EditedBy = query.EditedBy;
            this.RecycledOn = query.RecycledOn.HasValue ? DateTime.SpecifyKind(query.RecycledOn.Value, DateTimeKind.Utc) : null;
            this.RecycledBy = query.RecycledBy;
        }

        /// <summary>
        /// ID is not copied. Each call after the first returns the same Query instance.
        /// </summary>
        internal DBData.Primary.Model.Query QueryData
        {
            get
            {
                if (query == null)
                {
                    query = new Query();
                }
                query.Name = this.Name;
                query.CreatedBy = this.CreatedBy;
                query.CreatedOn = this.CreatedOn;
                query.EditedOn = this.EditedOn;
                query.EditedBy = this.EditedBy;
                query.RecycledBy = this.RecycledBy;
                query.RecycledOn = this.RecycledOn;
                return query;
            }
        }

        public bool HasData => query != null;

        /// <summary>
        /// Reads the ID from the instance QueryData created, so QueryData must have been read
        /// before this call.
        /// </summary>
        internal void RefreshIDs()
        {
            this.ID = query.ID;
        }

    }
}
