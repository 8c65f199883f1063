/*
 * Records one meeting placed in one period of an archived timetable. It has three required foreign
 * keys, to Archive_TD, Archive_Meeting and Archive_Period, and its own ID as key rather than the
 * meeting and period pair.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("MeetingID", Name = "IX_Archive_MeetingAllocations_Meeting")]
    public class Archive_MeetingAllocation
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        /// <summary>
        /// Non-nullable, so every allocation must name a period; there is no unplaced state in this
        /// entity.
        /// </summary>
        public int PeriodID { get; set; }
        public int MeetingID { get; set; }
        public bool Manual { get; set; }
        public int Order { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_MeetingAllocations")]
        public virtual Archive_TD Archive_TD { get; set; }
        [ForeignKey("MeetingID")]
        [InverseProperty("Archive_MeetingAllocations")]
        public virtual Archive_Meeting Meeting { get; set; }
        [ForeignKey("PeriodID")]
        [InverseProperty("Archive_MeetingAllocations")]
        public virtual Archive_Period Period { get; set; }
    }
}
