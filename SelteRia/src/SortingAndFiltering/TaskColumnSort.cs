/*
 * Pairs a TaskColumns value with a sort direction; the empty constructor leaves both at their
 * defaults.
 */
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
	[DataContract]
	public class TaskColumnSort : ColumnSort
    {		
		[DataMember]
		public TaskColumns Column { get; set; }
		public TaskColumnSort(TaskColumns column, ColumnSort.Direction direction)
		{
			this.Column = column;
			this.SortDirection = direction;
		}
		public TaskColumnSort()
		{
		}
    }
}
