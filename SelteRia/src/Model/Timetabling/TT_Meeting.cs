/*
 * Wraps a stored meeting entity as a serializable model for timetabling, holding its scalar fields
 * plus lists of instances, unavailable slots and teachers. The loading constructor copies an
 * entity and its child rows in, turning each child row into its model type, and keeps the entity
 * in data. The Data property copies the scalar fields back out onto that same entity, creating one
 * when none exists. RefreshIds reads ID and FileID back from the held entity, so data must first
 * be set by the loading constructor or by a read of Data.
 */
using System;
using System.Collections.Generic;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_Meeting
    {
        private DBData.Primary.Model.TT_Meeting data;
        internal DBData.Primary.Model.TT_Meeting Data
        {
            get
            {
                // The entity is created on first read and then reused, so repeated reads return
                // the same entity with the latest values; ID and the three lists are not copied
                // out.
                if (data == null) data = new DBData.Primary.Model.TT_Meeting();

                data.TT_FileID = FileID;
                data.Code = Code;
                data.Name = Name;
                data.Load = Load;
                data.Key = Key;
                data.RecycledBy = RecycledBy;
                data.RecycledOn = RecycledOn;

                return data;
            }
        }

        /// <summary>
        /// True after the loading constructor or after any read of Data.
        /// </summary>
        public bool HasData => data != null;

        [System.Runtime.Serialization.DataMember]
        public long ID { get; protected internal set; }


        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public decimal Load { get; set; }

        /// <summary>
        /// Without a DataMember attribute, Key is left out of data contract serialization.
        /// </summary>
        public Guid? Key { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; internal set; }


        [System.Runtime.Serialization.DataMember]
        public List<MeetingInstance> Instances { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public List<MeetingUnavailable> Unavailables { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public List<MeetingTeacher> Teachers { get; protected internal set; }

        public TT_Meeting()
        {
            Teachers = new List<MeetingTeacher>();
            Instances = new List<MeetingInstance>();
            Unavailables = new List<MeetingUnavailable>();
        }

        internal TT_Meeting(DBData.Primary.Model.TT_Meeting data, IEnumerable<DBData.Primary.Model.TT_MeetingTeacher> teachers, IEnumerable<DBData.Primary.Model.TT_MeetingInstance> instances, IEnumerable<DBData.Primary.Model.TT_MeetingUnavailable> unavailables) : this()
        {
            Teachers = new List<MeetingTeacher>();
            Instances = new List<MeetingInstance>();
            Unavailables = new List<MeetingUnavailable>();
            Key = data.Key;

            ID = data.ID;
            Code = data.Code;
            Name = data.Name;
            FileID = data.TT_FileID;
            Load = data.Load;
            Key = data.Key;
            RecycledBy = data.RecycledBy;
            // SpecifyKind relabels the stored value as UTC without shifting it, so 09:00 with
            // Unspecified kind stays 09:00 but is now marked Utc; a null value stays null.
            RecycledOn = data.RecycledOn is not null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;

            foreach (var t in teachers)
            {
                Teachers.Add(new MeetingTeacher(t));
            }
            foreach (var i in instances)
            {
                Instances.Add(new MeetingInstance(i));
            }
            foreach (var u in unavailables)
            {
                Unavailables.Add(new MeetingUnavailable(u));
            }

            this.data = data;
            
        }


        internal void RefreshIds()
        {
            ID = data.ID;
            FileID = data.TT_FileID;
        }

    }
}
