/*
 * Exposes each timetabling record type through its own named accessor, and every accessor hands
 * its type to the base ReadData, which goes through LoadType and the per-type cache. The adapter
 * given to the constructor is the only source of records, and it is asked once for each type, on
 * that type's first request. The accessors need no particular order: any of them may be called
 * first, and CacheData, ReadNext and these methods all share one container per type. What comes
 * back is the cached container object itself, typed as IEnumerable, so every caller of one
 * accessor sees the same instance.
 */
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.FileIO.Readers
{
    /// <summary>
    /// Reader for timetabling files. Every Read method is a parameterless passthrough to ReadData,
    /// which keeps it callable by CacheData's reflection. Each type is read from the adapter once
    /// per instance; later calls, including a full CacheData pass, return the same cached
    /// container. Adding a Read method with parameters here would make CacheData throw.
    /// </summary>
    public sealed class TDFFileReader : DataFileReader
    {
        /// <summary>
        /// The adapter is only stored here, so constructing the reader reads no file data until the
        /// first Read or CacheData call.
        /// </summary>
        public TDFFileReader(IFileAdapter adapter) : base(adapter)
        {
        }

        #region Methods

        /// <summary>
        /// Linked-file records come back like any other type and are not opened or followed here.
        /// </summary>
        public IEnumerable<TDFLinkedFile> ReadLinkedFiles()
        {
            return ReadData<TDFLinkedFile>();
        }

        public IEnumerable<TDSettings> ReadTDSettings()
        {
            return ReadData<TDSettings>();
        }
        
        public IEnumerable<NORLAVEX_Student> ReadStudents() 
        {
            return ReadData<NORLAVEX_Student>();
        }

        public IEnumerable<TDS_Teacher> ReadTeachers() 
        {
            return ReadData<TDS_Teacher>();
        }

        public IEnumerable<TDS_Subject> ReadSubjects() 
        {
            return ReadData<TDS_Subject>();
        }

        /// <summary>
        /// Faculty, FacultyGroup and FacultyTeacher are three separate cache keys, so each one
        /// needs its own call or a CacheData pass before its rows are read.
        /// </summary>
        public IEnumerable<Faculty> ReadFaculties()
        {
            return ReadData<Faculty>();
        }

        /// <summary>
        /// Class-student rows are returned exactly as read, and nothing here joins them to the
        /// ReadStudents or ReadClasses output, which are separate cache entries.
        /// </summary>
        public IEnumerable<ClassStudent> ReadClassStudents() 
        {
            return ReadData<ClassStudent>();
        }

        public IEnumerable<StudentLesson> ReadStudentLessons() 
        {
            return ReadData<StudentLesson>();
        }

        public IEnumerable<Course> ReadCourses() 
        {
            return ReadData<Course>();
        }

        /// <summary>
        /// The cache is keyed by the record type, not the method name, so this method stores its
        /// rows under RollClassGroup; a renamed method is still picked up by CacheData as long as
        /// its name starts with Read.
        /// </summary>
        public IEnumerable<RollClassGroup> ReadClassGroups() 
        {
            return ReadData<RollClassGroup>();
        }

        /// <summary>
        /// MRCG stands as named in the model types MultiRollClassGroup and MRCGClassGroup.
        /// </summary>
        public IEnumerable<MultiRollClassGroup> ReadMRCGs()
        {
            return ReadData<MultiRollClassGroup>();
        }

        /// <summary>
        /// MRCGClassGroup is its own cache entry, so reading MRCGs does not load these rows, and
        /// the reverse holds too.
        /// </summary>
        public IEnumerable<MRCGClassGroup> ReadMRCGClassGroups()
        {
            return ReadData<MRCGClassGroup>();
        }

        public IEnumerable<Allocation> ReadAllocations() 
        {
            return ReadData<Allocation>();
        }

        public IEnumerable<BlockingAllocation> ReadBlockingAllocations() 
        {
            return ReadData<BlockingAllocation>();
        }

        public IEnumerable<SchoolClass> ReadClasses() 
        {
            return ReadData<SchoolClass>();
        }

        public IEnumerable<Room> ReadRooms()
        {
            return ReadData<Room>();
        }

        public IEnumerable<Day> ReadDays() 
        {
            return ReadData<Day>();
        }

        public IEnumerable<Period> ReadPeriods() 
        {
            return ReadData<Period>();
        }

        public IEnumerable<ClassEvent> ReadClassEvents()
        {
            return ReadData<ClassEvent>();
        }

        public IEnumerable<Timetable> ReadTimetables() 
        {
            return ReadData<Timetable>();
        }

        public IEnumerable<YearLevel> ReadYearLevels()
        {
            return ReadData<YearLevel>();
        }

        /// <summary>
        /// RollClass and RollClassGroup are distinct types, so each one triggers its own adapter
        /// read.
        /// </summary>
        public IEnumerable<RollClass> ReadRollClasses()
        {
            return ReadData<RollClass>();
        }

        public IEnumerable<TimetableInformation> ReadTimetableInformation() 
        {
            return ReadData<TimetableInformation>();
        }

        public IEnumerable<FacultyGroup> ReadFacultyGroups()
        {
            return ReadData<FacultyGroup>();
        }

        public IEnumerable<FacultyTeacher> ReadFacultyTeachers()
        {
            return ReadData<FacultyTeacher>();
        }

        /// <summary>
        /// Each yard duty accessor from here down to ReadUnscheduledDuties loads only its own type,
        /// so calling ReadYardDuties alone leaves the areas, sessions and unavailability records
        /// unread.
        /// </summary>
        public IEnumerable<YardDuty> ReadYardDuties()
        {
            return ReadData<YardDuty>();
        }

        public IEnumerable<YardDutyArea> ReadYardDutyAreas()
        {
            return ReadData<YardDutyArea>();
        }

        public IEnumerable<YardDutySession> ReadYardDutySessions()
        {
            return ReadData<YardDutySession>();
        }

        public IEnumerable<YardDutyAreaUnavailable> ReadYardDutyAreaUnavailables()
        {
            return ReadData<YardDutyAreaUnavailable>();
        }

        public IEnumerable<TeacherYardDutyUnavailable> ReadTeacherYardDutyUnavailables()
        {
            return ReadData<TeacherYardDutyUnavailable>();
        }

        public IEnumerable<UnscheduledDuty> ReadUnscheduledDuties()
        {
            return ReadData<UnscheduledDuty>();
        }

        public IEnumerable<GroupPeriodUnavailable> ReadGroupPeriodUnavailables()
        {
            return ReadData<GroupPeriodUnavailable>();
        }

        /// <summary>
        /// Meetings and their allocations, teachers and unavailability records follow the same
        /// rule: one adapter read per type, on that type's first use.
        /// </summary>
        public IEnumerable<Meeting> ReadMeetings()
        {
            return ReadData<Meeting>();
        }

        public IEnumerable<MeetingAllocation> ReadMeetingAllocations()
        {
            return ReadData<MeetingAllocation>();
        }

        public IEnumerable<MeetingTeacher> ReadMeetingTeachers()
        {
            return ReadData<MeetingTeacher>();
        }

        public IEnumerable<MeetingUnavailable> ReadMeetingUnavailables()
        {
            return ReadData<MeetingUnavailable>();
        }

        public IEnumerable<RoomUnavailable> ReadRoomUnavailables()
        {
            return ReadData<RoomUnavailable>();
        }

        public IEnumerable<TeacherUnavailable> ReadTeacherUnavailables()
        {
            return ReadData<TeacherUnavailable>();
        }

        /// <summary>
        /// A second call returns the same container without another adapter read, and
        /// ReadNext&lt;TimetableEdit&gt; walks that same container.
        /// </summary>
        public IEnumerable<TimetableEdit> ReadTimetableEdits()
        {
            return ReadData<TimetableEdit>();
        }

        #endregion
    }
}
