/*
 * Pairs a TaskColumns value with a filter type; the empty constructor leaves both at their
 * defaults.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
	[DataContract]
	public class TaskColumnFilter : ColumnFilter
    {		
		[DataMember]
		public TaskColumns Column { get; set; }
		public TaskColumnFilter(TaskColumns column, FilterTypes type)
		{
			this.Column = column;
			this.FilterType = type;
		}
		public TaskColumnFilter()
		{
		}
    }
}
