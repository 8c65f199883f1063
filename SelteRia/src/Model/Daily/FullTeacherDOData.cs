/*
 * Carries the teacher-related daily organiser collections as one object, one enumerable per entity
 * type, with no logic. Several lists share FileBundle's types under different names, such as
 * CalendarActivities versus Activities, so moving data between the two needs explicit assignment.
 * Lists that are not assigned stay null.
 */
namespace SelteRia.Model.Daily
{
    public class FullTeacherDOData
    {
        public IEnumerable<TeacherAbsence> TeacherAbsences { get; set; }
        public IEnumerable<TeacherReplacement> TeacherReplacements { get; set; }
        public IEnumerable<LessonCancellation> LessonCancellations { get; set; }
        public IEnumerable<YardDutyCancellation> YardDutyCancellations { get; set; }
        public IEnumerable<CalendarActivity> CalendarActivities { get; set; }
        public IEnumerable<CalendarActivityDay> CalendarActivityDays { get; set; }
        public IEnumerable<CalendarActivityTeacher> CalendarActivityTeachers { get; set; }
        public IEnumerable<CalendarActivityTimeframe> CalendarActivityTimeframes { get; set; }
        public IEnumerable<CalendarActivityRoom> CalendarActivityRooms { get; set; }
        public IEnumerable<CalendarActivityTeacherRoomLink> CalendarActivityTeacherRoomLinks { get; set; }
        public IEnumerable<CalendarActivityStudent> CalendarActivityStudents { get; set; }
        public IEnumerable<RoomReplacement> RoomReplacements { get; set; }
        public IEnumerable<RoomAvailability> RoomAvailabilities { get; set; }
        public IEnumerable<StudentAttendanceChange> StudentAttendanceChanges { get; set; }
        /// <summary>
        /// Casual teachers use the same OrganiserTeacher type as FileBundle's teacher lists.
        /// </summary>
        public IEnumerable<OrganiserTeacher> CasualTeachers { get; set; }
    }
}
