/*
 * Maps one query condition. A QueryItem applies an integer Operation and a text Value to one
 * QueryField inside one QueryGroupField, with an optional byte Index. Both links are required
 * because their foreign keys are non-nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    public partial class QueryItem
    {
        [Key]
        public int ID { get; set; }
        public int QueryGroupID { get; set; }
        public int QueryFieldID { get; set; }
        public int Operation { get; set; }
        [Required]
        [StringLength(100)]
        public string Value { get; set; } = null!;
        /// <summary>
        /// This is a nullable byte, so a set Index lies from 0 to 255.
        /// </summary>
        public byte? Index { get; set; }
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
        /// Each user stamp has its own User collection, named for its role, so the three
        /// relationships to User stay distinct.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("QueryItemCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("QueryItemEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("QueryFieldID")]
        [InverseProperty("QueryItems")]
        public virtual QueryField QueryField { get; set; } = null!;
        /// <summary>
        /// The navigation is named QueryGroup but is keyed on QueryGroupID and targets
        /// QueryGroupField, matching that type's QueryItems collection.
        /// </summary>
        [ForeignKey("QueryGroupID")]
        [InverseProperty("QueryItems")]
        public virtual QueryGroupField QueryGroup { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("QueryItemRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
    }
}
