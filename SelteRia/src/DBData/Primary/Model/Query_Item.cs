/*
 * Maps the Query table, a named query whose QueryGroupFields collection holds the condition groups
 * whose QueryID refers to it. Each row records its creating and editing users and times, plus an
 * optional recycle user and time, all mapped to User.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Query")]
    [Index("RecycledBy", Name = "IX_Query_RecycledBy")]
    public partial class Query
    {
        /// <summary>
        /// The groups set starts empty, so a new Query can gather groups before its first save.
        /// </summary>
        public Query()
        {
            QueryGroupFields = new HashSet<QueryGroupField>();
        }

        [Key]
        public int ID { get; set; }
        /// <summary>
        /// Required and capped at 100 characters by StringLength.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string Name { get; set; } = null!;
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// Null while no recycle is recorded; RecycledBy is indexed as IX_Query_RecycledBy.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("QueryCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("QueryEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("QueryRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [InverseProperty("Query")]
        public virtual ICollection<QueryGroupField> QueryGroupFields { get; set; }
    }
}
