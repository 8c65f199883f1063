/*
 * Collects per-column filters for tasks and narrows a Tasks_Task query with them, one predicate
 * from GetFilterQuery per filter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
	[DataContract]
	public partial class TaskFilter
    {
		[DataMember]
		public List<TaskColumnFilter> FilterColumns { get; private set; }
		public TaskFilter()
		{
			FilterColumns = new List<TaskColumnFilter>();
		}
		public void AddSortedColumn(TaskColumns col, ColumnFilter.FilterTypes type)
		{
			FilterColumns.Add(new TaskColumnFilter(col, type));
		}
		/// <summary>
		/// Each filter adds its own Where, so a row must pass all of them; an empty list returns
		/// the query unchanged.
		/// </summary>
		internal IQueryable<Tasks_Task> GenerateFilteredQuery(IQueryable<Tasks_Task> query)
		{
			foreach (TaskColumnFilter colfilter in this.FilterColumns)
			{
				query = query.AsQueryable().Where(GetFilterQuery(colfilter.Column, colfilter.FilterType, colfilter.FilterValue));
			}
			return query;
		}
	}
}
