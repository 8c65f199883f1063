/*
 * Serializable filter that pairs one TeacherColumns value with the FilterType inherited from
 * ColumnFilter; the parameterless constructor leaves Column at its default.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class TeacherColumnFilter : ColumnFilter
    {
        [DataMember]
        public TeacherColumns Column { get; set; }

        public TeacherColumnFilter(TeacherColumns column, FilterTypes type)
        {
            this.Column = column;
            this.FilterType = type;
        }

        public TeacherColumnFilter()
        {
        }
    }
}
