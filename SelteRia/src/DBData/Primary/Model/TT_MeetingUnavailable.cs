/*
 * Maps a row of TT_MeetingUnavailable, recording that one TT_Meeting is marked unavailable in one
 * TT_Period of a timetable file, together with a reason. Its keys mirror the meeting and period
 * links of TT_MeetingInstance, but it has no room and only the recycled audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_MeetingUnavailable")]
    [Index(nameof(RecycledBy), Name = "IX_TT_MeetingUnavailable_RecycledBy")]
    public class TT_MeetingUnavailable
    {
        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_PeriodID { get; set; }
        public long TT_MeetingID { get; set; }
        /// <summary>
        /// Required with at most 200 characters, so a row cannot be saved with a null reason.
        /// </summary>
        [Required]
        [StringLength(200)]
        public string Reason { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("RecycledBy")]
        [InverseProperty("TT_MeetingUnavailables")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("TT_FileID")]
        [InverseProperty("TT_MeetingUnavailables")]
        public virtual TT_File TT_File { get; set; }
        [ForeignKey("TT_MeetingID")]
        [InverseProperty("TT_MeetingUnavailables")]
        public virtual TT_Meeting TT_Meeting { get; set; }
        [ForeignKey("TT_PeriodID")]
        [InverseProperty("TT_MeetingUnavailables")]
        public virtual TT_Period TT_Period { get; set; }
    }
}
