/*
 * Maps an archived yard duty session that belongs to one Archive_TD and one Archive_Period. It
 * carries a code, a name, numbering, a load and optional start and end times. The constructor
 * gives the three child collections empty HashSets. Archive_TeacherYardDutyUnavailable,
 * Archive_Timeframe and Archive_YardDuty rows point back through their YardDutySession navigation.
 * Two non-unique indexes cover the TD and period foreign keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Index("Archive_TDID", Name = "IX_ArchiveYardDutySession_Archive")]
    [Index("PeriodID", Name = "IX_Archive_YardDutySessions_Period")]
    public partial class Archive_YardDutySession
    {
        /// <summary>
        /// The collection properties are declared nullable, but they start as empty sets here. Add
        /// therefore works on a fresh instance without a null check, and a collection is null only
        /// if a caller assigns null.
        /// </summary>
        public Archive_YardDutySession()
        {
            Archive_TeacherYardDutyUnavailables = new HashSet<Archive_TeacherYardDutyUnavailable>();
            Archive_Timeframes = new HashSet<Archive_Timeframe>();
            Archive_YardDuties = new HashSet<Archive_YardDuty>();
        }

        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        public int PeriodID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; } = null!;
        [Required]
        [StringLength(255)]
        public string Name { get; set; } = null!;
        public int SessionNo { get; set; }
        public bool Precedes { get; set; }
        /// <summary>
        /// Stored as decimal(18, 2), which allows at most 16 digits before the point and two after
        /// it.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Load { get; set; }
        public int Order { get; set; }
        public Guid? Key { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_YardDutySessions")]
        public virtual Archive_TD Archive_TD { get; set; } = null!;
        [ForeignKey("PeriodID")]
        [InverseProperty("Archive_YardDutySessions")]
        public virtual Archive_Period Period { get; set; } = null!;
        [InverseProperty("YardDutySession")]
        public virtual ICollection<Archive_TeacherYardDutyUnavailable>? Archive_TeacherYardDutyUnavailables { get; set; }
        [InverseProperty("YardDutySession")]
        public virtual ICollection<Archive_Timeframe>? Archive_Timeframes { get; set; }
        [InverseProperty("YardDutySession")]
        public virtual ICollection<Archive_YardDuty>? Archive_YardDuties { get; set; }
    }
}
