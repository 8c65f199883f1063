/*
 * Maps a DO_Calendar row, the hub that many DO_ entities attach to through a navigation named
 * Calendar. It holds a name, a date range, seven weekday flags, a first timetable day order
 * number, Continuous and Initialised flags, and create, edit and recycle stamps. It links to a
 * school and an archive group, and optionally to a DOF, a campus and term dates. The constructor
 * starts each of its 22 child collections as an empty set. Campus and TermDates carry JsonIgnore,
 * so Newtonsoft.Json output of a calendar leaves them out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    public partial class DO_Calendar
    {
        /// <summary>
        /// Each collection starts empty so code can add children to a new calendar without null
        /// checks. When a calendar is loaded, EF Core fills these same set instances with the
        /// related rows it tracks.
        /// </summary>
        public DO_Calendar()
        {
            DO_BulletinMessages = new HashSet<DO_BulletinMessage>();
            DO_CalendarActivities = new HashSet<DO_CalendarActivity>();
            DO_CalendarDayEdits = new HashSet<DO_CalendarDayEdit>();
            DO_CalendarDays = new HashSet<DO_CalendarDay>();
            DO_CalendarPublisheds = new HashSet<DO_CalendarPublished>();
            DO_CancellationReasons = new HashSet<DO_CancellationReason>();
            DO_DOSettings = new HashSet<DO_DOSetting>();
            DO_EmergencyTeacherAvailabilities = new HashSet<DO_EmergencyTeacherAvailability>();
            DO_EmergencyTeachers = new HashSet<DO_EmergencyTeacher>();
            DO_LessonCancellations = new HashSet<DO_LessonCancellation>();
            DO_LoadAdjustments = new HashSet<DO_LoadAdjustment>();
            DO_ReminderMessages = new HashSet<DO_ReminderMessage>();
            DO_RoomAvailabilities = new HashSet<DO_RoomAvailability>();
            DO_RoomAvailabilityReasons = new HashSet<DO_RoomAvailabilityReason>();
            DO_RoomExtensions = new HashSet<DO_RoomExtension>();
            DO_StudentAttendanceChanges = new HashSet<DO_StudentAttendanceChange>();
            DO_TeacherAbsenceReasons = new HashSet<DO_TeacherAbsenceReason>();
            DO_TeacherAbsences = new HashSet<DO_TeacherAbsence>();
            DO_TeacherDetails = new HashSet<DO_TeacherDetail>();
            DO_TeacherUncounteds = new HashSet<DO_TeacherUncounted>();
            DO_UnsupervisedClasses = new HashSet<DO_UnsupervisedClass>();
            DO_YardDutyCancellations = new HashSet<DO_YardDutyCancellation>();
        }

        /// <summary>
        /// The key here is spelled Id, while Country and DOF use ID, so queries must use each
        /// type's own spelling.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public int SchoolID { get; set; }
        /// <summary>
        /// DOFID, CampusID and TermDatesID are nullable, so those links are optional and their
        /// navigations stay null when unset. SchoolID and ArchiveGroupID are plain ints, so every
        /// calendar must name an existing School and ArchiveGroup.
        /// </summary>
        public int? DOFID { get; set; }
        public int ArchiveGroupID { get; set; }
        public int? CampusID { get; set; }
        public int? TermDatesID { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// The date column type keeps only the calendar day. If StartDate is set to 8:30 on a given
        /// day, only that day is stored and the time is not kept.
        /// </summary>
        [Column(TypeName = "date")]
        public System.DateTime StartDate { get; set; }
        [Column(TypeName = "date")]
        public System.DateTime EndDate { get; set; }
        /// <summary>
        /// These seven flags are independent; nothing in this class requires any of them to be
        /// true.
        /// </summary>
        public bool UseMonday { get; set; }
        public bool UseTuesday { get; set; }
        public bool UseWednesday { get; set; }
        public bool UseThursday { get; set; }
        public bool UseFriday { get; set; }
        public bool UseSaturday { get; set; }
        public bool UseSunday { get; set; }
        public int FirstTimetableDayOrderNo { get; set; }
        public bool Continuous { get; set; }
        public bool Initialised { get; set; }
        /// <summary>
        /// CreatedOn, EditedOn and RecycledOn use datetime rather than date, so unlike StartDate
        /// and EndDate they keep the time of day.
        /// </summary>
        [Column(TypeName = "datetime")]
        public System.DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        [ForeignKey(nameof(ArchiveGroupID))]
        [InverseProperty("DO_Calendars")]
        public virtual ArchiveGroup ArchiveGroup { get; set; }
        /// <summary>
        /// CreatedBy, EditedBy and RecycledBy are three relationships to the same User type. Each
        /// InverseProperty pairs one navigation with its own collection on User, so EF Core can
        /// tell them apart.
        /// </summary>
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.DO_CalendarCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }        
        /// <summary>
        /// DBData.Primary.Model.DOF is written out in full because the DOF property shares its name with the type.
        /// </summary>
        [ForeignKey(nameof(DOFID))]
        [InverseProperty(nameof(DBData.Primary.Model.DOF.DO_Calendars))]
        public virtual DOF DOF { get; set; }
        /// <summary>
        /// Campus has an Organisers collection that holds calendars, so serializing this navigation
        /// would lead back to this calendar. JsonIgnore keeps it out of Newtonsoft.Json output.
        /// </summary>
        [JsonIgnore]
        [ForeignKey(nameof(CampusID))]
        [InverseProperty("Organisers")]
        public virtual Campus Campus { get; set; }
        /// <summary>
        /// TermDates is skipped for the same reason, because its Organisers collection also points
        /// back to calendars.
        /// </summary>
        [JsonIgnore]
        [ForeignKey(nameof(TermDatesID))]
        [InverseProperty("Organisers")]
        public virtual TermDates TermDates { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.DO_CalendarEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.DO_CalendarRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(SchoolID))]
        [InverseProperty("DO_Calendars")]
        public virtual School School { get; set; }
        /// <summary>
        /// Each collection below is paired by InverseProperty with a Calendar navigation on the
        /// child type. The relationship therefore uses the foreign key declared on that child, as
        /// DO_BulletinMessage does with CalendarID.
        /// </summary>
        [InverseProperty(nameof(DO_BulletinMessage.Calendar))]
        public virtual ICollection<DO_BulletinMessage> DO_BulletinMessages { get; set; }
        [InverseProperty(nameof(DO_CalendarActivity.Calendar))]
        public virtual ICollection<DO_CalendarActivity> DO_CalendarActivities { get; set; }
        [InverseProperty(nameof(DO_CalendarDayEdit.Calendar))]
        public virtual ICollection<DO_CalendarDayEdit> DO_CalendarDayEdits { get; set; }
        [InverseProperty(nameof(DO_CalendarDay.Calendar))]
        public virtual ICollection<DO_CalendarDay> DO_CalendarDays { get; set; }
        [InverseProperty(nameof(DO_CalendarPublished.Calendar))]
        public virtual ICollection<DO_CalendarPublished> DO_CalendarPublisheds { get; set; }
        [InverseProperty(nameof(DO_CancellationReason.Calendar))]
        public virtual ICollection<DO_CancellationReason> DO_CancellationReasons { get; set; }
        [InverseProperty(nameof(DO_DOSetting.Calendar))]
        public virtual ICollection<DO_DOSetting> DO_DOSettings { get; set; }
        [InverseProperty(nameof(DO_EmergencyTeacherAvailability.Calendar))]
        public virtual ICollection<DO_EmergencyTeacherAvailability> DO_EmergencyTeacherAvailabilities { get; set; }
        [InverseProperty(nameof(DO_EmergencyTeacher.Calendar))]
        public virtual ICollection<DO_EmergencyTeacher> DO_EmergencyTeachers { get; set; }
        [InverseProperty(nameof(DO_LessonCancellation.Calendar))]
        public virtual ICollection<DO_LessonCancellation> DO_LessonCancellations { get; set; }
        [InverseProperty(nameof(DO_LoadAdjustment.Calendar))]
        public virtual ICollection<DO_LoadAdjustment> DO_LoadAdjustments { get; set; }
        [InverseProperty(nameof(DO_ReminderMessage.Calendar))]
        public virtual ICollection<DO_ReminderMessage> DO_ReminderMessages { get; set; }
        [InverseProperty(nameof(DO_RoomAvailability.Calendar))]
        public virtual ICollection<DO_RoomAvailability> DO_RoomAvailabilities { get; set; }
        [InverseProperty(nameof(DO_RoomAvailabilityReason.Calendar))]
        public virtual ICollection<DO_RoomAvailabilityReason> DO_RoomAvailabilityReasons { get; set; }
        [InverseProperty(nameof(DO_RoomExtension.Calendar))]
        public virtual ICollection<DO_RoomExtension> DO_RoomExtensions { get; set; }
        [InverseProperty(nameof(DO_StudentAttendanceChange.Calendar))]
        public virtual ICollection<DO_StudentAttendanceChange> DO_StudentAttendanceChanges { get; set; }
        [InverseProperty(nameof(DO_TeacherAbsenceReason.Calendar))]
        public virtual ICollection<DO_TeacherAbsenceReason> DO_TeacherAbsenceReasons { get; set; }
        [InverseProperty(nameof(DO_TeacherAbsence.Calendar))]
        public virtual ICollection<DO_TeacherAbsence> DO_TeacherAbsences { get; set; }
        [InverseProperty(nameof(DO_TeacherDetail.Calendar))]
        public virtual ICollection<DO_TeacherDetail> DO_TeacherDetails { get; set; }
        [InverseProperty(nameof(DO_TeacherUncounted.Calendar))]
        public virtual ICollection<DO_TeacherUncounted> DO_TeacherUncounteds { get; set; }
        [InverseProperty(nameof(DO_UnsupervisedClass.Calendar))]
        public virtual ICollection<DO_UnsupervisedClass> DO_UnsupervisedClasses { get; set; }
        [InverseProperty(nameof(DO_YardDutyCancellation.Calendar))]
        public virtual ICollection<DO_YardDutyCancellation> DO_YardDutyCancellations { get; set; }
    }
}
