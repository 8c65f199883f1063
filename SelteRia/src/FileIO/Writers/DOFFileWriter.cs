/*
 * Gives each record type a named write method that forwards a sequence to the inherited WriteData.
 * The type argument of WriteData comes from the declared element type of each parameter, so the
 * method name only picks which type is used. The class keeps no state of its own. Its only
 * dependency is the IFileAdapter, which goes straight to the base constructor.
 */
using System.Collections.Generic;
using SelteRia.Model.IOMapping;

namespace SelteRia.FileIO.Writers
{
    public sealed class DOFFileWriter : DataFileWriter
    {
        /// <summary>
        /// Takes only an adapter, with no logger, and passes it unchanged to the base constructor.
        /// </summary>
        public DOFFileWriter(IFileAdapter adapter) : base(adapter)
        {}

        /// <summary>
        /// T is inferred from the declared parameter type, so WriteData&lt;Bulletin&gt; is used
        /// even when the sequence holds instances of a type derived from Bulletin.
        /// </summary>
        public void WriteBulletins(IEnumerable<Bulletin> data) => WriteData(data);
        public void WriteActivityDays(IEnumerable<CalendarActivityDay> data) => WriteData(data);
        public void WriteActivityPeriods(IEnumerable<CalendarActivityTimeframePeriod> data) => WriteData(data);
        public void WriteActivityRollClasses(IEnumerable<CalendarActivityRollClass> data) => WriteData(data);
        public void WriteActivityRooms(IEnumerable<CalendarActivityRoom> data) => WriteData(data);
        public void WriteActivityTeachers(IEnumerable<CalendarActivityTeacher> data) => WriteData(data);
        public void WriteActivityTeacherRoomLinks(IEnumerable<CalendarActivityTeacherRoomLink> data) => WriteData(data);
        public void WriteActivityStudents(IEnumerable<CalendarActivityStudent> data) => WriteData(data);
        public void WriteActivityYardDuties(IEnumerable<CalendarActivityTimeframeYardDuty> data) => WriteData(data);
        /// <summary>
        /// This method and WriteAbsences both take TeacherAbsence, so both call
        /// WriteData&lt;TeacherAbsence&gt; and address one record type, not two.
        /// </summary>
        public void WriteTeacherAbsences(IEnumerable<TeacherAbsence> data) => WriteData(data);
        public void WriteCycleDates(IEnumerable<CycleDate> data) => WriteData(data);
        public void WriteNotices(IEnumerable<DailyNotice> data) => WriteData(data);
        public void WriteEmergencyTeachers(IEnumerable<EmergencyTeacher> data) => WriteData(data);
        public void WriteSettings(IEnumerable<Settings> data) => WriteData(data);
        /// <summary>
        /// The Daily_ names are the element types as declared; each still maps to its own WriteData
        /// type argument.
        /// </summary>
        public void WriteTeacherArchives(IEnumerable<Daily_TeacherArchive> data) => WriteData(data);
        public void WriteTeachers(IEnumerable<TeacherDetail> data) => WriteData(data);
        public void WriteAttendanceChanges(IEnumerable<AttendanceChange> data) => WriteData(data);
        public void WriteActivities(IEnumerable<CalendarActivity> data) => WriteData(data);
        public void WriteActivityEventPeriods(IEnumerable<CalendarActivityEventPeriod> data) => WriteData(data);
        public void WriteActivityEventYardDuties(IEnumerable<CalendarActivityEventYardDuty> data) => WriteData(data);
        public void WriteActivityEventStudents(IEnumerable<CalendarActivityEventStudent> data) => WriteData(data);
        public void WriteCancelReasons(IEnumerable<CancelReason> data) => WriteData(data);
        public void WriteUnsupervisedClasses(IEnumerable<UnsupervisedClass> data) => WriteData(data);
        public void WriteDOFLinkedFiles(IEnumerable<DOFLinkedFile> data) => WriteData(data);
        public void WriteAbsenceReasons(IEnumerable<TeacherAbsenceReason> data) => WriteData(data);
        public void WriteRoomAvailabilityReasons(IEnumerable<RoomAvailabilityReason> data) => WriteData(data);
        public void WriteDates(IEnumerable<Daily_Date> data) => WriteData(data);
        /// <summary>
        /// Same element type as WriteTeacherAbsences, so both methods reach the same
        /// WriteData&lt;TeacherAbsence&gt; call.
        /// </summary>
        public void WriteAbsences(IEnumerable<TeacherAbsence> data) => WriteData(data);
        public void WriteLoadAdjustments(IEnumerable<LoadAdjustment> data) => WriteData(data);
        public void WriteLessonCancellations(IEnumerable<LessonCancellation> data) => WriteData(data);
        public void WriteYDCancellations(IEnumerable<YardDutyCancellation> data) => WriteData(data);
        public void WriteEmergencyTeacherAvailables(IEnumerable<EmergencyTeacherAvailable> data) => WriteData(data);
        public void WriteEmergencyTeacherYardDutyAvailables(IEnumerable<EmergencyTeacherYardDutyAvailable> data) => WriteData(data);
        public void WriteRoomReplacements(IEnumerable<RoomReplacement> data) => WriteData(data);
        public void WritePeriodReplacements(IEnumerable<PeriodReplacement> data) => WriteData(data);
        /// <summary>
        /// Like every method here, it returns nothing, so whatever WriteData does with the data is
        /// not visible to the caller.
        /// </summary>
        public void WriteYardDutyReplacements(IEnumerable<YardDutyReplacement> data) => WriteData(data);
    }
}
