using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace SelteRia.SortingAndFiltering
{
    /// <summary>
    /// Base for per-table column sorts; subclasses add the column being ordered.
    /// </summary>
    [DataContract]
    public class ColumnSort
    {
        public enum Direction
        {
            Ascending,
            Descending,
        }

        [DataMember]
        public Direction SortDirection { get; set; }

    }

    /// <summary>
    /// Adds one sort column to a query: the first column starts the order and each later column
    /// only breaks its ties (ThenBy), so earlier entries in SortColumns take precedence.
    /// </summary>
    internal static class ColumnSortQuery
    {
        internal static IQueryable<T> OrderOrThenBy<T, TKey>(this IQueryable<T> query, Expression<Func<T, TKey>> key, bool first) =>
            first ? query.OrderBy(key) : ((IOrderedQueryable<T>)query).ThenBy(key);

        internal static IQueryable<T> OrderOrThenByDescending<T, TKey>(this IQueryable<T> query, Expression<Func<T, TKey>> key, bool first) =>
            first ? query.OrderByDescending(key) : ((IOrderedQueryable<T>)query).ThenByDescending(key);
    }
}
