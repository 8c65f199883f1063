/*
 * Describes filters and sorts over change log columns and turns them into LINQ over SystemLog
 * rows. The column filter and column sort types each name a column plus a filter type or sort
 * direction, and are data contract types, so lists of them can travel with a request.
 * ChangeLogFilter applies each of its filters as a successive Where, so a row must pass all of
 * them. ChangeLogSort chains its sorts so that earlier columns take precedence. Only Date and User
 * get column-specific expressions; any other column yields a null filter or a sort by ID.
 */
namespace SelteRia.SortingAndFiltering
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Linq.Expressions;
    using System.ComponentModel.DataAnnotations.Schema;
    using SelteRia.DBData.Primary.Model;



    /// <summary>
    /// Sorting an filtering
    /// </summary>
    #region ChangeLog Filtering and Sorting
    [DataContract]
    public class ChangeLogColumnFilter : ColumnFilter
    {
        /// <summary>
        /// The column this filter applies to; the filter type and value come from the ColumnFilter
        /// base.
        /// </summary>
        [DataMember]
        public ChangeLogColumns Column { get; set; }

        /// <summary>
        /// Sets column and type only. FilterValue keeps its default, and GetFilterQuery calls
        /// ToString on it, so it must be assigned before the filter is applied.
        /// </summary>
        public ChangeLogColumnFilter(ChangeLogColumns column, FilterTypes type)
        {
            Column = column;    
            FilterType = type;
        }

        public ChangeLogColumnFilter() 
        { 
        }
    }

    /// <summary>
    ///     Contains a collection of column sorts
    /// </summary>
    [DataContract]
    public class ChangeLogColumnSort : ColumnSort
    {
        /// <summary>
        ///     Column to sort
        /// </summary>
        [DataMember]
        public ChangeLogColumns Column { get; set; }

        /// <summary>
        ///     Create a column sort
        /// </summary>
        /// <param name="column">
        ///     Column to sort
        /// </param>
        /// <param name="direction">
        ///     Sort direction
        /// </param>
        public ChangeLogColumnSort(ChangeLogColumns column, Direction direction)
        {
            this.Column = column;
            this.SortDirection = direction;
        }

        /// <summary>
        ///     Create a column sort
        /// </summary>
        public ChangeLogColumnSort()
        {
        }
    }

    /// <summary>
    /// Holds the active filters; GenerateFilteredQuery combines them with AND by chaining Where
    /// calls.
    /// </summary>
    [DataContract]
    public class ChangeLogFilter
    {
        [DataMember]
        public List<ChangeLogColumnFilter> FilterColumns { get; set; }

        /// <summary>
        /// Create a new ChangeLogFilter
        /// </summary>
        public ChangeLogFilter()
        {
            // Starting empty means a new filter passes every row through unchanged.
            this.FilterColumns = new List<ChangeLogColumnFilter>();
        }

        /// <summary>
        /// Add a new filter
        /// </summary>
        /// <param name="col"></param>
        /// <param name="type"></param>
        public void AddSortedColumn(ChangeLogColumns col, ColumnFilter.FilterTypes type)
        {
            // Appends a filter for col with the given type; its FilterValue is left unset.
            FilterColumns.Add(new ChangeLogColumnFilter(col, type));
        }

        internal IQueryable<SystemLog> GenerateFilteredQuery(IQueryable<SystemLog> query)
        {
            // Each filter narrows the previous result. Example: User Contains "a" followed by User
            // EndsWith "z" keeps only usernames that satisfy both.
            foreach (var filter in this.FilterColumns)
            {
                // Where throws on a null expression, so only column and type pairs that
                // GetFilterQuery supports may appear in FilterColumns.
                query = query.AsQueryable<SystemLog>().Where(GetFilterQuery(filter.Column, filter.FilterType, filter.FilterValue));
            }
            return (query);
        }

        private static Expression<Func<SystemLog, bool>> GetFilterQuery(ChangeLogColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {

            switch (col)
            {
                case ChangeLogColumns.Date:
                    {
                        // Any '#' marks are stripped, so a value wrapped in them converts like the
                        // bare date text; Convert.ToDateTime parses with the current culture.
                        DateTime date = Convert.ToDateTime(filterValue.ToString().Replace("#", ""));
                        switch (type)
                        {
                            case ColumnFilter.FilterTypes.Equals:
                                // Comparisons use ActionDate.Date, so the time of day is dropped:
                                // Equals matches every entry on that calendar day, and GreaterThan
                                // starts from the following day.
                                return (p => p.ActionDate.Date.Equals(date));
                            case ColumnFilter.FilterTypes.DoesntEqual:
                                return (p => !p.ActionDate.Date.Equals(date));
                            case ColumnFilter.FilterTypes.GreaterThan:
                                return (p => p.ActionDate.Date > date);
                            case ColumnFilter.FilterTypes.GreaterThanOrEqual:
                                return (p => p.ActionDate.Date >= date);
                            case ColumnFilter.FilterTypes.LessThan:
                                return (p => p.ActionDate.Date < date);
                            case ColumnFilter.FilterTypes.LessThanOrEqual:
                                return (p => p.ActionDate.Date <= date);
                            default:
                                return (null);
                        }
                    }
                case ChangeLogColumns.User:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // User supports only the six text comparisons on the related user's
                            // Username; a type such as GreaterThan falls to default and returns
                            // null.
                            return (p => p.ActionUserNavigation.Username.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.ActionUserNavigation.Username.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.ActionUserNavigation.Username.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.ActionUserNavigation.Username.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.ActionUserNavigation.Username.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.ActionUserNavigation.Username.Equals(filterValue.ToString()));
                        default:
                            return (null);
                    }
            }
            // Reached for any column other than Date or User.
            return (null);
        }
    }
    /// <summary>
    ///     Contains the current change log sort list
    /// </summary>
    [DataContract]
    public class ChangeLogSort
    {
        /// <summary>
        ///     List of sorted columns
        /// </summary>
        [DataMember]
        public List<ChangeLogColumnSort> SortColumns { get; set; }

        /// <summary>
        ///     Create a new ChangeLogSort
        /// </summary>
        public ChangeLogSort()
        {
            // Starts empty, so AddSortedColumn can append without a null check.
            this.SortColumns = new List<ChangeLogColumnSort>();
        }

        /// <summary>
        ///     Add a new sort column to the sort list
        /// </summary>
        /// <param name="col">
        ///     Column to be sorted
        /// </param>
        /// <param name="direction">
        ///     Sort direction
        /// </param>
        public void AddSortedColumn(ChangeLogColumns col, ColumnSort.Direction direction)
        {
            // Append order sets precedence: the first column added becomes the primary sort key.
            this.SortColumns.Add(new ChangeLogColumnSort(col, direction));
        }

        internal IQueryable<SystemLog> GenerateSortedQuery(IQueryable<SystemLog> query)
        {
            // The first column calls OrderBy or OrderByDescending and later columns ThenBy, so
            // earlier entries in SortColumns take precedence. An empty list leaves the query
            // unsorted.
            bool first = true;
            foreach (var sort in this.SortColumns)
            {
                // This switch has only a default branch, so every column goes on to the direction
                // switch.
                switch (sort.Column)
                {

                    default:
                        // Any direction other than Descending, Ascending included, sorts
                        // ascending.
                        switch (sort.SortDirection)
                        {
                            default:
                                switch (sort.Column)
                                {
                                    case ChangeLogColumns.Date:
                                        // Date sorts on ActionDate with its DateTime key directly
                                        // rather than through GetSortQuery's object-typed key.
                                        query = query.OrderOrThenBy(p => p.ActionDate, first);
                                        break;
                                    default:
                                        // GetSortQuery supplies Username for User and ID for any
                                        // other column.
                                        query = query.OrderOrThenBy(GetSortQuery(sort.Column), first);
                                        break;
                                }
                                break;
                            case ColumnSort.Direction.Descending:
                                switch (sort.Column)
                                {
                                    case ChangeLogColumns.Date:
                                        query = query.OrderOrThenByDescending(p => p.ActionDate, first);
                                        break;
                                    default:
                                        query = query.OrderOrThenByDescending(GetSortQuery(sort.Column), first);
                                        break;
                                }
                                break;
                        }
                        break;
                }
                // Every entry after the first passes first as false, so it extends the ordering
                // instead of replacing it. Example: User ascending then Date descending orders by
                // username, with the newest entries first within each user.
                first = false;
            }
            return (query);
        }

        private static Expression<Func<SystemLog, object>> GetSortQuery(ChangeLogColumns col)
        {
            switch (col)
            {
                
                case ChangeLogColumns.Date:
                    return (p => p.ActionDate);
                case ChangeLogColumns.User:
                    return (p => p.ActionUserNavigation.Username);
            }
            // Columns without a case sort by the log entry's ID.
            return (p => p.ID);
        }
    }
    #endregion
}
