/*
 * Builds LINQ filter predicates for subjects from a serializable list of column filters, applied
 * to either Subject entities or SubjectLogDataSet log rows. Callers fill FilterColumns.
 * GenerateFilteredQuery or GenerateFilteredLogQuery then adds one Where per entry in list order,
 * so a row remains only if it meets every entry. Each entry's column and filter type select a
 * predicate from GetFilterQuery or GetFilterLogQuery: text columns offer six comparisons, gender,
 * status, numeric and ID columns offer only equality and inequality, and other pairings yield
 * null. The entry's FilterValue is captured in the predicate and converted there by ToString,
 * int.Parse or bool.Parse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.Data;
using SelteRia.DBData.Primary.Model;
using FilterTypes = SelteRia.SortingAndFiltering.ColumnFilter.FilterTypes;

namespace SelteRia.SortingAndFiltering
{

    [DataContract]
    public class SubjectFilter
    {

        /// <summary>
        /// Each entry becomes one more Where clause, so the list acts as an AND of conditions, and
        /// an empty list filters nothing. A duplicate entry simply repeats the same condition.
        /// </summary>
        [DataMember]
        public List<SubjectColumnFilter> FilterColumns { get; private set; }

        public SubjectFilter()
        {
            FilterColumns = new List<SubjectColumnFilter>();
        }

        /// <summary>
        /// Appends a filter entry with only the column and type set. The comparison value is read
        /// from that entry's FilterValue when the query is generated.
        /// </summary>
        public void AddSortedColumn(SubjectColumns col, ColumnFilter.FilterTypes type)
        {
            FilterColumns.Add(new SubjectColumnFilter(col, type));
        }

        /// <summary>
        /// Chains one Where per entry. For example, Code BeginsWith "MA" followed by Name Contains
        /// "Adv" keeps only subjects whose Code starts with MA and whose Name contains Adv. Nothing
        /// runs here; the query stays deferred until the caller enumerates it.
        /// </summary>
        internal IQueryable<Subject> GenerateFilteredQuery(IQueryable<Subject> query)
        {
            foreach(SubjectColumnFilter colFilter in FilterColumns)
            {
                
                        // The column and type must form a pair that GetFilterQuery supports,
                        // because an unsupported pair yields a null predicate.
                        query = query.AsQueryable().Where(GetFilterQuery(colFilter.Column, colFilter.FilterType, colFilter.FilterValue));
                    
            }
            // If FilterColumns is empty, the input query is returned unchanged.
            return query;
        }

        /// <summary>
        /// Uses the same chaining as GenerateFilteredQuery, but over subject log rows and through
        /// GetFilterLogQuery, which also accepts Status.
        /// </summary>
        internal IQueryable<SubjectLogDataSet> GenerateFilteredLogQuery(IQueryable<SubjectLogDataSet> query)
        {
            foreach (SubjectColumnFilter colFilter in FilterColumns)
            {

                // As in GenerateFilteredQuery, each pass narrows the query further; the filters
                // are never combined with OR.
                query = query.AsQueryable().Where(GetFilterLogQuery(colFilter.Column, colFilter.FilterType, colFilter.FilterValue));

            }
            return query;
        }

        /// <summary>
        /// Picks a predicate first by column and then by filter type. filterValue is captured by
        /// the returned lambda, so its ToString call, and int.Parse for numeric columns, become
        /// part of the expression instead of running once here. A null filterValue therefore fails
        /// only when the predicate is evaluated or translated, not when it is built.
        /// </summary>
        private static System.Linq.Expressions.Expression<System.Func<Subject, bool>> GetFilterQuery(SubjectColumns col, FilterTypes type, object filterValue)
        {
            switch (col)
            {
                // Text columns support all six string comparisons. DoesntContain and DoesntEqual
                // are the negations of Contains and Equals, and any other type returns null.
                case SubjectColumns.Code:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            // BeginsWith maps to StartsWith on the column text. For example, a
                            // filter value of "MA" keeps codes such as "MATH1".
                            return p => p.Code.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.Code.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.Code.Contains(filterValue.ToString());;
                        case (FilterTypes.DoesntContain):
                            return p => !p.Code.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            // Equals compares the whole text, whereas Contains matches any
                            // substring.
                            return p => p.Code.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Code.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case SubjectColumns.BOSCode:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            return p => p.BOSCode.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.BOSCode.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.BOSCode.Contains(filterValue.ToString());;
                        case (FilterTypes.DoesntContain):
                            return p => !p.BOSCode.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            return p => p.BOSCode.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.BOSCode.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case SubjectColumns.Name:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            return p => p.Name.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.Name.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.Name.Contains(filterValue.ToString());
                        case (FilterTypes.DoesntContain):
                            return p => !p.Name.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            return p => p.Name.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Name.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                // SubjectValue is filtered as text, with the same six comparisons as Code.
                case SubjectColumns.SubjectValue:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            return p => p.SubjectValue.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.SubjectValue.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.SubjectValue.Contains(filterValue.ToString()); ;
                        case (FilterTypes.DoesntContain):
                            return p => !p.SubjectValue.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            return p => p.SubjectValue.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.SubjectValue.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                // Gender allows only equality tests against the filter value's string form; text
                // comparisons such as Contains return null.
                case SubjectColumns.Gender:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.Gender.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Gender.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                // Numeric columns parse the filter value as an int, so "3" matches 3. Text that is
                // not a whole number makes int.Parse throw FormatException when the predicate is
                // evaluated.
                case SubjectColumns.NoOfSubgrids:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.NoOfSubgrids.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.NoOfSubgrids.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                case SubjectColumns.UnitValue:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.UnitValue.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.UnitValue.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                // MaxClass is tested against the entity's MaxClassSize field.
                case SubjectColumns.MaxClass:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.MaxClassSize.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.MaxClassSize.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                // Any column without its own case here, Status included, falls into this branch
                // and is compared with the subject ID, parsed as an int.
                default:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.ID.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.ID.Equals(int.Parse(filterValue.ToString()));
                    }
                    // Reached when the type is neither Equals nor DoesntEqual on the ID fallback.
                    return null;
            }
        }
        /// <summary>
        /// Log counterpart of GetFilterQuery. It reads the same fields through p.Subject under their
        /// prefixed names, and it also supports Status.
        /// </summary>
        private static System.Linq.Expressions.Expression<System.Func<SubjectLogDataSet, bool>> GetFilterLogQuery(SubjectColumns col, FilterTypes type, object filterValue)
        {
            // Each branch mirrors GetFilterQuery's branch for the same column. A change to the
            // columns or types one method supports needs the same change in the other to keep
            // current and log filtering consistent.
            switch (col)
            {
                case SubjectColumns.Code:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            // Fields are read through the log row's Subject part under prefixed
                            // names; for example, Code filters Subject_Code.
                            return p => p.Subject.Subject_Code.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.Subject.Subject_Code.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.Subject.Subject_Code.Contains(filterValue.ToString());;
                        case (FilterTypes.DoesntContain):
                            return p => !p.Subject.Subject_Code.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_Code.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_Code.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case SubjectColumns.BOSCode:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            return p => p.Subject.Subject_BOSCode.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.Subject.Subject_BOSCode.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.Subject.Subject_BOSCode.Contains(filterValue.ToString());;
                        case (FilterTypes.DoesntContain):
                            return p => !p.Subject.Subject_BOSCode.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_BOSCode.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_BOSCode.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                case SubjectColumns.Name:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            return p => p.Subject.Subject_Name.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.Subject.Subject_Name.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.Subject.Subject_Name.Contains(filterValue.ToString());
                        case (FilterTypes.DoesntContain):
                            return p => !p.Subject.Subject_Name.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_Name.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_Name.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                
                case SubjectColumns.SubjectValue:
                    switch (type)
                    {
                        case (FilterTypes.BeginsWith):
                            return p => p.Subject.Subject_SubjectValue.StartsWith(filterValue.ToString());
                        case (FilterTypes.EndsWith):
                            return p => p.Subject.Subject_SubjectValue.EndsWith(filterValue.ToString());
                        case (FilterTypes.Contains):
                            return p => p.Subject.Subject_SubjectValue.Contains(filterValue.ToString());
                        case (FilterTypes.DoesntContain):
                            return p => !p.Subject.Subject_SubjectValue.Contains(filterValue.ToString());
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_SubjectValue.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_SubjectValue.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                
                // Gender compares the prefixed field with the filter text and offers only equality
                // and inequality.
                case SubjectColumns.Gender:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_Gender.Equals(filterValue.ToString());
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_Gender.Equals(filterValue.ToString());
                        default:
                            return null;
                    }
                
                // Status parses the filter value with bool.Parse, which accepts "True" or "False"
                // in any letter case. Any other text throws FormatException when the predicate is
                // evaluated, and only equality tests are offered.
                case SubjectColumns.Status:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_Status.Equals(bool.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_Status.Equals(bool.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                
                case SubjectColumns.NoOfSubgrids:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            // Numeric columns parse an int exactly as in GetFilterQuery, with the
                            // same FormatException on non-numeric text.
                            return p => p.Subject.Subject_NoOfSubgrids.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_NoOfSubgrids.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                
                case SubjectColumns.UnitValue:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_UnitValue.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_UnitValue.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                
                case SubjectColumns.MaxClass:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            // MaxClass reads Subject_MaxClassSize.
                            return p => p.Subject.Subject_MaxClassSize.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_MaxClassSize.Equals(int.Parse(filterValue.ToString()));
                        default:
                            return null;
                    }
                
                // The fallback compares Subject_ID, so any column not listed above filters by ID.
                default:
                    switch (type)
                    {
                        case (FilterTypes.Equals):
                            return p => p.Subject.Subject_ID.Equals(int.Parse(filterValue.ToString()));
                        case (FilterTypes.DoesntEqual):
                            return p => !p.Subject.Subject_ID.Equals(int.Parse(filterValue.ToString()));
                    }
                    // Any other type on the fallback column yields null.
                    return null;
            }
        }
    }
}
