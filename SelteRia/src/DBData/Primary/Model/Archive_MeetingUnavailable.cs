/*
 * Marks an archived meeting as unavailable in one period, keyed on the meeting and period pair and
 * carrying a required Reason.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("PeriodID", Name = "IX_Archive_MeetingUnavailables_PeriodID")]
    public class Archive_MeetingUnavailable
    {
        [Key]
        public int MeetingID { get; set; }
        [Key]
        public int PeriodID { get; set; }
        /// <summary>
        /// Required maps Reason to a non-null column, and values are limited to 255 characters.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Reason { get; set; }

        [ForeignKey("MeetingID")]
        [InverseProperty("Archive_MeetingUnavailables")]
        public virtual Archive_Meeting Meeting { get; set; }
        [ForeignKey("PeriodID")]
        [InverseProperty("Archive_MeetingUnavailables")]
        public virtual Archive_Period Period { get; set; }
    }
}
