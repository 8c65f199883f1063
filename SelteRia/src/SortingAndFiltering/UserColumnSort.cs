/*
 * Pairs a user column with a sort direction as one serializable sort entry, building on the
 * direction ColumnSort provides.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class UserColumnSort : ColumnSort
    {
        [DataMember]
        public UserColumns Column { get; set; }

        public UserColumnSort(UserColumns column, Direction direction)
        {
            this.Column = column;
            this.SortDirection = direction;
        }

        public UserColumnSort() : base() { }
    }
}
