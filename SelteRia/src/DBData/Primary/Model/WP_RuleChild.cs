/*
 * Maps one WP_RuleChild row, linking a rule to a subject with a required subgrid number, an
 * optional score and audit columns. A row reaches its rule through WP_RuleID and the rule's
 * WP_RuleChildren collection, and belongs to a file through WP_FileID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_RuleChild")]
    public partial class WP_RuleChild
    {
        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        public long WP_RuleID { get; set; }
        public long WP_SubjectID { get; set; }
        /// <summary>
        /// Subgrid is non-nullable here, unlike on WP_Preference, so every child row stores a
        /// subgrid, which is 0 if unset.
        /// </summary>
        public int Subgrid { get; set; }
        public int? Score { get; set; }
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
        [InverseProperty(nameof(User.WP_RuleChildCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_RuleChildEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_RuleChildRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_RuleChildren))]
        public virtual WP_File WP_File { get; set; }
        /// <summary>
        /// The inverse is named by a string rather than nameof, but it must still match the
        /// WP_RuleChildren property on WP_Rule; renaming that property breaks the pairing.
        /// </summary>
        [ForeignKey(nameof(WP_RuleID))]
        [InverseProperty("WP_RuleChildren")]
        public virtual WP_Rule WP_Rule { get; set; }
        [ForeignKey(nameof(WP_SubjectID))]
        [InverseProperty(nameof(WP_Subject.WP_RuleChildren))]
        public virtual WP_Subject WP_Subject { get; set; }
    }
}
