/*
 * Maps a link row that pairs one TT_File with one SO_File, each by its int key. It has optional
 * recycle columns and a non-unique index on RecycledBy.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_SOLink")]
    [Index(nameof(RecycledBy), Name = "IX_TT_SOLink_RecycledBy")]
    public class TT_SOLink
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        /// <summary>
        /// No unique index covers the (TT_FileID, SO_FileID) pair, so the same two files can be
        /// linked by several rows, told apart only by ID.
        /// </summary>
        public int SO_FileID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.TT_SOLinks))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(SO_FileID))]
        [InverseProperty("TT_SOLinks")]
        public virtual SO_File SO_File { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_SOLinks")]
        public virtual TT_File TT_File { get; set; }
    }
}
