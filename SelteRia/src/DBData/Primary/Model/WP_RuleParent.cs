/*
 * Maps one WP_RuleParent row, linking a rule to a subject and subgrid within a file, with audit
 * columns. It has the same shape as WP_RuleChild without the score, and a rule reaches these rows
 * through its WP_RuleParents collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_RuleParent")]
    public partial class WP_RuleParent
    {
        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        public long WP_RuleID { get; set; }
        /// <summary>
        /// WP_SubjectID and Subgrid are both required. The key is the separate ID, so the same
        /// subject and subgrid can be linked to one rule in more than one row.
        /// </summary>
        public long WP_SubjectID { get; set; }
        public int Subgrid { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.WP_RuleParentCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_RuleParentEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_RuleParentRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_RuleParents))]
        public virtual WP_File WP_File { get; set; }
        /// <summary>
        /// WP_RuleID is a non-nullable long, so the relationship to WP_Rule is required.
        /// </summary>
        [ForeignKey(nameof(WP_RuleID))]
        [InverseProperty("WP_RuleParents")]
        public virtual WP_Rule WP_Rule { get; set; }
        [ForeignKey(nameof(WP_SubjectID))]
        [InverseProperty(nameof(WP_Subject.WP_RuleParents))]
        public virtual WP_Subject WP_Subject { get; set; }
    }
}
