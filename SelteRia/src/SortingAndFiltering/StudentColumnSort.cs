/*
 * Pairs a StudentColumns column with a sort direction; the empty constructor leaves the column at
 * its default and the direction Ascending, the enum's first member.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class StudentColumnSort : ColumnSort
    {
        public StudentColumnSort(StudentColumns column, Direction direction)
        {
            Column = column;
            SortDirection = direction;
        }

        public StudentColumnSort()
        {
        }

        [DataMember]
        public StudentColumns Column { get; set; }
    }

}
