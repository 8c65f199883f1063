using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.IOMapping;
using static SelteRia.Model.Stateful;
using SelteRia.Model.TDArchive;
using static SelteRia.Model.TDS_SystemFileDetails;
using ZenvaFen;
using ZenvaFen.Azure;
using ZenvaFen.Security;
using LoadAdjustment = SelteRia.Model.IOMapping.LoadAdjustment;
using TeacherAbsence = SelteRia.Model.IOMapping.TeacherAbsence;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<SelteRia.Model.DOF, DOFFileReaderWriter>
    {
        #region File publishing internalised

        /// <summary>
        /// Each call runs only one stage, then stores the next status. The switch is re-entered
        /// once per stage, so a failed run resumes at the stage it stopped on. Nothing stays in
        /// memory between calls, so the calendar is fetched again on every call.
        /// </summary>
        protected override async Task PublishInternal(DOFFileReaderWriter readerWriter)
        {
            Calendar calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);

            switch (DataContainer.PublishStatus.Value)
            {
                // The first call only moves the file into the first real stage. No data is
                // imported until the next call.
                case CurrentStatus.WaitingForBackground:
                    await SetFileStatus(CurrentStatus.PublishingSettings, "...");
                    break;
                case CurrentStatus.PublishingSettings:
                    // The final true is the same flag that PartialImport passes as
                    // EmergencyTeacherDetails. A full publish always imports that part of the
                    // settings.
                    await ProcessImportSettings(calendar.ID, readerWriter.ReadSettings(), true);
                    await SetFileStatus(CurrentStatus.PublishingCycleDates, "...");
                    break;
                case CurrentStatus.PublishingCycleDates:
                    await ProcessImportCalendarDayEdit(readerWriter.ReadCycleDates(), calendar.ID);
                    // This runs after the file's cycle dates are imported, so any start date the
                    // file supplies is already present. The lesson digest is built from the dates
                    // as they are after this step.
                    await CalendarDayEditData.AddDefaultCycleStartDate(calendar.ID, UserContext);
                    await BuildLessonDigest(calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingAbsenceReason, "...");
                    break;
                case CurrentStatus.PublishingAbsenceReason:
                    await ProcessImportAbsenceReasons(readerWriter.ReadAbsenceReasons(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingCancelReason, "...");
                    break;

                case CurrentStatus.PublishingCancelReason:
                    await ProcessImportCancelReasons(readerWriter.ReadCancelReasons(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingAvailabilityReason, "...");
                    break;

                case CurrentStatus.PublishingAvailabilityReason:
                    await ProcessImportAvailabilityReasons(readerWriter.ReadRoomAvailabilityReasons(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingBulletins, "...");
                    break;

                case CurrentStatus.PublishingBulletins:
                    await ProcessImportBulletins(readerWriter.ReadBulletins(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingEmergencyTeachers, "...");
                    break;

                case CurrentStatus.PublishingEmergencyTeachers:
                    // The emergency teacher ID lookup is a local value, so the availability import
                    // that needs it must run in this same stage. If it were split into its own
                    // stage, the lookup would be gone by the next call.
                    var emTeacherIdLookup = await ProcessImportEmergencyTeachers(readerWriter.ReadEmergencyTeachers(), calendar.ID);
                    await ProcessImportEmTeachersAvailablility(readerWriter.ReadDates(), emTeacherIdLookup, calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingTeacher, "...");
                    break;

                case CurrentStatus.PublishingTeacher:
                    await ProcessImportDailyTeachers(readerWriter.ReadTeachers(), readerWriter.ReadTeacherArchives(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingUnsupervisedClasses, "...");
                    break;

                case CurrentStatus.PublishingUnsupervisedClasses:
                    await ProcessImportUnsupervisedClasses(readerWriter.ReadUnsupervisedClasses(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingLessonCancellation, "...");
                    break;

                case CurrentStatus.PublishingLessonCancellation:
                    // The cancellation reason lookup is rebuilt from the file in every stage that
                    // needs it, because no lookup survives from the stage that imported the
                    // reasons.
                    await ProcessImportLessonCancellations(readerWriter.ReadDates(), await GetCancellationReasonLookup(readerWriter.ReadCancelReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingYDCancellation, "...");
                    break;

                case CurrentStatus.PublishingYDCancellation:
                    await ProcessImportYardDutyCancellations(readerWriter.ReadDates(), await GetCancellationReasonLookup(readerWriter.ReadCancelReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivity, "...");
                    break;

                case CurrentStatus.PublishingActivity:
                    // Activities need all three reason lookups. The stages that import those
                    // reasons must therefore run before this one.
                    await ProcessImportActivities(readerWriter.ReadActivities(),
                            await GetAbsenceReasonLookup(readerWriter.ReadAbsenceReasons()),
                            await GetCancellationReasonLookup(readerWriter.ReadCancelReasons()),
                            await GetAvailabilityReasonLookup(readerWriter.ReadRoomAvailabilityReasons()),
                            calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityDay, "...");
                    break;

                case CurrentStatus.PublishingActivityDay:
                    await ProcessImportActivityDay(readerWriter.ReadActivityDays(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityPeriod, "...");
                    break;

                case CurrentStatus.PublishingActivityPeriod:
                    await ProcessImportActivityTimeframe(readerWriter.ReadActivityPeriods(), readerWriter.ReadActivityYardDuties(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityRollClass, "...");
                    break;

                case CurrentStatus.PublishingActivityRollClass:
                    await ProcessImportActivityRollClass(readerWriter.ReadActivityRollClasses(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityRoom, "...");
                    break;

                case CurrentStatus.PublishingActivityRoom:
                    await ProcessImportActivityRoom(readerWriter.ReadActivityRooms(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityTeacher, "...");
                    break;


                case CurrentStatus.PublishingActivityTeacher:
                    await ProcessImportActivityTeacher(readerWriter.ReadActivityTeachers(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityTeacherRoomLink, "...");
                    break;

                case CurrentStatus.PublishingActivityTeacherRoomLink:
                    await ProcessImportActivityTeacherRoomLink(readerWriter.ReadActivityTeacherRoomLinks(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityStudent, "...");
                    break;

                case CurrentStatus.PublishingActivityStudent:
                    await ProcessImportActivityStudent(readerWriter.ReadActivityStudents(), readerWriter.ReadActivityTeacherRoomLinks(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingActivityProcess, "...");
                    break;

                case CurrentStatus.PublishingActivityProcess:
                    // This step runs only after every activity sub-section (days, periods, roll
                    // classes, rooms, teachers, links, students) has been imported.
                    await FinaliseDOActivityImport(calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingNotices, "...");
                    break;

                case CurrentStatus.PublishingNotices:
                    await ProcessImportNotices(readerWriter.ReadNotices(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingLoadAdjust, "...");
                    break;

                case CurrentStatus.PublishingLoadAdjust:
                    await ProcessImportLoadAdjustments(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingAttendanceChange, "...");
                    break;

                case CurrentStatus.PublishingAttendanceChange:
                    await ProcessImportAttendanceChanges(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingTeacherAbsence, "...");
                    break;

                case CurrentStatus.PublishingTeacherAbsence:
                    await ProcessImportTeacherAbsences(readerWriter.ReadDates(), await GetAbsenceReasonLookup(readerWriter.ReadAbsenceReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingTeacherReplacement, "...");
                    break;

                case CurrentStatus.PublishingTeacherReplacement:
                    await ProcessImportTeacherReplacements(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingRoomAvailability, "...");
                    break;

                case CurrentStatus.PublishingRoomAvailability:
                    await ProcessImportRoomAvailabilities(readerWriter.ReadDates(), await GetAvailabilityReasonLookup(readerWriter.ReadRoomAvailabilityReasons()), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingRoomEdits, "...");
                    break;

                case CurrentStatus.PublishingRoomEdits:
                    await ProcessImportRoomEdits(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingRoomReplacement, "...");
                    break;

                case CurrentStatus.PublishingRoomReplacement:
                    await ProcessImportRoomReplacements(readerWriter.ReadDates(), calendar.ID);
                    await SetFileStatus(CurrentStatus.PublishingCleanup, "...");
                    break;

                // DAILY ORGANISER CLEANUP
                case CurrentStatus.PublishingCleanup:
                    // The status returns to Normal only after cleanup finishes. A failure here
                    // leaves the file at PublishingCleanup, so the cleanup is retried on the next
                    // call.
                    await FinaliseDOImport(calendar.ID);
                    
                    await SetFileStatus(CurrentStatus.Normal, "...");
                    break;

                default:
                    // Any status that is not a publishing stage restarts the sequence from the
                    // beginning.
                    await SetFileStatus(CurrentStatus.WaitingForBackground, "...");
                    break;
            }
        }

        /// <summary>
        /// The publish is restarted from the first stage by setting WaitingForBackground and
        /// queueing the file for the background worker. If no row matches the file ID, nothing is
        /// queued.
        /// </summary>
        public override async Task RemovePublishAction()
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var file = await db.DOFs.FirstOrDefaultAsync(p => p.ID.Equals(FileID));

                if (file is not null)
                {
                    file.PublishStatus = (int)CurrentStatus.WaitingForBackground;
                    file.StatusMessage = "Waiting to Start import...";

                    await db.SaveChangesAsync();

                    // Queued on the publishing queue in the same "Publish:{database}:{FileType}:{FileID}"
                    // form as DataFileManager's requeue.
                    string dbName;
                    using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext()) dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == file.SchoolID)).Database;
                    await Business.ServiceBus.SendMessage(ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Publishing", ""), $"Publish:{dbName}:{FileType}:{FileID}", DateTime.UtcNow, _logger);
                }
            }
        }

        /// <summary>
        /// CurrentDate is read by Export. When it is set, the day descriptors repeat for that
        /// single date rather than covering the whole calendar.
        /// </summary>
        public async Task <byte[]> Get(DateTime? currentDate = null)
        {
            CurrentDate = currentDate;
            return await base.Get();
        }


        /// <summary>
        /// Sections are written in the same order the publish stages read them. Reason lists are
        /// fetched once and reused by the later sections that refer to them.
        /// </summary>
        protected override async Task<byte[]> Export(DOFFileReaderWriter readerWriter) 
        {
            Calendar calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);
            await readerWriter.WriteSettings(calendar, UserContext);

            var cycleDates = await SelteRia.Business.DailyOrganiser.CalendarDayEditData.GetRaw(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteCycleDates(cycleDates);

            var absenceReasons = await SelteRia.Business.DailyOrganiser.AbsenceReasonData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteAbsenceReasons(absenceReasons);

            var cancelReasons = await SelteRia.Business.DailyOrganiser.CancelReasonData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteCancelReasons(cancelReasons);


            var availabilityReasons = await SelteRia.Business.DailyOrganiser.RoomAvailabilityReasonData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteRoomAvailabilityReasons(availabilityReasons);


            var bulletins = await SelteRia.Business.DailyOrganiser.BulletinData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteBulletins(bulletins.ToList());
            //Order these incase there is restrictions to order for Auto Generated Ids
            var emergencyTeachers = await SelteRia.Business.DailyOrganiser.EmergencyTeacherData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            // Rows are sorted by ID so that their order in the file follows creation order.
            await readerWriter.WriteEmergencyTeachers(emergencyTeachers.OrderBy(p => p.ID));

            List<DailyTeacher?> allDailyTeachers;
            List<Teacher?> allTeachers;
            List<SelteRia.Model.Daily.DailyTeacherArchive?> allDailyTeachersArchive;
            List<SelteRia.Model.TDArchive.TDS_TeacherArchive?> allTeachersArchive;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.DailyTeachers
                            where p.CalendarID.Equals(DataContainer.CalendarID)
                            select new DailyTeacher(p);

                allDailyTeachers = await query.ToListAsync();


                var query1 = from p in db.Teachers
                             where p.CalendarID.Equals(DataContainer.CalendarID)
                             select new Teacher(p);

                allTeachers = await query1.ToListAsync();


                var query2 = from p in db.DailyTeacherArchive
                             where p.CalendarID.Equals(DataContainer.CalendarID)
                             select new SelteRia.Model.Daily.DailyTeacherArchive(p);

                allDailyTeachersArchive = await query2.ToListAsync();


                var query3 = from p in db.TeacherArchive
                             where p.CalendarID.Equals(DataContainer.CalendarID)
                             select new SelteRia.Model.TDArchive.TDS_TeacherArchive(p);

                allTeachersArchive = await query3.ToListAsync();
            }
            // Only the teachers and archives that this method selects from the four sets are
            // written.
            SelteRia.Model.Daily.DailyTeacher.GetExportTeacherSetsFrom(allDailyTeachers, allTeachers, allDailyTeachersArchive, allTeachersArchive, out var usedDailyTeachers, out var usedDailyTeacherArchives);

            await readerWriter.WriteTeachers(usedDailyTeachers);
            await readerWriter.WriteTeacherArchives(usedDailyTeacherArchives);

            var unsupervisedClasses = await SelteRia.Business.DailyOrganiser.LessonCancelData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID) && p.LessonCancelType == LessonCancel.LessonCancelTypeOption.UnsupervisedClass));
            // Each ID map gives a record its 1-based position in the list. For example, IDs [40,
            // 17, 93] become 40→1, 17→2, 93→3. The file refers to records by these positions, not
            // by database IDs.
            var unsupervisedClassIDMap = unsupervisedClasses.ToDictionary(p => p.ID, p => unsupervisedClasses.IndexOf(p) + 1);

            await readerWriter.WriteUnsupervisedClasses(unsupervisedClasses, null, null);

            var lessonCancels = await SelteRia.Business.DailyOrganiser.LessonCancelData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID) && p.LessonCancelType == LessonCancel.LessonCancelTypeOption.CancelledLesson));
            await readerWriter.WriteLessonCancellations(calendar, lessonCancels.ToList(), availabilityReasons, absenceReasons);

            var yardDutyCancels = await SelteRia.Business.DailyOrganiser.LessonCancelData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID) && p.LessonCancelType == LessonCancel.LessonCancelTypeOption.CancelledYardDuty));
            await readerWriter.WriteYardDutyCancellations(calendar, yardDutyCancels.ToList(), availabilityReasons, absenceReasons);

            var activityGroups = await SelteRia.Business.DailyOrganiser.ActivityGroupData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            var activityGroupIDMap = activityGroups.ToDictionary(p => p.ID, p => activityGroups.IndexOf(p) + 1);

            var activityRollClasses = await SelteRia.Business.DailyOrganiser.ActivityRollClassData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityRooms = await SelteRia.Business.DailyOrganiser.ActivityRoomData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTeachers = await SelteRia.Business.DailyOrganiser.ActivityTeacherData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTeacherActivityLinks = await SelteRia.Business.DailyOrganiser.ActivityTeacherActivityLinkData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTimeFrameDates = await SelteRia.Business.DailyOrganiser.ActivityTimeframeDateData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTimeFrameTimes = await SelteRia.Business.DailyOrganiser.ActivityTimeframeTimeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTimeFrames = await SelteRia.Business.DailyOrganiser.ActivityTimeframeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            var activityTimeFrameIDMap = activityTimeFrames.ToDictionary(p => p.ID, p => activityTimeFrames.IndexOf(p) + 1);

            var activityTimeframePeriodLinks = await SelteRia.Business.DailyOrganiser.ActivityTimeframePeriodLinkData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTodoLists = await SelteRia.Business.DailyOrganiser.ActivityTodoListData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityYardDutyAreaLinks = await SelteRia.Business.DailyOrganiser.ActivityYardDutyAreaLinkData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityStudents = await SelteRia.Business.DailyOrganiser.ActivityStudentData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activities = await SelteRia.Business.DailyOrganiser.ActivityData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            // Every activity section is keyed through activityGroupIDMap, so all of them must use
            // the same activityGroups list that built the map.
            await readerWriter.WriteActivities(activityGroupIDMap, activityGroups, activities);
            await readerWriter.WriteActivityDays(calendar, activityGroupIDMap, activities);

            await readerWriter.WriteActivityPeriods(
                                        activityGroupIDMap, activityGroups,
                                        activityTimeFrameIDMap, activityTimeFrames,
                                        activityTimeframePeriodLinks, activityTimeFrameTimes);

            await readerWriter.WriteActivityYardDuties(
                                       activityGroupIDMap, activityGroups,
                                       activityTimeFrameIDMap, activityTimeFrames,
                                       activityYardDutyAreaLinks);

            await readerWriter.WriteActivityRollClasses(activityGroupIDMap, activityGroups, activityRollClasses);
            await readerWriter.WriteActivityRooms(activityGroupIDMap, activityGroups, activityRooms);
            await readerWriter.WriteActivityTeachers(activityGroupIDMap, activityGroups, activityTeachers, activityTimeFrameTimes);
            await readerWriter.WriteActivityTeacherRoomLinks(activityTeacherActivityLinks);
            await readerWriter.WriteActivityStudents(activityGroupIDMap, activityGroups, activityStudents, activityTeacherActivityLinks, activityTodoLists);

            await readerWriter.WriteBuses(calendar);
            await readerWriter.WriteActivityBusAssignments(calendar, activityGroupIDMap, activityGroups);
            await readerWriter.WriteStudentsBusAssignments(calendar);

            var notices = await SelteRia.Business.DailyOrganiser.NoticeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteNotices(notices.ToList());

            var loadAdjustments = await SelteRia.Business.DailyOrganiser.LoadAdjustData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteLoadAdjust(loadAdjustments, ConvertLoadAdjust);

            var attendanceChanges = await SelteRia.Business.DailyOrganiser.AttendanceChangeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteAttendanceChanges(attendanceChanges);

            List<TDSCalendarDayDescriptor> calendarDescriptors;

            // With a date, only the descriptors repeated for that date are used. Without one,
            // every descriptor of the calendar is used.
            if (CurrentDate is not null)
            {
                calendarDescriptors = await TDSCalendarDayDescriptorData.GetForCalendarToRepeatForDate(
                    calendar.ID,
                    calendar.OfferedOnFriday,
                    readerWriter.CalendarCycleWeekStartDay,
                    (DateTime)CurrentDate,
                    UserContext);
            }
            else
            {
                calendarDescriptors = await TDSCalendarDayDescriptorData.GetForCalendar(calendar.ID, calendar.OfferedOnFriday, readerWriter.CalendarCycleWeekStartDay, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            }

                //Absence Periods
                var absencePeriods = await SelteRia.Business.DailyOrganiser.AbsencePeriodData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var periodsCollections = await SelteRia.Business.DailyOrganiser.CalendarData.GetPeriodsCollections(calendar.ID, UserContext);

            var teacherAbsences = await SelteRia.Business.DailyOrganiser.TeacherAbsenceData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            // The replacement sections receive this same absence map, so their links to absences
            // use the positions written in the absence section.
            var absenceIDMap = teacherAbsences.ToDictionary(p => p.ID, p => teacherAbsences.IndexOf(p) + 1);

            // ConvertAbsensePeriod changes the items as they are written. Period numbers and loads
            // in the file therefore differ from the stored ones.
            await readerWriter.WriteTeacherAbsences(calendar, calendarDescriptors, teacherAbsences.ToList(), absenceReasons, ConvertAbsensePeriod, periodsCollections);

            var teacherReplacements = await SelteRia.Business.DailyOrganiser.TeacherReplacementData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteTeacherReplacements(calendar, calendarDescriptors, teacherReplacements.ToList(), teacherReplacements.ToDictionary(p => p.ID, p => teacherReplacements.IndexOf(p) + 1), teacherAbsences.ToList(), absenceIDMap);

            var roomAvailabilities = await SelteRia.Business.DailyOrganiser.RoomAvailabilityData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteRoomAvailabilities(calendar, calendarDescriptors, roomAvailabilities.ToList(), availabilityReasons);

            var roomEdits = await SelteRia.Business.DailyOrganiser.RoomEditData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteRoomEdits(calendar, calendarDescriptors, roomEdits.ToList());

            var roomReplacements = await SelteRia.Business.DailyOrganiser.RoomReplacementData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteRoomReplacements(calendar, calendarDescriptors, roomReplacements.ToList(), roomReplacements.ToDictionary(p => p.ID, p => roomReplacements.IndexOf(p) + 1), teacherAbsences.ToList(), absenceIDMap);

            return await GetFileData();
        }

        /// <summary>
        /// The whole body runs while the intensive-processing lock is held. The finally block
        /// always releases the lock, even when an error is caught and logged.
        /// </summary>
        protected override async Task DepublishInternal()
        {
            Exception exception = null;
            bool done = false;
            int tryCount = 5;
            int schoolId = 0;

            await SetFileStatusInternal(CurrentStatus.Processing, "Depublishing Daily Organiser ..");

            try
            {
                try
                {
                    await FileManager.LockIntensiveProcessing();

                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Allows 300 seconds per command.
                        db.Database.SetCommandTimeout(300);
                        // A SqlException uses up one of five attempts. After the fifth failure the
                        // loop ends without an exception, and the status is still set to Normal.
                        while (!done && tryCount > 0) // Retry for deadlock
                        {
                            try
                            {
                                foreach (int sId in db.DOFs.Where(p => p.ID.Equals(FileID)).Select(p => p.SchoolID))
                                {
                                    schoolId = sId;
                                };
                                await db.SaveChangesAsync();
                                done = true;
                            }
                            catch (SqlException)
                            {
                                tryCount--;
                            }
                        }
                    }

                    await SetFileStatusInternal(CurrentStatus.Normal, "...");
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                if (exception is not null)
                {
                    // The error is logged and shown as a status instead of being thrown. Callers
                    // see the failure only through the Error status.
                    LogException(string.Format("An error occurred while depublishing: {0}\n{1}", exception.Message, exception.StackTrace));
                    await SetFileStatusInternal(CurrentStatus.Error, "An error occurred, please retry depublishing");
                }
            }
            finally
            {
                await FileManager.UnlockIntensiveProcessing();
            }
        }

        #endregion
        #region CRUD

        /// <summary>
        /// Creates the database row and, when needed, stores the contents in cloud storage. The
        /// row's own FileData is left empty.
        /// </summary>
        public override async Task<SelteRia.Model.DOF> New(
            int schoolId, 
            int folderId, 
            string fileName, 
            string displayName,
            byte[] fileData, 
            string fileHash,
            Guid? storageToken,
            FileVersion fileVersion)
        {
            NORLAVEX_Folder folder = await Business.FolderData.GetFolder(folderId, UserContext);

            // The file-count limit depends on the folder. Plain working folders count against the
            // raw-file limit, published or archive folders count against the app-file limit, and a
            // recycled folder that is neither published nor archived is not checked.
            if (!folder.Published && !folder.Recycled && !folder.Archive)
            {
                await Business.SystemIO.EnsureWontExceedMaxRawFiles(schoolId, UserContext, 1);
            }
            else if (folder.Published || folder.Archive)
            {
                await Business.SystemIO.EnsureWontExceedMaxAppFiles(schoolId, UserContext, 1);
            }

            CheckFileVersion(fileVersion);

            SelteRia.DBData.Primary.Model.DOF file;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Passing 0 as the file ID means no existing row is excluded from the
                // duplicate-name check.
                file = new SelteRia.DBData.Primary.Model.DOF()
                {
                    SchoolID = schoolId,
                    Name = fileName,
                    // For dupe files we serialize the displayname so we need to be unique
                    DisplayName = GetTargetName(0, displayName, folderId),
                    FileData = new byte[] { },
                    FolderID = folderId,
                    Status = (int)CurrentStatus.Processing,
                    StatusMessage = "Publishing Daily Organiser Data...",
                    Version = (int)(GetExtensionVersion(System.IO.Path.GetExtension(fileName)) ?? fileVersion),
                    CreatedBy = UserContext,
                    CreatedOn = ZenvaFen.DatesAndTimes.Now,
                    EditedBy = UserContext,
                    EditedOn = ZenvaFen.DatesAndTimes.Now,
                    NeedsPublish = false,
                    PublishedBy = UserContext,
                    FileHash = fileHash ?? Security.GenerateMD5Hash(fileData),
                    StorageToken = storageToken ?? Guid.NewGuid()
                };

                // The blob is uploaded only when no storage token was supplied and there is data.
                // A supplied token means the contents already exist under that token. Empty data
                // uploads nothing, even though a new token is still recorded.
                if (!storageToken.HasValue && fileData.Length > 0)
                {
                    await StorageManagement.SetSchoolPermenantBlob(file.SchoolID, file.StorageToken.ToString(), fileData, await Business.AzureStorage.GetConnString(file.SchoolID));
                }

                db.DOFs.Add(file);

                bool saved = false;
                while (!saved)
                {
                    try
                    {
                        await db.SaveChangesAsync();
                        saved = true;
                    }
                    catch (SqlException ex)
                    {
                        // SQL error 1205 is a deadlock victim, and the save is retried without
                        // limit. Any other SQL error is rethrown.
                        if (ex.Number == 1205)
                        {
                            // Retry on Dead Lock
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }

            await SetFile(new SelteRia.Model.DOF(file));

            return DataContainer;
        }

        /// <summary>
        /// Subscribers learn of the change from the change log written after the save. The final
        /// return reloads the file by ID (and its data from storage), so it reflects what was saved.
        /// </summary>
        protected override async Task<SelteRia.Model.DOF?> UpdateInternal()
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Below helped with timeout and throttling
                db.Database.SetCommandTimeout(300);
                // The row is tracked, not read-only, because its fields are assigned and saved
                // below.
                var file = await db.DOFs.FirstOrDefaultAsync(p => p.ID.Equals(DataContainer.ID)); // No Readonly as may need updating

                if (file is not null)
                {
                    // Subscribers hear of the change through the change log written below, which
                    // this product's subscriptions read (Message_Center form: DOFFileManager.2.Foreign.cs).

                    file.Name = DataContainer.Name;
                    file.DisplayName = DataContainer.DisplayName;
                    file.FileData = DataContainer.FileData;
                    file.StorageToken = DataContainer.StorageToken;
                    file.FileHash = DataContainer.FileHash;
                    file.FolderID = DataContainer.FolderID;
                    file.NeedsPublish = DataContainer.NeedsPublish;
                    file.Status = (int)DataContainer.Status;
                    file.StatusMessage = DataContainer.StatusMessage;
                    file.EditedBy = UserContext;
                    file.EditedOn = ZenvaFen.DatesAndTimes.Now;

                    bool updated = false;
                    while (!updated)
                    {
                        try
                        {
                            await db.SaveChangesAsync();
                            updated = true;
                        }
                        catch (DbUpdateConcurrencyException ex)
                        {
                            // A failure to open the connection is rethrown. Other concurrency
                            // failures detach every tracked entity and save again.
                            if(ex.Message.Contains("The underlying provider failed on Open"))
                            {
                                throw;
                            }
                            else
                            {
                                db.ChangeTracker.Clear();
                            }
                        }
                    }

                    await Log.MultiLog(Log.Operation.Edit, Log.DataType.DOF, "ID", "{DisplayName}", "Name", "Name", [file], UserContext);
                }

                return await LoadDataContainer();
            }
        }

        /// <summary>
        /// This is a soft delete. The row stays with Deleted set, and the recycled fields record
        /// who deleted it and when.
        /// </summary>
        protected override async Task DeleteInternal()
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(300);
                SelteRia.DBData.Primary.Model.DOF file = await db.DOFs.FirstOrDefaultAsync(p => p.ID.Equals(FileID));

                if (file is not null)
                {
                    // Several rows can share one storage token. The blob is removed only when no
                    // other undeleted row still uses it, so files that share it keep their
                    // contents.
                    if (file.StorageToken.HasValue && !db.DOFs.Any(a => a.StorageToken == file.StorageToken && a.ID != file.ID && !a.Deleted))
                    {
                        await StorageManagement.DeleteSchoolPermenantBlob(file.SchoolID, file.StorageToken.ToString(), await Business.AzureStorage.GetConnString(file.SchoolID));
                    }

                    file.RecycledBy = UserContext;
                    file.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    file.Deleted = true;

                    await db.SaveChangesAsync();

                    await Log.MultiLog(Log.Operation.Delete, Log.DataType.DOF, "ID", "{DisplayName}", "Name", "Name", new SelteRia.DBData.Primary.Model.DOF[] { file }, UserContext);
                }
            }
        }
        #endregion
        #region Helper functions

        /// <summary>
        /// Returns a display name that is unique in the folder, ignoring the row with fileId. For
        /// example, "Term.dof" becomes "Term (1).dof", then "Term (2).dof". Each candidate is built
        /// from the original name, so suffixes never stack.
        /// </summary>
        private string GetTargetName(int fileId, string name, int folderId)
        {
            string targetName = name;

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                int nameCounter = 0;
                bool found = false;

                while (!found)
                {
                    bool foundWithName = db.DOFs.Where(p => p.FolderID.Equals(folderId) && !p.ID.Equals(fileId) && p.DisplayName.Equals(targetName)).Any();

                    if (foundWithName)
                    {
                        nameCounter += 1;

                        targetName = string.Format("{0} ({1}){2}", System.IO.Path.GetFileNameWithoutExtension(name), nameCounter, System.IO.Path.GetExtension(name));
                    }
                    else
                    {
                        found = true;
                    }
                }
            }

            return targetName;
        }

        /// <summary>
        /// Stored counts are ten times the value the file holds. For example, a stored 30 is
        /// written as 3.
        /// </summary>
        private void ConvertLoadAdjust(IEnumerable<LoadAdjustment> items)
        {
            foreach (var item in items)
            {
                item.Count = item.Count / 10;
            }
        }

        /// <summary>
        /// Converts a 1-based position in the full period list into a 1-based position among
        /// enabled periods sorted by Order. For example, with periods A (enabled), B (disabled) and
        /// C (enabled), period 3 (C) becomes 2. Items whose period number has no match are left
        /// unchanged, including their load.
        /// </summary>
        private void ConvertAbsensePeriod(IEnumerable<TeacherAbsence> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
        {
            foreach (var item in items)
            {
                var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

                var periodData = periods.Select((a, i) => new { Index = i + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

                if (periodData is not null)
                {
                    item.PeriodNo = periods.Where(a => a.IsEnabled.Equals((byte)1)).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
                    // Load is stored at ten times the value the file holds, the same as the load
                    // adjustment count.
                    item.Load = item.Load / 10;
                }
            }
        }
        #endregion
    }
}
