/*
 * Bundles archived timetable data into one object. That data covers settings, days, periods, yard
 * duty sessions, timeframes, meetings, classes, courses, groups, roll classes, rooms, areas,
 * faculties, teachers, students and lessons, together with lesson digest rows, unavailability
 * lists and yard duties. It has no DataContract attributes and no logic. Each property is an
 * IEnumerable that stays null until set, and the class itself does not relate the sequences to one
 * another.
 */
using System.Collections.Generic;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.Daily
{
    public class TimetableBundle
    {
        /// <summary>
        /// Written as TDArchive.TDArchive because the type shares its name with the imported
        /// TDArchive namespace.
        /// </summary>
        public IEnumerable<TDArchive.TDArchive> Settings { get; set; }
        public IEnumerable<TDS_DaysArchive> Days { get; set; }
        public IEnumerable<TDS_PeriodsArchive> Periods { get; set; }
        public IEnumerable<TDS_YardDutySessionsArchive> Sessions { get; set; }
        public IEnumerable<TimeframeArchive> Timeframes { get; set; }
        public IEnumerable<TDS_MeetingsArchive> Meetings { get; set; }
        public IEnumerable<TDS_ClassesArchive> Classes { get; set; }
        public IEnumerable<TDS_CoursesArchive> Courses { get; set; }
        public IEnumerable<TDS_ClassGroupsArchive> ClassGroups { get; set; }
        public IEnumerable<TDS_RollClassesArchive> RollClasses { get; set; }
        public IEnumerable<TDS_MRCGArchive> MRCGs { get; set; }
        public IEnumerable<TDS_RoomsArchive> Rooms { get; set; }
        public IEnumerable<TDS_YardDutyAreasArchive> Areas { get; set; }
        public IEnumerable<TDS_FacultiesArchive> Faculties { get; set; }
        public IEnumerable<TDS_FacultyGroupsArchive> FacultyGroups { get; set; }
        public IEnumerable<TDS_FacultyTeachersArchive> FacultyTeachers { get; set; }
        /// <summary>
        /// Uses OrganiserTeacher rather than an archive type like the neighbouring properties.
        /// </summary>
        public IEnumerable<OrganiserTeacher> Teachers { get; set; }
        public IEnumerable<TDS_StudentsArchive> Students { get; set; }
        public IEnumerable<TDS_StudentLessonsArchive> Lessons { get; set; }
        /// <summary>
        /// Holds DO_GetLessonDigestResult rows rather than an archive type, unlike the lesson and
        /// student lists above.
        /// </summary>
        public IEnumerable<DO_GetLessonDigestResult> Timetable { get; set; }
        public IEnumerable<TDS_TeacherYardDutyUnavailablesArchive> YardDutyUnavailables { get; set; }
        public IEnumerable<TDS_TeacherUnavailablesArchive> PeriodsUnavailable { get; set; }
        public IEnumerable<TDS_RoomUnavailablesArchive> RoomUnavailable { get; set; }
        public IEnumerable<TDS_YardDutiesArchive> YardDuties { get; set; }
    }
}
