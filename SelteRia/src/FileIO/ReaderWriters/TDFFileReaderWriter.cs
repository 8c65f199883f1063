/*
 * Reads and writes the tables of a timetable data file by handing each record type to the base
 * class's generic ReadData and WriteData, so every public method is a typed one-liner. Before a
 * copy, the PrepareCopy hook does three things. It reads the teacher, room and class-name edit
 * tables, resolves each edit's row and item code, and writes them as one combined TimetableEdit
 * table. It then walks several record sets, replacing empty Guid keys with new or null values.
 * Last, it inverts a yard-duty flag. The adapter and logger go straight to the base constructor.
 */
using System.IO.Compression;
using SelteRia.Model.IOMapping;
using Microsoft.Extensions.Logging;
using SelteRia.Model;
using System.Text.Json;
using SelteRia.Model.TDArchive;
using Path = System.IO.Path;
using File = System.IO.File;

namespace SelteRia.FileIO.ReaderWriters
{
    /// <summary>
    /// Adds no state of its own; every member delegates to the base class, whose generic methods
    /// receive no table name and are keyed only by the type argument.
    /// </summary>
    public sealed class TDFFileReaderWriter : DataFileReaderWriter
    {
        public TDFFileReaderWriter(IFileAdapter adapter, ILogger logger) : base(adapter, logger)
        {
                
        }

        /// <summary>
        /// Each reader takes no arguments, so the records returned depend on the type argument
        /// alone. The result is an IEnumerable that callers such as PrepareCopy may enumerate more
        /// than once.
        /// </summary>
        public IEnumerable<TDFLinkedFile> ReadLinkedFiles() => ReadData<TDFLinkedFile>();
        public IEnumerable<TDSettings> ReadTDSettings() => ReadData<TDSettings>();
        public IEnumerable<NORLAVEX_Student> ReadStudents() => ReadData<NORLAVEX_Student>();
        public IEnumerable<TDS_Teacher> ReadTeachers() => ReadData<TDS_Teacher>();
        public IEnumerable<TDS_Subject> ReadSubjects() => ReadData<TDS_Subject>();
        public IEnumerable<Faculty> ReadFaculties() => ReadData<Faculty>();
        public IEnumerable<ClassStudent> ReadClassStudents() => ReadData<ClassStudent>();
        public IEnumerable<StudentLesson> ReadStudentLessons() => ReadData<StudentLesson>();
        public IEnumerable<Course> ReadCourses() => ReadData<Course>();
        public IEnumerable<TeacherTimetableEdit> ReadTeacherTimetableEdit() => ReadData<TeacherTimetableEdit>();
        public IEnumerable<RoomTimetableEdit> ReadRoomTimetableEdit() => ReadData<RoomTimetableEdit>();
        public IEnumerable<ClassNameTimetableEdit> ReadClassNameTimetableEdit() => ReadData<ClassNameTimetableEdit>();
        public IEnumerable<RollClassGroup> ReadClassGroups() => ReadData<RollClassGroup>();
        public IEnumerable<MultiRollClassGroup> ReadMRCGs() => ReadData<MultiRollClassGroup>();
        public IEnumerable<MRCGClassGroup> ReadMRCGClassGroups() => ReadData<MRCGClassGroup>();
        public IEnumerable<Allocation> ReadAllocations() => ReadData<Allocation>();
        public IEnumerable<BlockingAllocation> ReadBlockingAllocations() => ReadData<BlockingAllocation>();
        public IEnumerable<SchoolClass> ReadClasses() => ReadData<SchoolClass>();
        public IEnumerable<Room> ReadRooms() => ReadData<Room>();
        public IEnumerable<Day> ReadDays() => ReadData<Day>();
        public IEnumerable<Period> ReadPeriods() => ReadData<Period>();
        public IEnumerable<ClassEvent> ReadClassEvents() => ReadData<ClassEvent>();
        public IEnumerable<Timetable> ReadTimetables() => ReadData<Timetable>();
        public IEnumerable<YearLevel> ReadYearLevels() => ReadData<YearLevel>();
        public IEnumerable<RollClass> ReadRollClasses() => ReadData<RollClass>();
        public IEnumerable<TimetableInformation> ReadTimetableInformation() => ReadData<TimetableInformation>();
        public IEnumerable<FacultyGroup> ReadFacultyGroups() => ReadData<FacultyGroup>();
        public IEnumerable<FacultyTeacher> ReadFacultyTeachers() => ReadData<FacultyTeacher>();
        public IEnumerable<YardDuty> ReadYardDuties() => ReadData<YardDuty>();
        public IEnumerable<YardDutyArea> ReadYardDutyAreas() => ReadData<YardDutyArea>();
        public IEnumerable<YardDutySession> ReadYardDutySessions() => ReadData<YardDutySession>();
        public IEnumerable<YardDutyAreaUnavailable> ReadYardDutyAreaUnavailables() => ReadData<YardDutyAreaUnavailable>();
        public IEnumerable<TeacherYardDutyUnavailable> ReadTeacherYardDutyUnavailables() => ReadData<TeacherYardDutyUnavailable>();
        public IEnumerable<UnscheduledDuty> ReadUnscheduledDuties() => ReadData<UnscheduledDuty>();
        public IEnumerable<GroupPeriodUnavailable> ReadGroupPeriodUnavailables() => ReadData<GroupPeriodUnavailable>();
        public IEnumerable<Meeting> ReadMeetings() => ReadData<Meeting>();
        public IEnumerable<MeetingAllocation> ReadMeetingAllocations() => ReadData<MeetingAllocation>();
        public IEnumerable<MeetingTeacher> ReadMeetingTeachers() => ReadData<MeetingTeacher>();
        public IEnumerable<MeetingUnavailable> ReadMeetingUnavailables() => ReadData<MeetingUnavailable>();
        public IEnumerable<RoomUnavailable> ReadRoomUnavailables() => ReadData<RoomUnavailable>();
        public IEnumerable<TeacherUnavailable> ReadTeacherUnavailables() => ReadData<TeacherUnavailable>();
        public IEnumerable<TimetableEdit> ReadTimetableEdits() => ReadData<TimetableEdit>();




