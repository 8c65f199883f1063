/*
 * Narrows user queries, over current rows or change-history rows, by a list of column filters.
 * Each entry becomes one predicate from GetFilterQuery or GetFilterLogQuery and is appended as its
 * own Where, so a row must pass every filter. The predicate is chosen by column first, then by
 * filter type, and captures the entry's FilterValue, which is turned into a string, bool or int
 * inside the predicate. Text columns take six text tests, while gender, status and the id fallback
 * take only Equals and DoesntEqual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class UserFilter
    {
        /// <summary>
        /// Applied in list order; since each entry adds an AND-ed condition, the order does not
        /// change which rows pass. Duplicate entries add the same condition twice.
        /// </summary>
        [DataMember]
        public List<UserColumnFilter> FilterColumns { get; private set; }

        public UserFilter()
        {
            this.FilterColumns = new List<UserColumnFilter>();
        }

        /// <summary>
        /// Despite its name this appends a filter entry; it sets only the column and type, and the
        /// value the predicate compares against is read from the entry's FilterValue.
        /// </summary>
        public void AddSortedColumn(UserColumns col, ColumnFilter.FilterTypes type)
        {
            this.FilterColumns.Add(new UserColumnFilter(col, type));
        }

        /// <summary>
        /// Returns the query unchanged for an empty list. For example, FirstName BeginsWith "An"
        /// plus Status Equals "true" keeps only rows whose first name starts with "An" and whose
        /// status is true.
        /// </summary>
        internal IQueryable<Data.UserDataSet> GenerateFilteredQuery(IQueryable<Data.UserDataSet> query)
        {
            foreach (UserColumnFilter filter in this.FilterColumns)
            {
                // The source is already an IQueryable, so AsQueryable returns it as is; each pass
                // wraps the previous query in another Where. A null predicate from an unsupported
                // column and type pair makes Where throw ArgumentNullException.
                query = query.AsQueryable().Where(GetFilterQuery(filter.Column, filter.FilterType, filter.FilterValue));
            }

            return query;
        }

        /// <summary>
        /// Same chaining as GenerateFilteredQuery, over history rows and with predicates from
        /// GetFilterLogQuery.
        /// </summary>
        internal IQueryable<Data.UserLogDataSet> GenerateFilteredLogQuery(IQueryable<Data.UserLogDataSet> query)
        {
            foreach (UserColumnFilter filter in this.FilterColumns)
            {
                query = query.AsQueryable().Where(GetFilterLogQuery(filter.Column, filter.FilterType, filter.FilterValue));
            }

            return query;
        }

        /// <summary>
        /// Returns a predicate for one column, filter type and value, or null when the type is not
        /// offered for that column, such as BeginsWith on Gender. filterValue is captured, not
        /// converted here, so a null value or one that fails to parse only surfaces when the
        /// predicate is evaluated.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<Data.UserDataSet, bool>> GetFilterQuery(UserColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            switch (col)
            {
                case UserColumns.Username:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // Run in memory these string tests are case-sensitive, and a row whose
                            // Username is null throws when tested; a query provider may translate
                            // them under its own collation.
                            return p => p.User.Username.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.User.Username.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => p.User.Username.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            // DoesntContain and DoesntEqual negate the matching test, so the value
                            // "adm" keeps "root" and drops "admin".
                            return p => !p.User.Username.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.User.Username.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.Username.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case UserColumns.FirstName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // First and last name offer the same six tests as Username, each
                            // reading the person fields of the row.
                            return p => p.Person.FirstName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Person.FirstName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => p.Person.FirstName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => !p.Person.FirstName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.Person.FirstName.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.Person.FirstName.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case UserColumns.LastName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Person.LastName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Person.LastName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => p.Person.LastName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => !p.Person.LastName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.Person.LastName.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.Person.LastName.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                // Gender is compared with the string form of the value and offers only the two
                // equality tests; any other type returns null.
                case UserColumns.Gender:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.Person.Gender.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.Person.Gender.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case UserColumns.Status:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // bool.Parse accepts "true" or "false" in any letter case, with
                            // surrounding white space; other text, for example "yes", throws
                            // FormatException when the predicate runs.
                            return p => p.Person.Status.Equals(bool.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.Person.Status.Equals(bool.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                // Every column without its own case, including EditedBy and EditedOn, is filtered
                // on UserID with equality tests only.
                default:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // int.Parse turns "42" into 42; text that is not a whole number, or a
                            // number outside the int range, throws FormatException or
                            // OverflowException when evaluated.
                            return p => p.User.UserID.Equals(int.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.UserID.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
            }
        }

        /// <summary>
        /// Predicate builder for change-history rows; mirrors GetFilterQuery column for column but
        /// reads the flattened fields of the logged user.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<Data.UserLogDataSet, bool>> GetFilterLogQuery(UserColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            // Returns null for the same column and type pairs as GetFilterQuery, and the same
            // parse rules and failures apply to Status and the id fallback.
            switch (col)
            {
                case UserColumns.Username:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // Reads the flattened User_Username field of the history row; the
                            // string-test behaviour of the current-row builder holds here too.
                            return p => p.User.User_Username.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.User.User_Username.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => p.User.User_Username.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => !p.User.User_Username.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.User.User_Username.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.User_Username.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case UserColumns.FirstName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.User.Person_FirstName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.User.Person_FirstName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => p.User.Person_FirstName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => !p.User.Person_FirstName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.User.Person_FirstName.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.Person_FirstName.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case UserColumns.LastName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.User.Person_LastName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.User.Person_LastName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => p.User.Person_LastName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => !p.User.Person_LastName.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.User.Person_LastName.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.Person_LastName.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case UserColumns.Gender:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // Compares the logged Person_Gender with the value's string form,
                            // equality tests only.
                            return p => p.User.Person_Gender.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.Person_Gender.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case UserColumns.Status:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.User.Person_Status.Equals(bool.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.Person_Status.Equals(bool.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                // Columns without their own case filter on the logged User_UserID, with the value
                // parsed as an int.
                default:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.User.User_UserID.Equals(int.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.User.User_UserID.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
            }
        }
    }
}
