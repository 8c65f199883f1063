/*
 * Wraps a stored query group row, which carries an optional query reference, an optional parent
 * group reference, an optional logic enum and a Start/End byte pair. The row constructor copies
 * values and relabels timestamps as UTC, but it does not keep the row. QueryGroupData creates one
 * cached row on first read and rewrites it from the properties each time it is read. HasData and
 * RefreshIDs read that cached row, so they depend on QueryGroupData having been read first. Index,
 * ParentId and QueryItems are not mapped to or from the row here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using static SelteRia.Model.TDS_QueryFilterItem;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_QueryGroupField
    {
        #region Data Model
        private QueryGroupField queryGroup;
        internal QueryGroupField QueryGroupData
        {
            get
            {
                if (queryGroup == null)
                {
                    queryGroup = new();
                }

                queryGroup.QueryID = QueryID;
                queryGroup.QueryGroupID = QueryGroupID;
                // A null Logic stays null; otherwise the enum's number is stored, so OR becomes 1.
                queryGroup.Logic = Logic != null
                                   ? (int?) Logic
                                   : null;
                queryGroup.Start = Start;
                queryGroup.End = End;
                queryGroup.CreatedBy = CreatedBy;
                queryGroup.CreatedOn = CreatedOn;
                queryGroup.EditedOn = EditedOn;
                queryGroup.EditedBy = EditedBy;
                queryGroup.RecycledBy = RecycledBy;
                queryGroup.RecycledOn = RecycledOn;
                return queryGroup;
            }
        }
        #endregion

        #region Properties
        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int? QueryID { get; set; }

        [DataMember]
        public int? QueryGroupID { get; set; }

        [DataMember]
        public LogicType? Logic { get; set; }

        [DataMember]
        public int Index { get; internal set; }

        [DataMember]
        public byte? Start { get; set; }

        [DataMember]
        public byte? End { get; set; }

        [DataMember]
        public int ParentId { get; internal set; }

        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public int CreatedBy { get; protected internal set; }

        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [DataMember]
        public int EditedBy { get; protected internal set; }

        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        /// <summary>
        /// The setter is internal, and nothing in this class fills the list, so it stays null
        /// unless other code sets it.
        /// </summary>
        [DataMember]
        public List<TDS_QueryItem> QueryItems { get; internal set; }
        #endregion

        #region Constructors
        public TDS_QueryGroupField()
        {

        }

        public TDS_QueryGroupField(QueryGroupField queryGroup)
        {
            ID = queryGroup.ID;
            QueryID = queryGroup.QueryID;
            QueryGroupID = queryGroup.QueryGroupID;
            // A null Logic in the row gives a null enum; an int other than 0 or 1 still casts and
            // gives an unnamed value.
            Logic = (LogicType?)queryGroup.Logic;
            Start = queryGroup.Start;
            End = queryGroup.End;
            CreatedOn = DateTime.SpecifyKind(queryGroup.CreatedOn, DateTimeKind.Utc);
            CreatedBy = queryGroup.CreatedBy;
            EditedOn = DateTime.SpecifyKind(queryGroup.EditedOn, DateTimeKind.Utc);
            EditedBy = queryGroup.EditedBy;
            RecycledOn = queryGroup.RecycledOn == null
                         ? null
                         : DateTime.SpecifyKind((DateTime) queryGroup.RecycledOn, DateTimeKind.Utc);
            RecycledBy = queryGroup.RecycledBy;
        }
        #endregion

        #region Methods
        public bool HasData
        {
            get
            {
                return queryGroup != null;
            }
        }

        /// <summary>
        /// Requires the cached row: before QueryGroupData is read, queryGroup is null and this
        /// throws NullReferenceException.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = queryGroup.ID;
        }
        #endregion
    }
}
