using System.Linq.Expressions;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.SortingAndFiltering
{
    [DataContract]
    public class SchoolSort
    {
        public SchoolSort()
        {
            SortColumns = new List<SchoolColumnSort>();
        }

        [DataMember]
        public List<SchoolColumnSort> SortColumns { get; private set; }

        public void AddSortedColumn(SchoolColumns col, ColumnSort.Direction direction)
        {
            SortColumns.Add(new SchoolColumnSort(col, direction));
        }

        /// <summary>
        /// Each entry calls OrderBy again rather than ThenBy, so the last entry in SortColumns
        /// decides the final order.
        /// </summary>
        internal IQueryable<School> GenerateSortedQuery(IQueryable<School> query)
        {
            foreach (SchoolColumnSort cs in SortColumns)
            {
                switch (cs.SortDirection)
                {
                    case ColumnSort.Direction.Ascending:
                        // ExpiryMonth is ordered with its own typed selector, not the
                        // object-returning one from GetSortQuery.
                        if (cs.Column == SchoolColumns.ExpiryMonth)
                        {
                            query = query.AsQueryable().OrderBy(p => p.ExpiryMonth);
                        }
                        else
                        {
                            query = query.AsQueryable().OrderBy(GetSortQuery(cs.Column));
                        }
                        break;
                    case ColumnSort.Direction.Descending:
                        if (cs.Column == SchoolColumns.ExpiryMonth)
                        {
                            query = query.AsQueryable().OrderByDescending(p => p.ExpiryMonth);
                        }
                        else
                        {
                            query = query.AsQueryable().OrderByDescending(GetSortQuery(cs.Column));
                        }
                        break;
                }
            }

            return query;
        }

        /// <summary>
        /// Returns object selectors, which box value-type columns such as ID and Status; unknown
        /// columns sort by ID.
        /// </summary>
        private static Expression<Func<School, object>> GetSortQuery(SchoolColumns col)
        {
            switch (col)
            {
                case SchoolColumns.Name:
                    return p => p.Name;
                case SchoolColumns.ExpiryMonth:
                    return p => p.ExpiryMonth;
                case SchoolColumns.Status:
                    return p => p.Status;
                default:
                    return p => p.ID;
            }
        }
    }
}
