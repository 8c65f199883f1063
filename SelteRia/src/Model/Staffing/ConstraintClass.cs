/*
 * Wraps one ST_ConstraintClass row as a serializable link from a constraint to a class, with an
 * optional split ID, and keeps the row so its ID can be read again later.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ConstraintClass
    {
        /// <summary>
        /// The row this wrapper was built from, and null for the parameterless constructor;
        /// RefreshIDs reads its ID again so that a later change to the row's key reaches LinkID.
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
        /// Does nothing for an instance made without a row, so LinkID then stays 0.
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
