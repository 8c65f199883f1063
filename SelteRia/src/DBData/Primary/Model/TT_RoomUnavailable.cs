/*
 * Maps a row that marks one TT_Room as unavailable in one TT_Period of a TT_File. It has a
 * required reason of up to 200 characters and optional recycle columns, and the index declared on
 * RecycledBy is non-unique.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_RoomUnavailable")]
    [Index(nameof(RecycledBy), Name = "IX_TT_RoomUnavailable_RecycledBy")]
    public class TT_RoomUnavailable
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_PeriodID { get; set; }
        /// <summary>
        /// TT_RoomID holds TT_Room.ID, the long key of the per-file room row. It is not the int
        /// RoomID of the underlying Room.
        /// </summary>
        public long TT_RoomID { get; set; }
        [Required]
        [StringLength(200)]
        public string Reason { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// RecycledBy is nullable, so this navigation is optional and the row may reference no
        /// User.
        /// </summary>
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.TT_RoomUnavailables))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_RoomUnavailables")]
        public virtual TT_File TT_File { get; set; }
        [ForeignKey(nameof(TT_PeriodID))]
        [InverseProperty(nameof(TT_Period.TT_RoomUnavailables))]
        public virtual TT_Period TT_Period { get; set; }
        [ForeignKey(nameof(TT_RoomID))]
        [InverseProperty("TT_RoomUnavailables")]
        public virtual TT_Room TT_Room { get; set; }
    }
}
