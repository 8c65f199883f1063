/*
 * Wraps one ST_ConstraintConstraint row as a serializable link to a child constraint, exposing the
 * row ID as LinkID and ST_ChildConstraintID as ConstraintID.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ConstraintConstraint
    {
        private readonly ST_ConstraintConstraint data;

        [DataMember]
        public int LinkID { get; protected internal set; }

        [DataMember]
        public int ConstraintID { get; protected internal set; }

        public ConstraintConstraint()
        {
            LinkID = 0;
            ConstraintID = 0;
        }

        public ConstraintConstraint(ST_ConstraintConstraint item)
        {
            LinkID = item.ID;
            ConstraintID = item.ST_ChildConstraintID;
            data = item;
        }

        /// <summary>
        /// Copies the wrapped row's ID into LinkID again, and does nothing when the instance was
        /// built without a row.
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
