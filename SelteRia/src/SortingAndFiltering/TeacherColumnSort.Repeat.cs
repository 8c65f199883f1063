/*
 * Serializable sort entry that pairs one TeacherColumns value with the SortDirection inherited
 * from ColumnSort; the parameterless constructor leaves Column at its default.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class TeacherColumnSort : ColumnSort
    {
        [DataMember]
        public TeacherColumns Column { get; set; }

        public TeacherColumnSort(TeacherColumns column, Direction direction)
        {
            this.Column = column;
            this.SortDirection = direction;
        }

        public TeacherColumnSort()
        {
        }
    }
}
