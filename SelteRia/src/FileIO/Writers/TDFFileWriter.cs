/*
 * Gives each timetable record kind its own named write method, and each one hands its sequence to
 * the inherited generic WriteData, with the type argument inferred from the parameter's element
 * type. Many names are overloaded, with one overload for a live type and one for its archive type,
 * and C# picks between them at compile time by the argument's static element type. The class holds
 * no state and does no I/O itself, so all caching and output depend on the base class.
 */
using System.Collections.Generic;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;

namespace SelteRia.FileIO.Writers
{
    /// <summary>
    /// Typed write surface for timetable data and its archives; live and archive record types are
    /// separate element types and so are cached and flushed as separate kinds.
    /// </summary>
    public sealed class TDFFileWriter : DataFileWriter
    {
        /// <summary>
        /// The adapter is passed straight to the base constructor, since this class keeps no fields
        /// of its own.
        /// </summary>
        public TDFFileWriter(IFileAdapter adapter) : base(adapter)
        {}
        /// <summary>
        /// The call binds WriteData with T inferred as TDFLinkedFile, so each method here selects
        /// its kind purely through its parameter type.
        /// </summary>
        public void WriteLinkedFiles(IEnumerable<TDFLinkedFile> data) => WriteData(data);
        /// <summary>
        /// Because the overload is chosen from the static type, a sequence typed as
        /// IEnumerable&lt;object&gt; matches neither WriteStudents overload and fails to compile.
        /// </summary>
        public void WriteStudents(IEnumerable<NORLAVEX_Student> data) => WriteData(data);
        /// <summary>
        /// Overloads are chosen by element type, so passing live students reaches the NORLAVEX_Student
        /// slot and archived students the TDS_StudentsArchive slot; the two never overwrite each
        /// other.
        /// </summary>
        public void WriteStudents(IEnumerable<TDS_StudentsArchive> data) => WriteData(data);
        public void WriteTeachers(IEnumerable<TDS_Teacher> data) => WriteData(data);
        /// <summary>
        /// Teachers follow the same overload pattern as students, with TDS_Teacher for live records
        /// here and TDS_TeachersArchive for archived ones.
        /// </summary>
        public void WriteTeachers(IEnumerable<TDS_TeachersArchive> data) => WriteData(data);
        public void WriteSubjects(IEnumerable<TDS_Subject> data) => WriteData(data);
        /// <summary>
        /// This overload and the SchoolClass one further down form a single WriteClasses overload
        /// set even though they sit apart in the file.
        /// </summary>
        public void WriteClasses(IEnumerable<TDS_ClassesArchive> data) => WriteData(data);
        public void WriteFaculties(IEnumerable<Faculty> data) => WriteData(data);
        public void WriteFaculties(IEnumerable<TDS_FacultiesArchive> data) => WriteData(data);
        public void WriteFacultyGroups(IEnumerable<FacultyGroup> data) => WriteData(data);
        public void WriteFacultyTeachers(IEnumerable<FacultyTeacher> data) => WriteData(data);
        public void WriteClassStudents(IEnumerable<ClassStudent> data) => WriteData(data);
        /// <summary>
        /// SchoolClass is the live counterpart of the TDS_ClassesArchive overload above, and each
        /// is written to its own kind.
        /// </summary>
        public void WriteClasses(IEnumerable<SchoolClass> data) => WriteData(data);
        public void WriteRooms(IEnumerable<Room> data) => WriteData(data);
        public void WriteRooms(IEnumerable<TDS_RoomsArchive> data) => WriteData(data);
        public void WriteDays(IEnumerable<Day> data) => WriteData(data);
        public void WriteDays(IEnumerable<TDS_DaysArchive> data) => WriteData(data);
        public void WritePeriods(IEnumerable<Period> data) => WriteData(data);
        public void WritePeriods(IEnumerable<TDS_PeriodsArchive> data) => WriteData(data);
        public void WriteClassEvents(IEnumerable<ClassEvent> data) => WriteData(data);
        public void WriteTimetables(IEnumerable<Timetable> data) => WriteData(data);
        public void WriteTimetableEdits(IEnumerable<TimetableEdit> data) => WriteData(data);
        public void WriteYearLevels(IEnumerable<YearLevel> data) => WriteData(data);
        public void WriteYearLevels(IEnumerable<TDS_YearLevelArchive> data) => WriteData(data);
        public void WriteRollClasses(IEnumerable<RollClass> data) => WriteData(data);
        public void WriteRollClasses(IEnumerable<TDS_RollClassesArchive> data) => WriteData(data);
        public void WriteClassGroups(IEnumerable<RollClassGroup> data) => WriteData(data);
        public void WriteClassGroups(IEnumerable<TDS_ClassGroupsArchive> data) => WriteData(data);
        /// <summary>
        /// Like the other overloaded pairs, live MultiRollClassGroup and archived TDS_MRCGArchive
        /// records go to separate kinds depending on the argument's element type.
        /// </summary>
        public void WriteMRCGs(IEnumerable<MultiRollClassGroup> data) => WriteData(data);
        public void WriteMRCGs(IEnumerable<TDS_MRCGArchive> data) => WriteData(data);
        public void WriteMRCGClassGroups(IEnumerable<MRCGClassGroup> data) => WriteData(data);
        /// <summary>
        /// From here on, archive kinds mostly get a separate method ending in "Archive" instead of
        /// an overload, so the caller chooses the kind by the method name.
        /// </summary>
        public void WriteMRCGClassGroupsArchive(IEnumerable<MRCGClassGroupArchive> data) => WriteData(data);
        public void WriteAllocations(IEnumerable<Allocation> data) => WriteData(data);
        public void WriteAllocationsArchive(IEnumerable<AllocationArchive> data) => WriteData(data);
        public void WriteCourses(IEnumerable<Course> data) => WriteData(data);
        public void WriteCoursesArchive(IEnumerable<CourseArchive> data) => WriteData(data);
        public void WriteStudentLessons(IEnumerable<StudentLesson> data) => WriteData(data);
        public void WriteStudentLessonsArchive(IEnumerable<StudentLessonArchive> data) => WriteData(data);
        public void WriteMeetings(IEnumerable<Meeting> data) => WriteData(data);
        /// <summary>
        /// Writes MeetingTeacherArchive records; live MeetingTeacher records
        /// go through WriteMeetingTeacher.
        /// </summary>
        public void WriteMeetingTeachersArchive(IEnumerable<MeetingTeacherArchive> data) => WriteData(data);
        /// <summary>
        /// This method takes MeetingAllocationArchive records even though its name lacks the
        /// Archive suffix, and no method in this class takes a live meeting-allocation type.
        /// </summary>
        public void WriteMeetingAllocations(IEnumerable<MeetingAllocationArchive> data) => WriteData(data);
        public void WriteUnscheduledDuties(IEnumerable<UnscheduledDuty> data) => WriteData(data);
        public void WriteUnscheduledDutiesArchive(IEnumerable<UnscheduledDutyArchive> data) => WriteData(data);

