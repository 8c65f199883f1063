/*
 * Maps a stored multi roll class group entity, plus its link rows to roll class groups, into a
 * serializable model and back. The loading constructor flattens the link rows into an array of
 * roll class group IDs and tags every timestamp as UTC. The Data property writes the scalar and
 * audit fields back onto the held entity, creating it when absent, but leaves the ID array and the
 * ID itself alone. RefreshIds then pulls the entity's ID back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_MultiRollClassGroup
    {
        private DBData.Primary.Model.TT_MultiRollClassGroup data;
        internal DBData.Primary.Model.TT_MultiRollClassGroup Data
        {
            get
            {
                // The entity is created lazily and reused, so every read changes and returns the
                // same entity.
                if (data == null) data = new DBData.Primary.Model.TT_MultiRollClassGroup();

                data.TT_FileID = FileID;
                data.Code = Code;
                data.DefaultCode = DefaultCode;
                data.Name = Name;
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
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DefaultCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Filled only by the loading constructor; with no link rows it is an empty array, and
        /// after the default constructor it stays null.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long[] RollClassGroupIDs { get; set; }

        /// <summary>
        /// Not a DataMember, so data contract serialization skips it.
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
        
        public TT_MultiRollClassGroup() { }

        internal TT_MultiRollClassGroup(DBData.Primary.Model.TT_MultiRollClassGroup data, IEnumerable<DBData.Primary.Model.TT_RollClassGroupMultiRollClassGroup> rollClassGroups)
        {
            ID = data.ID;
            FileID = data.TT_FileID;
            Code = data.Code;
            DefaultCode = data.DefaultCode;
            Name = data.Name;
            // The IDs keep the enumeration order of the supplied link rows.
            RollClassGroupIDs = rollClassGroups.Select(a => a.TT_RollClassGroupID).ToArray();
            Key = data.Key;
            CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            CreatedBy = data.CreatedBy;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            RecycledOn = data.RecycledOn is not null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = data.RecycledBy;

            this.data = data;
        }

        internal void RefreshIds()
        {
            // Throws if data is null, as on an object from the default constructor whose Data was
            // never read.
            ID = data.ID;
        }
    }
}
