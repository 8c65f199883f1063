/*
 * Entity Framework Core entity that pairs one teacher code with one room code on a
 * DO_CalendarActivityDay. DO_CalendarActivityStudent rows may point to a pair through their
 * optional link key.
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
    /// This is a non-unique index on the day key, so the same teacher and room pair can be stored
    /// twice for one day.
    /// </summary>
    [Index(nameof(CalendarActivityDayID), Name = "IX_ActivityTeacherLink_Day")]
    public class DO_CalendarActivityTeacherRoomLink
    {
        public DO_CalendarActivityTeacherRoomLink()
        {
            DO_CalendarActivityStudents = new HashSet<DO_CalendarActivityStudent>();
        }

        [Key]
        public int Id { get; set; }
        public int CalendarActivityDayID { get; set; }
        /// <summary>
        /// TeacherCode and RoomCode are plain strings, not foreign keys to the
        /// DO_CalendarActivityTeacher or DO_CalendarActivityRoom rows of the same day. Keeping them
        /// in step is left to the code that writes them.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string TeacherCode { get; set; }
        [Required]
        [StringLength(255)]
        public string RoomCode { get; set; }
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
        /// <summary>
        /// This nullable Guid column has no key or index attribute. EF Core does not generate it,
        /// so it stays null unless set.
        /// </summary>
        public Guid? CATeacherRoomLinkKey { get; set; }

        [ForeignKey(nameof(CalendarActivityDayID))]
        [InverseProperty("DO_CalendarActivityTeacherRoomLinks")]
        public virtual DO_CalendarActivityDay CalendarActivityDay { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty("DO_CalendarActivityTeacherRoomLinkCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty("DO_CalendarActivityTeacherRoomLinkEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty("DO_CalendarActivityTeacherRoomLinkRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [InverseProperty("CalendarActivityTeacherRoomLink")]
        public virtual ICollection<DO_CalendarActivityStudent> DO_CalendarActivityStudents { get; set; }
    }
}
