/*
 * Maps a TT_RollClassGroupAllocation row, which places one TT_RollClassGroup into one period of a
 * TT_File. The row carries Blocking and Manual flags and the usual created, edited and recycled
 * audit columns tied to User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_RollClassGroupAllocation")]
    public class TT_RollClassGroupAllocation
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_RollClassGroupID { get; set; }
        /// <summary>
        /// In this class, TT_PeriodID has no navigation and no foreign-key attribute, so code that
        /// needs the period must look it up by this ID.
        /// </summary>
        public long TT_PeriodID { get; set; }
        public bool Blocking { get; set; }
        public bool Manual { get; set; }
        public Guid Key { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// This pair is nullable. While RecycledBy is null, the row references no recycling User.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.TT_RollClassGroupAllocationCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.TT_RollClassGroupAllocationEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.TT_RollClassGroupAllocationRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_RollClassGroupAllocations")]
        public virtual TT_File TT_File { get; set; }
        /// <summary>
        /// This is a required parent: the group must exist, and the allocation appears in that
        /// group's TT_RollClassGroupAllocations set.
        /// </summary>
        [ForeignKey(nameof(TT_RollClassGroupID))]
        [InverseProperty("TT_RollClassGroupAllocations")]
        public virtual TT_RollClassGroup TT_RollClassGroup { get; set; }
    }
}
