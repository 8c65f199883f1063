/*
 * Serializable view of an ST_ConstraintClass link. It exposes the link's ID, class ID and optional
 * split ID, and it keeps the source entity so the link ID can be read again later.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ConstraintClass
    {
        /// <summary>
        /// Not a DataMember, so it stays null after deserialization or after the parameterless
        /// constructor, and RefreshIDs then does nothing.
        /// </summary>
        private readonly ST_ConstraintClass data;

        [DataMember]
        public int LinkID { get; protected internal set; }
        [DataMember]
        public int ClassID { get; protected internal set; }
        [DataMember]
        public int? SplitID { get; protected internal set; }

        public ConstraintClass()
        {
            LinkID = 0;
            ClassID = 0;
            SplitID = null;
        }

        public ConstraintClass(ST_ConstraintClass item)
        {
            LinkID = item.ID;
            ClassID = item.ST_ClassID;
            SplitID = item.ST_SplitID;
            data = item;
        }

        /// <summary>
        /// Copies the entity's current ID into LinkID. ClassID and SplitID keep the values captured
        /// when the object was constructed.
        /// </summary>
        internal void RefreshIDs()
        {
            if (data != null)
            {
                LinkID = data.ID;
            }
        }
    }
}
