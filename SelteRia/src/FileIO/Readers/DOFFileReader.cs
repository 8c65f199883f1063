/*
 * Exposes one accessor per record type: bulletins, calendar activities with their rooms, teachers
 * and students, absences, cancellations, replacements, settings and similar records. Every
 * accessor forwards to the base ReadData<T>. That method loads the type from the adapter on its
 * first request and returns the same cached container afterwards, so calls may come in any order
 * and repeats cost no extra read. The base CacheData finds these methods by their "Read" prefix
 * through reflection and invokes each with no arguments to preload everything.
 */
using SelteRia.Model.IOMapping;

namespace SelteRia.FileIO.Readers
{
    /// <summary>
    /// Because the class is sealed, the reflection scan in CacheData sees exactly the Read methods
    /// declared here plus the public ones inherited from DataFileReader.
    /// </summary>
    public sealed class DOFFileReader : DataFileReader
    {
        /// <summary>
        /// The adapter is passed to the base class, which uses it for every uncached type; nothing
        /// here reads it directly.
        /// </summary>
        public DOFFileReader(IFileAdapter adapter) : base(adapter)
        {
        }

        #region Methods

        /// <summary>
        /// ReadData returns a DataContainer&lt;T&gt;, handed back here as IEnumerable&lt;T&gt;.
        /// Callers get the cached container itself, so two calls yield the same instance.
        /// </summary>
        public IEnumerable<Bulletin> ReadBulletins()
        {
            return ReadData<Bulletin>();
        }

        public IEnumerable<CalendarActivityDay> ReadActivityDays()
        {
            return ReadData<CalendarActivityDay>();
        }

        public IEnumerable<CalendarActivityTimeframePeriod> ReadActivityPeriods()
        {
            return ReadData<CalendarActivityTimeframePeriod>();
        }

        public IEnumerable<CalendarActivityTimeframeYardDuty> ReadActivityYardDuties()
        {
            return ReadData<CalendarActivityTimeframeYardDuty>();
        }

        public IEnumerable<CalendarActivityRollClass> ReadActivityRollClasses()
        {
            return ReadData<CalendarActivityRollClass>();
        }

        public IEnumerable<CalendarActivityRoom> ReadActivityRooms()
        {
            return ReadData<CalendarActivityRoom>();
        }

        public IEnumerable<CalendarActivityTeacher> ReadActivityTeachers()
        {
            return ReadData<CalendarActivityTeacher>();
        }

        public IEnumerable<CalendarActivityTeacherRoomLink> ReadActivityTeacherRoomLinks()
        {
            return ReadData<CalendarActivityTeacherRoomLink>();
        }

        public IEnumerable<CalendarActivityStudent> ReadActivityStudents()
        {
            return ReadData<CalendarActivityStudent>();
        }

        public IEnumerable<CycleDate> ReadCycleDates()
        {
            return ReadData<CycleDate>();
        }

        public IEnumerable<DailyNotice> ReadNotices()
        {
            return ReadData<DailyNotice>();
        }

        /// <summary>
        /// EmergencyTeacher and EmergencyTeacherAvailable are separate types, so each has its own
        /// cache entry and its own adapter read.
        /// </summary>
        public IEnumerable<EmergencyTeacher> ReadEmergencyTeachers()
        {
            return ReadData<EmergencyTeacher>();
        }

        public IEnumerable<Settings> ReadSettings()
        {
            return ReadData<Settings>();
        }

        public IEnumerable<TeacherDetail> ReadTeachers()
        {
            return ReadData<TeacherDetail>();
        }

        public IEnumerable<CalendarActivity> ReadActivities()
        {
            return ReadData<CalendarActivity>();
        }

        public IEnumerable<CancelReason> ReadCancelReasons()
        {
            return ReadData<CancelReason>();
        }

        public IEnumerable<UnsupervisedClass> ReadUnsupervisedClasses()
        {
            return ReadData<UnsupervisedClass>();
        }

        public IEnumerable<TeacherAbsenceReason> ReadAbsenceReasons()
        {
            return ReadData<TeacherAbsenceReason>();
        }

        public IEnumerable<RoomAvailabilityReason> ReadRoomAvailabilityReasons()
        {
            return ReadData<RoomAvailabilityReason>();
        }

        /// <summary>
        /// CacheData matches on the "Read" prefix, so this method is preloaded under its name as
        /// spelled, and a rename keeps that as long as the prefix stays.
        /// </summary>
        public IEnumerable<RoomReplacement> ReadRoomAvailabilityRepalacements()
        {
            return ReadData<RoomReplacement>();
        }

        public IEnumerable<Daily_Date> ReadDates()
        {
            return ReadData<Daily_Date>();
        }

        public IEnumerable<EmergencyTeacherAvailable> ReadEmergencyTeacherAvailabilities()
        {
            return ReadData<EmergencyTeacherAvailable>();
        }

        public IEnumerable<LessonCancellation> ReadLessonCancellations()
        {
            return ReadData<LessonCancellation>();
        }

        public IEnumerable<LoadAdjustment> ReadLoadAdjustments()
        {
            return ReadData<LoadAdjustment>();
        }

        public IEnumerable<RoomAvailability> ReadRoomAvailabilities()
        {
            return ReadData<RoomAvailability>();
        }

        public IEnumerable<AttendanceChange> ReadAttendanceChanges()
        {
            return ReadData<AttendanceChange>();
        }

        public IEnumerable<TeacherAbsence> ReadTeacherAbsences()
        {
            return ReadData<TeacherAbsence>();
        }

        public IEnumerable<YardDutyCancellation> ReadYardDutyCancellations()
        {
            return ReadData<YardDutyCancellation>();
        }

        public IEnumerable<PeriodReplacement> ReadPeriodReplacements()
        {
            return ReadData<PeriodReplacement>();
        }

        #endregion
    }
}