        /// <summary>
        /// Several tables have paired writers, one taking the live model type and one the archive
        /// type. Overload resolution on the element type picks which WriteData instantiation runs.
        /// </summary>
        public void WriteLinkedFiles(IEnumerable<TDFLinkedFile> data) => WriteData(data);
        public void WriteStudents(IEnumerable<NORLAVEX_Student> data) => WriteData(data);
        public void WriteStudents(IEnumerable<TDS_StudentsArchive> data) => WriteData(data);

        public void WriteTeachers(IEnumerable<TDS_Teacher> data) => WriteData(data);
        public void WriteTeachers(IEnumerable<TDS_TeachersArchive> data) => WriteData(data);

        public void WriteSubjects(IEnumerable<TDS_Subject> data) => WriteData(data);
        public void WriteClasses(IEnumerable<TDS_ClassesArchive> data) => WriteData(data);

        public void WriteFaculties(IEnumerable<Faculty> data) => WriteData(data);

        public void WriteFaculties(IEnumerable<TDS_FacultiesArchive> data) => WriteData(data);

        public void WriteFacultyGroups(IEnumerable<FacultyGroup> data) => WriteData(data);
        public void WriteFacultyTeachers(IEnumerable<FacultyTeacher> data) => WriteData(data);
        public void WriteClassStudents(IEnumerable<ClassStudent> data) => WriteData(data);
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
        public void WriteMRCGs(IEnumerable<MultiRollClassGroup> data) => WriteData(data);
        public void WriteMRCGs(IEnumerable<TDS_MRCGArchive> data) => WriteData(data);
        public void WriteMRCGClassGroups(IEnumerable<MRCGClassGroup> data) => WriteData(data);
        /// <summary>
        /// Some archive writers use an Archive suffix instead of overloading the same name. They
        /// still reduce to WriteData with the archive element type.
        /// </summary>
        public void WriteMRCGClassGroupsArchive(IEnumerable<MRCGClassGroupArchive> data) => WriteData(data);
        public void WriteAllocations(IEnumerable<Allocation> data) => WriteData(data);
        public void WriteAllocationsArchive(IEnumerable<AllocationArchive> data) => WriteData(data);
        public void WriteCourses(IEnumerable<Course> data) => WriteData(data);
        public void WriteCoursesArchive(IEnumerable<CourseArchive> data) => WriteData(data);
        public void WriteStudentLessons(IEnumerable<StudentLesson> data) => WriteData(data);
        public void WriteStudentLessonsArchive(IEnumerable<StudentLessonArchive> data) => WriteData(data);
        public void WriteMeetings(IEnumerable<Meeting> data) => WriteData(data);
        public void WriteMeetingTeachersArchive(IEnumerable<MeetingTeacherArchive> data) => WriteData(data);
        public void WriteMeetingAllocations(IEnumerable<MeetingAllocationArchive> data) => WriteData(data);
        public void WriteUnscheduledDuties(IEnumerable<UnscheduledDuty> data) => WriteData(data);
        public void WriteUnscheduledDutiesArchive(IEnumerable<UnscheduledDutyArchive> data) => WriteData(data);
        public void WriteYardDutyAreas(IEnumerable<TDS_YardDutyAreasArchive> data) => WriteData(data);
        public void WriteYardDutySessions(IEnumerable<TDS_YardDutySessionsArchive> data) => WriteData(data);
        public void WriteYardDutyUnavailable(IEnumerable<YardDutyAreaUnavailable> data) => WriteData(data);
        public void WriteTeacherYardDutyUnavailable(IEnumerable<TeacherYardDutyUnavailable> data) => WriteData(data);
        public void WriteTeacherUnavailable(IEnumerable<TeacherUnavailable> data) => WriteData(data);

