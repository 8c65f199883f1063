/*
 * Entity Framework Core entity for one teacher listed on a DO_CalendarActivityDay, identified by a
 * code, an optional name and an Additional flag, with the common audit user columns. It is the
 * parent that DO_EmergencyTeacherAvailability and DO_TeacherAbsence rows point back to through
 * CalendarActivityTeacher.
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
    /// Both indexes cover only CalendarActivityDayID and neither is unique, so one teacher code may
    /// be listed twice on the same day.
    /// </summary>
    [Index(nameof(CalendarActivityDayID), Name = "IX_CalActTeacher")]
    [Index(nameof(CalendarActivityDayID), Name = "IX_CalActTeacher2")]
    public class DO_CalendarActivityTeacher
    {
        /// <summary>
        /// The collections start empty, so absences and emergency availabilities can be attached to
        /// a teacher before it is saved.
        /// </summary>
        public DO_CalendarActivityTeacher()
        {
            DO_EmergencyTeacherAvailabilities = new HashSet<DO_EmergencyTeacherAvailability>();
            DO_TeacherAbsences = new HashSet<DO_TeacherAbsence>();
        }

        [Key]
        public int Id { get; set; }
        public int CalendarActivityDayID { get; set; }
        /// <summary>
        /// TeacherCode must be set and is at most 255 characters. TeacherName has no Required and
        /// may be null.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string TeacherCode { get; set; }
        [StringLength(255)]
        public string TeacherName { get; set; }
        public int Order { get; set; }
        public bool Additional { get; set; }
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
        [InverseProperty("DO_CalendarActivityTeachers")]
        public virtual DO_CalendarActivityDay CalendarActivityDay { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty("DO_CalendarActivityTeacherCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty("DO_CalendarActivityTeacherEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("DO_CalendarActivityTeacherRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// Both collections use CalendarActivityTeacher as the inverse name, so each related type
        /// must expose a navigation with exactly that name.
        /// </summary>
        [InverseProperty("CalendarActivityTeacher")]
        public virtual ICollection<DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilities { get; set; }
        [InverseProperty("CalendarActivityTeacher")]
        public virtual ICollection<DO_TeacherAbsence> DO_TeacherAbsences { get; set; }
    }
}
