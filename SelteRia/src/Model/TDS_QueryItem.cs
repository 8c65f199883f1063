/*
 * Wraps a stored query item row, which is one field condition inside a query group, with an
 * operation, a value and an optional index. The row constructor copies values and relabels
 * timestamps as UTC without keeping the row. QueryItemData creates a cached row on first read and
 * refreshes it from the properties on every read. HasData and RefreshIDs both need that cached row
 * to exist.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using static SelteRia.Model.TDS_QueryFilterItem;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_QueryItem
    {
        #region Data Model
        private QueryItem queryItem;
        #endregion

        #region Properties
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int QueryGroupID { get; set; }

        [DataMember]
        public int QueryFieldID { get; set; }

        [DataMember]
        public OperationType Operation { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Neither the row constructor nor QueryItemData touches Logic, so it only holds what
        /// callers or deserialization set.
        /// </summary>
        [DataMember]
        public int Logic { get; set; }

        [DataMember]
        public byte? Index { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public int CreatedBy { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [DataMember]
        public int EditedBy { get; protected internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }
        #endregion

        #region Constructors
        public TDS_QueryItem()
        {

        }

        public TDS_QueryItem(QueryItem item)
        {
            ID = item.ID;
            QueryGroupID = item.QueryGroupID;
            QueryFieldID = item.QueryFieldID;
            // The stored operation is an int here; for example, 4 becomes GreaterThanEqual, and a
            // number with no member still casts.
            Operation = (OperationType)item.Operation;
            Value = item.Value;
            Index = item.Index;
            CreatedOn = DateTime.SpecifyKind(item.CreatedOn, DateTimeKind.Utc);
            CreatedBy = item.CreatedBy;
            EditedOn = DateTime.SpecifyKind(item.EditedOn, DateTimeKind.Utc);
            EditedBy = item.EditedBy;
            RecycledOn = item.RecycledOn == null
                         ? null
                         : DateTime.SpecifyKind((DateTime) item.RecycledOn, DateTimeKind.Utc);
            RecycledBy = item.RecycledBy;
        }
        #endregion

        #region Model Properties
        internal QueryItem QueryItemData
        {
            get
            {
                if (queryItem == null)
                {
                    queryItem = new();
                }

                queryItem.QueryGroupID = QueryGroupID;
                queryItem.QueryFieldID = QueryFieldID;
                // ID is left out, so the row keeps its own key.
                queryItem.Operation = (int)Operation;
                queryItem.Value = Value;
                queryItem.Index = Index;
                queryItem.CreatedBy = CreatedBy;
                queryItem.CreatedOn = CreatedOn;
                queryItem.EditedOn = EditedOn;
                queryItem.EditedBy = EditedBy;
                queryItem.RecycledBy = RecycledBy;
                queryItem.RecycledOn = RecycledOn;
                return queryItem;
            }
        }
        #endregion

        #region Methods
        public bool HasData
        {
            get
            {
                return queryItem != null;
            }
        }

        /// <summary>
        /// Throws NullReferenceException until QueryItemData has created the cached row.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = queryItem.ID;
        }
        #endregion
    }
}
