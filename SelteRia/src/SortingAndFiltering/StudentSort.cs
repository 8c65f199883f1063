/*
 * Turns an ordered list of column and direction choices into LINQ ordering over either current
 * student rows or student log rows. Callers fill the list through AddSortedColumn.
 * GenerateSortedQuery and GenerateSortedLogQuery both walk that list in order and differ only in
 * which key map they use: GetSortQuery for StudentDataSet or GetSortLogQuery for
 * StudentLogDataSet. The list is the only state, and it is a data-contract member, so a chosen
 * sort travels with the object when it is serialized.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.Data;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public partial class StudentSort
    {

        /// <summary>
        /// Entries are applied in list order, and an empty list leaves the query without any
        /// ordering from this class. DataContractSerializer does not run the constructor on
        /// deserialization, so the list then comes from the serialized member.
        /// </summary>
        [DataMember]
        public List<StudentColumnSort> SortColumns { get; private set; }

        public StudentSort()
        {
            SortColumns = new List<StudentColumnSort>();
        }

        /// <summary>
        /// Appends after any keys already added. Adding the same column twice gives two entries,
        /// because nothing is replaced or deduplicated.
        /// </summary>
        public void AddSortedColumn(StudentColumns col, ColumnSort.Direction direction)
        {
            SortColumns.Add(new StudentColumnSort(col, direction));
        }

        internal IQueryable<StudentDataSet> GenerateSortedQuery(IQueryable<StudentDataSet> query)
        {
            // first is true only while the first entry is handled and is cleared after each pass.
            // For example, [LastName ascending, FirstName descending] becomes
            // OrderOrThenBy(LastName key, true) and then OrderOrThenByDescending(FirstName key,
            // false).
            bool first = true;
            foreach(StudentColumnSort colSort in SortColumns)
            {
                switch(colSort.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        query = query.OrderOrThenByDescending(GetSortQuery(colSort.Column), first);
                        break;
                    // Any direction other than Descending sorts ascending, including values
                    // outside the enum.
                    default:
                        query = query.OrderOrThenBy(GetSortQuery(colSort.Column), first);
                        break;

                }
                first = false;
            }
            // With no entries, the input query comes back unchanged.
            return query;
        }

        internal IQueryable<StudentLogDataSet> GenerateSortedLogQuery(IQueryable<StudentLogDataSet> query)
        {
            bool first = true;
            foreach(StudentColumnSort colSort in SortColumns)
            {
                switch(colSort.SortDirection)
                {
                    case ColumnSort.Direction.Descending:
                        // Here EditedOn is keyed directly on the log row's ActionDate, the same
                        // field GetSortLogQuery maps EditedOn to.
                        if(colSort.Column == StudentColumns.EditedOn)
                        {
                            query = query.OrderOrThenByDescending(p => p.Log.ActionDate, first);
                        }
                        else 
                        {
                            query = query.OrderOrThenByDescending(GetSortLogQuery(colSort.Column), first);
                        }
                        break;
                    default:
                        if(colSort.Column == StudentColumns.EditedOn)
                        {
                            query = query.OrderOrThenBy(p => p.Log.ActionDate, first);
                        }
                        else
                        {
                            query = query.OrderOrThenBy(GetSortLogQuery(colSort.Column), first);
                        }
                        break;

                }
                first = false;
            }
            return query;
        }

        /// <summary>
        /// Maps a student column to a key selector over a log row. The key is typed as object, so
        /// value-type fields are boxed inside the expression. Unlisted columns fall back to the
        /// student ID.
        /// </summary>
        /// <summary>
        /// Maps a student column to the key used to order current student rows, the same columns
        /// as GetSortLogQuery reads from the history rows.
        /// </summary>
        private static System.Linq.Expressions.Expression<System.Func<StudentDataSet, object>> GetSortQuery(StudentColumns col)
        {
            // Columns are read from either the Student or the Person part of the row, and unlisted
            // columns sort by StudentID.
            switch (col)
            {
                case StudentColumns.Code:
                    return p => p.Student.Code;
                case StudentColumns.BOSCode:
                    return p => p.Student.BOSCode;
                case StudentColumns.FirstName:
                    return p => p.Person.FirstName;
                case StudentColumns.LastName:
                    return p => p.Person.LastName;
                case StudentColumns.MiddleName:
                    return p => p.Person.MiddleName;
                case StudentColumns.PreferredName:
                    return p => p.Person.OtherNames;
                case StudentColumns.Gender:
                    // Gender sorts by its string form, so the order follows the text of each
                    // value.
                    return p => p.Person.Gender.ToString();
                case StudentColumns.UnitCutoff:
                    return p => p.Student.UnitCutoff;
                case StudentColumns.RollClass:
                    return p => p.Student.RollClass;
                case StudentColumns.YearLevel:
                    return p => p.Student.YearLevel;
                case StudentColumns.House:
                    return p => p.Student.House;
                case StudentColumns.HomeGroup:
                    return p => p.Student.HomeGroup;
                case StudentColumns.Status:
                    return p => p.Person.Status;
                case StudentColumns.EditedOn:
                    return p => p.Student.EditedOn;
                case StudentColumns.EditedBy:
                    return p => p.Student.EditedBy;
                default:
                    return p => p.Student.StudentID;
            }
        }

        /// <summary>
        /// Covers the same columns as GetSortQuery, read from prefixed Student_ and Person_ fields
        /// on the row's Student part. The exceptions are EditedOn and EditedBy, which come from the
        /// log entry's ActionDate and ActionUser.
        /// </summary>
        private static System.Linq.Expressions.Expression<System.Func<StudentLogDataSet, object>> GetSortLogQuery(StudentColumns col)
        {
            switch (col)
            {
                case StudentColumns.Code:
                    return p => p.Student.Student_Code;
                case StudentColumns.BOSCode:
                    return p => p.Student.Student_BOSCode;
                case StudentColumns.FirstName:
                    return p => p.Student.Person_FirstName;
                case StudentColumns.LastName:
                    return p => p.Student.Person_LastName;
                case StudentColumns.MiddleName:
                    return p => p.Student.Person_MiddleName;
                case StudentColumns.PreferredName:
                    return p => p.Student.Person_OtherNames;
                case StudentColumns.Gender:
                    // Gender again sorts by its string form, matching GetSortQuery.
                    return p => p.Student.Person_Gender.ToString();
                case StudentColumns.UnitCutoff:
                    return p => p.Student.Student_UnitCutoff;
                case StudentColumns.RollClass:
                    return p => p.Student.Student_RollClass;
                case StudentColumns.YearLevel:
                    return p => p.Student.Student_YearLevel;
                case StudentColumns.House:
                    return p => p.Student.Student_House;
                case StudentColumns.HomeGroup:
                    return p => p.Student.Student_HomeGroup;
                case StudentColumns.Status:
                    return p => p.Student.Person_Status;
                case StudentColumns.EditedOn:
                    return p => p.Log.ActionDate;
                case StudentColumns.EditedBy:
                    return p => p.Log.ActionUser;
                default:
                    return p => p.Student.Student_StudentID;
            }
        }
    }
}
