/*
 * Pairs a TeacherColumns value with a filter type; the empty constructor leaves Column and
 * FilterType at their defaults.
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
