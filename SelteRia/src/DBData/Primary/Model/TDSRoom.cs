/*
 * Maps the TDSRoom table, which links a school to a room, with optional recycle stamps and
 * navigations to School, Room and the recycling User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TDSRoom")]
    [Index("RecycledBy", Name = "IX_TDSRoom_RecycledBy")]
    public class TDSRoom
    {
        /// <summary>
        /// SchoolID and RoomID both carry Key, so together they name a row: the same room under two
        /// schools gives two rows.
        /// </summary>
        [Key]
        public int SchoolID { get; set; }
        [Key]
        public int RoomID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("RecycledBy")]
        [InverseProperty("TDSRooms")]
        public virtual User? RecycledByNavigation { get; set; }
        [ForeignKey("RoomID")]
        [InverseProperty("TDSRooms")]
        public virtual Room Room { get; set; } = null!;
        [ForeignKey("SchoolID")]
        [InverseProperty("TDSRooms")]
        public virtual School School { get; set; } = null!;
    }
}
