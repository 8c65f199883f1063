/*
 * Marks one archived room as unavailable in one period, keyed on the room and period pair, with a
 * required Reason of up to 255 characters.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    public class Archive_RoomUnavailable
    {
        [Key]
        public int RoomID { get; set; }
        [Key]
        public int PeriodID { get; set; }
        [Required]
        [StringLength(255)]
        public string Reason { get; set; }

        [ForeignKey("PeriodID")]
        [InverseProperty("Archive_RoomUnavailables")]
        public virtual Archive_Period Period { get; set; }
        [ForeignKey("RoomID")]
        [InverseProperty("Archive_RoomUnavailables")]
        public virtual Archive_Room Room { get; set; }
    }
}
