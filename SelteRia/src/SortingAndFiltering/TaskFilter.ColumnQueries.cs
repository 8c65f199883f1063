/*
 * Narrows a task query by a list of column filters held in TaskFilter. Callers add column and
 * filter type entries, then GenerateFilteredQuery walks the list in order, asks GetFilterQuery for
 * one predicate per entry and chains it onto the query with Where. Each predicate is an expression
 * tree, so Entity Framework Core can translate it to SQL, and nothing runs until the caller
 * enumerates the result. The filter value is captured inside the expression and read as a number,
 * a boolean, a date or text, depending on the column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
    /// <summary>
    /// Serialisable set of column filters for task lists; only FilterColumns is a data member, and
    /// it starts empty rather than null.
    /// </summary>
    [DataContract]
    public class TaskFilter
    {
        /// <summary>
        /// The private setter stops callers from replacing the list, though they can still add or
        /// remove entries; DataContractSerializer can still assign it.
        /// </summary>
        [DataMember]
        public List<TaskColumnFilter> FilterColumns { get; private set; }

        /// <summary>
        /// DataContractSerializer creates instances without running constructors, so this empty
        /// list applies only to objects built in code; a deserialised instance gets FilterColumns
        /// from the data.
        /// </summary>
        public TaskFilter()
        {
            FilterColumns = new List<TaskColumnFilter>();
        }

        /// <summary>
        /// Entries are appended, not merged: adding the same column twice gives two separate
        /// conditions that must both hold.
        /// </summary>
        public void AddSortedColumn(TaskColumns col, ColumnFilter.FilterTypes type)
        {
            FilterColumns.Add(new TaskColumnFilter(col, type));
        }

        /// <summary>
        /// Each filter adds its own Where, so all filters must hold at once. An empty list returns
        /// the query unchanged.
        /// </summary>
        internal System.Linq.IQueryable<SelteRia.DBData.Primary.Model.Tasks_Task> GenerateFilteredQuery(System.Linq.IQueryable<SelteRia.DBData.Primary.Model.Tasks_Task> query)
        {
            // Filters apply in list order, but because they are combined as AND, the order does
            // not change which rows match.
            foreach (TaskColumnFilter colfil in FilterColumns)
            {
                // AsQueryable returns an IQueryable unchanged. Queryable.Where throws
                // ArgumentNullException on a null predicate, so each entry needs a column and type
                // pair that GetFilterQuery supports.
                query = query.AsQueryable().Where(GetFilterQuery(colfil.Column, colfil.FilterType, colfil.FilterValue));
            }

            return query;
        }

        /// <summary>
        /// Builds the predicate for one column and filter type. Only the pairs listed below produce
        /// a predicate; any other pair yields null.
        /// </summary>
        private static Expression<Func<Tasks_Task, bool>> GetFilterQuery(TaskColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            // Each column reads the filter value in its own way: ID and ActionCount as Int32, Type
            // as an Int32 compared with 2, Repeating as a boolean, NextExecution as a date, and
            // Name and Description as text.
            switch (col)
            {
                case TaskColumns.ID:
                    // Text filters such as BeginsWith or Contains are not handled for ID and fall
                    // to the default null.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // Int32.Parse sits inside the expression, so the filter value is
                            // parsed when the query runs, not here. A non-numeric value fails at
                            // that point.
                            return (p) => p.ID.Equals(Int32.Parse(filterValue.ToString()));
                        // DoesntEqual negates Equals, so for one value the two filters split the
                        // tasks into two sets that do not overlap.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p) => !p.ID.Equals(Int32.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.GreaterThan:
                            return (p) => p.ID > Int32.Parse(filterValue.ToString());
                        case ColumnFilter.FilterTypes.GreaterThanOrEqual:
                            return (p) => p.ID >= Int32.Parse(filterValue.ToString());
                        case ColumnFilter.FilterTypes.LessThan:
                            return (p) => p.ID < Int32.Parse(filterValue.ToString());
                        case ColumnFilter.FilterTypes.LessThanOrEqual:
                            return (p) => p.ID <= Int32.Parse(filterValue.ToString());
                        default:
                            return null;
                    }
                case TaskColumns.Name:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // Once translated by Entity Framework Core, whether these text matches
                            // are case-sensitive follows the database collation.
                            return (p) => p.Name.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p) => p.Name.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return (p) => p.Name.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p) => !p.Name.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return (p) => p.Name.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p) => !p.Name.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case TaskColumns.Description:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p) => p.Description.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p) => p.Description.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return (p) => p.Description.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p) => !p.Description.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return (p) => p.Description.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p) => !p.Description.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case TaskColumns.Type:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // Compares whether the task's taken occurrence has Days set with
                            // whether the value parses to 2. With "2", tasks whose occurrence has
                            // Days match; with any other number, tasks without Days match,
                            // including tasks with no occurrences, since Any is then false.
                            return (p) => p.Tasks_Occurrences.Take(1).Any(o => o.Days.HasValue) == Int32.Parse(filterValue.ToString()).Equals(2);
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            // Negating the whole comparison returns exactly the tasks that Equals
                            // leaves out for the same value.
                            return (p) => !(p.Tasks_Occurrences.Take(1).Any(o => o.Days.HasValue) == Int32.Parse(filterValue.ToString()).Equals(2));
                        default:
                            return null;
                    }
                case TaskColumns.Repeating:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // Boolean.Parse accepts "true" or "false" in any letter case at query
                            // time; "true" keeps tasks whose taken occurrence has Repeat set, and
                            // "false" keeps the rest, including tasks with no occurrences.
                            return (p) => p.Tasks_Occurrences.Take(1).Any(o => o.Repeat.HasValue) == Boolean.Parse(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p) => !(p.Tasks_Occurrences.Take(1).Any(o => o.Repeat.HasValue) == Boolean.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                case TaskColumns.ActionCount:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // Compares the number of publish actions linked to the task.
                            return (p) => p.Tasks_PublishActions.Count().Equals(Int32.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p) => !p.Tasks_PublishActions.Count().Equals(Int32.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.GreaterThan:
                            // For example, GreaterThan with the value "0" keeps tasks that have at
                            // least one publish action.
                            return (p) => p.Tasks_PublishActions.Count() > Int32.Parse(filterValue.ToString());
                        case ColumnFilter.FilterTypes.GreaterThanOrEqual:
                            return (p) => p.Tasks_PublishActions.Count() >= Int32.Parse(filterValue.ToString());
                        case ColumnFilter.FilterTypes.LessThan:
                            return (p) => p.Tasks_PublishActions.Count() < Int32.Parse(filterValue.ToString());
                        case ColumnFilter.FilterTypes.LessThanOrEqual:
                            return (p) => p.Tasks_PublishActions.Count() <= Int32.Parse(filterValue.ToString());
                        default:
                            return null;
                    }
                case TaskColumns.NextExecution:
                    // Unlike the other columns, the date is parsed here, when the predicate is
                    // built, so a bad value throws at once. Any '#' characters around the value
                    // are removed first. Convert.ToDateTime reads the text using the current
                    // culture.
                    DateTime value = Convert.ToDateTime(filterValue.ToString().Replace("#", ""));

                    // The parsed DateTime is captured once, so every row is compared with the same
                    // moment.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // The next execution is the first execution that is neither complete
                            // nor in error.
                            return (p) => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date.Equals(value);
                        // Date comparisons include the time of day. A value read without a time,
                        // such as "2024-01-05", becomes midnight, so Equals then matches only
                        // executions stored at exactly midnight on that day.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p) => !(p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date.Equals(value));
                        case ColumnFilter.FilterTypes.GreaterThan:
                            return (p) => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date > value;
                        case ColumnFilter.FilterTypes.GreaterThanOrEqual:
                            return (p) => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date >= value;
                        case ColumnFilter.FilterTypes.LessThan:
                            return (p) => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date < value;
                        case ColumnFilter.FilterTypes.LessThanOrEqual:
                            return (p) => p.Tasks_Executions.Where(q => q.Complete.Equals(false) && q.Error.Equals(false)).Take(1).Single().Date <= value;
                        default:
                            return null;
                    }
            }

            // Reached for any TaskColumns value without a case above; GenerateFilteredQuery then
            // passes this null to Where.
            return null;
        }
    }
}
