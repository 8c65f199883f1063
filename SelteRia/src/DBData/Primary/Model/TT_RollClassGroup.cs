/*
 * Maps a TT_RollClassGroup row: a block-coded group within one TT_RollClass. It holds counts of
 * periods, doubles, triples and quadruples, a load, a colour code and audit columns linked to
 * User. It is the parent of courses, allocations, links to multi-roll-class groups and
 * unavailability rows, and each of these points back through its TT_RollClassGroupID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_RollClassGroup")]
    public class TT_RollClassGroup
    {
        /// <summary>
        /// Each child collection starts empty, so adding to a newly built group works before
        /// anything is loaded from the database.
        /// </summary>
        public TT_RollClassGroup()
        {
            TT_Courses = new HashSet<TT_Course>();
            TT_RollClassGroupAllocations = new HashSet<TT_RollClassGroupAllocation>();
            TT_RollClassGroupMultiRollClassGroups = new HashSet<TT_RollClassGroupMultiRollClassGroup>();
            TT_RollClassGroupUnavailables = new HashSet<TT_RollClassGroupUnavailable>();
        }

        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_RollClassID { get; set; }
        [Required]
        [StringLength(10)]
        public string Block { get; set; }
        /// <summary>
        /// Load keeps two decimal places. The period counts below are plain ints, and this mapping
        /// sets no limits on them.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Load { get; set; }
        public int Periods { get; set; }
        public int Doubles { get; set; }
        public int Triples { get; set; }
        public int Quadruples { get; set; }
        public int ColourCode { get; set; }
        public Guid Key { get; set; }
        /// <summary>
        /// The created and edited columns are non-nullable, so both stamps and both user IDs must
        /// be set on every insert.
        /// </summary>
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
        [InverseProperty(nameof(User.TT_RollClassGroupCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.TT_RollClassGroupEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        /// <summary>
        /// Unlike the two navigations above, this inverse is a string. If
        /// User.TT_RollClassGroupRecycledByNavigations is renamed, this text must be updated by
        /// hand.
        /// </summary>
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("TT_RollClassGroupRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_RollClassGroups")]
        public virtual TT_File TT_File { get; set; }
        /// <summary>
        /// This is a required parent: a group cannot exist without an existing TT_RollClass, and it
        /// appears in that class's TT_RollClassGroups set.
        /// </summary>
        [ForeignKey(nameof(TT_RollClassID))]
        [InverseProperty("TT_RollClassGroups")]
        public virtual TT_RollClass TT_RollClass { get; set; }
        [InverseProperty(nameof(TT_Course.TT_RollClassGroup))]
        public virtual ICollection<TT_Course> TT_Courses { get; set; }
        [InverseProperty(nameof(TT_RollClassGroupAllocation.TT_RollClassGroup))]
        public virtual ICollection<TT_RollClassGroupAllocation> TT_RollClassGroupAllocations { get; set; }
        [InverseProperty(nameof(TT_RollClassGroupMultiRollClassGroup.TT_RollClassGroup))]
        public virtual ICollection<TT_RollClassGroupMultiRollClassGroup> TT_RollClassGroupMultiRollClassGroups { get; set; }
        [InverseProperty(nameof(TT_RollClassGroupUnavailable.TT_RollClassGroup))]
        public virtual ICollection<TT_RollClassGroupUnavailable> TT_RollClassGroupUnavailables { get; set; }
    }
}
