/*
 * Entity Framework Core entity for one numbered timeframe within a DO_CalendarActivityDay. It is
 * the parent of four kinds of rows: emergency teacher availabilities, lesson cancellations, room
 * availabilities and teacher absences. All four refer back through CalendarActivityTimeframe.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// The index named IX_CalendarActivityTimeframe_Day is on TimeframeOrderNo alone, so it serves
    /// lookups by order number across all days. The day key has its own index, and neither index is
    /// unique.
    /// </summary>
    [Index(nameof(TimeframeOrderNo), Name = "IX_CalendarActivityTimeframe_Day")]
    [Index(nameof(CalendarActivityDayID), Name = "IX_CalendarActivityTimeframes")]
    public class DO_CalendarActivityTimeframe
    {
        /// <summary>
        /// All four collections start empty, so related rows can be added to a timeframe before it
        /// is saved.
        /// </summary>
        public DO_CalendarActivityTimeframe()
        {
            DO_EmergencyTeacherAvailabilities = new HashSet<DO_EmergencyTeacherAvailability>();
            DO_LessonCancellations = new HashSet<DO_LessonCancellation>();
            DO_RoomAvailabilities = new HashSet<DO_RoomAvailability>();
            DO_TeacherAbsences = new HashSet<DO_TeacherAbsence>();
        }

        [Key]
        public int Id { get; set; }
        public int CalendarActivityDayID { get; set; }
        /// <summary>
        /// TimeframeOrderNo is a plain int with no range or uniqueness rule here, so two timeframes
        /// of one day may share a number.
        /// </summary>
        public int TimeframeOrderNo { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(CalendarActivityDayID))]
        [InverseProperty("DO_CalendarActivityTimeframes")]
        public virtual DO_CalendarActivityDay CalendarActivityDay { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty("DO_CalendarActivityTimeframeCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty("DO_CalendarActivityTimeframeEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("DO_CalendarActivityTimeframeRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// DO_EmergencyTeacherAvailability, DO_RoomAvailability and DO_TeacherAbsence also point
        /// back to DO_CalendarActivityTeacher or DO_CalendarActivityRoom. Each of their rows
        /// therefore links to both a timeframe and a teacher or room.
        /// </summary>
        [InverseProperty("CalendarActivityTimeframe")]
        public virtual ICollection<DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilities { get; set; }
        [InverseProperty("CalendarActivityTimeframe")]
        public virtual ICollection<DO_LessonCancellation> DO_LessonCancellations { get; set; }
        [InverseProperty("CalendarActivityTimeframe")]
        public virtual ICollection<DO_RoomAvailability> DO_RoomAvailabilities { get; set; }
        [InverseProperty("CalendarActivityTimeframe")]
        public virtual ICollection<DO_TeacherAbsence> DO_TeacherAbsences { get; set; }
    }
}
