/*
 * Maps a DO_CalendarActivity row: a coded, named and ordered entry in one DO_Calendar with an
 * integer ActivityType, a free-text note, several nullable flags, up to three optional reason
 * links, and create, edit and recycle stamps pointing to User. Its days and roll classes sit in
 * two child collections that the constructor starts as empty sets. Named indexes cover
 * TeacherAbsenceReasonID and CalendarID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;




namespace SelteRia.DBData.Primary.Model
{
    [Index(nameof(TeacherAbsenceReasonID), Name = "DO_CalendarActivity_AbsenceReason")]
    [Index(nameof(CalendarID), Name = "IX_DO_CalendarActivities_CalendarID")]
    public partial class DO_CalendarActivity
    {
        public DO_CalendarActivity()
        {
            DO_CalendarActivityDays = new HashSet<DO_CalendarActivityDay>();
            DO_CalendarActivityRollClasses = new HashSet<DO_CalendarActivityRollClass>();
        }

        [Key]
        public int Id { get; set; }
        public int CalendarID { get; set; }
        [Required]
        [StringLength(255)]
        public string Code { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// ActivityType is a plain int with no constraint here, so any integer value can be stored.
        /// </summary>
        public int ActivityType { get; set; }
        /// <summary>
        /// The three reason ids are nullable, so each reason link is optional; a null id leaves the
        /// matching navigation null.
        /// </summary>
        public int? LessonCancellationReasonID { get; set; }
        public int? TeacherAbsenceReasonID { get; set; }
        /// <summary>
        /// These flags are bool?, so each column has three states: true, false or null. Code
        /// reading them must treat null apart from false.
        /// </summary>
        public bool? TeachersAbsent { get; set; }
        public int? RoomAvailabilityReasonID { get; set; }
        public bool? RoomsUnavailable { get; set; }
        public bool? CancelLessons { get; set; }
        public bool? CancelMRCGs { get; set; }
        public bool? CancelComposites { get; set; }
        public bool? Available { get; set; }
        public bool? RoomsNeeded { get; set; }
        public string Note { get; set; }
        public int Order { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }
        /// <summary>
        /// CalendarActivityKey is a nullable Guid separate from the int Id key, and nothing in this
        /// class makes it unique or indexed.
        /// </summary>
        public System.Guid? CalendarActivityKey { get; set; }

        [ForeignKey(nameof(CalendarID))]
        [InverseProperty("DO_CalendarActivities")]
        public virtual DO_Calendar Calendar { get; set; }
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.DO_CalendarActivityCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.DO_CalendarActivityEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        /// <summary>
        /// The three reason navigations pair with collections named DO_CalendarActivities on their
        /// own types. Through them, a reason row can list every activity that refers to it.
        /// </summary>
        [ForeignKey(nameof(LessonCancellationReasonID))]
        [InverseProperty("DO_CalendarActivities")]
        public virtual DO_CancellationReason LessonCancellationReason { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.DO_CalendarActivityRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(RoomAvailabilityReasonID))]
        [InverseProperty("DO_CalendarActivities")]
        public virtual DO_RoomAvailabilityReason RoomAvailabilityReason { get; set; }
        [ForeignKey(nameof(TeacherAbsenceReasonID))]
        [InverseProperty("DO_CalendarActivities")]
        public virtual DO_TeacherAbsenceReason TeacherAbsenceReason { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityDay.CalendarActivity))]
        public virtual ICollection<DO_CalendarActivityDay> DO_CalendarActivityDays { get; set; }
        [InverseProperty(nameof(DO_CalendarActivityRollClass.CalendarActivity))]
        public virtual ICollection<DO_CalendarActivityRollClass> DO_CalendarActivityRollClasses { get; set; }
    }
}
