/*
 * Holds a list of School column filters and applies them to a School query. GenerateFilteredQuery
 * turns each entry into a predicate through GetFilterQuery and chains it with Where, so a row
 * stays only if it passes every filter. Each filter value is read through ToString and parsed for
 * its column, so it must be set before the query runs.
 */
using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class SchoolFilter
    {
        public SchoolFilter()
        {
            // The list starts empty, so a new SchoolFilter leaves a query unfiltered until entries
            // are added.
            FilterColumns = new List<SchoolColumnFilter>();
        }

        [DataMember]
        public List<SchoolColumnFilter> FilterColumns { get; private set; }

        /// <summary>
        /// The new entry has no FilterValue; set it on the last item of FilterColumns before
        /// generating the query.
        /// </summary>
        public void AddSortedColumn(SchoolColumns col, ColumnFilter.FilterTypes type)
        {
            FilterColumns.Add(new SchoolColumnFilter(col, type));
        }

        internal IQueryable<School> GenerateFilteredQuery(IQueryable<School> query)
        {
            // An empty list returns the query unchanged; the order of entries does not change
            // which rows remain, since each Where narrows the previous result.
            foreach (SchoolColumnFilter cs in FilterColumns)
            {
                // A null expression from GetFilterQuery makes Where throw, so every column and type
                // pair used must be handled below.
                query = query.AsQueryable().Where(GetFilterQuery(cs.Column, cs.FilterType, cs.FilterValue));
            }
            return query;
        }

        /// <summary>
        /// Picks a predicate first by column and then by filter type. For example, Name with
        /// Contains and value "lake" gives p =&gt; p.Name.Contains("lake"), and ID with Equals and
        /// value 7 or "7" gives p =&gt; p.ID.Equals(7).
        /// </summary>
        private static Expression<Func<School, bool>> GetFilterQuery(SchoolColumns col, ColumnFilter.FilterTypes type, object filterValue)
        {
            switch (col)
            {
                // Column values without a case of their own fall through to the ID branch.
                default:
                case SchoolColumns.ID:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // The value's text must parse as an int; the parse sits inside the
                            // lambda body, so it runs when the predicate is evaluated, not when
                            // the expression is built.
                            return p => p.ID.Equals(int.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.ID.Equals(int.Parse(filterValue.ToString()));
                    }
                    // Filter types not handled above reach this break and end at the null return.
                    break;
                case SchoolColumns.Name:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.BeginsWith:
                            return p => p.Name.StartsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.EndsWith:
                            return p => p.Name.EndsWith(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Contains:
                            return p => p.Name.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntContain:
                            return p => !p.Name.Contains(filterValue.ToString());
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.Name.Equals(filterValue.ToString());
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.Name.Equals(filterValue.ToString());
                    }
                    break;
                case SchoolColumns.ExpiryMonth:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            return p => p.ExpiryMonth.Equals(int.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.ExpiryMonth.Equals(int.Parse(filterValue.ToString()));
                    }
                    break;
                case SchoolColumns.Status:
                    switch (type)
                    {
                        case ColumnFilter.FilterTypes.Equals:
                            // bool.Parse accepts "true" or "false" in any letter case, so both a
                            // bool value, whose ToString gives "True" or "False", and a string
                            // work.
                            return p => p.Status.Equals(bool.Parse(filterValue.ToString()));
                        case ColumnFilter.FilterTypes.DoesntEqual:
                            return p => !p.Status.Equals(bool.Parse(filterValue.ToString()));
                    }
                    break;
            }
            // Reached by GreaterThan, GreaterThanOrEqual, LessThan and LessThanOrEqual on every
            // column, and by BeginsWith, EndsWith, Contains and DoesntContain on ID, ExpiryMonth
            // and Status.
            return null;
        }
    }
}
