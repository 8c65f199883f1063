/*
 * A serializable filter entry that names which subject column to test and which FilterType
 * comparison to apply; the parameterless constructor leaves both unset.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    
    public class SubjectColumnFilter : ColumnFilter
    {
        [DataMember]
        public SubjectColumns Column { get; set; }
        
        public SubjectColumnFilter(SubjectColumns column, FilterTypes type)
        {
            Column = column;
            FilterType = type;
        }

        public SubjectColumnFilter()
        {
            
        }
    }
}
