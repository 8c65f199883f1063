/*
 * Maps a named, coded reason that can be attached to cancelled lessons, cancelled yard duties and
 * calendar activities. It can be tied to a school and a calendar and keeps an ordering number and
 * audit columns. The three collections on this type are the inverse ends of the foreign keys held
 * by those other rows.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index("CalendarID", Name = "IX_DO_CancellationReasons_CalendarID")]
    [Index("RecycledOn", Name = "IX_DO_CancellationReasons_RecycledOn")]
    public class DO_CancellationReason
    {
        /// <summary>
        /// The constructor fills the three collections with empty sets, so related rows can be
        /// added to a new reason before it is saved without a null check.
        /// </summary>
        public DO_CancellationReason()
        {
            DO_CalendarActivities = new HashSet<DO_CalendarActivity>();
            DO_LessonCancellations = new HashSet<DO_LessonCancellation>();
            DO_YardDutyCancellations = new HashSet<DO_YardDutyCancellation>();
        }

        [Key]
        public int Id { get; set; }
        /// <summary>
        /// SchoolID and CalendarID are both nullable, so a reason may belong to a school, to a
        /// calendar, to both or to neither.
        /// </summary>
        public int? SchoolID { get; set; }
        public int? CalendarID { get; set; }
        /// <summary>
        /// Code and Name must be present and hold at most 255 characters; StringLength also sets
        /// the column size.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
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

        [ForeignKey("CalendarID")]
        [InverseProperty("DO_CancellationReasons")]
        public virtual DO_Calendar Calendar { get; set; }
        /// <summary>
        /// Three navigations point at User, so each carries InverseProperty to pair it with its own
        /// collection on User. Without it EF Core could not tell the three relationships apart.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("DO_CancellationReasonCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("DO_CancellationReasonEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("DO_CancellationReasonRecycledByNavigations")]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("DO_CancellationReasons")]
        public virtual School School { get; set; }
        /// <summary>
        /// Calendar activities reach this reason through their LessonCancellationReason property,
        /// not through a property named CancellationReason as the two cancellation types below do.
        /// </summary>
        [InverseProperty("LessonCancellationReason")]
        public virtual ICollection<DO_CalendarActivity> DO_CalendarActivities { get; set; }
        [InverseProperty("CancellationReason")]
        public virtual ICollection<DO_LessonCancellation> DO_LessonCancellations { get; set; }
        [InverseProperty("CancellationReason")]
        public virtual ICollection<DO_YardDutyCancellation> DO_YardDutyCancellations { get; set; }
    }
}
