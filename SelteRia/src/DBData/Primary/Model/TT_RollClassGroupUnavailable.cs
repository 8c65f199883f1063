/*
 * Maps a row that marks one TT_RollClassGroup as unavailable in one TT_Period of a TT_File. It has
 * a required reason and optional recycle columns, but unlike the group itself it has no created or
 * edited audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_RollClassGroupUnavailable")]
    public class TT_RollClassGroupUnavailable
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_RollClassGroupID { get; set; }
        public long TT_PeriodID { get; set; }
        /// <summary>
        /// Because of [Required] and the 200-character cap, a null Reason, or one longer than 200
        /// characters, cannot be stored in the column.
        /// </summary>
        [Required]
        [StringLength(200)]
        public string Reason { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.TT_RollClassGroupUnavailables))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_RollClassGroupUnavailables")]
        public virtual TT_File TT_File { get; set; }
        /// <summary>
        /// This period link is what fills TT_Period.TT_RollClassGroupUnavailables on the other
        /// side.
        /// </summary>
        [ForeignKey(nameof(TT_PeriodID))]
        [InverseProperty(nameof(TT_Period.TT_RollClassGroupUnavailables))]
        public virtual TT_Period TT_Period { get; set; }
        [ForeignKey(nameof(TT_RollClassGroupID))]
        [InverseProperty("TT_RollClassGroupUnavailables")]
        public virtual TT_RollClassGroup TT_RollClassGroup { get; set; }
    }
}
