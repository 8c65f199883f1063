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
}
