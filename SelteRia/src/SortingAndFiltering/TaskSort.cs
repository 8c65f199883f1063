/*
 * Keeps an ordered list of task column sorts and applies it to a Tasks_Task query, passing first
 * as true only for the leading column. NextExecution is built inline; every other column gets its
 * key from GetSortQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
	[DataContract]
    public partial class TaskSort
    {		
		[DataMember]
		public List<TaskColumnSort> SortColumns { get; private set; }
		public TaskSort()
		{
			SortColumns = new List<TaskColumnSort>();
		}
		public void AddSortedColumn(TaskColumns col, ColumnSort.Direction direction)
		{
			SortColumns.Add(new TaskColumnSort(col, direction));
		}
		internal IQueryable<Tasks_Task> GenerateSortedQuery(IQueryable<Tasks_Task> query)
		{
			bool first = true;
			foreach (TaskColumnSort colsort in this.SortColumns)
			{
				switch (colsort.SortDirection)
				{
					case ColumnSort.Direction.Descending:
						switch (colsort.Column)
						{
							// Sorts by the Date of the first execution that is neither complete
							// nor in error; a task with none gets the default Date from
							// FirstOrDefault.
							case TaskColumns.NextExecution:
								query = query.OrderOrThenByDescending(p => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Select(q => q.Date).FirstOrDefault(), first);
								break;
							default:
								query = query.OrderOrThenByDescending(GetSortQuery(colsort.Column), first);
								break;
						}
						break;
					default:
						switch (colsort.Column)
						{
							case TaskColumns.NextExecution:
								query = query.OrderOrThenBy(p => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Select(q => q.Date).FirstOrDefault(), first);
								break;
							default:
								query = query.OrderOrThenBy(GetSortQuery(colsort.Column), first);
								break;
						}
						break;
				}
				// Cleared after every column, whatever branch it took.
				first = false;
			}
			return query;
		}
    }
}
