/*
 * Wraps one ST_ConstraintSplit row as a serializable decimal split value with the row ID as
 * LinkID; an instance built without a row starts at ID 0 with a zero split.
 */
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ConstraintSplit
    {
        private readonly ST_ConstraintSplit data;

        [DataMember]
        public int LinkID { get; protected internal set; }

        [DataMember]
        public decimal Split { get; protected internal set; }

        public ConstraintSplit()
        {
            LinkID = 0;
            Split = Decimal.Zero;
        }

        public ConstraintSplit(ST_ConstraintSplit item)
        {
            LinkID = item.ID;
            Split = item.Split;
            data = item;
        }

        /// <summary>
        /// Reads LinkID again from the wrapped row, and is skipped when no row was given.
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
