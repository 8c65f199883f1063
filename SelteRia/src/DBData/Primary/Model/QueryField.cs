/*
 * Maps the QueryField table. Each row describes a queryable column by a display Name, a Table and
 * a Field, a numeric DataType and an optional SQLFragment. QueryFilter and QueryItem rows point
 * back to it through QueryFieldID.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("QueryField")]
    public partial class QueryField
    {
        /// <summary>
        /// Both collections start as empty HashSets, so a new QueryField can take children before
        /// it is saved, without null checks.
        /// </summary>
        public QueryField()
        {
            QueryFilters = new HashSet<QueryFilter>();
            QueryItems = new HashSet<QueryItem>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; } = null!;
        [Required]
        [StringLength(50)]
        public string Table { get; set; } = null!;
        [Required]
        [StringLength(50)]
        public string Field { get; set; } = null!;
        public int DataType { get; set; }
        public string? SQLFragment { get; set; }

        [InverseProperty("QueryField")]
        public virtual ICollection<QueryFilter> QueryFilters { get; set; }
        [InverseProperty("QueryField")]
        public virtual ICollection<QueryItem> QueryItems { get; set; }
    }
}
