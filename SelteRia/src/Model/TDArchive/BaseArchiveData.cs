/*
 * Three property bags that bundle archived rows as sequences so they can be passed around
 * together. BaseArchiveData holds an optional date range plus one sequence per archive table,
 * while the two teacher classes carry narrower subsets of the same row types. No property has an
 * initializer, so every sequence on a new instance is null and each consumer must check before
 * enumerating.
 */
using System;
using System.Collections.Generic;

namespace SelteRia.Model.TDArchive
{
    /// <summary>
    /// Teacher-wide sets: the teacher archive rows and faculty links, alongside unavailabilities,
    /// meetings and yard duties.
    /// </summary>
    public class BaseTeacherArchiveData
    {
        public IEnumerable<TDS_TeachersArchive> TeacherArchives { get; set; }
        public IEnumerable<TDS_TeacherUnavailablesArchive> TeacherUnavailables { get; set; }
        public IEnumerable<TDS_TeacherYardDutyUnavailablesArchive> TeacherYardDutyUnavailables { get; set; }
        public IEnumerable<TDS_MeetingTeachersArchive> TeacherMeetings { get; set; }
        public IEnumerable<TDS_YardDutiesArchive> TeacherYardDuties { get; set; }
        public IEnumerable<TDS_FacultyTeachersArchive> TeacherFaculties { get; set; }
    }

    /// <summary>
    /// Drops TeacherArchives and TeacherFaculties from the teacher-wide set and adds
    /// TeacherTimetables of type TDS_TimetablesArchive.
    /// </summary>
    public class SingleTeacherArchiveData
    {
        public IEnumerable<TDS_TeacherUnavailablesArchive> TeacherUnavailables { get; set; }
        public IEnumerable<TDS_TeacherYardDutyUnavailablesArchive> TeacherYardDutyUnavailables { get; set; }
        public IEnumerable<TDS_MeetingTeachersArchive> TeacherMeetings { get; set; }
        public IEnumerable<TDS_YardDutiesArchive> TeacherYardDuties { get; set; }
        public IEnumerable<TDS_TimetablesArchive> TeacherTimetables { get; set; }
    }

    public class BaseArchiveData
    {
        /// <summary>
        /// Both bounds are nullable, so either side of the range may be absent.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public IEnumerable<TDS_DaysArchive> Days { get; set; }
        public IEnumerable<TDS_PeriodsArchive> Periods { get; set; }

        public IEnumerable<TDS_CoursesArchive> Courses { get; set; }
        public IEnumerable<TDS_RollClassesArchive> RollClasses { get; set; }
        public IEnumerable<TDS_ClassGroupsArchive> ClassGroups { get; set; }
        public IEnumerable<TDS_TimetablesArchive> Timetables { get; set; }
        public IEnumerable<TDS_ClassesArchive> Classes { get; set; }

        public IEnumerable<TDS_RoomsArchive> Rooms { get; set; }

        public IEnumerable<TDS_MeetingsArchive> Meetings { get; set; }

        public IEnumerable<TDS_MRCGArchive> MRCGs { get; set; }

        public IEnumerable<TDS_MRCGClassGroupsArchive> MRCGClassGroups { get; set; }

        public IEnumerable<TDS_MeetingAllocationsArchive> MeetingAllocations { get; set; }

        public IEnumerable<TDS_YardDutySessionsArchive> YardDutySessions { get; set; }

        public IEnumerable<TDS_YardDutyAreasArchive> YardDutyAreas { get; set; }

        /// <summary>
        /// Uses the same TDS_YardDutiesArchive row type as TeacherYardDuties in the teacher
        /// classes.
        /// </summary>
        public IEnumerable<TDS_YardDutiesArchive> YardDuties { get; set; }

        public IEnumerable<TDS_StudentLessonsArchive> StudentLessons { get; set; }

        public IEnumerable<TDS_RoomUnavailablesArchive> RoomUnavailables { get; set; }

        public IEnumerable<TDS_TeacherUnavailablesArchive> TeacherUnavailables { get; set; }

        public IEnumerable<TDS_TeacherYardDutyUnavailablesArchive> TeacherYardDutyUnavailables { get; set; }

        /// <summary>
        /// Holds TDS_YardDutyAreaUnavailablesArchive rows, the area-level type, not the teacher
        /// unavailability type.
        /// </summary>
        public IEnumerable<TDS_YardDutyAreaUnavailablesArchive> TeacherYardDutyAreaUnavailables { get; set; }

        public IEnumerable<TDS_TimetableEditsArchive> TimetableEdits { get; set; }

        /// <summary>
        /// Unlike every other sequence here, Teachers uses the TDS_Teacher type rather than an
        /// archive row type.
        /// </summary>
        public IEnumerable<TDS_Teacher> Teachers { get; set; }
        public IEnumerable<TDS_MeetingTeachersArchive> MeetingTeachers { get; set; }
        public IEnumerable<TDS_FacultiesArchive> Faculties { get; set; }
        public IEnumerable<TDS_FacultyGroupsArchive> FacultyGroups { get; set; }


    }
}
