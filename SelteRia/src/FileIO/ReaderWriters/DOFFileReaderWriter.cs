/*
 * Gives typed access to each record kind in the DOF data set through one read method and one write
 * method per kind. Every method body is a single call to the generic ReadData or WriteData
 * inherited from DataFileReaderWriter. The file adapter and logger from the primary constructor go
 * only to that base class. The element type is the only thing that differs between calls, so it
 * alone decides which records the base class reads or writes, and the method name plays no part.
 * The class adds no fields or logic of its own, and reading and writing are not symmetric across
 * all record kinds.
 */
using Microsoft.Extensions.Logging;
using SelteRia.Model.IOMapping;

namespace SelteRia.FileIO.ReaderWriters
{
    /// <summary>
    /// Neither constructor parameter is used in this class's own bodies; both are handed to the
    /// base constructor, so a change to how files are opened or messages logged belongs in the base
    /// class or the adapter, not here.
    /// </summary>
    public sealed class DOFFileReaderWriter(IFileAdapter adapter, ILogger logger) : DataFileReaderWriter(adapter, logger)
    {
        #region File Reading

        /// <summary>
        /// Each reader returns whatever sequence ReadData yields for its type argument, with no
        /// filtering, ordering or copying added here; the type argument has to be written out
        /// because a parameterless call gives the compiler nothing to infer it from.
        /// </summary>
        public IEnumerable<Bulletin> ReadBulletins()
             => ReadData<Bulletin>();

        public IEnumerable<CalendarActivityDay> ReadActivityDays()
            => ReadData<CalendarActivityDay>();

        public IEnumerable<CalendarActivityTimeframePeriod> ReadActivityPeriods()
            => ReadData<CalendarActivityTimeframePeriod>();

        public IEnumerable<CalendarActivityTimeframeYardDuty> ReadActivityYardDuties()
            => ReadData<CalendarActivityTimeframeYardDuty>();

        public IEnumerable<CalendarActivityRollClass> ReadActivityRollClasses()
            => ReadData<CalendarActivityRollClass>();

        public IEnumerable<CalendarActivityRoom> ReadActivityRooms()
            => ReadData<CalendarActivityRoom>();

        public IEnumerable<CalendarActivityTeacher> ReadActivityTeachers()
            => ReadData<CalendarActivityTeacher>();

        public IEnumerable<CalendarActivityTeacherRoomLink> ReadActivityTeacherRoomLinks()
            => ReadData<CalendarActivityTeacherRoomLink>();

        public IEnumerable<CalendarActivityStudent> ReadActivityStudents()
            => ReadData<CalendarActivityStudent>();

        /// <summary>
        /// Changing the type argument in any reader changes which records come back while leaving
        /// the method name untouched, so callers relying on a name keep compiling even if the
        /// element type is swapped.
        /// </summary>
        public IEnumerable<CycleDate> ReadCycleDates()
            => ReadData<CycleDate>();
        
        public IEnumerable<DailyNotice> ReadNotices()
            => ReadData<DailyNotice>();

        public IEnumerable<EmergencyTeacher> ReadEmergencyTeachers()
            => ReadData<EmergencyTeacher>();

        /// <summary>
        /// Settings come back as a sequence like every other kind; this method sets no rule for an
        /// empty result or for more than one record, so a caller wanting a single settings record
        /// must choose it from the result.
        /// </summary>
        public IEnumerable<Settings> ReadSettings()
            => ReadData<Settings>();

        public IEnumerable<Daily_TeacherArchive> ReadTeacherArchives()
            => ReadData<Daily_TeacherArchive>();

        public IEnumerable<TeacherDetail> ReadTeachers()
            => ReadData<TeacherDetail>();

        public IEnumerable<CalendarActivity> ReadActivities()
            => ReadData<CalendarActivity>();

        public IEnumerable<CancelReason> ReadCancelReasons()
            => ReadData<CancelReason>();

        public IEnumerable<UnsupervisedClass> ReadUnsupervisedClasses()
            => ReadData<UnsupervisedClass>();

        public IEnumerable<TeacherAbsenceReason> ReadAbsenceReasons()
            => ReadData<TeacherAbsenceReason>();

        public IEnumerable<RoomAvailabilityReason> ReadRoomAvailabilityReasons()
            => ReadData<RoomAvailabilityReason>();

        /// <summary>
        /// Reads the same RoomReplacement type that WriteRoomReplacements writes, so records read
        /// here can be passed straight back to that writer.
        /// </summary>
        public IEnumerable<RoomReplacement> ReadRoomAvailabilityRepalacements()
            => ReadData<RoomReplacement>();

        public IEnumerable<Daily_Date> ReadDates()
            => ReadData<Daily_Date>();

        public IEnumerable<EmergencyTeacherAvailable> ReadEmergencyTeacherAvailabilities()
            => ReadData<EmergencyTeacherAvailable>();

        public IEnumerable<LessonCancellation> ReadLessonCancellations()
            => ReadData<LessonCancellation>();

        public IEnumerable<LoadAdjustment> ReadLoadAdjustments()
            => ReadData<LoadAdjustment>();

        /// <summary>
        /// RoomAvailability has a reader but no writer in this class, so changed room
        /// availabilities cannot be saved back through it.
        /// </summary>
        public IEnumerable<RoomAvailability> ReadRoomAvailabilities()
            => ReadData<RoomAvailability>();

        public IEnumerable<AttendanceChange> ReadAttendanceChanges()
            => ReadData<AttendanceChange>();

        public IEnumerable<TeacherAbsence> ReadTeacherAbsences()
            => ReadData<TeacherAbsence>();

