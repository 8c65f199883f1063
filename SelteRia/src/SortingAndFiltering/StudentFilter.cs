/*
 * Builds LINQ filter conditions for student queries from a list of column filters. Callers put
 * entries in FilterColumns, through AddSortedColumn or the exposed list, then pass a source query
 * to GenerateFilteredQuery for live student rows or to GenerateFilteredLogQuery for change-history
 * rows. Each entry is turned into an expression predicate by the matching static mapping method,
 * and the predicates are chained onto the query one after another. The list is the only state
 * shared between calls, so entries must be in place before a query is generated, and changing the
 * list later does not alter a query already composed. The list is a data member, and
 * DataContractSerializer does not run the constructor when it restores an instance, so a restored
 * filter gets its list from the serialized data.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.Data;

namespace SelteRia.SortingAndFiltering
{
    /// <summary>
    /// Custom filter provider for Student.
    /// </summary>
    [DataContract]
    public class StudentFilter
    {
        #region public properties
        /// <summary>
        /// List of columns to filter on.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<StudentColumnFilter> FilterColumns { get; private set; }
        #endregion
        #region constructor
        /// <summary>
        /// Construct filter.
        /// </summary>
        public StudentFilter()
        {
            // Initialise collection.
            FilterColumns = [];
        }
        #endregion

        /// <summary>
        /// The entry is stored with a column and filter type only. FilterValue is read later from
        /// StudentColumnFilter, whose constructor is what determines it.
        /// </summary>
        public void AddSortedColumn(StudentColumns col, ColumnFilter.FilterTypes type)
        {
            // No check is made for an existing entry, so the same column can be added more than
            // once and each copy becomes its own condition. For example, two Equals entries on
            // Code with different values must both hold, so together they match no row.
            FilterColumns.Add(new StudentColumnFilter(col, type));
        }

        /// <summary>
        /// Each filter is added as its own Where, so all conditions must hold together and their
        /// order does not change which rows come back. The query is only composed here; nothing
        /// runs until the caller enumerates it.
        /// </summary>
        internal System.Linq.IQueryable<StudentDataSet> GenerateFilteredQuery(System.Linq.IQueryable<StudentDataSet> query)
        {

            // If FilterColumns is empty, the loop does not run and the source query comes back
            // unfiltered. Each entry's FilterValue is passed in as an argument, so every predicate
            // captures its own value rather than the loop variable.
            foreach (StudentColumnFilter item in FilterColumns)
            {
                // GetFilterQuery returns null for a column and type pair it does not handle, and
                // Where does not accept a null predicate.
                query = query.Where(GetFilterQuery(item.Column, item.FilterType, item.FilterValue)).AsQueryable();
            }
            // Where returns a new query built on the source, and only the local parameter is
            // reassigned. The caller's original query is unchanged and can still be used without
            // these filters.
            return query;
        }

        /// <summary>
        /// This is the same combining rule as GenerateFilteredQuery, applied to the change-history
        /// rows. It uses the log column mapping in GetFilterLogQuery, which differs from the live
        /// mapping for some columns.
        /// </summary>
        internal System.Linq.IQueryable<StudentLogDataSet> GenerateFilteredLogQuery(System.Linq.IQueryable<StudentLogDataSet> query)
        {

            // The log mapping is looked up for each entry, so an entry that works for the live
            // query can still fail here. For example, YearLevel with BeginsWith builds a live
            // predicate but gets null from the log mapping.
            foreach (StudentColumnFilter item in FilterColumns)
            {
                // A null predicate from GetFilterLogQuery stops the query here, just as it does for
                // the live query.
                query = query.Where(GetFilterLogQuery(item.Column, item.FilterType, item.FilterValue)).AsQueryable();
            }
            // With no entries, the log query is returned as it was passed in, so every history row
            // in the source is kept.
            return query;
        }

        /// <summary>
        /// Turns one column filter into a predicate over StudentDataSet. Text columns accept all
        /// six filter types. Gender, UnitCutoff, Status and the ID fallback accept only Equals and
        /// DoesntEqual. Any other pairing returns null, so callers must only combine a column with
        /// a type it supports.
        /// </summary>
        private static Expression<Func<StudentDataSet, bool>> GetFilterQuery(StudentColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            // The outer switch picks the field for one column and the inner switch picks the
            // comparison. Every path ends in a return, so control never passes from one column
            // case into the next.
            switch (col)
            {
                // The return type is Expression<Func<...>>, so each lambda below is built as an
                // expression tree instead of compiled code. This is what lets the query provider
                // read the member access and string call and translate them.
                case StudentColumns.Code:
                    // All six filter types are handled for Code. Any FilterTypes value outside
                    // these six reaches default and returns null.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // filterValue is captured by the lambda rather than copied in as text.
                            // ToString runs when the query is translated, not when it is built, so
                            // a null filterValue fails at that point.
                            return p => p.Student.Code.StartsWith(filterValue.ToString());
                        // For a Code of "AB12", the value "12" passes EndsWith but "AB" does not.
                        // "AB" passes BeginsWith instead.
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Code.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Code.Contains(filterValue.ToString()));
                        // DoesntContain negates the Contains test just above it. For a Code of
                        // "AB12" and the value "B1", Contains is true, so DoesntContain is false
                        // and the row is dropped.
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Code.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            // Equals is translated to a database comparison. Case and
                            // trailing-space handling therefore follow the database collation
                            // rather than .NET string rules.
                            return p => (p.Student.Code.Equals(filterValue.ToString()));
                        // Only a whole-value match counts here. For a Code of "AB12", DoesntEqual
                        // "AB12" drops the row, while DoesntEqual "AB1" keeps it.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Code.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.BOSCode:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // BOSCode is matched as text with all six filter types, the same as
                            // Code.
                            return p => p.Student.BOSCode.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.BOSCode.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.BOSCode.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.BOSCode.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.BOSCode.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.BOSCode.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                // The name columns are read through p.Person rather than p.Student, so they test
                // the person linked to each StudentDataSet row.
                case StudentColumns.FirstName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // With the value "Jo", BeginsWith keeps first names that start with
                            // those two letters. Contains "o" is broader and keeps any first name
                            // with that letter anywhere in it.
                            return p => p.Person.FirstName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Person.FirstName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Person.FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Person.FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Person.FirstName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Person.FirstName.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.MiddleName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Person.MiddleName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Person.MiddleName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Person.MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Person.MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Person.MiddleName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Person.MiddleName.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.LastName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Person.LastName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Person.LastName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Person.LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Person.LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Person.LastName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Person.LastName.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.PreferredName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // The preferred name filter reads OtherNames, so choosing
                            // PreferredName searches that field.
                            return p => p.Person.OtherNames.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Person.OtherNames.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Person.OtherNames.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Person.OtherNames.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Person.OtherNames.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Person.OtherNames.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                // Unlike the log mapping, the live Gender field is compared directly, without a
                // ToString call on the field itself.
                case StudentColumns.Gender:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // Gender offers only equality tests. Partial matches such as
                            // BeginsWith fall to the default case and return null.
                            return p => (p.Person.Gender.Equals(filterValue.ToString()));
                        // DoesntEqual keeps every person whose gender differs from the value. A
                        // value that matches no stored gender therefore keeps all rows.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Person.Gender.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.UnitCutoff:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // UnitCutoff is compared as a number, so the filter text must parse as
                            // an int. For example, "10" matches a cutoff of 10, but "10.5" throws.
                            return p => (p.Student.UnitCutoff.Equals(int.Parse(filterValue.ToString())));
                        // The value is parsed the same way as for Equals. DoesntEqual "10" keeps
                        // every row whose cutoff is any number other than 10.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.UnitCutoff.Equals(int.Parse(filterValue.ToString())));
                        default:
                            return null;
                    }

                case StudentColumns.RollClass:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // RollClass is text here and in the log, so partial matches behave the
                            // same in both queries.
                            return p => p.Student.RollClass.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.RollClass.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.RollClass.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.RollClass.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.RollClass.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.RollClass.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.YearLevel:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // YearLevel is text in the live query, so BeginsWith "1" matches both
                            // "1" and "10" to "12".
                            return p => p.Student.YearLevel.StartsWith(filterValue.ToString());
                        // Because the test works on text, EndsWith "2" matches "2" and "12" but
                        // not "10".
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.YearLevel.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.YearLevel.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.YearLevel.Contains(filterValue.ToString()));
                        // Equals compares the whole text, so the value "7" does not match a stored
                        // "07" here. The log mapping parses the value to a number before
                        // comparing.
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.YearLevel.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.YearLevel.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.House:
                    switch (type)
                    {
                        // House takes the same text tests as Code. For a house named "Blue",
                        // BeginsWith "Bl" and EndsWith "ue" both keep the row.
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Student.House.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.House.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.House.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.House.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.House.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.House.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.HomeGroup:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // HomeGroup takes the same six text tests. Contains "7" keeps home
                            // groups such as "7A" and "17B".
                            return p => p.Student.HomeGroup.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.HomeGroup.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.HomeGroup.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.HomeGroup.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.HomeGroup.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.HomeGroup.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }
                // Email is the only column here that reaches through a collection. It goes from
                // p.Person to its linked address records and then to each record's Address text.
                case StudentColumns.Email:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // Only the person's first linked email address is tested.
                            // DefaultIfEmpty supplies a single default element when there are
                            // none, which keeps Single from failing on an empty set. For a person
                            // with two addresses, a filter matching only the second one does not
                            // select them.
                            return p => p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            // DoesntContain negates the test on that one address only. A person is
                            // kept when the first address lacks the value, even if another of
                            // their addresses contains it.
                            return p => (!p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            // No ordering is applied before Take(1), so which address counts as
                            // the first one depends on the order the source returns them in.
                            return p => (p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }
                case StudentColumns.Status:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // bool.Parse accepts only "True" or "False", ignoring case and
                            // surrounding spaces. A value such as "1" or "yes" throws.
                            return p => (p.Person.Status.Equals(bool.Parse(filterValue.ToString())));
                        // For rows whose Status is true or false, DoesntEqual "false" keeps the
                        // same rows as Equals "true".
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Person.Status.Equals(bool.Parse(filterValue.ToString())));
                        default:
                            return null;
                    }


                // Every column without its own case ends up here and is matched against the
                // student ID. The value must therefore parse as an int, so "42" works but "abc"
                // throws when the query is translated.
                default:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // int.Parse depends only on the captured value, not on the row. It is
                            // evaluated once for the whole query instead of once per record.
                            return p => (p.Student.StudentID.Equals(int.Parse(filterValue.ToString())));
                        // With the value "42", DoesntEqual keeps every student whose ID is not 42.
                        // int.Parse also accepts a sign and surrounding spaces, so "-5" and " 42 "
                        // parse, while "3000000000" is too large for an int and throws.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.StudentID.Equals(int.Parse(filterValue.ToString())));
                        default:
                            return null;
                    }
            }


        }
        /// <summary>
        /// Turns one column filter into a predicate over StudentLogDataSet, whose fields are
        /// flattened into Student_ and Person_ prefixed members. Email has no case here, so an
        /// Email filter on the log falls through to the student ID branch.
        /// </summary>
        private static Expression<Func<StudentLogDataSet, bool>> GetFilterLogQuery(StudentColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            // When a column is added, keep the two mapping methods in step. A column that has a
            // case only in GetFilterQuery falls to the student ID branch here, which is what
            // happens to Email.
            switch (col)
            {
                case StudentColumns.Code:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // Each history row is tested on its own. A BeginsWith "AB" filter
                            // keeps every log row whose Student_Code starts with "AB", so one
                            // student can appear once for each matching row.
                            return p => p.Student.Student_Code.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Student_Code.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Student_Code.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Student_Code.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Student_Code.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Student_Code.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.BOSCode:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Student.Student_BOSCode.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Student_BOSCode.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Student_BOSCode.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Student_BOSCode.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Student_BOSCode.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Student_BOSCode.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.FirstName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // For a history row whose Person_FirstName is "Sam", BeginsWith "Sa"
                            // keeps the row, and DoesntContain "am" drops it.
                            return p => p.Student.Person_FirstName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Person_FirstName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Person_FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Person_FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Person_FirstName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Person_FirstName.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.MiddleName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Student.Person_MiddleName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Person_MiddleName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Person_MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Person_MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Person_MiddleName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Person_MiddleName.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.LastName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Student.Person_LastName.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Person_LastName.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Person_LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Person_LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Person_LastName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Person_LastName.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.PreferredName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // The log stores the preferred name as Person_OtherNames, matching the
                            // OtherNames field used in the live query.
                            return p => p.Student.Person_OtherNames.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Person_OtherNames.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Person_OtherNames.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Person_OtherNames.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Person_OtherNames.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Person_OtherNames.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.Gender:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // The log's gender field is converted to text before comparing, so
                            // filterValue must match that text form exactly.
                            return p => (p.Student.Person_Gender.ToString().Equals(filterValue.ToString()));
                        // DoesntEqual keeps the rows whose converted gender text differs from the
                        // filter value.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Person_Gender.ToString().Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.UnitCutoff:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // This uses the same int parsing as the live UnitCutoff filter: "10"
                            // matches a cutoff of 10, and "ten" throws.
                            return p => (p.Student.Student_UnitCutoff.Equals(int.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Student_UnitCutoff.Equals(int.Parse(filterValue.ToString())));
                        default:
                            return null;
                    }

                case StudentColumns.RollClass:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Student.Student_RollClass.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Student_RollClass.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Student_RollClass.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Student_RollClass.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Student_RollClass.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Student_RollClass.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.YearLevel:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // In the log, year level is numeric and takes only Equals and
                            // DoesntEqual with an int value. The live query instead treats it as
                            // text with all six filter types, so "07" matches differently in the
                            // two queries.
                            return p => (p.Student.Student_YearLevel.Equals(int.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Student_YearLevel.Equals(int.Parse(filterValue.ToString())));
                        // Here YearLevel accepts only the two equality types. BeginsWith,
                        // EndsWith, Contains or DoesntContain on YearLevel land in this default
                        // and return null, even though the live mapping accepts them.
                        default:
                            return null;
                    }

                case StudentColumns.House:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // Student_House takes the same six tests as the live House column, so
                            // one House entry can be used for both queries without getting null
                            // from either mapping.
                            return p => p.Student.Student_House.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Student_House.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Student_House.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Student_House.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Student_House.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Student_House.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }

                case StudentColumns.HomeGroup:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // HomeGroup also has all six tests in both mappings, so any HomeGroup
                            // entry builds a predicate for live and history queries alike.
                            return p => p.Student.Student_HomeGroup.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Student.Student_HomeGroup.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => (p.Student.Student_HomeGroup.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => (!p.Student.Student_HomeGroup.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Student_HomeGroup.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Student_HomeGroup.Equals(filterValue.ToString()));
                        default:
                            return null;
                    }
                case StudentColumns.Status:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // This follows the same parsing rule as the live Status filter: only
                            // "True" or "False", in any case.
                            return p => (p.Student.Person_Status.Equals(bool.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => (!p.Student.Person_Status.Equals(bool.Parse(filterValue.ToString())));
                        default:
                            return null;
                    }


                // Columns with no case of their own, Email included, are matched against
                // Student_StudentID. Their value must parse as an int.
                default:
                    // An Email entry on the history query reaches this branch. For example, a
                    // value of "42" keeps only the history rows whose Student_StudentID is 42, and
                    // a value written as an email address cannot be parsed as an int.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return p => (p.Student.Student_StudentID.Equals(int.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            // DoesntEqual "42" keeps every history row whose Student_StudentID is
                            // not 42.
                            return p => (!p.Student.Student_StudentID.Equals(int.Parse(filterValue.ToString())));
                        default:
                            // Any other filter type on a column that lands in this branch, such as
                            // Contains, returns null.
                            return null;
                    }
            }


        }
    }
}
