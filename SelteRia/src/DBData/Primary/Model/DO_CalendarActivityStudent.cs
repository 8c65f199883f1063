/*
 * Entity Framework Core entity that places one student code on a DO_CalendarActivityDay and can
 * narrow it to one DO_CalendarActivityTeacherRoomLink. It carries the same user audit columns as
 * its sibling entities.
 */
#nullable disable
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// There are three non-unique indexes: two cover the day key alone and one covers the link key.
    /// </summary>
    [Index(nameof(CalendarActivityDayID), Name = "IX_CalActStudents")]
    [Index(nameof(CalendarActivityTeacherRoomLinkID), Name = "IX_CalActStudents2")]
    [Index(nameof(CalendarActivityDayID), Name = "IX_DO_CalendarActivityStudents_CalendarActivityDayID")]
    public class DO_CalendarActivityStudent
    {
        [Key]
        public int Id { get; set; }
        public int CalendarActivityDayID { get; set; }
        /// <summary>
        /// This key is nullable, so the link relationship is optional and a student can sit on a
        /// day with no teacher-room link. The link row holds its own CalendarActivityDayID, and
        /// these annotations do not require it to match this row's day.
        /// </summary>
        public int? CalendarActivityTeacherRoomLinkID { get; set; }
        [Required]
        [StringLength(255)]
        public string StudentCode { get; set; }
        public int Order { get; set; }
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
        [InverseProperty("DO_CalendarActivityStudents")]
        public virtual DO_CalendarActivityDay CalendarActivityDay { get; set; }
        /// <summary>
        /// The link's collection has the same name, DO_CalendarActivityStudents, as the day's
        /// collection. Each InverseProperty string is resolved against the type of its own
        /// navigation, so the two names do not clash.
        /// </summary>
        [ForeignKey(nameof(CalendarActivityTeacherRoomLinkID))]
        [InverseProperty("DO_CalendarActivityStudents")]
        public virtual DO_CalendarActivityTeacherRoomLink CalendarActivityTeacherRoomLink { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty("DO_CalendarActivityStudentCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty("DO_CalendarActivityStudentEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("DO_CalendarActivityStudentRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
    }
}
