/*
 * Pairs a user column with a filter type as one serializable filter entry, building on the members
 * ColumnFilter provides.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class UserColumnFilter : ColumnFilter
    {
        [DataMember]
        public UserColumns Column { get; set; }

        public UserColumnFilter(UserColumns column, FilterTypes type)
        {
            this.Column = column;
            this.FilterType = type;
        }

        public UserColumnFilter() : base() { }
    }
}
