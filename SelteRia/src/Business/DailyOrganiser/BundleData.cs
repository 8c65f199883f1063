/*
 * Gathers daily organiser data into bundle objects for a calendar, teacher, student, room or
 * timetable archive. It fills them in two ways. Some methods await CheckCalendarAccess, open a
 * TDSContext and read several result sets from one stored procedure, projecting each row into a
 * model type. Others await a chain of per-entity data methods and pass requestorId on to each one.
 * Methods without a date forward null to their nullable-date overload, while single-date and
 * start/end overloads fill mostly the same fields from different sources. GetLessonDigest goes
 * through GetTimetableBundle, which must commit its archive cache build before it reads anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model.Daily;
using SelteRia.DBData.Primary;
using ZenvaFen.AutoMapper;
using SelteRia.DBData.Primary.SPModels;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// A stateless holder of static async loaders: each call builds and returns a new bundle, and
    /// every TDSContext opened here is disposed by its using block before the method returns.
    /// </summary>
    public class BundleData
    {
        /// <summary>
        /// Fills the three reason lists for a calendar, awaiting each lookup before the next one
        /// starts, so they run one after another rather than concurrently. requestorId is handed to
        /// each lookup, and this method makes no access check of its own.
        /// </summary>
        public static async Task<BaseReasonData> GetBaseReasonData(int calendarId, DateTime date, int requestorId)
        {
            BaseReasonData data = new BaseReasonData();

            // * Fill
            data.AvailabilityReasons = await RoomAvailabilityReasonData.GetRoomAvailabilityReason_ListForCalendar(calendarId, requestorId);
            data.AbsenceReasons = await TeacherAbsenceReasonData.GetTeacherAbsenceReason_ListForCalendar(calendarId, requestorId);
            data.CancelReasons = await CancellationReasonData.GetCancellationReason_ListForCalendar(calendarId, requestorId);

            return data;
        }


        /// <summary>
        /// Fills the same three reason lists as GetBaseReasonData. The only difference is the extra
        /// false argument passed to each lookup, which selects the other overload of those data
        /// methods.
        /// </summary>
        public static async Task<BaseReasonData> GetBaseRecycledReasonData(int calendarId, DateTime date, int requestorId)
        {
            BaseReasonData data = new BaseReasonData();

            // * Fill
            data.AvailabilityReasons = await RoomAvailabilityReasonData.GetRoomAvailabilityReason_ListForCalendar(calendarId, false, requestorId);
            data.AbsenceReasons = await TeacherAbsenceReasonData.GetTeacherAbsenceReason_ListForCalendar(calendarId, false, requestorId);
            data.CancelReasons = await CancellationReasonData.GetCancellationReason_ListForCalendar(calendarId, false, requestorId);

            return data;
        }


        /// <summary>
        /// Passes null as the date, and GetBaseTeacherDOData_ForDate forwards it unchanged to
        /// DO_GetTeacherBundle.
        /// </summary>
        public static async Task<BaseTeacherDOData> GetBaseTeacherDOData(int calendarId, int requestorId)
        {
            return await GetBaseTeacherDOData_ForDate(calendarId, null, requestorId);
        }

        /// <summary>
        /// Builds one teacher's view from five separate lookups keyed by teacherId alone, with no
        /// calendar involved. TeacherReplacements and TeacherAbsenceReplacements come from two
        /// different calls, GetTeacherReplacement_ListForTeacher and
        /// GetTeacherReplaced_ListForTeacher, so the two arrays are filled independently.
        /// </summary>
        public static async Task<SingleTeacherDOData> GetSingleTeacherDOData(int teacherId, int requestorId)
        {
            SingleTeacherDOData data = new SingleTeacherDOData();

            // * Fill
            data.TeacherAbsences = await TeacherAbsenceData.GetTeacherAbsence_ListForTeacher(teacherId, requestorId);
            data.TeacherReplacements = await TeacherReplacementData.GetTeacherReplacement_ListForTeacher(teacherId, requestorId);
            data.TeacherAbsenceReplacements = await TeacherReplacementData.GetTeacherReplaced_ListForTeacher(teacherId, requestorId);
            data.LessonCancellations = await LessonCancellationData.GetLessonCancellation_ListForTeacher(teacherId, requestorId);
            data.YardDutyCancellations = await YardDutyCancellationData.GetYardDutyCancellation_ListForTeacher(teacherId, requestorId);

            return data;
        }

        /// <summary>
        /// Builds a calendar's teacher bundle from a single DO_GetTeacherBundle call. date may be
        /// null, as GetBaseTeacherDOData passes, and is handed straight to the procedure.
        /// </summary>
        public static async Task<BaseTeacherDOData> GetBaseTeacherDOData_ForDate(int calendarId, DateTime? date, int requestorId)
        {
            // The access check is awaited before the context is opened, so no procedure runs for
            // this calendar until the check has completed.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            BaseTeacherDOData data = new BaseTeacherDOData();

            // Everything read from bundle is turned into arrays inside this block. The Select
            // projections are lazy, and ToArray forces them to run while db is still open, before
            // the using disposes it.
            using (TDSContext db = new TDSContext())
            {
                var bundle = await db.StoredProcedures.DO_GetTeacherBundle(calendarId, date);
                // Each result set is projected from its DO_ row type into the model type through
                // that type's constructor. Five sets are read here, ending with TeacherUncounteds.
                data.TeacherAbsences = bundle.GetResult<DBData.Primary.Model.DO_TeacherAbsence>().Select(x => new TeacherAbsence(x)).ToArray();
                data.TeacherReplacements = bundle.GetResult<DBData.Primary.Model.DO_TeacherReplacement>().Select(x => new TeacherReplacement(x)).ToArray();
                data.LessonCancellations = bundle.GetResult<DBData.Primary.Model.DO_LessonCancellation>().Select(x => new LessonCancellation(x)).ToArray();
                data.YardDutyCancellations = bundle.GetResult<DBData.Primary.Model.DO_YardDutyCancellation>().Select(x => new YardDutyCancellation(x)).ToArray();
                data.TeacherUncounteds = bundle.GetResult<DBData.Primary.Model.DO_TeacherUncounted>().Select(x => new TeacherUncounted(x)).ToArray();
            }

            return data;
        }

        /// <summary>
        /// Range overload that fills the same four lists as the stored-procedure overload, using
        /// separate per-list lookups over startDate to endDate, and leaves TeacherUncounteds
        /// unassigned. This method makes no CheckCalendarAccess call; requestorId goes to each
        /// lookup instead.
        /// </summary>
        public static async Task<BaseTeacherDOData> GetBaseTeacherDOData_ForDate(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            BaseTeacherDOData data = new BaseTeacherDOData();

            // * Fill
            data.TeacherAbsences = await TeacherAbsenceData.GetTeacherAbsence_ListForCalendar(calendarId, startDate, endDate, requestorId);
            // Replacements use the plural-named GetTeacherReplacement_ListForCalendars lookup, the
            // same one the emergency-teacher and range overloads use.
            data.TeacherReplacements = await TeacherReplacementData.GetTeacherReplacement_ListForCalendars(calendarId, startDate, endDate, requestorId);
            data.LessonCancellations = await LessonCancellationData.GetLessonCancellation_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.YardDutyCancellations = await YardDutyCancellationData.GetYardDutyCancellation_ListForCalendar(calendarId, startDate, endDate, requestorId);

            return data;
        }

        /// <summary>
        /// Collects everything that one teacher, identified by teacherCode within calendarId,
        /// appears in. One SA_DailyOrganiserForTeacher call returns absences, replacements,
        /// cancellations, activity rows, room changes, attendance changes and casual teachers.
        /// </summary>
        public static async Task<FullTeacherDOData> GetAllDODataForTeacherAsync(int calendarId, string teacherCode, int requestorId)
        {
            // As in the other stored-procedure loaders, the calendar check is awaited before the
            // context opens.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            FullTeacherDOData data = new FullTeacherDOData();

            using (TDSContext db = new TDSContext())
            {
                // teacherCode is a string code, unlike the numeric teacherId that
                // GetSingleTeacherDOData takes.
                var bundle = await db.StoredProcedures.SA_DailyOrganiserForTeacher(calendarId, teacherCode);
                data.TeacherAbsences = bundle.GetResult<DBData.Primary.Model.DO_TeacherAbsence>().Select(x => new TeacherAbsence(x)).ToArray();
                data.TeacherReplacements = bundle.GetResult<DBData.Primary.Model.DO_TeacherReplacement>().Select(x => new TeacherReplacement(x)).ToArray();
                data.LessonCancellations = bundle.GetResult<DBData.Primary.Model.DO_LessonCancellation>().Select(x => new LessonCancellation(x)).ToArray();
                data.YardDutyCancellations = bundle.GetResult<DBData.Primary.Model.DO_YardDutyCancellation>().Select(x => new YardDutyCancellation(x)).ToArray();

                // The seven CalendarActivity arrays cover activities and their days, teachers,
                // timeframes, rooms, teacher-room links and students. Each is projected on its
                // own, and none is linked to another here.
                data.CalendarActivities = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivity>().Select(x => new CalendarActivity(x)).ToArray();
                data.CalendarActivityDays = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityDay>().Select(x => new CalendarActivityDay(x)).ToArray();
                data.CalendarActivityTeachers = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTeacher>().Select(x => new CalendarActivityTeacher(x)).ToArray();
                data.CalendarActivityTimeframes = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTimeframe>().Select(x => new CalendarActivityTimeframe(x)).ToArray();
                data.CalendarActivityRooms = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityRoom>().Select(x => new CalendarActivityRoom(x)).ToArray();
                data.CalendarActivityTeacherRoomLinks = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTeacherRoomLink>().Select(x => new CalendarActivityTeacherRoomLink(x)).ToArray();
                data.CalendarActivityStudents = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityStudent>().Select(x => new CalendarActivityStudent(x)).ToArray();

                data.RoomReplacements = bundle.GetResult<DBData.Primary.Model.DO_RoomReplacement>().Select(x => new RoomReplacement(x)).ToArray();
                data.RoomAvailabilities = bundle.GetResult<DBData.Primary.Model.DO_RoomAvailability>().Select(x => new RoomAvailability(x)).ToArray();
                data.StudentAttendanceChanges = bundle.GetResult<DBData.Primary.Model.DO_StudentAttendanceChange>().Select(x => new StudentAttendanceChange(x)).ToArray();
                // OrganiserTeacher rows are taken as they come, with no DO_ row type or
                // projection, unlike the sets above.
                data.CasualTeachers = bundle.GetResult<OrganiserTeacher>().ToArray();
            }

            return data;
        }

        /// <summary>
        /// Student counterpart of GetAllDODataForTeacherAsync, using SU_DailyOrganiserForStudent
        /// with studentCode. It returns the same FullTeacherDOData type but reads no yard-duty
        /// cancellation set, so YardDutyCancellations is left unassigned.
        /// </summary>
        public static async Task<FullTeacherDOData> GetAllDODataForStudent(int calendarId, string studentCode, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            FullTeacherDOData data = new FullTeacherDOData();

            using (TDSContext db = new TDSContext())
            {
                var bundle = await db.StoredProcedures.SU_DailyOrganiserForStudent(calendarId, studentCode);
                data.TeacherAbsences = bundle.GetResult<DBData.Primary.Model.DO_TeacherAbsence>().Select(x => new TeacherAbsence(x)).ToArray();
                data.TeacherReplacements = bundle.GetResult<DBData.Primary.Model.DO_TeacherReplacement>().Select(x => new TeacherReplacement(x)).ToArray();
                data.LessonCancellations = bundle.GetResult<DBData.Primary.Model.DO_LessonCancellation>().Select(x => new LessonCancellation(x)).ToArray();

                data.CalendarActivities = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivity>().Select(x => new CalendarActivity(x)).ToArray();
                data.CalendarActivityDays = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityDay>().Select(x => new CalendarActivityDay(x)).ToArray();
                data.CalendarActivityTeachers = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTeacher>().Select(x => new CalendarActivityTeacher(x)).ToArray();
                data.CalendarActivityTimeframes = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTimeframe>().Select(x => new CalendarActivityTimeframe(x)).ToArray();
                data.CalendarActivityRooms = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityRoom>().Select(x => new CalendarActivityRoom(x)).ToArray();
                data.CalendarActivityTeacherRoomLinks = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTeacherRoomLink>().Select(x => new CalendarActivityTeacherRoomLink(x)).ToArray();
                data.CalendarActivityStudents = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityStudent>().Select(x => new CalendarActivityStudent(x)).ToArray();

                data.RoomReplacements = bundle.GetResult<DBData.Primary.Model.DO_RoomReplacement>().Select(x => new RoomReplacement(x)).ToArray();
                data.RoomAvailabilities = bundle.GetResult<DBData.Primary.Model.DO_RoomAvailability>().Select(x => new RoomAvailability(x)).ToArray();
                data.StudentAttendanceChanges = bundle.GetResult<DBData.Primary.Model.DO_StudentAttendanceChange>().Select(x => new StudentAttendanceChange(x)).ToArray();
                data.CasualTeachers = bundle.GetResult<OrganiserTeacher>().ToArray();
            }

            return data;
        }

        /// <summary>
        /// Builds the emergency-teacher bundle for one date from three awaited lookups: the
        /// emergency teacher list, their availabilities and the calendar's teacher replacements.
        /// </summary>
        public static async Task<BaseEmergencyTeacherDOData> GetBaseEmergencyTeacherDOData_ForDate(int calendarId, DateTime date, int requestorId)
        {
            BaseEmergencyTeacherDOData data = new BaseEmergencyTeacherDOData();

            // * Fill
            data.EmergencyTeachers = await EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, date, requestorId);
            data.EmergencyTeacherAvailabilities = await EmergencyTeacherAvailableData.GetEmergencyTeacherAvailability_ListForCalendar(calendarId, date, requestorId);
            data.TeacherReplacements = await TeacherReplacementData.GetTeacherReplacement_ListForCalendar(calendarId, date, requestorId);

            return data;
        }

        /// <summary>
        /// Range overload in which availabilities and replacements cover startDate to endDate but
        /// the emergency teacher list is looked up for startDate alone. For a Monday to Friday
        /// range, for example, the teacher list is fetched as of Monday only.
        /// </summary>
        public static async Task<BaseEmergencyTeacherDOData> GetBaseEmergencyTeacherDOData_ForDate(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            BaseEmergencyTeacherDOData data = new BaseEmergencyTeacherDOData();

            // * Fill
            data.EmergencyTeachers = await EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, startDate, requestorId);
            data.EmergencyTeacherAvailabilities = await EmergencyTeacherAvailableData.GetEmergencyTeacherAvailability_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.TeacherReplacements = await TeacherReplacementData.GetTeacherReplacement_ListForCalendars(calendarId, startDate, endDate, requestorId);

            return data;
        }

        /// <summary>
        /// Passes a null date through GetBaseRoomDOData_ForDate on to DO_GetRoomBundle.
        /// </summary>
        public static async Task<BaseRoomDOData> GetBaseRoomDOData(int calendarId, int requestorId)
        {
            return await GetBaseRoomDOData_ForDate(calendarId, null, requestorId);
        }

        /// <summary>
        /// Builds the room bundle from one DO_GetRoomBundle call, reading availabilities,
        /// replacements and room extensions in that order after the calendar access check.
        /// </summary>
        public static async Task<BaseRoomDOData> GetBaseRoomDOData_ForDate(int calendarId, DateTime? date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            BaseRoomDOData data = new BaseRoomDOData();

            // * Fill

            using (TDSContext db = new TDSContext())
            {
                var bundle = await db.StoredProcedures.DO_GetRoomBundle(calendarId, date);
                data.RoomAvailabilities = bundle.GetResult<DBData.Primary.Model.DO_RoomAvailability>().Select(x => new RoomAvailability(x)).ToArray();
                data.RoomReplacements = bundle.GetResult<DBData.Primary.Model.DO_RoomReplacement>().Select(x => new RoomReplacement(x)).ToArray();
                data.RoomExtensions = bundle.GetResult<DBData.Primary.Model.DO_RoomExtension>().Select(x => new RoomExtension(x)).ToArray();
            }

            return data;
        }

        /// <summary>
        /// Range overload filled from two per-list lookups. Room extensions have no range source
        /// here, so RoomExtensions is set to an empty array, and callers can enumerate it just as
        /// they do the stored-procedure overload's result.
        /// </summary>
        public static async Task<BaseRoomDOData> GetBaseRoomDOData_ForDate(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            BaseRoomDOData data = new BaseRoomDOData();

            // * Fill
            data.RoomAvailabilities = await RoomAvailabilityData.GetRoomAvailability_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.RoomReplacements = await RoomAvailabilityReplacementData.GetRoomReplacement_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.RoomExtensions = new RoomExtension[0];

            return data;
        }

        /// <summary>
        /// Without a date, only the attendance changes are fetched, and LessonCancellations is not
        /// assigned, unlike in the two dated overloads below.
        /// </summary>
        public static async Task<BaseStudentDOData> GetBaseStudentDOData(int calendarId, int requestorId)
        {
            BaseStudentDOData data = new BaseStudentDOData();

            data.StudentAttendanceChanges = await StudentAttendanceChangeData.GetStudentAttendanceChange_ListForCalendar(calendarId, requestorId);

            return data;
        }

        /// <summary>
        /// Builds the one-date student bundle: the calendar's attendance changes and lesson
        /// cancellations for date.
        /// </summary>
        public static async Task<BaseStudentDOData> GetBaseStudentDOData_ForDate(int calendarId, DateTime date, int requestorId)
        {
            BaseStudentDOData data = new BaseStudentDOData();

            data.StudentAttendanceChanges = await StudentAttendanceChangeData.GetStudentAttendanceChange_ListForCalendar(calendarId, date, requestorId);
            data.LessonCancellations = await LessonCancellationData.GetLessonCancellation_ListForCalendar(calendarId, date, requestorId);

            return data;
        }

        /// <summary>
        /// Fills the same two lists as the single-date overload, each queried over startDate to
        /// endDate.
        /// </summary>
        public static async Task<BaseStudentDOData> GetBaseStudentDOData_ForDate(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            BaseStudentDOData data = new BaseStudentDOData();

            data.StudentAttendanceChanges = await StudentAttendanceChangeData.GetStudentAttendanceChange_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.LessonCancellations = await LessonCancellationData.GetLessonCancellation_ListForCalendar(calendarId, startDate, endDate, requestorId);

            return data;
        }

        /// <summary>
        /// Forwards a null date to GetCalendarActivityData_ForDate.
        /// </summary>
        public static async Task<CalendarActivityBundle> GetCalendarActivityData(int calendarId, int requestorId)
        {
            return await GetCalendarActivityData_ForDate(calendarId, null, requestorId);
        }

        /// <summary>
        /// Builds the activity bundle from one DO_GetActivityBundle call. Unlike the full teacher
        /// and student bundles it includes roll classes, and all eight sets are projected into
        /// model types inside the using block.
        /// </summary>
        public static async Task<CalendarActivityBundle> GetCalendarActivityData_ForDate(int calendarId, DateTime? date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            CalendarActivityBundle data = new CalendarActivityBundle();
            using (TDSContext db = new TDSContext())
            {
                var bundle = await db.StoredProcedures.DO_GetActivityBundle(calendarId, date);
                data.CalendarActivities = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivity>().Select(x => new CalendarActivity(x)).ToArray();
                data.CalendarActivityDays = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityDay>().Select(x => new CalendarActivityDay(x)).ToArray();
                data.CalendarActivityTimeframes = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTimeframe>().Select(x => new CalendarActivityTimeframe(x)).ToArray();
                data.CalendarActivityRollClasses = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityRollClass>().Select(x => new CalendarActivityRollClass(x)).ToArray();
                data.CalendarActivityRooms = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityRoom>().Select(x => new CalendarActivityRoom(x)).ToArray();
                data.CalendarActivityTeachers = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTeacher>().Select(x => new CalendarActivityTeacher(x)).ToArray();
                data.CalendarActivityStudents = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityStudent>().Select(x => new CalendarActivityStudent(x)).ToArray();
                data.CalendarActivityTeacherRoomLinks = bundle.GetResult<DBData.Primary.Model.DO_CalendarActivityTeacherRoomLink>().Select(x => new CalendarActivityTeacherRoomLink(x)).ToArray();
            }

            return data;
        }

        /// <summary>
        /// Range overload that fills the same eight activity arrays, each from its own data class
        /// queried over startDate to endDate. The eight lookups are awaited in turn, so they run
        /// one after another, and no calendar check is made directly here.
        /// </summary>
        public static async Task<CalendarActivityBundle> GetCalendarActivityData_ForDate(int calendarId, DateTime startDate, DateTime endDate, int requestorId)
        {
            CalendarActivityBundle data = new CalendarActivityBundle();

            data.CalendarActivities = await CalendarActivityData.GetCalendarActivity_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.CalendarActivityDays = await CalendarActivityDayData.GetCalendarActivityDay_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.CalendarActivityTimeframes = await CalendarActivityTimeframeData.GetCalendarActivityTimeframe_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.CalendarActivityRollClasses = await CalendarActivityRollClassData.GetCalendarActivityRollClass_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.CalendarActivityRooms = await CalendarActivityRoomData.GetCalendarActivityRoom_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.CalendarActivityTeachers = await CalendarActivityTeacherData.GetCalendarActivityTeacher_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.CalendarActivityStudents = await CalendarActivityStudentData.GetCalendarActivityStudent_ListForCalendar(calendarId, startDate, endDate, requestorId);
            data.CalendarActivityTeacherRoomLinks = await CalendarActivityTeacherRoomLinkData.GetCalendarActivityTeacherRoomLink_ListForCalendar(calendarId, startDate, endDate, requestorId);

            return data;
        }

        /// <summary>
        /// Awaits DO_GetLessonDigest and maps its rows to LessonDigest through MapperFactory while
        /// db is open. The return sits inside the using, so the context is disposed only after the
        /// mapped value has been produced.
        /// </summary>
        public static async Task<IEnumerable<LessonDigest>> GetDigest(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                return MapperFactory.CreateInstance<IEnumerable<DO_GetLessonDigestResult>, IEnumerable<LessonDigest>>(await db.StoredProcedures.DO_GetLessonDigest(calendarId, date));
            }
        }

        /// <summary>
        /// Return Lesson Digest data
        /// </summary>
        /// <param name="calendarId">CALENDAR ID</param>
        /// <param name="date">Date</param>
        /// <param name="requestorId">ID of the user who made the request</param>
        /// <returns>Lesson digest data</returns>
        public static async Task<List<LessonDigest>> GetDigestData(int calendarId, DateTime? date, int requestorId)
        {
            // Unlike GetDigest, this wraps rows with the LessonDigest constructor instead of
            // MapperFactory and collects them into a List. date may be null and goes straight to
            // DO_GetLessonDigest.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            List<LessonDigest> data = new List<LessonDigest>();
            using (TDSContext db = new TDSContext())
            {
                var dataDTO = await db.StoredProcedures.DO_GetLessonDigest(calendarId, date);
                // The loop reads the whole result before the return at the end of the using block,
                // so every row is consumed while the context is still alive.
                foreach (var dto in dataDTO)
                    data.Add(new LessonDigest(dto));
                return data;
            }
        }

        /// <summary>
        /// Cycle variant of GetDigest: rows from DO_GetLessonDigestCycle are mapped to
        /// LessonDigestCycle through MapperFactory.
        /// </summary>
        public static async Task<IEnumerable<LessonDigestCycle>> GetDigestCycle(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            using (TDSContext db = new TDSContext())
            {
                return MapperFactory.CreateInstance<IEnumerable<DO_GetLessonDigestCycleResult>, IEnumerable<LessonDigestCycle>>(await db.StoredProcedures.DO_GetLessonDigestCycle(calendarId, date));
            }
        }

        /// <summary>
        /// Builds the full file bundle for a calendar. After the access check it awaits
        /// CalendarData.ImportTeachersForCalendar with a null second argument, and only then calls
        /// DO_GetFileBundle, so whatever that import writes is in place before the bundle is read.
        /// </summary>
        public static async Task<FileBundle> GetFileBundle(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            await CalendarData.ImportTeachersForCalendar(calendarId, null, requestorId);

            FileBundle data = new FileBundle();

            using (TDSContext db = new TDSContext())
            {
                // Unlike the loaders above, these result sets are read straight into model types
                // with no DO_ projection.
                var bundle = await db.StoredProcedures.DO_GetFileBundle(calendarId);

                data.Reminders = bundle.GetResult<ReminderMessage>().ToArray();
                data.Links = bundle.GetResult<PublishLink>().ToArray();
                data.Settings = bundle.GetResult<DOSetting>().ToArray();
                data.Messages = bundle.GetResult<BulletinMessage>().ToArray();
                data.DayEdits = bundle.GetResult<CalendarDayEdit>().ToArray();
                data.CancellationReasons = bundle.GetResult<CancellationReason>().ToArray();
                data.TeacherAbsenceReasons = bundle.GetResult<TeacherAbsenceReason>().ToArray();
                data.RoomAvailabilityReasons = bundle.GetResult<RoomAvailabilityReason>().ToArray();

                data.UnsupervisedClasses = bundle.GetResult<UnsupervisedClass>().ToArray();
                // Two consecutive GetResult<OrganiserTeacher> calls fill Teachers and then
                // CRTeachers. This only works if result sets are taken in sequence rather than
                // looked up by type, so the order of these lines has to match the order in which
                // the procedure returns its sets.
                data.Teachers = bundle.GetResult<OrganiserTeacher>().ToArray();
                data.CRTeachers = bundle.GetResult<OrganiserTeacher>().ToArray();

                // * Calendar Activities
                data.Activities = bundle.GetResult<CalendarActivity>().ToArray();
                data.ActivityDays = bundle.GetResult<CalendarActivityDay>().ToArray();
                data.ActivityTimeframes = bundle.GetResult<CalendarActivityTimeframe>().ToArray();
                data.ActivityRollClasses = bundle.GetResult<CalendarActivityRollClass>().ToArray();
                data.ActivityRooms = bundle.GetResult<CalendarActivityRoom>().ToArray();
                data.ActivityTeachers = bundle.GetResult<CalendarActivityTeacher>().ToArray();
                data.ActivityStudents = bundle.GetResult<CalendarActivityStudent>().ToArray();
                data.ActivityTeacherRoomLinks = bundle.GetResult<CalendarActivityTeacherRoomLink>().ToArray();
                data.RoomAvailabilities = bundle.GetResult<RoomAvailability>().ToArray();
                data.RoomReplacements = bundle.GetResult<RoomReplacement>().ToArray();
                data.TeacherAbsences = bundle.GetResult<TeacherAbsence>().ToArray();
                data.TeacherReplacements = bundle.GetResult<TeacherReplacement>().ToArray();
                data.EmergencyTeacherAvailabilities = bundle.GetResult<EmergencyTeacherAvailability>().ToArray();

                data.LessonCancellations = bundle.GetResult<LessonCancellation>().ToArray();
                data.YardDutyCancellations = bundle.GetResult<YardDutyCancellation>().ToArray();

                data.StudentAttendanceChanges = bundle.GetResult<StudentAttendanceChange>().ToArray();
                data.LoadAdjustments = bundle.GetResult<LoadAdjustment>().ToArray();
                data.TeacherUncounteds = bundle.GetResult<TeacherUncounted>().ToArray();
            }
            return data;
        }

        /// <summary>
        /// Builds the digest from an archived timetable rather than from DO_GetLessonDigest. It
        /// resolves the archive ID valid for date, builds that archive's timetable bundle and wraps
        /// each Timetable row in a LessonDigest. Both the calendar check here and the archive check
        /// inside GetTimetableBundle apply.
        /// </summary>
        public static async Task<List<LessonDigest>> GetLessonDigest(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            List<LessonDigest> data = new List<LessonDigest>();
            // GetValidArchiveID is called with false as its third argument, and the ID it returns
            // is the one GetTimetableBundle checks and loads.
            var archive_TDID = await TDArchiveData.GetValidArchiveID(calendarId, date, false);
            var bundle2 = await GetTimetableBundle(archive_TDID, requestorId);
            foreach (var dto in bundle2.Timetable)
                data.Add(new LessonDigest(dto));
            return data;
        }

        /// <summary>
        /// Loads every archived timetable table for timetableId. PTD_BuildArchiveCache builds the
        /// archive cache first, the build is committed, and only then does PTD_GetFileBundle read
        /// the cache; its result sets are copied into the bundle's arrays in the order they are
        /// read.
        /// </summary>
        public static async Task<TimetableBundle> GetTimetableBundle(int timetableId, int requestorId)
        {
            // Access is checked against the archive ID rather than a calendar, since callers such
            // as GetLessonDigest arrive holding only an archive ID.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(timetableId, requestorId);

            TimetableBundle data = new TimetableBundle();

            using (TDSContext db = new TDSContext())
            {
                // * Switched to a stored procedure for performance
                var returnValue = await db.StoredProcedures.PTD_BuildArchiveCache(timetableId, false);
                await db.SaveChangesAsync(); // * The build cache method is getting executed in a transaction, we need to run a save so it commits before calling the next stored procedure in the following lines.
                // A negative return value from the cache build aborts the load with a general
                // Exception before any file data is read; zero or positive values let it continue.
                if (returnValue < 0)
                    throw new Exception("There was a problem building lesson digest data");

                var bundle = await db.StoredProcedures.PTD_GetFileBundle(timetableId);

                data.Settings = bundle.GetResult<Model.TDArchive.TDArchive>().ToArray();
                data.Days = bundle.GetResult<Model.TDArchive.TDS_DaysArchive>().ToArray();
                data.Periods = bundle.GetResult<Model.TDArchive.TDS_PeriodsArchive>().ToArray();
                data.Sessions = bundle.GetResult<Model.TDArchive.TDS_YardDutySessionsArchive>().ToArray();

                data.Timeframes = bundle.GetResult<Model.TDArchive.TimeframeArchive>().ToArray();
                data.Meetings = bundle.GetResult<Model.TDArchive.TDS_MeetingsArchive>().ToArray();
                data.Classes = bundle.GetResult<Model.TDArchive.TDS_ClassesArchive>().ToArray();
                data.Courses = bundle.GetResult<Model.TDArchive.TDS_CoursesArchive>().ToArray();
                data.ClassGroups = bundle.GetResult<Model.TDArchive.TDS_ClassGroupsArchive>().ToArray();
                data.RollClasses = bundle.GetResult<Model.TDArchive.TDS_RollClassesArchive>().ToArray();
                data.MRCGs = bundle.GetResult<Model.TDArchive.TDS_MRCGArchive>().ToArray();
                data.Rooms = bundle.GetResult<Model.TDArchive.TDS_RoomsArchive>().ToArray();
                data.Areas = bundle.GetResult<Model.TDArchive.TDS_YardDutyAreasArchive>().ToArray();
                data.Faculties = bundle.GetResult<Model.TDArchive.TDS_FacultiesArchive>().ToArray();
                data.FacultyGroups = bundle.GetResult<Model.TDArchive.TDS_FacultyGroupsArchive>().ToArray();
                data.FacultyTeachers = bundle.GetResult<Model.TDArchive.TDS_FacultyTeachersArchive>().ToArray();

                // Teachers come back as OrganiserTeacher, the same type the calendar file bundle
                // uses, rather than an archive type.
                data.Teachers = bundle.GetResult<OrganiserTeacher>().ToArray();
                data.Students = bundle.GetResult<Model.TDArchive.TDS_StudentsArchive>().ToArray();

                data.Lessons = bundle.GetResult<Model.TDArchive.TDS_StudentLessonsArchive>().ToArray();
                // Timetable rows share the DO_GetLessonDigestResult type with DO_GetLessonDigest,
                // which is what lets GetLessonDigest wrap them with the same LessonDigest
                // constructor used in GetDigestData.
                data.Timetable = bundle.GetResult<DBData.Primary.SPModels.DO_GetLessonDigestResult>().ToArray();

                data.YardDutyUnavailables = bundle.GetResult<Model.TDArchive.TDS_TeacherYardDutyUnavailablesArchive>().ToArray();
                data.PeriodsUnavailable = bundle.GetResult<Model.TDArchive.TDS_TeacherUnavailablesArchive>().ToArray();
                data.RoomUnavailable = bundle.GetResult<Model.TDArchive.TDS_RoomUnavailablesArchive>().ToArray();

                data.YardDuties = bundle.GetResult<Model.TDArchive.TDS_YardDutiesArchive>().ToArray();
            }

            return data;
        }
    }
}
