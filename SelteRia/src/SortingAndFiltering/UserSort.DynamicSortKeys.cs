/*
 * Holds a user's ordered list of column sorts and turns it into LINQ ordering for two query
 * shapes: plain user rows and user change-log rows. Each Generate method walks the list once. Two
 * key-selector methods map each column to a property path and fall back to the user ID for columns
 * they don't cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.Data;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class UserSort
    {
        [DataMember] public List<UserColumnSort> SortColumns { get; private set; }

        public UserSort()
        {
            SortColumns = new List<UserColumnSort>();
        }

        /// <summary>
        /// Appending makes the first added column the primary sort and each later one a
        /// tie-breaker.
        /// </summary>
        public void AddSortedColumn(UserColumns col, ColumnSort.Direction direction)
        {
            SortColumns.Add(new UserColumnSort(col, direction));
        }

        /// <summary>
        /// The first entry calls OrderBy or OrderByDescending and later entries ThenBy, so earlier
        /// entries take precedence. An empty list returns the query as given.
        /// </summary>
        internal IQueryable<UserDataSet> GenerateSortedQuery(IQueryable<UserDataSet> query)
        {
            // Example: LastName descending followed by FirstName ascending yields
            // OrderByDescending on LastName, then ThenBy on FirstName.
            bool first = true;
            foreach (UserColumnSort column in SortColumns)
            {
                // Any direction other than Descending, including values not named in the enum,
                // sorts ascending.
                switch (column.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        query = query.OrderOrThenByDescending(GetSortQuery(column.Column), first);
                        break;
                    default:
                        query = query.OrderOrThenBy(GetSortQuery(column.Column), first);
                        break;
                }
                first = false;
            }

            return query;
        }

        /// <summary>
        /// Works the same way as GenerateSortedQuery but over log rows, where the keys come from
        /// the flattened user columns or the log's action fields. EditedOn is keyed inline on
        /// Log.ActionDate in both directions instead of going through GetSortLogQuery, so that key
        /// keeps ActionDate's own type rather than dynamic.
        /// </summary>
        internal IQueryable<UserLogDataSet> GenerateSortedLogQuery(IQueryable<UserLogDataSet> query)
        {
            bool first = true;
            foreach (UserColumnSort column in SortColumns)
            {
                switch (column.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        switch (column.Column)
                        {
                            case UserColumns.EditedOn:
                                query = query.OrderOrThenByDescending(p => p.Log.ActionDate, first);
                                break;
                            default:
                                query = query.OrderOrThenByDescending(GetSortLogQuery(column.Column), first);
                                break;
                        }
                        break;
                    default:
                        switch (column.Column)
                        {
                            case UserColumns.EditedOn:
                                query = query.OrderOrThenBy(p => p.Log.ActionDate, first);
                                break;
                            default:
                                query = query.OrderOrThenBy(GetSortLogQuery(column.Column), first);
                                break;
                        }
                        break;
                }
                first = false;
            }

            return query;
        }

        /// <summary>
        /// Returning dynamic lets one method give keys of different types. EditedBy, EditedOn and
        /// any unlisted column fall back to User.UserID, so asking for EditedOn on plain user rows
        /// sorts by ID.
        /// </summary>
        static private Expression<Func<UserDataSet, dynamic>> GetSortQuery(UserColumns col)
        {
            switch (col)
            {
                case UserColumns.Username:
                    return p => p.User.Username;
                case UserColumns.FirstName:
                    return p => p.Person.FirstName;
                case UserColumns.LastName:
                    return p => p.Person.LastName;
                case UserColumns.Gender:
                    return p => p.Person.Gender;
                case UserColumns.Status:
                    return p => p.Person.Status;
                default:
                    return p => p.User.UserID;
            }
        }

        /// <summary>
        /// The log-side map: EditedBy sorts on Log.ActionUser, and anything unlisted falls back to
        /// User.User_UserID. Its EditedOn case is not reached from GenerateSortedLogQuery, which
        /// handles that column itself.
        /// </summary>
        static private Expression<Func<UserLogDataSet, dynamic>> GetSortLogQuery(UserColumns col)
        {
            switch (col)
            {
                case UserColumns.Username:
                    return p => p.User.User_Username;
                case UserColumns.FirstName:
                    return p => p.User.Person_FirstName;
                case UserColumns.LastName:
                    return p => p.User.Person_LastName;
                case UserColumns.Gender:
                    return p => p.User.Person_Gender;
                case UserColumns.Status:
                    return p => p.User.Person_Status;
                case UserColumns.EditedBy:
                    return p => p.Log.ActionUser;
                case UserColumns.EditedOn:
                    return p => p.Log.ActionDate;
                default:
                    return p => p.User.User_UserID;
            }
        }
    }
}
