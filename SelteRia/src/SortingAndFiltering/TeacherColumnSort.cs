/*
 * Pairs a TeacherColumns value with a sort direction; the empty constructor leaves Column and
 * SortDirection at their defaults.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
	[DataContract]
	public class TeacherColumnSort : ColumnSort
    {		
		[DataMember]
		public TeacherColumns Column { get; set; }
		public TeacherColumnSort(TeacherColumns column, ColumnSort.Direction direction)
		{
			this.Column = column;
			this.SortDirection = direction;
		}
		public TeacherColumnSort()
		{
		}
    }
}
