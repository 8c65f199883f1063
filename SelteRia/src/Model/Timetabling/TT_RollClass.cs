/*
 * Wraps a stored roll class row in a serializable model with year level, code, name, order and
 * audit fields. The loading constructor copies the columns in and relabels the stored timestamps
 * as UTC. The Data property pushes the editable and audit fields back onto the held entity,
 * creating one on first read. ID flows only inward, through the constructor or RefreshIds.
 */
using System;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_RollClass
    {
        private DBData.Primary.Model.TT_RollClass data;
        internal DBData.Primary.Model.TT_RollClass Data
        {
            get
            {
                // The entity is created once and reused, so HasData turns true after the first
                // read.
                if(data == null) data = new DBData.Primary.Model.TT_RollClass();

                data.TT_FileID = FileID;
                data.TT_YearLevelID = YearLevelID;
                data.Code = Code;
                data.Name = Name;
                data.Order = Order;
                data.Key = Key;
                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy = EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy = RecycledBy;
                return data;
            }
        }

        public bool HasData => data != null;

        [System.Runtime.Serialization.DataMember]
        public long ID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long YearLevelID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Order { get; set; }


        /// <summary>
        /// No DataMember attribute, so Key is not serialized with the other members.
        /// </summary>
        public Guid Key { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; protected internal set; }

        /// <summary>
        /// Leaves data null, so HasData is false until Data is read.
        /// </summary>
        public TT_RollClass() { }

        internal TT_RollClass(DBData.Primary.Model.TT_RollClass data)
        {
            ID = data.ID;
            FileID = data.TT_FileID;
            YearLevelID = data.TT_YearLevelID;
            Code = data.Code;
            Name = data.Name;
            Order = data.Order;
            Key = data.Key;
            // SpecifyKind marks the value as UTC without changing the clock time, so 14:30
            // Unspecified becomes 14:30 Utc.
            CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            CreatedBy = data.CreatedBy;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            // A null stored value stays null; only a present value is relabelled.
            RecycledOn = data.RecycledOn is not null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = data.RecycledBy;


            this.data = data;
            
        }


        
        internal void RefreshIds()
        {
            // Throws a NullReferenceException when data was never set by the constructor or by a
            // Data read.
            ID = data.ID;
        }

    }
}
