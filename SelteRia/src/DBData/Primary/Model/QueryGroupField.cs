/*
 * Maps a group of query conditions. A row can hang off a Query through the optional QueryID,
 * carries nullable Logic, Start and End values, and owns the QueryItem rows whose QueryGroupID
 * points at it. Its created, edited and recycled stamps link to User through separate
 * InverseProperty collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Index("RecycledBy", Name = "IX_QueryGroupFields_RecycledBy")]
    [Index("RecycledBy", Name = "IX_QueryItems_RecycledBy")]
    public partial class QueryGroupField
    {
        /// <summary>
        /// QueryItems starts empty, so items can be added to a new group before it is saved.
        /// </summary>
        public QueryGroupField()
        {
            QueryItems = new HashSet<QueryItem>();
        }

        [Key]
        public int ID { get; set; }
        /// <summary>
        /// This is nullable, so a group may exist without a Query; in that case the Query
        /// navigation is null.
        /// </summary>
        public int? QueryID { get; set; }
        public int? QueryGroupID { get; set; }
        public int? Logic { get; set; }
        /// <summary>
        /// Start and End are nullable bytes, and each lies from 0 to 255 when set.
        /// </summary>
        public byte? Start { get; set; }
        public byte? End { get; set; }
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
        [InverseProperty("QueryGroupFieldCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("QueryGroupFieldEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("QueryID")]
        [InverseProperty("QueryGroupFields")]
        public virtual Query? Query { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("QueryGroupFieldRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [InverseProperty("QueryGroup")]
        public virtual ICollection<QueryItem> QueryItems { get; set; }
    }
}
