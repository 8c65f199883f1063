/*
 * Ties a filter kind to a StudentColumns column; FilterValue is set separately, and the empty
 * constructor leaves the other properties at their defaults.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class StudentColumnFilter : ColumnFilter
    {
        public StudentColumnFilter(StudentColumns column, FilterTypes type)
        {
            Column = column;
            FilterType = type;
        }

        public StudentColumnFilter()
        {
        }

        [DataMember]
        public StudentColumns Column { get; set; }
    }

}
