/*
 * Maps a row of TT_MultiRollClassGroup: a group in one timetable file with a short code, a default
 * code, a name, a GUID and full audit columns. It is joined to roll class groups through
 * TT_RollClassGroupMultiRollClassGroup rows, which point back through their TT_MultiRollClassGroup
 * navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// The composite index lists TT_FileID first, so it serves queries filtering by file alone as
    /// well as by file and Key together. It is not declared unique, so this index does not enforce
    /// distinct Keys within a file.
    /// </summary>
    [Table("TT_MultiRollClassGroup")]
    [Index(nameof(TT_FileID), nameof(Key), Name = "IX_TT_MultiRollClassGroup_FileID")]
    public class TT_MultiRollClassGroup
    {
        public TT_MultiRollClassGroup()
        {
            TT_RollClassGroupMultiRollClassGroups = new HashSet<TT_RollClassGroupMultiRollClassGroup>();
        }

        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        /// <summary>
        /// Code and DefaultCode are both required and allow at most 15 characters.
        /// </summary>
        [Required]
        [StringLength(15)]
        public string Code { get; set; }
        [Required]
        [StringLength(15)]
        public string DefaultCode { get; set; }
        [Required]
        [StringLength(200)]
        public string Name { get; set; }
        /// <summary>
        /// Non-nullable Guid, as on TT_File, unlike the optional Key on the meeting rows.
        /// </summary>
        public Guid Key { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("TT_MultiRollClassGroupCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("TT_MultiRollClassGroupEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("TT_MultiRollClassGroupRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("TT_FileID")]
        [InverseProperty("TT_MultiRollClassGroups")]
        public virtual TT_File TT_File { get; set; }
        [InverseProperty("TT_MultiRollClassGroup")]
        public virtual ICollection<TT_RollClassGroupMultiRollClassGroup> TT_RollClassGroupMultiRollClassGroups { get; set; }
    }
}
