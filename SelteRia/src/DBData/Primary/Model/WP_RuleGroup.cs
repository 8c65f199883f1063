/*
 * Maps one WP_RuleGroup row: a link between a rule and a WP_Group within a file, with audit
 * columns and no other payload. Unlike WP_RuleChild and WP_RuleParent, it has no subject or
 * subgrid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_RuleGroup")]
    public partial class WP_RuleGroup
    {
        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        /// <summary>
        /// WP_RuleID and WP_GroupID are both required, so every row joins a rule to a group. The
        /// key is the separate ID rather than the rule and group pair, so the same pair can be
        /// stored in more than one row.
        /// </summary>
        public long WP_RuleID { get; set; }
        public long WP_GroupID { get; set; }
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
        [InverseProperty(nameof(User.WP_RuleGroupCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_RuleGroupEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_RuleGroupRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_RuleGroups))]
        public virtual WP_File WP_File { get; set; }
        [ForeignKey(nameof(WP_GroupID))]
        [InverseProperty(nameof(WP_Group.WP_RuleGroups))]
        public virtual WP_Group WP_Group { get; set; }
        /// <summary>
        /// The string "WP_RuleGroups" must match the collection name on WP_Rule for the
        /// relationship to pair correctly.
        /// </summary>
        [ForeignKey(nameof(WP_RuleID))]
        [InverseProperty("WP_RuleGroups")]
        public virtual WP_Rule WP_Rule { get; set; }
    }
}
