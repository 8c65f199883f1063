/*
 * Builds a multi-column ordering for a Tasks_Task query from a serializable list of column and
 * direction pairs. Callers add columns with AddSortedColumn in priority order. GenerateSortedQuery
 * walks that list, applying the first entry as the primary ordering and each later entry as a
 * tie-breaker. GetSortQuery supplies the key selector for most columns, while NextExecution is
 * built inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class TaskSort
    {
        [DataMember]
        public List<TaskColumnSort> SortColumns { get; private set; }

        public TaskSort()
        {
            // Starts empty, so GenerateSortedQuery returns the query unchanged until a column is
            // added.
            SortColumns = new List<TaskColumnSort>();
        }

        public void AddSortedColumn(TaskColumns col, ColumnSort.Direction direction)
        {
            SortColumns.Add(new TaskColumnSort(col, direction));
        }

        internal System.Linq.IQueryable<SelteRia.DBData.Primary.Model.Tasks_Task> GenerateSortedQuery(System.Linq.IQueryable<SelteRia.DBData.Primary.Model.Tasks_Task> query)
        {
            // True only for the first entry, so OrderOrThenBy and OrderOrThenByDescending receive
            // true once and false for every later column.
            bool first = true;
            foreach (TaskColumnSort colsort in SortColumns)
            {
                switch(colsort.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        switch (colsort.Column)
                        {
                            // Orders by the Date of the first execution that is neither complete
                            // nor errored.
                            case TaskColumns.NextExecution:
                                query = query.OrderOrThenByDescending(p => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date, first);
                                break;
                            default:
                                query = query.OrderOrThenByDescending(GetSortQuery(colsort.Column), first);
                                break;
                        }
                        break;
                    // Any direction other than Descending sorts ascending.
                    default:
                        switch (colsort.Column)
                        {
                            case TaskColumns.NextExecution:
                                query = query.OrderOrThenBy(p => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date, first);
                                break;
                            default:
                                query = query.OrderOrThenBy(GetSortQuery(colsort.Column), first);
                                break;
                        }
                        break;
                }
                first = false;
            }

            return query;
        }

        /// <summary>
        /// Type and Repeating sort by whether the first occurrence has Days or Repeat set, so an
        /// ascending sort puts false before true.
        /// </summary>
        private static Expression<Func<Tasks_Task, object>> GetSortQuery(TaskColumns col)
        {
            switch (col)
            {
                case TaskColumns.ID:
                    return (p) => p.ID;
                case TaskColumns.Name:
                    return (p) => p.Name;
                case TaskColumns.Description:
                    return (p) => p.Description;
                case TaskColumns.Type:
                    return (p) => p.Tasks_Occurrences.Take(1).Single().Days.HasValue;
                case TaskColumns.Repeating:
                    return (p) => p.Tasks_Occurrences.Take(1).Single().Repeat.HasValue;
                case TaskColumns.ActionCount:
                    return (p) => p.Tasks_PublishActions.Count();
            }

            // Columns without a case, including NextExecution, fall back to ordering by ID.
            return (p) => p.ID;
        }
    }
}
