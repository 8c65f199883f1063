/*
 * Entity Framework Core entity for one dated day of a DO_CalendarActivity, mapped through data
 * annotations. Each row points to its parent activity and to User rows for creating, editing and
 * recycling. It is also the parent that rooms, students, teacher-room links, teachers, timeframes
 * and reminder messages point back to through their CalendarActivityDay navigation. With nullable
 * reference checks disabled, strings without Required map to nullable columns.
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
    /// Two separate non-unique indexes, one on the parent activity key and one on Date, serve
    /// lookups that filter by either column alone. Neither index enforces one row per activity and
    /// date.
    /// </summary>
    [Index(nameof(CalendarActivityID), Name = "IX_DO_CalendarActivityDays_CalendarActivityID")]
    [Index(nameof(Date), Name = "IX_DO_CalendarActivityDays_Date")]
    public class DO_CalendarActivityDay
    {
        /// <summary>
        /// Every child collection starts as an empty HashSet, so a new day can have children added
        /// before it is saved. Code that iterates these navigations on a fresh instance never meets
        /// null.
        /// </summary>
        public DO_CalendarActivityDay()
        {
            DO_CalendarActivityRooms = new HashSet<DO_CalendarActivityRoom>();
            DO_CalendarActivityStudents = new HashSet<DO_CalendarActivityStudent>();
            DO_CalendarActivityTeacherRoomLinks = new HashSet<DO_CalendarActivityTeacherRoomLink>();
            DO_CalendarActivityTeachers = new HashSet<DO_CalendarActivityTeacher>();
            DO_CalendarActivityTimeframes = new HashSet<DO_CalendarActivityTimeframe>();
            DO_ReminderMessages = new HashSet<DO_ReminderMessage>();
        }

        [Key]
        public int Id { get; set; }
        public int CalendarActivityID { get; set; }
        /// <summary>
        /// The date column type keeps no time of day, so a DateTime of 09:30 on a given day reads
        /// back as midnight of that day.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime Date { get; set; }
        [StringLength(255)]
        public string TimetableDayCode { get; set; }
        public int AddTeachers { get; set; }
        public int AddRooms { get; set; }
        /// <summary>
        /// StartTime and EndTime are nullable and use the datetime type, unlike Date. These
        /// annotations do not require EndTime to follow StartTime.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? StartTime { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? EndTime { get; set; }
        public int Order { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        /// <summary>
        /// RecycledBy is the only nullable user key, so RecycledByNavigation is an optional
        /// relationship. CreatedBy and EditedBy are required relationships.
        /// </summary>
        public int? RecycledBy { get; set; }
        public Guid? CalendarActivityDayKey { get; set; }

        /// <summary>
        /// Each InverseProperty string must match the property name on the other entity exactly. It
        /// pairs the two ends so EF Core builds one relationship instead of two, which matters here
        /// because User is referenced three times.
        /// </summary>
        [ForeignKey(nameof(CalendarActivityID))]
        [InverseProperty("DO_CalendarActivityDays")]
        public virtual DO_CalendarActivity CalendarActivity { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty("DO_CalendarActivityDayCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty("DO_CalendarActivityDayEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("DO_CalendarActivityDayRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CalendarActivityDay")]
        public virtual ICollection<DO_CalendarActivityRoom> DO_CalendarActivityRooms { get; set; }
        [InverseProperty("CalendarActivityDay")]
        public virtual ICollection<DO_CalendarActivityStudent> DO_CalendarActivityStudents { get; set; }
        [InverseProperty("CalendarActivityDay")]
        public virtual ICollection<DO_CalendarActivityTeacherRoomLink> DO_CalendarActivityTeacherRoomLinks { get; set; }
        [InverseProperty("CalendarActivityDay")]
        public virtual ICollection<DO_CalendarActivityTeacher> DO_CalendarActivityTeachers { get; set; }
        [InverseProperty("CalendarActivityDay")]
        public virtual ICollection<DO_CalendarActivityTimeframe> DO_CalendarActivityTimeframes { get; set; }
        [InverseProperty("CalendarActivityDay")]
        public virtual ICollection<DO_ReminderMessage> DO_ReminderMessages { get; set; }
    }
}
