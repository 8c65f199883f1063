/*
 * Maps a saved filter (QueryFilter) on one QueryField and the QueryFilterItem rows beneath it. A
 * filter can bound its range by StartDate and EndDate or by LastXDays. Each item adds a Logic
 * byte, an Operation byte and a text Value. Both types stamp who created, edited and recycled
 * them, and each stamp maps to User through its own collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("QueryFilter")]
    [Index("RecycledBy", Name = "IX_QueryFilterItems_RecycledBy")]
    [Index("RecycledBy", Name = "IX_QueryFilter_RecycledBy")]
    public partial class QueryFilter
    {
        /// <summary>
        /// The item set starts empty, so a new filter can collect items before its first save.
        /// </summary>
        public QueryFilter()
        {
            QueryFilterItems = new HashSet<QueryFilterItem>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; } = null!;
        public int QueryFieldID { get; set; }
        /// <summary>
        /// Stored as SQL date, so any time of day on StartDate or EndDate is not kept.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime? StartDate { get; set; }
        [Column(TypeName = "date")]
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// This is nullable, so a filter may carry no day count.
        /// </summary>
        public int? LastXDays { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// CreatedBy, EditedBy and RecycledBy all point at User, so each navigation names a
        /// different User collection; this lets EF Core tell the three relationships apart.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("QueryFilterCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("QueryFilterEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("QueryFieldID")]
        [InverseProperty("QueryFilters")]
        public virtual QueryField QueryField { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("QueryFilterRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [InverseProperty("QueryFilter")]
        public virtual ICollection<QueryFilterItem> QueryFilterItems { get; set; }
    }

    public partial class QueryFilterItem
    {
        [Key]
        public int ID { get; set; }
        public int QueryFilterID { get; set; }
        /// <summary>
        /// Logic and Operation are single bytes, so each holds a code from 0 to 255.
        /// </summary>
        public byte Logic { get; set; }
        public byte Operation { get; set; }
        /// <summary>
        /// Required and capped at 100 characters; the value is kept as text whatever the field's
        /// DataType.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string Value { get; set; } = null!;
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("QueryFilterItemCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("QueryFilterItemEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        /// <summary>
        /// QueryFilterID is non-nullable, which makes this relationship required: each item belongs
        /// to exactly one filter, listed in QueryFilter.QueryFilterItems.
        /// </summary>
        [ForeignKey("QueryFilterID")]
        [InverseProperty("QueryFilterItems")]
        public virtual QueryFilter QueryFilter { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("QueryFilterItemRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
    }
}