        public void WriteMeetingTeacher(IEnumerable<MeetingTeacher> data) => WriteData(data);
        public void WriteYardDuties(IEnumerable<YardDuty> data) => WriteData(data);

        /// <summary>
        /// Order matters here. Course rows are numbered first because the three edit projections
        /// look them up. The edits are written before the later loops read courses and other tables
        /// again to normalise their keys.
        /// </summary>
        protected override void PrepareCopy()
        {
            // Teachers, rooms and class names serve only as lookup sources. Each edit below
            // searches them with a linear Where, so the cost grows with edits times lookup size.
            var teachers = ReadTeachers();
            var rooms = ReadRooms();
            var classNames = ReadClasses();
            // Groups courses by ClassGroupID and numbers each group from 1 in enumeration order;
            // the chained assignment also stores the number on the course itself. For example,
            // courses A, B and C in one class group and D in another get rows 1, 2, 3 and 1.
            // ToArray fixes the numbering once, so the lookups below do not regroup.
            var courses = ReadCourses().GroupBy(l => l.ClassGroupID).SelectMany(g => g.Select((x, i) => new { x.CourseID, Row = x.Row = ++i})).ToArray();

            // Teacher edits become TimetableEdit rows of type T. Row is the number of the first
            // course with the same CourseID, or 0 when none matches. ItemCode is the Code of the
            // teacher whose TeacherKey equals TeacherID, or an empty string. The projection stays
            // lazy until the write below.
            var teacherTimetableEdits = ReadTeacherTimetableEdit().Select(a => new TimetableEdit
            {
                MyGuid = Guid.NewGuid(), ClassGroupID = a.ClassGroupID, PeriodID = a.PeriodID, Type = "T", Row = courses.Where(b => b.CourseID == a.CourseID).FirstOrDefault()?.Row ?? 0, ItemCode = teachers.Where(b => b.TeacherKey == a.TeacherID).FirstOrDefault()?.Code ?? String.Empty
            });
            // Room edits follow the same pattern with type R, matching RoomID against the room's
            // MyGuid and taking its RoomCode.
            var roomTimetableEdits = ReadRoomTimetableEdit().Select(a => new TimetableEdit
            {
                MyGuid = Guid.NewGuid(), ClassGroupID = a.ClassGroupID, PeriodID = a.PeriodID, Type = "R", Row = courses.Where(b => b.CourseID == a.CourseID).FirstOrDefault()?.Row ?? 0, ItemCode = rooms.Where(b => b.MyGuid == a.RoomID).FirstOrDefault()?.RoomCode ?? String.Empty
            });
            // Class-name edits use type C and take the ClassCode of the class whose MyGuid equals
            // ClassNameID.
            var classNameTimetableEdits = ReadClassNameTimetableEdit().Select(a => new TimetableEdit
            {
                MyGuid = Guid.NewGuid(), ClassGroupID = a.ClassGroupID, PeriodID = a.PeriodID, Type = "C", Row = courses.Where(b => b.CourseID == a.CourseID).FirstOrDefault()?.Row ?? 0, ItemCode = classNames.Where(b => b.MyGuid == a.ClassNameID).FirstOrDefault()?.ClassCode ?? String.Empty
            });
            // ToArray enumerates the three lazy projections once, so each edit gets a single Guid
            // from NewGuid; enumerating them again would generate different Guids. Union merges
            // the sets using the element type's equality before the write.
            WriteTimetableEdits(teacherTimetableEdits.Union(roomTimetableEdits).Union(classNameTimetableEdits).ToArray());

            // These loops assign to the objects each read yields. An empty Guid key is replaced by
            // a freshly generated one, so two records that both had empty keys end up with
            // different values.
            foreach (var studentLesson in ReadStudentLessons())
            {
                studentLesson.CourseID = studentLesson.CourseID == Guid.Empty ? Guid.NewGuid() : studentLesson.CourseID;
            }

            foreach (var rollClass in ReadRollClasses())
            {
                // Unlike the other keys, an empty YearLevelID becomes null rather than a new Guid,
                // leaving the roll class without a year level.
                rollClass.YearLevelID = rollClass.YearLevelID == Guid.Empty ? null : rollClass.YearLevelID;
            }

            foreach (var rollClass in ReadClasses())
            {
                rollClass.FacultyID = rollClass.FacultyID == Guid.Empty ? Guid.NewGuid() : rollClass.FacultyID;
            }

            // This is a separate ReadCourses call from the numbering above; only empty TeacherID
            // values are replaced.
            foreach (var course in ReadCourses())
            {
                course.TeacherID = course.TeacherID == Guid.Empty ? Guid.NewGuid() : course.TeacherID;
            }

            foreach (var allocation in ReadAllocations())
            {
                allocation.AllocationID = allocation.AllocationID == Guid.Empty ? Guid.NewGuid() : allocation.AllocationID;
            }

            foreach (var meetingAllocation in ReadMeetingAllocations())
            {
                // Only PeriodID is checked for meeting allocations; a non-empty value is kept as
                // it is.
                meetingAllocation.PeriodID = meetingAllocation.PeriodID == Guid.Empty ? Guid.NewGuid() : meetingAllocation.PeriodID;
            }

            foreach (var timetable in ReadTimetables())
            {
                // A timetable record can receive up to three new Guids here, one each for
                // TimetableID, RoomID and TeacherID when they are empty.
                timetable.TimetableID = timetable.TimetableID == Guid.Empty ? Guid.NewGuid() : timetable.TimetableID;
                timetable.RoomID = timetable.RoomID == Guid.Empty ? Guid.NewGuid() : timetable.RoomID;
                timetable.TeacherID = timetable.TeacherID == Guid.Empty ? Guid.NewGuid() : timetable.TeacherID;
            }

            foreach (var blockingAllocation in ReadBlockingAllocations())
            {
                // Blocking allocations get the same treatment for both AllocationID and PeriodID.
                blockingAllocation.AllocationID = blockingAllocation.AllocationID == Guid.Empty ? Guid.NewGuid() : blockingAllocation.AllocationID;
                blockingAllocation.PeriodID = blockingAllocation.PeriodID == Guid.Empty ? Guid.NewGuid() : blockingAllocation.PeriodID;
            }

            foreach (var teacherYardDutyUnavailable in ReadTeacherYardDutyUnavailables())
            {
                // Every record's Unavailable value is inverted without any condition, so true
                // becomes false and false becomes true. Applying it twice to the same object
                // restores the original value.
                teacherYardDutyUnavailable.Unavailable = !teacherYardDutyUnavailable.Unavailable;
            }

        }

    }
}
