/*
 * Maps a join row that links one TT_RollClassGroup to one TT_MultiRollClassGroup within a TT_File.
 * The surrogate ID is the only key, and no unique index is declared on the pair, so the same pair
 * can appear in more than one row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_RollClassGroupMultiRollClassGroup")]
    public class TT_RollClassGroupMultiRollClassGroup
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        /// <summary>
        /// Both foreign keys are non-nullable, so each link needs both ends to exist.
        /// </summary>
        public long TT_RollClassGroupID { get; set; }
        public long TT_MultiRollClassGroupID { get; set; }

        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_RollClassGroupMultiRollClassGroups")]
        public virtual TT_File TT_File { get; set; }
        [ForeignKey(nameof(TT_MultiRollClassGroupID))]
        [InverseProperty("TT_RollClassGroupMultiRollClassGroups")]
        public virtual TT_MultiRollClassGroup TT_MultiRollClassGroup { get; set; }
        [ForeignKey(nameof(TT_RollClassGroupID))]
        [InverseProperty("TT_RollClassGroupMultiRollClassGroups")]
        public virtual TT_RollClassGroup TT_RollClassGroup { get; set; }
    }
}
