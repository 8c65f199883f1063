/*
 * Builds a multi-key ordering for a School query from SortColumns. GenerateSortedQuery walks the
 * list in order and passes a first flag to the ColumnSortQuery helpers, so the first entry starts
 * the ordering and later entries break ties. GetSortQuery supplies the key for every column except
 * ExpiryMonth. An empty list returns the query unsorted.
 */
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

        /// <summary>
        /// Call order sets precedence: the first column added becomes the primary sort key.
        /// </summary>
        public void AddSortedColumn(SchoolColumns col, ColumnSort.Direction direction)
        {
            SortColumns.Add(new SchoolColumnSort(col, direction));
        }

        /// <summary>
        /// The first entry calls OrderBy and later entries call ThenBy, so earlier entries in
        /// SortColumns take precedence.
        /// </summary>
        internal IQueryable<School> GenerateSortedQuery(IQueryable<School> query)
        {
            // Example: entries (Name, Ascending) then (ID, Descending) give OrderBy on Name
            // followed by ThenByDescending on ID.
            bool first = true;
            foreach (SchoolColumnSort cs in SortColumns)
            {
                switch (cs.SortDirection)
                {
                    case ColumnSort.Direction.Ascending:
                        // ExpiryMonth gets a key typed to the property itself here, instead of the
                        // object-typed key from GetSortQuery.
                        if (cs.Column == SchoolColumns.ExpiryMonth)
                        {
                            query = query.OrderOrThenBy(p => p.ExpiryMonth, first);
                        }
                        else
                        {
                            query = query.OrderOrThenBy(GetSortQuery(cs.Column), first);
                        }
                        break;
                    case ColumnSort.Direction.Descending:
                        if (cs.Column == SchoolColumns.ExpiryMonth)
                        {
                            query = query.OrderOrThenByDescending(p => p.ExpiryMonth, first);
                        }
                        else
                        {
                            query = query.OrderOrThenByDescending(GetSortQuery(cs.Column), first);
                        }
                        break;
                }
                // Cleared after the first entry, so every later entry calls a ThenBy method on the
                // already ordered query.
                first = false;
            }

            return query;
        }

        /// <summary>
        /// Returns an object-typed key selector, so one return type serves Name, ExpiryMonth,
        /// Status and ID.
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
                // ID and any column without its own case sort by ID.
                default:
                    return p => p.ID;
            }
        }
    }
}
