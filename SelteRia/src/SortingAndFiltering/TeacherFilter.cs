/*
 * Turns a list of column-and-test entries into LINQ predicates and stacks them onto teacher
 * queries and teacher log queries. Callers add entries with AddSortedColumn, then pass an
 * IQueryable to GenerateFilteredQuery or GenerateFilteredLogQuery, which walk FilterColumns in
 * order and add one Where per entry. Each Where gets an expression from GetFilterQuery or
 * GetFilterLogQuery, a two-level switch on column and then on test that returns a lambda capturing
 * the entry's value. Because expression trees are returned rather than delegates, a query provider
 * behind the IQueryable can translate them, and nothing runs until the caller enumerates the
 * result. FilterColumns is the only state, and both query methods read the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.Data;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
    [DataContract()]
    public partial class TeacherFilter
    {
        /// <summary>
        /// The setter is private so callers change the list only through AddSortedColumn, while the
        /// data contract can still fill it when a filter is deserialized.
        /// </summary>
        [DataMember()]
        public List<TeacherColumnFilter> FilterColumns { get; private set; }

        /// <summary>
        /// Starts with an empty list, so a new filter applies no conditions until columns are
        /// added.
        /// </summary>
        public TeacherFilter()
        {
            // Creating the list here lets AddSortedColumn and both query methods use it as soon as
            // the object is constructed, with no null check.
            FilterColumns = new List<TeacherColumnFilter>();
        }

        /// <summary>
        /// Filters are kept in the order added and applied in that order; adding the same column
        /// twice keeps both entries.
        /// </summary>
        public void AddSortedColumn(TeacherColumns col, ColumnFilter.FilterTypes type)
        {
            // Only the column and the test are passed here; the value each predicate compares
            // against is read from the entry's FilterValue later, when a query method runs.
            FilterColumns.Add(new TeacherColumnFilter(col, type));
        }

        /// <summary>
        /// Each column filter adds its own Where, so the conditions are ANDed: a row must pass
        /// every filter, and an empty FilterColumns list returns the query unchanged.
        /// </summary>
        internal IQueryable<TeacherDataSet> GenerateFilteredQuery(IQueryable<TeacherDataSet> query)
        {
            // The loop only composes expressions. No data is read here, so a bad filter value
            // surfaces when the caller enumerates the result, not in this method.
            foreach (TeacherColumnFilter filter in FilterColumns)
            {
                // Reassigning query lets each Where build on the previous one; the same column can
                // appear more than once, and each occurrence narrows the result further, so Code
                // BeginsWith "A" plus Code EndsWith "Z" keeps only codes matching both.
                query = query.AsQueryable().Where(GetFilterQuery(filter.Column, filter.FilterType, filter.FilterValue));
            }

            // With no entries this is the same query instance the caller passed in; otherwise it
            // is that query wrapped in one Where per entry.
            return query;
        }

        /// <summary>
        /// Applies the same list of column filters to the teacher change log, ANDing them in list
        /// order just as the teacher query does.
        /// </summary>
        internal IQueryable<TeacherLogDataSet> GenerateFilteredLogQuery(IQueryable<TeacherLogDataSet> query)
        {
            // Reads the same FilterColumns as GenerateFilteredQuery, so one filter object drives
            // both queries. A column can still behave differently between them, because each
            // predicate builder has its own switch.
            foreach (TeacherColumnFilter filter in FilterColumns)
            {
                // GetFilterLogQuery has no Email case, so an Email entry with Equals and "12"
                // keeps log rows for teacher 12, while the teacher query compares that entry
                // against an address.
                query = query.AsQueryable().Where(GetFilterLogQuery(filter.Column, filter.FilterType, filter.FilterValue));
            }

            // The log query comes back unexecuted, just like the teacher query.
            return query;
        }

        /// <summary>
        /// Builds one predicate for a single column and test; text columns accept all six tests,
        /// while Gender, Status and the numeric columns accept only Equals and DoesntEqual.
        /// </summary>
        private static Expression<Func<TeacherDataSet, bool>> GetFilterQuery(TeacherColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            // The outer switch picks the field and the inner switch picks the test. A pairing that
            // the inner switch does not handle breaks out to the TeacherID fallback at the end,
            // rather than returning straight away.
            switch (col)
            {
                // Code is read from p.Teacher, while the name, gender and status columns are read
                // from p.Person, because each TeacherDataSet row holds both objects.
                case TeacherColumns.Code:
                    // The six text tests are handled in the same order for every text column, so
                    // adding a test means adding a case to each of these inner switches.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // filterValue is captured by the lambda, so its ToString runs when the
                            // query is translated or enumerated, not when the predicate is built;
                            // a null value throws NullReferenceException at that point.
                            return (p => p.Teacher.Code.StartsWith(filterValue.ToString()));
                        // For example, with a value of "01", a code of "MATH01" passes and
                        // "MATH010" does not.
                        case ColumnFilter.FilterTypes.EndsWith:
                            // In memory these string calls compare ordinally and are
                            // case-sensitive; when a provider translates them, case handling
                            // follows the data store.
                            return (p => p.Teacher.Code.EndsWith(filterValue.ToString()));
                        // Contains matches the value anywhere in the code. A value of "AT" keeps
                        // "MATH01" and also "LAT2".
                        case ColumnFilter.FilterTypes.Contains:
                            // Executed in memory, a row whose Code is null throws
                            // NullReferenceException here and in every other case below that calls
                            // a member on the column.
                            return (p => p.Teacher.Code.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            // The negated tests keep every row the positive test would drop, so
                            // Contains and DoesntContain with the same value split the rows
                            // between them.
                            return (p => !p.Teacher.Code.Contains(filterValue.ToString()));
                        // Equals requires the whole code to match, so "MATH" does not match
                        // "MATH01".
                        case ColumnFilter.FilterTypes.Equals:
                            // The value is the full code to match.
                            return (p => p.Teacher.Code.Equals(filterValue.ToString()));
                        // DoesntEqual keeps every row whose code differs from the value.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            // With DoesntEqual "MATH01", every other code is kept.
                            return (p => !p.Teacher.Code.Equals(filterValue.ToString()));
                    }
                    // Reached only when the test matches none of the six cases above. Control then
                    // goes to the TeacherID fallback switch.
                    break;
                // Title and the three name columns repeat the Code pattern against p.Person
                // instead of p.Teacher.
                case TeacherColumns.Title:
                    // The same six tests as for Code apply here.
                    switch (type)
                    {
                        // A value of "Dr" keeps titles such as "Dr" and "Dr." alike.
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Person.Title.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Person.Title.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Person.Title.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Person.Title.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Person.Title.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Person.Title.Equals(filterValue.ToString()));
                    }
                    break;
                // First names take the same six text tests.
                case TeacherColumns.FirstName:
                    switch (type)
                    {
                        // A value of "An" keeps first names such as "Ann" and "Andrew".
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Person.FirstName.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Person.FirstName.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Person.FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Person.FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Person.FirstName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Person.FirstName.Equals(filterValue.ToString()));
                    }
                    break;
                // A person with no middle name can hold null here, which matters for the in-memory
                // case noted under Code.
                case TeacherColumns.MiddleName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Person.MiddleName.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Person.MiddleName.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Person.MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Person.MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Person.MiddleName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Person.MiddleName.Equals(filterValue.ToString()));
                    }
                    break;
                // The last name filter has the same six text tests, against p.Person.
                case TeacherColumns.LastName:
                    switch (type)
                    {
                        // A value of "Mc" keeps last names such as "McDonald".
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Person.LastName.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Person.LastName.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Person.LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Person.LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Person.LastName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Person.LastName.Equals(filterValue.ToString()));
                    }
                    break;
                // Gender is compared as text, so the stored value and the filter value must match
                // exactly, letter case included where the comparison is done in memory.
                case TeacherColumns.Gender:
                    // Only equality tests are defined for Gender. BeginsWith and the other text
                    // tests break to the fallback.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Person.Gender.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Person.Gender.Equals(filterValue.ToString()));
                    }
                    break;
                case TeacherColumns.Status:
                    // Status is a boolean comparison, so only Equals and DoesntEqual make sense.
                    // Other tests break out to the fallback.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // The value must read as "True" or "False" in any letter case;
                            // Boolean.Parse throws on anything else, including an empty string.
                            return (p => p.Person.Status.Equals(Boolean.Parse(filterValue.ToString())));
                        // With a value of "false", DoesntEqual keeps rows whose Status is true.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Person.Status.Equals(Boolean.Parse(filterValue.ToString())));
                    }
                    break;
                case TeacherColumns.ProposedLoad:
                    // The numeric columns below all follow one shape: Equals or DoesntEqual
                    // against a long parsed from the value, with any other test breaking to the
                    // fallback.
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // The value must be a whole number within the long range, so "4.5" or
                            // an empty string throws FormatException and an over-long number
                            // throws OverflowException.
                            return (p => p.Teacher.ProposedLoad.Equals(long.Parse(filterValue.ToString())));
                        // A value of "20" keeps every row whose ProposedLoad is not 20.
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.ProposedLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test as ProposedLoad, applied to the teacher's allotment.
                case TeacherColumns.ProposedAllotment:
                    switch (type)
                    {
                        // A value of "18" keeps only rows whose ProposedAllotment equals 18.
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.ProposedAllotment.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.ProposedAllotment.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to DaysUnavailable.
                case TeacherColumns.DaysUnavailable:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.DaysUnavailable.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.DaysUnavailable.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to PeriodsUnavailable.
                case TeacherColumns.PeriodsUnavailable:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.PeriodsUnavailable.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.PeriodsUnavailable.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to MaxYDLoad.
                case TeacherColumns.MaxYDLoad:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.MaxYDLoad.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.MaxYDLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to ActualLoad.
                case TeacherColumns.ActualLoad:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.ActualLoad.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.ActualLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to FinalLoad.
                case TeacherColumns.FinalLoad:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.FinalLoad.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.FinalLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to PeriodsOff.
                case TeacherColumns.PeriodsOff:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.PeriodsOff.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.PeriodsOff.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Email is the only column that reaches through a collection. It uses all six text
                // tests, each built on the same first-address expression.
                case TeacherColumns.Email:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            // DefaultIfEmpty turns a person with no e-mail rows into a one-element
                            // sequence holding null, and Take(1) trims people with several
                            // addresses to one, so Single always sees exactly one element; only
                            // the first address found is tested, and which one that is depends on
                            // the store's row order.
                            return (p => p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.StartsWith(filterValue.ToString()));
                        // When the person has no address, the element is null. Run in memory,
                        // reading EmailAddress from it throws NullReferenceException.
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            // DoesntContain negates the test on that single first address, so a
                            // person whose other addresses contain the value can still pass.
                            return (p => !p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Person.PersonEmailAddresses.DefaultIfEmpty().Take(1).Single().EmailAddress.Address.Equals(filterValue.ToString()));
                    }
                    // Leads to the fallback. Given the tests handled above, that is reached only
                    // for a test outside the six text tests.
                    break;
            }
            // Any column and test pairing not returned above falls through to here, including
            // numeric columns asked for BeginsWith or Contains, and is compared against TeacherID
            // instead of the chosen column; for example Gender with Contains and a value of "5"
            // keeps only teacher 5.
            switch (type)
            {
                // Only Equals and DoesntEqual are handled here. In GetFilterQuery they can arrive
                // only from a column value with no case above, since every listed column handles
                // both tests.
                case ColumnFilter.FilterTypes.Equals:
                    // The value must parse as an int, so a text value such as "Smith" reaching
                    // this fallback throws FormatException when the predicate is evaluated.
                    return (p => p.Teacher.TeacherID.Equals(int.Parse(filterValue.ToString())));
                // With a value of "7", DoesntEqual keeps every teacher except teacher 7.
                case ColumnFilter.FilterTypes.DoesntEqual:
                    return (p => !p.Teacher.TeacherID.Equals(int.Parse(filterValue.ToString())));
            }
            // Reached only for tests other than Equals and DoesntEqual that match no column case
            // above.
            return null;
        }

        /// <summary>
        /// The same predicates over the teacher change log, whose rows hold the logged teacher and
        /// person fields; the log keeps no e-mail addresses, so Email falls to the TeacherID test.
        /// </summary>
        private static Expression<Func<TeacherLogDataSet, bool>> GetFilterLogQuery(TeacherColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            // Log rows expose flattened fields on p.Teacher, such as Teacher_Code and
            // Person_Title, instead of separate teacher and person objects, so each case below
            // reads one prefixed field.
            switch (col)
            {
                // Code in the log takes the same six text tests, against Teacher_Code.
                case TeacherColumns.Code:
                    switch (type)
                    {
                        // A value of "MATH" keeps log rows whose recorded code starts with it.
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Teacher.Teacher_Code.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Teacher.Teacher_Code.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Teacher.Teacher_Code.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Teacher.Teacher_Code.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_Code.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_Code.Equals(filterValue.ToString()));
                    }
                    break;
                // Title in the log uses the same six text tests, against Person_Title.
                case TeacherColumns.Title:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Teacher.Person_Title.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Teacher.Person_Title.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Teacher.Person_Title.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Teacher.Person_Title.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Person_Title.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Person_Title.Equals(filterValue.ToString()));
                    }
                    break;
                // First name in the log uses the same six text tests, against Person_FirstName.
                case TeacherColumns.FirstName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Teacher.Person_FirstName.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Teacher.Person_FirstName.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Teacher.Person_FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Teacher.Person_FirstName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Person_FirstName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Person_FirstName.Equals(filterValue.ToString()));
                    }
                    break;
                // Middle name in the log uses the same six text tests, against Person_MiddleName.
                case TeacherColumns.MiddleName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Teacher.Person_MiddleName.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Teacher.Person_MiddleName.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Teacher.Person_MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Teacher.Person_MiddleName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Person_MiddleName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Person_MiddleName.Equals(filterValue.ToString()));
                    }
                    break;
                // Last name in the log uses the same six text tests, against Person_LastName.
                case TeacherColumns.LastName:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return (p => p.Teacher.Person_LastName.StartsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.EndsWith:
                            return (p => p.Teacher.Person_LastName.EndsWith(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Contains:
                            return (p => p.Teacher.Person_LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return (p => !p.Teacher.Person_LastName.Contains(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Person_LastName.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Person_LastName.Equals(filterValue.ToString()));
                    }
                    break;
                // As in the teacher query, Gender accepts only the two equality tests here.
                case TeacherColumns.Gender:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Person_Gender.Equals(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Person_Gender.Equals(filterValue.ToString()));
                    }
                    break;
                // The value must parse as a boolean, with the same rule as the teacher query's
                // Status case.
                case TeacherColumns.Status:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // With a value of "true", only log rows whose Person_Status is true
                            // are kept.
                            return (p => p.Teacher.Person_Status.Equals(Boolean.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Person_Status.Equals(Boolean.Parse(filterValue.ToString())));
                    }
                    break;
                // The numeric log columns repeat the teacher query's whole-number tests against
                // the prefixed Teacher_ fields.
                case TeacherColumns.ProposedLoad:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // With a value of "20", only log rows whose Teacher_ProposedLoad is 20
                            // are kept.
                            return (p => p.Teacher.Teacher_ProposedLoad.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_ProposedLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to the logged allotment.
                case TeacherColumns.ProposedAllotment:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_ProposedAllotment.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_ProposedAllotment.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to the logged days unavailable.
                case TeacherColumns.DaysUnavailable:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_DaysUnavailable.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_DaysUnavailable.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to the logged periods unavailable.
                case TeacherColumns.PeriodsUnavailable:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_PeriodsUnavailable.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_PeriodsUnavailable.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to the logged MaxYDLoad.
                case TeacherColumns.MaxYDLoad:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_MaxYDLoad.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_MaxYDLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to the logged actual load.
                case TeacherColumns.ActualLoad:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_ActualLoad.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_ActualLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to the logged final load.
                case TeacherColumns.FinalLoad:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_FinalLoad.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_FinalLoad.Equals(long.Parse(filterValue.ToString())));
                    }
                    break;
                // Same whole-number test, applied to the logged periods off.
                case TeacherColumns.PeriodsOff:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return (p => p.Teacher.Teacher_PeriodsOff.Equals(long.Parse(filterValue.ToString())));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return (p => !p.Teacher.Teacher_PeriodsOff.Equals(long.Parse(filterValue.ToString())));
                    }
                    // Like every break above, this leads to the TeacherID fallback below.
                    break;
            }
            // Email and any other column value without a case above land here, so in the log they
            // are tested against Teacher_TeacherID.
            switch (type)
            {
                // The value must parse as an int. A text value such as "smith" throws
                // FormatException when the query runs.
                case ColumnFilter.FilterTypes.Equals:
                    return (p => p.Teacher.Teacher_TeacherID.Equals(int.Parse(filterValue.ToString())));
                // With a value of "3", DoesntEqual keeps log rows for every teacher except teacher
                // 3.
                case ColumnFilter.FilterTypes.DoesntEqual:
                    return (p => !p.Teacher.Teacher_TeacherID.Equals(int.Parse(filterValue.ToString())));
            }
            // A null result is passed straight into Where by GenerateFilteredLogQuery, and
            // Queryable.Where throws ArgumentNullException on a null predicate. For example,
            // Gender with Contains fails at the moment the query is composed.
            return null;
        }
    }
}
