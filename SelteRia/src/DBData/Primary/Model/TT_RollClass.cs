/*
 * Maps a TT_RollClass row: a coded, ordered class under one TT_YearLevel within one TT_File. It
 * carries created, edited and recycled audit columns, each pointing at a User, and owns a set of
 * TT_RollClassGroup rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_RollClass")]
    public class TT_RollClass
    {
        /// <summary>
        /// TT_RollClassGroups starts as an empty set, so callers can add groups to a new instance
        /// without checking for null.
        /// </summary>
        public TT_RollClass()
        {
            TT_RollClassGroups = new HashSet<TT_RollClassGroup>();
        }

        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_YearLevelID { get; set; }
        [Required]
        [StringLength(15)]
        public string Code { get; set; }
        [Required]
        [StringLength(50)]
        public string Name { get; set; }
        public int Order { get; set; }
        public Guid Key { get; set; }
        /// <summary>
        /// CreatedBy and EditedBy are non-nullable, so every row needs both timestamps and two
        /// existing User keys. The recycled pair is nullable and may stay empty.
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
        [InverseProperty(nameof(User.TT_RollClassCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.TT_RollClassEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.TT_RollClassRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// This is a required link. TT_FileID is a non-nullable int to match TT_File's key, while
        /// this row's own ID and TT_YearLevelID are long.
        /// </summary>
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_RollClasses")]
        public virtual TT_File TT_File { get; set; }
        [ForeignKey(nameof(TT_YearLevelID))]
        [InverseProperty("TT_RollClasses")]
        public virtual TT_YearLevel TT_YearLevel { get; set; }
        [InverseProperty(nameof(TT_RollClassGroup.TT_RollClass))]
        public virtual ICollection<TT_RollClassGroup> TT_RollClassGroups { get; set; }
    }
}
