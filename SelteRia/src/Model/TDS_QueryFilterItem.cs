/*
 * Wraps a stored query filter row for serialization, turning the row's byte-coded Logic and
 * Operation into the nested enums and marking its timestamps as UTC on the way in. The constructor
 * that takes a row copies its values but does not keep the row. QueryFilterItemData creates one
 * cached row the first time it is read, reuses it after that, and overwrites it from the
 * properties on every read. HasData and RefreshIDs both read that cached row, so they only make
 * sense after QueryFilterItemData has been read at least once.
 */
using System;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_QueryFilterItem
    {
        #region Data Model
        /// <summary>
        /// Cached row reused across reads of QueryFilterItemData; it stays null until that getter
        /// first runs.
        /// </summary>
        private QueryFilterItem item;
        /// <summary>
        /// ID is not written, so the row keeps whatever ID it already holds; the enums narrow back
        /// to byte, so OperationType.LessThan becomes 3.
        /// </summary>
        internal QueryFilterItem QueryFilterItemData
        {
            get
            {
                if (item == null)
                {
                    item = new();
                }
                item.QueryFilterID = QueryFilterID;
                item.Logic = (byte)Logic;
                item.Operation = (byte)Operation;
                item.Value = Value;
                item.CreatedBy = CreatedBy;
                item.CreatedOn = CreatedOn;
                item.EditedOn = EditedOn;
                item.EditedBy = EditedBy;
                item.RecycledBy = RecycledBy;
                item.RecycledOn = RecycledOn;
                return item;
            }
        }
        #endregion

        #region Properties
        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int QueryFilterID { get; set; }

        [DataMember]
        public LogicType Logic { get; set; }

        [DataMember]
        public OperationType Operation { get; set; }

        [DataMember]
        public string Value { get; set; }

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
        /// Numbered from 0 in declaration order (AND 0, OR 1), and that number is the byte stored
        /// in the row; the JSON converter writes the names as strings.
        /// </summary>
        [DataContract]
        [JsonConverter(typeof(StringEnumConverter))]
        public enum LogicType
        {
            [EnumMember]
            AND,

            [EnumMember]
            OR,
        }

        [DataContract]
        [JsonConverter(typeof(StringEnumConverter))]
        public enum OperationType
        {
            [EnumMember]
            Equals,

            [EnumMember]
            NotEquals,

            [EnumMember]
            GreaterThan,

            [EnumMember]
            LessThan,

            [EnumMember]
            GreaterThanEqual,

            [EnumMember]
            LessThanEqual
        }
        #endregion

        #region Constructors
        public TDS_QueryFilterItem()
        {

        }

        public TDS_QueryFilterItem(QueryFilterItem item)
        {
            ID = item.ID;

            QueryFilterID = item.QueryFilterID;

            // A byte with no matching member, such as 7, still casts without error and gives an
            // enum value with no name.
            Logic = (LogicType)item.Logic;

            Operation = (OperationType)item.Operation;

            Value = item.Value;
            
            // SpecifyKind only relabels the value as UTC and does not shift the clock, so 10:00
            // Unspecified becomes 10:00 UTC.
            CreatedOn = DateTime.SpecifyKind(item.CreatedOn, DateTimeKind.Utc);

            CreatedBy = item.CreatedBy;

            EditedOn = DateTime.SpecifyKind(item.EditedOn, DateTimeKind.Utc);

            EditedBy = item.EditedBy;

            RecycledOn = item.RecycledOn == null
                            ? null
                            : DateTime.SpecifyKind((DateTime)item.RecycledOn, DateTimeKind.Utc);

            RecycledBy = item.RecycledBy;
        }
        #endregion
         #region Methods
        public bool HasData
        {
            get
            {
                return item != null;
            }
        }

        /// <summary>
        /// Throws NullReferenceException while item is null, which holds until QueryFilterItemData
        /// has been read.
        /// </summary>
        internal void RefreshIDs()
        {
            ID = item.ID;
        }
        #endregion
    }
}
