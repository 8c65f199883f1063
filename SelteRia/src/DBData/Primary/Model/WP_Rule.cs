/*
 * Maps one WP_Rule row in a file: a named rule with a type code, optional description and logic
 * text, flags, and a minimum and maximum. Its WP_RuleChildren, WP_RuleParents and WP_RuleGroups
 * collections hold link rows that attach subjects or groups to the rule through WP_RuleID. Each of
 * those link rows also carries its own WP_FileID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_Rule")]
    [Index(nameof(WP_FileID), Name = "IX_WP_RuleChild_File")]
    [Index(nameof(WP_FileID), Name = "IX_WP_RuleGroup_File")]
    [Index(nameof(WP_FileID), Name = "IX_WP_RuleParent_File")]
    [Index(nameof(WP_FileID), Name = "IX_WP_Rule_File")]
    public partial class WP_Rule
    {
        /// <summary>
        /// The three collections start empty so they are never null on a new rule, and link rows
        /// can be added before saving.
        /// </summary>
        public WP_Rule()
        {
            WP_RuleChildren = new HashSet<WP_RuleChild>();
            WP_RuleGroups = new HashSet<WP_RuleGroup>();
            WP_RuleParents = new HashSet<WP_RuleParent>();
        }

        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// [Required] with StringLength(200) makes Name a non-null column of at most 200
        /// characters. Description and Logic allow null and up to 2000 characters.
        /// </summary>
        [Required]
        [StringLength(200)]
        public string Name { get; set; }
        [StringLength(2000)]
        public string Description { get; set; }
        [StringLength(2000)]
        public string Logic { get; set; }
        public bool Bidirectional { get; set; }
        public bool ExcludeReserves { get; set; }
        public bool IncludeCompleted { get; set; }
        /// <summary>
        /// Minimum and Maximum are required ints and default to 0 on a new rule unless set.
        /// </summary>
        public int Minimum { get; set; }
        public int Maximum { get; set; }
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
        /// The three User navigations target the same type, so each needs InverseProperty to name
        /// its own collection on User.
        /// </summary>
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.WP_RuleCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_RuleEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_RuleRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_Rules))]
        public virtual WP_File WP_File { get; set; }
        [InverseProperty(nameof(WP_RuleChild.WP_Rule))]
        public virtual ICollection<WP_RuleChild> WP_RuleChildren { get; set; }
        [InverseProperty(nameof(WP_RuleGroup.WP_Rule))]
        public virtual ICollection<WP_RuleGroup> WP_RuleGroups { get; set; }
        [InverseProperty(nameof(WP_RuleParent.WP_Rule))]
        public virtual ICollection<WP_RuleParent> WP_RuleParents { get; set; }
    }
}
