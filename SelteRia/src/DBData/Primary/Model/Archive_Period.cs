/*
 * Holds one archived timetable period, a slot in a day of an Archive_TD with start and end times,
 * counts and flags. It is also the hub that ten kinds of archived records point to through their
 * Period navigation. Each of those relationships is declared twice: once here as a collection
 * marked InverseProperty("Period"), and once as the other entity's Period property, so renaming
 * either side means updating both. The constructor fills every collection with an empty set so
 * code can add children before the period is saved.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// Two separate single-column indexes serve lookups by day and by archive. Neither is unique,
    /// so they do not block duplicate codes within a day.
    /// </summary>
    [Index("DayID", Name = "IX_Archive_Period_Day")]
    [Index("Archive_TDID", Name = "IX_Archive_Periods_Archive_TDID")]
    public class Archive_Period
    {
        public Archive_Period()
        {
            Archive_Allocations = new HashSet<Archive_Allocation>();
            Archive_GroupUnavailables = new HashSet<Archive_GroupUnavailable>();
            Archive_MeetingAllocations = new HashSet<Archive_MeetingAllocation>();
            Archive_MeetingUnavailables = new HashSet<Archive_MeetingUnavailable>();
            Archive_RoomUnavailables = new HashSet<Archive_RoomUnavailable>();
            Archive_TeacherUnavailables = new HashSet<Archive_TeacherUnavailable>();
            Archive_Timeframes = new HashSet<Archive_Timeframe>();
            Archive_TimetableEdits = new HashSet<Archive_TimetableEdit>();
            Archive_Timetables = new HashSet<Archive_Timetable>();
            Archive_YardDutySessions = new HashSet<Archive_YardDutySession>();
        }

        [Key]
        public int ID { get; set; }
        public int Archive_TDID { get; set; }
        public int DayID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        /// <summary>
        /// Plain integer counts with no range set in the model.
        /// </summary>
        public int Doubles { get; set; }
        public int Triples { get; set; }
        public int Quadruples { get; set; }
        public bool SiteMove { get; set; }
        public int DayNo { get; set; }
        public int DayOrder { get; set; }
        public int Number { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// decimal(18, 2) keeps two digits after the point and up to sixteen before it, so a load
        /// of 1.5 is stored as 1.50.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Load { get; set; }
        public Guid? PeriodKey { get; set; }

        [ForeignKey("Archive_TDID")]
        [InverseProperty("Archive_Periods")]
        public virtual Archive_TD Archive_TD { get; set; }
        /// <summary>
        /// Day is a required link through DayID, while DayNo and DayOrder are plain integers that
        /// nothing here ties to that Day row.
        /// </summary>
        [ForeignKey("DayID")]
        [InverseProperty("Archive_Periods")]
        public virtual Archive_Day Day { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_Allocation> Archive_Allocations { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_GroupUnavailable> Archive_GroupUnavailables { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_MeetingAllocation> Archive_MeetingAllocations { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_MeetingUnavailable> Archive_MeetingUnavailables { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_RoomUnavailable> Archive_RoomUnavailables { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_TeacherUnavailable> Archive_TeacherUnavailables { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_Timeframe> Archive_Timeframes { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_TimetableEdit> Archive_TimetableEdits { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_Timetable> Archive_Timetables { get; set; }
        [InverseProperty("Period")]
        public virtual ICollection<Archive_YardDutySession> Archive_YardDutySessions { get; set; }
    }
}
