/*
 * Ties a filter kind to a SchoolColumns column for SchoolFilter; FilterValue is set separately,
 * and the empty constructor leaves Column and FilterType at their defaults.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class SchoolColumnFilter : ColumnFilter
    {
        public SchoolColumnFilter(SchoolColumns column, FilterTypes type)
        {
            Column = column;
            FilterType = type;
        }

        public SchoolColumnFilter()
        {
        }

        [DataMember]
        public SchoolColumns Column { get; set; }
    }

}
