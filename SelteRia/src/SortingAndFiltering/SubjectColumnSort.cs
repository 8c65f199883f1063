/*
 * A data-contract entry that pairs a subject column with a sort direction; it is the subject
 * counterpart of the per-column entries StudentSort keeps.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class SubjectColumnSort : ColumnSort
    {

        [DataMember]
        public SubjectColumns Column { get; set; }

        public SubjectColumnSort(SubjectColumns column, Direction direction)
        {
            Column = column;
            SortDirection = direction;
        }

        public SubjectColumnSort()
        {
            
        }
    }
}
