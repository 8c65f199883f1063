using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model
{
  /// <summary>
  /// A collection of SystemLogEntry objects to distinguish them from the data entities that they apply to.
  /// </summary>
  [DataContract]
  public class SystemLog
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemLog"/> class.
    /// </summary>
    public SystemLog()
    {
    }

    /// <summary>
    /// Audit records for the Bulletin Message entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> BulletingMessage { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivities { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Additional Room entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityAdditionalRoom { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Additional Teacher entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityAdditionalTeacher { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Day entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityDays { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Roll Class entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityRollClasses { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Room entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityRooms { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Student entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityStudents { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Teacher Room Link entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityTeacherRoomLink { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Teacher entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityTeachers { get; set; }

    /// <summary>
    /// Audit records for the Calendar Activity Time Frame entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarActivityTimeframes { get; set; }

    /// <summary>
    /// Audit records for the Calendar Day Edit entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CalendarDayEdits { get; set; }

    /// <summary>
    /// Audit records for the Calendar entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> Calendars { get; set; }

    /// <summary>
    /// Audit records for the Cancellation Reason entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> CancellationReasons { get; set; }

    /// <summary>
    /// Audit records for an school's DO Settings details.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> DOSettings { get; set; }

    /// <summary>
    /// Audit records for the Emergency Teacher Availability entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> EmergencyTeacherAvailability { get; set; }

    /// <summary>
    /// Audit records for the Emergency Teacher entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> EmergencyTeachers { get; set; }

    /// <summary>
    /// Audit records for the Lesson Cancellation entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> LessonCancellations { get; set; }

    /// <summary>
    /// Audit records for the Load Adjustment entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> LoadAdjustments { get; set; }

    /// <summary>
    /// Audit records for the Reminder Message entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> ReminderMessage { get; set; }

    /// <summary>
    /// Audit records for the Room Availability entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> RoomAvailability { get; set; }

    /// <summary>
    /// Audit records for the Room Availability Reason entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> RoomAvailabilityReasons { get; set; }

    /// <summary>
    /// Audit records for the Room Edit entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> RoomEdits { get; set; }

    /// <summary>
    /// Audit records for the Room Extension entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> RoomExtension { get; set; }

    /// <summary>
    /// Audit records for the Room Replacement entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> RoomReplacement { get; set; }

    /// <summary>
    /// Audit records for the Student Attendance Change entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> StudentAttendanceChange { get; set; }

    /// <summary>
    /// Audit records for the Teacher Absence Reason entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> TeacherAbsenceReasons { get; set; }

    /// <summary>
    /// Audit records for the Teacher Absence entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> TeacherAbsences { get; set; }

    /// <summary>
    /// Audit records for the Teacher Detail entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> TeacherDetails { get; set; }

    /// <summary>
    /// Audit records for the Teacher Replacement entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> TeacherReplacements { get; set; }

    /// <summary>
    /// Audit records for the Unsupervised Class entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> UnsupervisedClasses { get; set; }

    /// <summary>
    /// Audit records for the Yard Duty Cancellation entity.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> YardDutyCancellations { get; set; }
  }
}
