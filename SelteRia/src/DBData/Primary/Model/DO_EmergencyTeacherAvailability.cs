/*
 * Stores one availability entry for an emergency teacher on a given date and timeframe. It says
 * whether the teacher is free and whether the entry covers the whole day. It may also point at a
 * calendar activity teacher and a calendar activity timeframe, both optional, and it carries the
 * usual created, edited and recycled audit columns. There are indexes on each foreign key and on
 * the date and timeframe pair.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// The index on Date and TimeframeOrderNo is not declared unique, so several teachers, or
    /// several rows for one teacher, can share the same slot.
    /// </summary>
    [Table("DO_EmergencyTeacherAvailability")]
    [Index("CalendarActivityTeacherID", Name = "DO_EmergencyTeacherAvailability_CalendarActivityTeacherID")]
    [Index("CalendarActivityTimeframeID", Name = "DO_EmergencyTeacherAvailability_CalendarActivityTimeframeID")]
    [Index("EmergencyTeacherID", Name = "DO_EmergencyTeacherAvailability_EmergencyTeacherID")]
    [Index("CalendarID", Name = "IX_DO_EmergencyTeacherAvailability_CalendarID")]
    [Index("Date", "TimeframeOrderNo", Name = "IX_EmergencyTeacherAvailability_DateTimeframe")]
    public class DO_EmergencyTeacherAvailability
    {
        [Key]
        public int Id { get; set; }
        public int CalendarID { get; set; }
        /// <summary>
        /// Both activity links are nullable, so an availability row can exist with no calendar
        /// activity teacher or timeframe attached.
        /// </summary>
        public int? CalendarActivityTeacherID { get; set; }
        public int? CalendarActivityTimeframeID { get; set; }
        /// <summary>
        /// The "date" type keeps only the day, so the time of day is dropped on save. Slots within
        /// a day are told apart by TimeframeOrderNo.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime Date { get; set; }
        public int EmergencyTeacherID { get; set; }
        public int TimeframeOrderNo { get; set; }
        public bool IsAvailable { get; set; }
        public bool AllDay { get; set; }
        public long TimeframeIndexes { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey("CalendarID")]
        [InverseProperty("DO_EmergencyTeacherAvailabilities")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey("CalendarActivityTeacherID")]
        [InverseProperty("DO_EmergencyTeacherAvailabilities")]
        public virtual DO_CalendarActivityTeacher CalendarActivityTeacher { get; set; }
        [ForeignKey("CalendarActivityTimeframeID")]
        [InverseProperty("DO_EmergencyTeacherAvailabilities")]
        public virtual DO_CalendarActivityTimeframe CalendarActivityTimeframe { get; set; }
        [ForeignKey("CreatedBy")]
        [InverseProperty("DO_EmergencyTeacherAvailabilityCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("DO_EmergencyTeacherAvailabilityEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("EmergencyTeacherID")]
        [InverseProperty("DO_EmergencyTeacherAvailabilities")]
        public virtual DO_EmergencyTeacher EmergencyTeacher { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("DO_EmergencyTeacherAvailabilityRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
    }
}
