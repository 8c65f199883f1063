/*
 * Builds a multi-key ordering for teacher queries from an ordered list of column and direction
 * pairs, over both current teacher rows and their change-history rows. Callers fill SortColumns
 * through AddSortedColumn, then one of the Generate methods walks the list in insertion order. For
 * each column it asks GetSortQuery or GetSortLogQuery for the key and applies it with the
 * ascending or descending helper. The list order is the key priority: the first entry is applied
 * with first set to true and every later entry with false. The list is a data member, so it
 * travels with the serialized object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public partial class TeacherSort
    {
        /// <summary>
        /// Kept in the order the columns were added, which is the order the keys are applied in.
        /// Duplicates are not removed, so adding the same column twice applies its key twice.
        /// </summary>
        [DataMember]
        public List<TeacherColumnSort> SortColumns { get; private set; }

        public TeacherSort()
        {
            this.SortColumns = new List<TeacherColumnSort>();
        }

        /// <summary>
        /// Appends to the end of the list, so each call adds a lower-priority key than the ones
        /// before it.
        /// </summary>
        public void AddSortedColumn(TeacherColumns col, ColumnSort.Direction direction)
        {
            this.SortColumns.Add(new TeacherColumnSort(col, direction));
        }

        /// <summary>
        /// Returns the query unchanged when no columns are listed; otherwise each listed column
        /// adds one key. For example, LastName ascending then FirstName descending passes the
        /// last-name key with first true and the first-name key with first false.
        /// </summary>
        internal IQueryable<Data.TeacherDataSet> GenerateSortedQuery(IQueryable<Data.TeacherDataSet> query)
        {
            bool first = true;
            foreach (TeacherColumnSort sortedCol in this.SortColumns)
            {
                // Only Descending picks the descending helper; any other direction value falls to
                // the ascending branch.
                switch (sortedCol.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        query = query.OrderOrThenByDescending(GetSortQuery(sortedCol.Column), first);
                        break;
                    default:
                        query = query.OrderOrThenBy(GetSortQuery(sortedCol.Column), first);
                        break;
                }
                // Cleared after the first pass so every later column is applied with first set to
                // false.
                first = false;
            }

            return query;
        }

        /// <summary>
        /// Same walk as GenerateSortedQuery but over history rows, with EditedOn read from the log
        /// entry rather than from the teacher fields.
        /// </summary>
        internal IQueryable<Data.TeacherLogDataSet> GenerateSortedLogQuery(IQueryable<Data.TeacherLogDataSet> query)
        {
            bool first = true;
            foreach (TeacherColumnSort sortedCol in this.SortColumns)
            {
                switch (sortedCol.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        switch (sortedCol.Column)
                        {
                            // GetSortLogQuery has no EditedOn case, so it is handled here; without
                            // this case EditedOn would fall to that method's default
                            // Teacher_TeacherID key.
                            case TeacherColumns.EditedOn:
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
                            case TeacherColumns.EditedOn:
                                // Ascending counterpart of the EditedOn case above, keyed on the
                                // log entry's action date.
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
        /// Maps a teacher column to the key used to order current teacher rows, the same columns
        /// as GetSortLogQuery reads from the history rows.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<Data.TeacherDataSet, object>> GetSortQuery(TeacherColumns col)
        {
            // Any column without a case here, including values outside the listed ones, orders by
            // TeacherID. Gender and PeriodsOff are converted to strings, so they order as text
            // rather than by their own type.
            switch (col)
            {
                case TeacherColumns.Code:
                    return p => p.Teacher.Code;
                case TeacherColumns.Title:
                    return p => p.Person.Title;
                case TeacherColumns.FirstName:
                    return p => p.Person.FirstName;
                case TeacherColumns.MiddleName:
                    return p => p.Person.MiddleName;
                case TeacherColumns.LastName:
                    return p => p.Person.LastName;
                case TeacherColumns.Gender:
                    return p => p.Person.Gender.ToString();
                case TeacherColumns.ProposedLoad:
                    return p => p.Teacher.ProposedLoad;
                case TeacherColumns.ProposedAllotment:
                    return p => p.Teacher.ProposedAllotment;
                case TeacherColumns.DaysUnavailable:
                    return p => p.Teacher.DaysUnavailable;
                case TeacherColumns.PeriodsUnavailable:
                    return p => p.Teacher.PeriodsUnavailable;
                case TeacherColumns.MaxYDLoad:
                    return p => p.Teacher.MaxYDLoad;
                case TeacherColumns.ActualLoad:
                    return p => p.Teacher.ActualLoad;
                case TeacherColumns.FinalLoad:
                    return p => p.Teacher.FinalLoad;
                case TeacherColumns.PeriodsOff:
                    return p => p.Teacher.PeriodsOff.ToString();
                case TeacherColumns.Status:
                    return p => p.Person.Status;
                case TeacherColumns.EditedOn:
                    return p => p.Teacher.EditedOn;
                case TeacherColumns.EditedBy:
                    return p => p.Teacher.EditedBy;
                default:
                    return p => p.Teacher.TeacherID;
            }
        }

        /// <summary>
        /// Maps a teacher column to the key used to order history rows; gender and periods off are
        /// converted to strings, numbers keep their type so they order as numbers.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<Data.TeacherLogDataSet, object>> GetSortLogQuery(TeacherColumns col)
        {
            // EditedBy reads the user recorded on the log entry, not a teacher field, and any
            // column without a case orders by Teacher_TeacherID.
            switch (col)
            {
                case TeacherColumns.Code:
                    return p => p.Teacher.Teacher_Code;
                case TeacherColumns.Title:
                    return p => p.Teacher.Person_Title;
                case TeacherColumns.FirstName:
                    return p => p.Teacher.Person_FirstName;
                case TeacherColumns.MiddleName:
                    return p => p.Teacher.Person_MiddleName;
                case TeacherColumns.LastName:
                    return p => p.Teacher.Person_LastName;
                case TeacherColumns.Gender:
                    return p => p.Teacher.Person_Gender.ToString();
                case TeacherColumns.ProposedLoad:
                    return p => p.Teacher.Teacher_ProposedLoad;
                case TeacherColumns.ProposedAllotment:
                    return p => p.Teacher.Teacher_ProposedAllotment;
                case TeacherColumns.DaysUnavailable:
                    return p => p.Teacher.Teacher_DaysUnavailable;
                case TeacherColumns.PeriodsUnavailable:
                    return p => p.Teacher.Teacher_PeriodsUnavailable;
                case TeacherColumns.MaxYDLoad:
                    return p => p.Teacher.Teacher_MaxYDLoad;
                case TeacherColumns.ActualLoad:
                    return p => p.Teacher.Teacher_ActualLoad;
                case TeacherColumns.FinalLoad:
                    return p => p.Teacher.Teacher_FinalLoad;
                case TeacherColumns.PeriodsOff:
                    return p => p.Teacher.Teacher_PeriodsOff.ToString();
                case TeacherColumns.Status:
                    return p => p.Teacher.Person_Status;
                case TeacherColumns.EditedBy:
                    return p => p.Log.ActionUser;
                default:
                    return p => p.Teacher.Teacher_TeacherID;
            }
        }
    }
}