        public IEnumerable<YardDutyCancellation> ReadYardDutyCancellations()
            => ReadData<YardDutyCancellation>();

        public IEnumerable<PeriodReplacement> ReadPeriodReplacements()
            => ReadData<PeriodReplacement>();

        #endregion

        #region File Writing

        /// <summary>
        /// Writers pass the sequence on unchanged, and WriteData's target is bound from the
        /// parameter's declared element type at compile time, not from the runtime type of the
        /// items.
        /// </summary>
        public void WriteBulletins(IEnumerable<Bulletin> data)
             => WriteData(data);

        public void WriteActivityDays(IEnumerable<CalendarActivityDay> data)
            => WriteData(data);

        public void WriteActivityPeriods(IEnumerable<CalendarActivityTimeframePeriod> data)
            => WriteData(data);

        public void WriteActivityRollClasses(IEnumerable<CalendarActivityRollClass> data)
            => WriteData(data);

        public void WriteActivityRooms(IEnumerable<CalendarActivityRoom> data)
            => WriteData(data);

        public void WriteActivityTeachers(IEnumerable<CalendarActivityTeacher> data)
            => WriteData(data);

        public void WriteActivityTeacherRoomLinks(IEnumerable<CalendarActivityTeacherRoomLink> data)
            => WriteData(data);

        public void WriteActivityStudents(IEnumerable<CalendarActivityStudent> data)
            => WriteData(data);

        public void WriteActivityYardDuties(IEnumerable<CalendarActivityTimeframeYardDuty> data)
            => WriteData(data);
        
        /// <summary>
        /// This method and WriteAbsences take the same element type and make the identical
        /// WriteData call, so both write TeacherAbsence records in exactly the same way.
        /// </summary>
        public void WriteTeacherAbsences(IEnumerable<TeacherAbsence> data)
            => WriteData(data);

        public void WriteCycleDates(IEnumerable<CycleDate> data)
            => WriteData(data);

        public void WriteNotices(IEnumerable<DailyNotice> data)
            => WriteData(data);

        public void WriteEmergencyTeachers(IEnumerable<EmergencyTeacher> data)
            => WriteData(data);

        public void WriteSettings(IEnumerable<Settings> data)
            => WriteData(data);

        /// <summary>
        /// TimetableDay records can be written here, but this class has no matching reader for
        /// them.
        /// </summary>
        public void WriteDays(IEnumerable<TimetableDay> data)
            => WriteData(data);

        public void WriteTeacherArchives(IEnumerable<Daily_TeacherArchive> data)
            => WriteData(data);

        public void WriteTeachers(IEnumerable<TeacherDetail> data)
            => WriteData(data);

        public void WriteAttendanceChanges(IEnumerable<AttendanceChange> data)
            => WriteData(data);

        public void WriteActivities(IEnumerable<CalendarActivity> data)
            => WriteData(data);

        /// <summary>
        /// The event period, event yard duty and event student writers have no readers in this
        /// class, so these records only flow outward through it.
        /// </summary>
        public void WriteActivityEventPeriods(IEnumerable<CalendarActivityEventPeriod> data)
            => WriteData(data);

        public void WriteActivityEventYardDuties(IEnumerable<CalendarActivityEventYardDuty> data)
            => WriteData(data);

        public void WriteActivityEventStudents(IEnumerable<CalendarActivityEventStudent> data)
            => WriteData(data);

        public void WriteCancelReasons(IEnumerable<CancelReason> data)
            => WriteData(data);

        public void WriteUnsupervisedClasses(IEnumerable<UnsupervisedClass> data)
            => WriteData(data);

        /// <summary>
        /// DOFLinkedFile records are also write-only here.
        /// </summary>
        public void WriteDOFLinkedFiles(IEnumerable<DOFLinkedFile> data)
            => WriteData(data);

        public void WriteAbsenceReasons(IEnumerable<TeacherAbsenceReason> data)
            => WriteData(data);

        public void WriteRoomAvailabilityReasons(IEnumerable<RoomAvailabilityReason> data)
            => WriteData(data);

        public void WriteDates(IEnumerable<Daily_Date> data)
            => WriteData(data);

        /// <summary>
        /// Same call as WriteTeacherAbsences.
        /// </summary>
        public void WriteAbsences(IEnumerable<TeacherAbsence> data)
            => WriteData(data);

        public void WriteLoadAdjustments(IEnumerable<LoadAdjustment> data)
            => WriteData(data);

        public void WriteLessonCancellations(IEnumerable<LessonCancellation> data)
            => WriteData(data);

        public void WriteYDCancellations(IEnumerable<YardDutyCancellation> data)
            => WriteData(data);

        public void WriteEmergencyTeacherAvailables(IEnumerable<EmergencyTeacherAvailable> data)
            => WriteData(data);

        /// <summary>
        /// Yard-duty availabilities of emergency teachers are write-only here, while plain
        /// emergency teacher availabilities can be both read and written.
        /// </summary>
        public void WriteEmergencyTeacherYardDutyAvailables(IEnumerable<EmergencyTeacherYardDutyAvailable> data)
            => WriteData(data);

        public void WriteRoomReplacements(IEnumerable<RoomReplacement> data)
            => WriteData(data);

        public void WritePeriodReplacements(IEnumerable<PeriodReplacement> data)
            => WriteData(data);

        /// <summary>
        /// YardDutyReplacement is write-only here, while PeriodReplacement and RoomReplacement each
        /// have a reader as well.
        /// </summary>
        public void WriteYardDutyReplacements(IEnumerable<YardDutyReplacement> data)
            => WriteData(data);

        
        #endregion
    }
}
