/*
 * Pairs a SchoolColumns column with a sort direction for SchoolSort; the empty constructor leaves
 * the column at its default and the direction Ascending, the enum's first member.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class SchoolColumnSort : ColumnSort
    {
        public SchoolColumnSort(SchoolColumns column, Direction direction)
        {
            Column = column;
            SortDirection = direction;
        }

        public SchoolColumnSort()
        {
        }

        [DataMember]
        public SchoolColumns Column { get; set; }
    }
}
