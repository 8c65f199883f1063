/*
 * Maps one day of an archived timetable for Entity Framework Core. Its periods and timeframes
 * refer back to it through their Day navigation, and the index on Archive_TDID serves
 * per-timetable loads.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A day of an archived timetable.
    /// </summary>
    [Index("Archive_TDID", Name = "IX_Archive_Days_Archive_TDID")]
    public class Archive_Day
    {
        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// DayKey is a nullable Guid, so a day may lack one even though Code and Name are required.
        /// </summary>
        public Guid? DayKey { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Days")]
        public virtual Archive_TD Archive_TD { get; set; }
        [InverseProperty("Day")]
        public virtual ICollection<Archive_Period> Archive_Periods { get; set; } = new HashSet<Archive_Period>();
        [InverseProperty("Day")]
        public virtual ICollection<Archive_Timeframe> Archive_Timeframes { get; set; } = new HashSet<Archive_Timeframe>();
    }
}
