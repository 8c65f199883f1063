/*
 * Maps one row of the TT_Period table with Entity Framework Core: a numbered slot within a TT_Day,
 * with start and end times, flags and a load. It also holds the collections of course instances,
 * meeting instances, yard duty sessions and unavailability rows that point at it. Both unique
 * indexes include TT_DayID, so Number and Key may repeat across different days but not within one
 * day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// Example of the first unique index: two periods on day 7 cannot both have Number 3. Saving
    /// the second one fails at the database with a unique-key error, because this class has no
    /// check of its own.
    /// </summary>
    [Table("TT_Period")]
    [Index(nameof(TT_DayID), nameof(Number), Name = "IX_TT_Period_DayIDNumber", IsUnique = true)]
    [Index(nameof(TT_DayID), nameof(Key), Name = "IX_TT_Period_DayIDKey", IsUnique = true)]
    public class TT_Period
    {
        /// <summary>
        /// Every navigation collection starts as an empty set, so children can be added to a new
        /// period before it is saved; EF Core fills these sets when it loads related rows.
        /// </summary>
        public TT_Period()
        {
            TT_CourseInstances = new HashSet<TT_CourseInstance>();
            TT_MeetingInstances = new HashSet<TT_MeetingInstance>();
            TT_MeetingUnavailables = new HashSet<TT_MeetingUnavailable>();
            TT_RollClassGroupUnavailables = new HashSet<TT_RollClassGroupUnavailable>();
            TT_RoomUnavailables = new HashSet<TT_RoomUnavailable>();
            TT_TeacherUnavailables = new HashSet<TT_TeacherUnavailable>();
            TT_YardDutySessions = new HashSet<TT_YardDutySession>();
        }

        [Key]
        public long ID { get; set; }
        public int TT_FileID { get; set; }
        public long TT_DayID { get; set; }
        public int Number { get; set; }
        [Required]
        [StringLength(50)]
        public string Code { get; set; }
        [Required]
        [StringLength(200)]
        public string Name { get; set; }
        public bool Doubles { get; set; }
        public bool Triples { get; set; }
        public bool Quadruples { get; set; }
        public bool SiteMove { get; set; }
        /// <summary>
        /// decimal(18, 2) keeps two digits after the point, so a Load of 0.5 is stored as 0.50.
        /// </summary>
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Load { get; set; }
        public int Index { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public Guid Key { get; set; }

        /// <summary>
        /// TT_DayID is a non-nullable long, so every period must belong to an existing day. The
        /// inverse is named by a string, so if TT_Day.TT_Periods is renamed, this text must be
        /// changed too.
        /// </summary>
        [ForeignKey(nameof(TT_DayID))]
        [InverseProperty("TT_Periods")]
        public virtual TT_Day TT_Day { get; set; }
        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_Periods")]
        public virtual TT_File TT_File { get; set; }
        [InverseProperty(nameof(TT_CourseInstance.TT_Period))]
        public virtual ICollection<TT_CourseInstance> TT_CourseInstances { get; set; }
        [InverseProperty(nameof(TT_MeetingInstance.TT_Period))]
        public virtual ICollection<TT_MeetingInstance> TT_MeetingInstances { get; set; }
        [InverseProperty(nameof(TT_MeetingUnavailable.TT_Period))]
        public virtual ICollection<TT_MeetingUnavailable> TT_MeetingUnavailables { get; set; }
        [InverseProperty(nameof(TT_RollClassGroupUnavailable.TT_Period))]
        public virtual ICollection<TT_RollClassGroupUnavailable> TT_RollClassGroupUnavailables { get; set; }
        [InverseProperty(nameof(TT_RoomUnavailable.TT_Period))]
        public virtual ICollection<TT_RoomUnavailable> TT_RoomUnavailables { get; set; }
        [InverseProperty(nameof(TT_TeacherUnavailable.TT_Period))]
        public virtual ICollection<TT_TeacherUnavailable> TT_TeacherUnavailables { get; set; }
        [InverseProperty(nameof(TT_YardDutySession.TT_Period))]
        public virtual ICollection<TT_YardDutySession> TT_YardDutySessions { get; set; }
    }
}
