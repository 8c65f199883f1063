/*
 * Groups collections of the daily organiser's entities into one object, one enumerable per entity
 * type, with no logic of its own. Newtonsoft names each member after its property, except
 * CRTeachers. Each collection starts null and stays null unless assigned, so readers must allow
 * for missing lists. Two members hold archive types from the TDArchive namespace rather than daily
 * models.
 */
using Newtonsoft.Json;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.Daily
{
    public class FileBundle
    {
        public IEnumerable<ReminderMessage> Reminders { get; set; }
        public IEnumerable<PublishLink> Links { get; set; }
        public IEnumerable<DOSetting> Settings { get; set; }
        public IEnumerable<BulletinMessage> Messages { get; set; }
        public IEnumerable<CalendarDayEdit> DayEdits { get; set; }
        public IEnumerable<CancellationReason> CancellationReasons { get; set; }
        public IEnumerable<TeacherAbsenceReason> TeacherAbsenceReasons { get; set; }
        public IEnumerable<RoomAvailabilityReason> RoomAvailabilityReasons { get; set; }
        public IEnumerable<UnsupervisedClass> UnsupervisedClasses { get; set; }
        /// <summary>
        /// Teachers and CRTeachers share the OrganiserTeacher type but are separate lists.
        /// </summary>
        public IEnumerable<OrganiserTeacher> Teachers { get; set; }

        /// <summary>
        /// Read and written in JSON as "CrTeachers" with a lower-case r. Renaming the property does
        /// not change the JSON name. Changing this string stops JSON that carries "CrTeachers" from
        /// binding here.
        /// </summary>
        [JsonProperty("CrTeachers")]
        public IEnumerable<OrganiserTeacher> CRTeachers { get; set; }

        public IEnumerable<CalendarActivity> Activities { get; set; }
        public IEnumerable<CalendarActivityDay> ActivityDays { get; set; }
        public IEnumerable<CalendarActivityTimeframe> ActivityTimeframes { get; set; }
        public IEnumerable<CalendarActivityRollClass> ActivityRollClasses { get; set; }
        public IEnumerable<CalendarActivityRoom> ActivityRooms { get; set; }
        public IEnumerable<CalendarActivityTeacher> ActivityTeachers { get; set; }
        public IEnumerable<CalendarActivityStudent> ActivityStudents { get; set; }
        public IEnumerable<CalendarActivityTeacherRoomLink> ActivityTeacherRoomLinks { get; set; }
        public IEnumerable<RoomAvailability> RoomAvailabilities { get; set; }
        public IEnumerable<RoomReplacement> RoomReplacements { get; set; }
        public IEnumerable<TeacherAbsence> TeacherAbsences { get; set; }
        public IEnumerable<TeacherReplacement> TeacherReplacements { get; set; }
        /// <summary>
        /// Newtonsoft honours the DataContract attribute on these models, so only their DataMember
        /// properties travel. HasData and the held record do not.
        /// </summary>
        public IEnumerable<EmergencyTeacherAvailability> EmergencyTeacherAvailabilities { get; set; }
        public IEnumerable<LessonCancellation> LessonCancellations { get; set; }
        public IEnumerable<YardDutyCancellation> YardDutyCancellations { get; set; }
        public IEnumerable<StudentAttendanceChange> StudentAttendanceChanges { get; set; }
        public IEnumerable<LoadAdjustment> LoadAdjustments { get; set; }
        public IEnumerable<TeacherUncounted> TeacherUncounteds { get; set; }
        public IEnumerable<TDS_TeacherYardDutyUnavailablesArchive> TeacherYardDutyUnavailables { get; set; }
        public IEnumerable<TDS_TeacherUnavailablesArchive> TeacherUnavailables { get; set; }
    }
}
