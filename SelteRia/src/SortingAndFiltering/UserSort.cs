/*
 * Builds a multi-key ordering for user queries, over current rows or change-history rows, from a
 * list of column and direction pairs added through AddSortedColumn. Each Generate method walks the
 * list in insertion order, gets the key for each column from GetSortQuery or GetSortLogQuery, and
 * applies it with first true for the opening entry and false after it. An empty list leaves the
 * query as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class UserSort
    {
        /// <summary>
        /// Insertion order sets key priority; entries are not deduplicated.
        /// </summary>
        [DataMember]
        public List<UserColumnSort> SortColumns { get; private set; }

        public UserSort()
        {
            this.SortColumns = new List<UserColumnSort>();
        }

        public void AddSortedColumn(UserColumns col, ColumnSort.Direction direction)
        {
            this.SortColumns.Add(new UserColumnSort(col, direction));
        }

        /// <summary>
        /// For example, Status descending then LastName ascending applies the status key with first
        /// true and the last-name key with first false.
        /// </summary>
        internal IQueryable<Data.UserDataSet> GenerateSortedQuery(IQueryable<Data.UserDataSet> query)
        {
            bool first = true;
            foreach (UserColumnSort sortedCol in this.SortColumns)
            {
                switch (sortedCol.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        // Only Descending takes this helper; any other direction sorts ascending.
                        query = query.OrderOrThenByDescending(GetSortQuery(sortedCol.Column), first);
                        break;
                    default:
                        query = query.OrderOrThenBy(GetSortQuery(sortedCol.Column), first);
                        break;
                }
                // From here on every key is applied with first set to false.
                first = false;
            }

            return query;
        }

        internal IQueryable<Data.UserLogDataSet> GenerateSortedLogQuery(IQueryable<Data.UserLogDataSet> query)
        {
            bool first = true;
            foreach (UserColumnSort sortedCol in this.SortColumns)
            {
                switch (sortedCol.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        switch (sortedCol.Column)
                        {
                            // EditedOn orders by the log entry's action date rather than by a
                            // field of the logged user.
                            case UserColumns.EditedOn:
                                query = query.OrderOrThenByDescending(p => p.Log.ActionDate, first);
                                break;
                            default:
                                query = query.OrderOrThenByDescending(GetSortLogQuery(sortedCol.Column), first);
                                break;
                        }
                        break;
                    default:
                        switch (sortedCol.Column)
                        {
                            case UserColumns.EditedOn:
                                query = query.OrderOrThenBy(p => p.Log.ActionDate, first);
                                break;
                            default:
                                query = query.OrderOrThenBy(GetSortLogQuery(sortedCol.Column), first);
                                break;
                        }
                        break;
                }
                first = false;
            }

            return query;
        }

        /// <summary>
        /// Columns without a case, including EditedBy and EditedOn, order current rows by UserID.
        /// Gender keeps its own type here, unlike the teacher sort, which converts it to a string.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<Data.UserDataSet, object>> GetSortQuery(UserColumns col)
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
        /// EditedBy and EditedOn read the log entry's user and date; any other column without a
        /// case orders by User_UserID.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<Data.UserLogDataSet, object>> GetSortLogQuery(UserColumns col)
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