        /// <summary>
        /// The yard duty areas and sessions methods accept only the archive record types
        /// TDS_YardDutyAreasArchive and TDS_YardDutySessionsArchive.
        /// </summary>
        public void WriteYardDutyAreas(IEnumerable<TDS_YardDutyAreasArchive> data) => WriteData(data);
        public void WriteYardDutySessions(IEnumerable<TDS_YardDutySessionsArchive> data) => WriteData(data);
        public void WriteYardDutyUnavailable(IEnumerable<YardDutyAreaUnavailable> data) => WriteData(data);
        public void WriteTeacherYardDutyUnavailable(IEnumerable<TeacherYardDutyUnavailable> data) => WriteData(data);
        public void WriteTeacherUnavailable(IEnumerable<TeacherUnavailable> data) => WriteData(data);
        /// <summary>
        /// Writes the live meeting-teacher type, which is a different cache slot from
        /// WriteMeetingTeachersArchive above.
        /// </summary>
        public void WriteMeetingTeacher(IEnumerable<MeetingTeacher> data) => WriteData(data);
        /// <summary>
        /// YardDuty is a live type with its own method, separate from the archived yard duty areas
        /// and sessions written above.
        /// </summary>
        public void WriteYardDuties(IEnumerable<YardDuty> data) => WriteData(data);
    }
}
