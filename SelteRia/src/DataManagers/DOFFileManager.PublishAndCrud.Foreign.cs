/*
 * Exports one calendar's Daily Organiser data into a file through a reader/writer, imports chosen
 * sections from another file into this file's calendar, and builds a change notice for
 * subscribers. PartialImport opens a second manager on the source file, checks every requested
 * option against what the destination calendar permits, then runs the import steps in a fixed
 * order. Export writes settings, cycle dates, reason lists, teachers, cancellations, activities,
 * buses, notices, load adjustments, attendance changes, absences, replacements and room data in
 * one sequence. Along the way it builds 1-based ID maps so that later sections can refer to
 * earlier rows by position. Every query is filtered on DataContainer.CalendarID, and the writer's
 * content is returned through GetFileData at the end.
 */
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
        // Moved unchanged from DOFFileManager.PublishAndCrud.cs: PartialImport, which nothing calls, written on a
        // CalendarData.CheckPartialImport this product lacks; and the Message_Center subscriber
        // notification that UpdateInternal sent before saving (shown as the lines it held).
        /// <summary>
        /// Imports only the chosen sections from another file into this file's calendar. The source
        /// file supplies the data, and this file's ID picks the calendar.
        /// </summary>
        public async Task PartialImport(int sourceFileId, DO_ImportOptions options)
        {
            // The source manager gets this instance's user context, session and logger, and its
            // reader/writer supplies every section read below; this instance's FileID only selects
            // the destination calendar.
            DOFFileManager sourceFile = new DOFFileManager(sourceFileId, true, UserContext, AuthenticationSession, _logger);
            DOFFileReaderWriter readerWriter = await sourceFile.GetReaderWriter();
            Calendar calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);

            // possibleOptions holds one flag per section saying whether that section may be
            // imported. All of the checks below run before any import step, so a rejected option
            // throws before anything is read from the source file.
            var possibleOptions = await CalendarData.CheckPartialImport(calendar.ID);

            // A check throws only when the caller asked for a section that possibleOptions rules
            // out; an option left false is never rejected. Example:
            // possibleOptions.CalendarSettings false and options.CalendarSettings true throws,
            // while false in both passes.
            if (!possibleOptions.CalendarSettings && options.CalendarSettings)
            {
                throw new InvalidOperationException("Calendar Settings is an invalid import option as there is existing data");
            }
            if (!possibleOptions.TeacherAbsenceReasons && options.TeacherAbsenceReasons)
            {
                throw new InvalidOperationException("Teacher Absence Reasons are an invalid import option as there is existing data");
            }
            if (!possibleOptions.LessonCancellationReasons && options.LessonCancellationReasons)
            {
                throw new InvalidOperationException("Lesson Cancellation Reasons are an invalid import option as there is existing data");
            }
            if (!possibleOptions.RoomAvailabilityReasons && options.RoomAvailabilityReasons)
            {
                throw new InvalidOperationException("Room Availability Reasons are an invalid import option as there is existing data");
            }
            if (!possibleOptions.EmergencyTeacherDetails && options.EmergencyTeacherDetails)
            {
                throw new InvalidOperationException("Emergency Teacher Details are an invalid import option as there is existing data");
            }
            if (!possibleOptions.UnsupervisedClasses && options.UnsupervisedClasses)
            {
                throw new InvalidOperationException("Unsupervised Classes are an invalid import option as there is existing data");
            }
            if (!possibleOptions.TeacherDetails && options.TeacherDetails)
            {
                throw new InvalidOperationException("Techer details are an invalid import option as there is existing data");
            }

            // Settings are read and processed when either calendar settings or emergency teacher
            // details are chosen, and the third argument passes along whether emergency teachers
            // were requested. Cycle dates are imported only when calendar settings themselves are
            // chosen.
            if (options.CalendarSettings || options.EmergencyTeacherDetails)
            {
                await ProcessImportSettings(calendar.ID, readerWriter.ReadSettings(), options.EmergencyTeacherDetails);

                if (options.CalendarSettings)
                {
                    await ProcessImportCalendarDayEdit(readerWriter.ReadCycleDates(), calendar.ID);
                }
            }

            // The remaining sections run one after another in this order, each awaited, so an
            // exception in one stops every section after it.
            if (options.TeacherAbsenceReasons)
            {
                await ProcessImportAbsenceReasons(readerWriter.ReadAbsenceReasons(), calendar.ID);
            }
            if (options.LessonCancellationReasons)
            {
                await ProcessImportCancelReasons(readerWriter.ReadCancelReasons(), calendar.ID);
            }
            if (options.RoomAvailabilityReasons)
            {
                await ProcessImportAvailabilityReasons(readerWriter.ReadRoomAvailabilityReasons(), calendar.ID);
            }
            if (options.EmergencyTeacherDetails)
            {
                await ProcessImportEmergencyTeachers(readerWriter.ReadEmergencyTeachers(), calendar.ID);
            }
            if (options.UnsupervisedClasses)
            {
                await ProcessImportUnsupervisedClasses(readerWriter.ReadUnsupervisedClasses(), calendar.ID);
            }
            if (options.TeacherDetails)
            {
                // Teacher import makes three calls in sequence: daily teachers together with their
                // archives, then ImportTeachersForCalendar with null as its second argument, then
                // ProcessImportTeacherUncounted for the same calendar.
                await ProcessImportDailyTeachers(readerWriter.ReadTeachers(), readerWriter.ReadTeacherArchives(), calendar.ID);
                await CalendarData.ImportTeachersForCalendar(calendar.ID, null, UserContext);
                await ProcessImportTeacherUncounted(calendar.ID);
            }
        }

        // UpdateInternal, before the row was changed:
        private async Task NotifyMessageCenter(SelteRia.DBData.Primary.Model.DOF file)
        {
                    // The team names the receiving group: GroupCode "TDS", the
                    // DailyOrganiser_Affected ID type, the school as parent team and 0 as the
                    // child team.
                    Message_Center.Models.TDS_Team team = new Message_Center.Models.TDS_Team()
                    {
                        ChildTeam_ID = 0,
                        GroupCode = "TDS",
                        IdCode = (int)Message_Center.Models.TDS_Team.IDTypes.DailyOrganiser_Affected,
                        ParentTeam_ID = DataContainer.SchoolID
                    }; // Does not need to be within a using as it is controlled with-in

                    // Sends the change for this file to subscribers of the calendar Daily
                    // Organiser file type; DataContainer.ID fills both ID arguments.
                    await Messages.NofityChangesToSubscribers(
                        new Message_Center.Models.TDS_SenderDetail(file),
                        team,
                        Subscriptions.DateAffectsType.Calendar_DailyOrganiser_File,
                        DataContainer.ID, DataContainer.ID,                       
                        UserContext);
                    
        }
    
        // Moved unchanged from DOFFileManager.PublishAndCrud.cs: the section export, written on business-list writer forms
        // (WriteSettings(calendar, user), XData.Get(UserContext, predicate)) this product lacks, and ConvertAbsensePeriod,
        // which only it calls (TDS_PeriodsArchive.IsEnabled exists nowhere).
        /// <summary>
        /// Sections are written in the same order the publish stages read them. Reason lists are
        /// fetched once and reused by the later sections that refer to them.
        /// </summary>
        protected override async Task<byte[]> Export(DOFFileReaderWriter readerWriter) 
        {
            // The calendar is looked up from this file's ID and passed on to every later writer
            // that takes calendar data: settings, cancellations, activity days, buses, absences
            // and room sections.
            Calendar calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);
            await readerWriter.WriteSettings(calendar, UserContext);

            // Each Get call takes a factory that receives a min and max date and returns a
            // predicate. These factories ignore both dates and filter only on
            // DataContainer.CalendarID.
            var cycleDates = await SelteRia.Business.DailyOrganiser.CalendarDayEditData.GetRaw(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteCycleDates(cycleDates);

            // absenceReasons is kept after it is written, because the lesson cancellation, yard
            // duty cancellation and teacher absence writers take it again below.
            var absenceReasons = await SelteRia.Business.DailyOrganiser.AbsenceReasonData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteAbsenceReasons(absenceReasons);

            var cancelReasons = await SelteRia.Business.DailyOrganiser.CancelReasonData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteCancelReasons(cancelReasons);


            // availabilityReasons is likewise reused by both cancellation writers and by
            // WriteRoomAvailabilities.
            var availabilityReasons = await SelteRia.Business.DailyOrganiser.RoomAvailabilityReasonData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteRoomAvailabilityReasons(availabilityReasons);


            var bulletins = await SelteRia.Business.DailyOrganiser.BulletinData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteBulletins(bulletins.ToList());
            //Order these incase there is restrictions to order for Auto Generated Ids
            var emergencyTeachers = await SelteRia.Business.DailyOrganiser.EmergencyTeacherData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteEmergencyTeachers(emergencyTeachers.OrderBy(p => p.ID));

            List<DailyTeacher?> allDailyTeachers;
            List<Teacher?> allTeachers;
            List<SelteRia.Model.Daily.DailyTeacherArchive?> allDailyTeachersArchive;
            List<SelteRia.Model.TDArchive.TDS_TeacherArchive?> allTeachersArchive;

            // All four teacher sets are loaded inside one context and wrapped in model objects,
            // and the context is disposed before the sets are combined.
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
            // GetExportTeacherSetsFrom chooses, from the four lists, which daily teachers and
            // archives go into the file; only its two out lists are written.
            SelteRia.Model.Daily.DailyTeacher.GetExportTeacherSetsFrom(allDailyTeachers, allTeachers, allDailyTeachersArchive, allTeachersArchive, out var usedDailyTeachers, out var usedDailyTeacherArchives);

            await readerWriter.WriteTeachers(usedDailyTeachers);
            await readerWriter.WriteTeacherArchives(usedDailyTeacherArchives);

            var unsupervisedClasses = await SelteRia.Business.DailyOrganiser.LessonCancelData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID) && p.LessonCancelType == LessonCancel.LessonCancelTypeOption.UnsupervisedClass));
            var unsupervisedClassIDMap = unsupervisedClasses.ToDictionary(p => p.ID, p => unsupervisedClasses.IndexOf(p) + 1);

            await readerWriter.WriteUnsupervisedClasses(unsupervisedClasses, null, null);

            // Lesson cancellations, yard duty cancellations and unsupervised classes all come from
            // LessonCancelData and are split by LessonCancelType, so each row lands only in the
            // section matching its type.
            var lessonCancels = await SelteRia.Business.DailyOrganiser.LessonCancelData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID) && p.LessonCancelType == LessonCancel.LessonCancelTypeOption.CancelledLesson));
            await readerWriter.WriteLessonCancellations(calendar, lessonCancels.ToList(), availabilityReasons, absenceReasons);

            var yardDutyCancels = await SelteRia.Business.DailyOrganiser.LessonCancelData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID) && p.LessonCancelType == LessonCancel.LessonCancelTypeOption.CancelledYardDuty));
            await readerWriter.WriteYardDutyCancellations(calendar, yardDutyCancels.ToList(), availabilityReasons, absenceReasons);

            var activityGroups = await SelteRia.Business.DailyOrganiser.ActivityGroupData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            // Each ID map sends a row's ID to its 1-based position in its list. Example: groups
            // with IDs 17, 42 and 9 map to 1, 2 and 3. ToDictionary throws on a repeated ID, and
            // IndexOf searches the list once for each row.
            var activityGroupIDMap = activityGroups.ToDictionary(p => p.ID, p => activityGroups.IndexOf(p) + 1);

            var activityRollClasses = await SelteRia.Business.DailyOrganiser.ActivityRollClassData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityRooms = await SelteRia.Business.DailyOrganiser.ActivityRoomData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTeachers = await SelteRia.Business.DailyOrganiser.ActivityTeacherData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTeacherActivityLinks = await SelteRia.Business.DailyOrganiser.ActivityTeacherActivityLinkData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTimeFrameDates = await SelteRia.Business.DailyOrganiser.ActivityTimeframeDateData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTimeFrameTimes = await SelteRia.Business.DailyOrganiser.ActivityTimeframeTimeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTimeFrames = await SelteRia.Business.DailyOrganiser.ActivityTimeframeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            // The timeframe map uses the same scheme and is passed alongside the group map to the
            // period and yard duty writers, so those rows point at groups and timeframes by
            // position rather than by ID.
            var activityTimeFrameIDMap = activityTimeFrames.ToDictionary(p => p.ID, p => activityTimeFrames.IndexOf(p) + 1);

            var activityTimeframePeriodLinks = await SelteRia.Business.DailyOrganiser.ActivityTimeframePeriodLinkData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityTodoLists = await SelteRia.Business.DailyOrganiser.ActivityTodoListData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityYardDutyAreaLinks = await SelteRia.Business.DailyOrganiser.ActivityYardDutyAreaLinkData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            var activityStudents = await SelteRia.Business.DailyOrganiser.ActivityStudentData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            // Every activity list is fetched before any activity section is written, because
            // several writers share lists. activityTimeFrameTimes feeds both periods and teachers,
            // and activityTeacherActivityLinks feeds both teacher room links and students.
            var activities = await SelteRia.Business.DailyOrganiser.ActivityData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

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

            // Buses and student bus assignments are written from the calendar alone, whereas
            // activity bus assignments also take the group map and groups.
            await readerWriter.WriteBuses(calendar);
            await readerWriter.WriteActivityBusAssignments(calendar, activityGroupIDMap, activityGroups);
            await readerWriter.WriteStudentsBusAssignments(calendar);

            var notices = await SelteRia.Business.DailyOrganiser.NoticeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteNotices(notices.ToList());

            var loadAdjustments = await SelteRia.Business.DailyOrganiser.LoadAdjustData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            // ConvertLoadAdjust is passed as a method group rather than called here, so the writer
            // decides when it runs over the load adjustment rows.
            await readerWriter.WriteLoadAdjust(loadAdjustments, ConvertLoadAdjust);

            var attendanceChanges = await SelteRia.Business.DailyOrganiser.AttendanceChangeData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            await readerWriter.WriteAttendanceChanges(attendanceChanges);

            List<TDSCalendarDayDescriptor> calendarDescriptors;

            // With CurrentDate set, descriptors come from GetForCalendarToRepeatForDate for that
            // date; otherwise GetForCalendar returns them for the whole calendar. Both calls take
            // OfferedOnFriday and the writer's CalendarCycleWeekStartDay, and the result is shared
            // by the absence, replacement and room writers.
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

            // periodsCollections maps dates to period lists and is handed to WriteTeacherAbsences
            // together with ConvertAbsensePeriod, which looks up the list for each absence's date.
            var periodsCollections = await SelteRia.Business.DailyOrganiser.CalendarData.GetPeriodsCollections(calendar.ID, UserContext);

            var teacherAbsences = await SelteRia.Business.DailyOrganiser.TeacherAbsenceData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            // absenceIDMap is built once and reused by both the teacher replacement and room
            // replacement writers, so replacements refer to absences by their 1-based position.
            var absenceIDMap = teacherAbsences.ToDictionary(p => p.ID, p => teacherAbsences.IndexOf(p) + 1);

            await readerWriter.WriteTeacherAbsences(calendar, calendarDescriptors, teacherAbsences.ToList(), absenceReasons, ConvertAbsensePeriod, periodsCollections);

            var teacherReplacements = await SelteRia.Business.DailyOrganiser.TeacherReplacementData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));

            // The replacement ID map is built inline with the same 1-based scheme, from the same
            // list that is written.
            await readerWriter.WriteTeacherReplacements(calendar, calendarDescriptors, teacherReplacements.ToList(), teacherReplacements.ToDictionary(p => p.ID, p => teacherReplacements.IndexOf(p) + 1), teacherAbsences.ToList(), absenceIDMap);

            var roomAvailabilities = await SelteRia.Business.DailyOrganiser.RoomAvailabilityData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteRoomAvailabilities(calendar, calendarDescriptors, roomAvailabilities.ToList(), availabilityReasons);

            var roomEdits = await SelteRia.Business.DailyOrganiser.RoomEditData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteRoomEdits(calendar, calendarDescriptors, roomEdits.ToList());

            var roomReplacements = await SelteRia.Business.DailyOrganiser.RoomReplacementData.Get(UserContext, (DateTime min, DateTime max) => (p => p.CalendarID.Equals(DataContainer.CalendarID)));
            await readerWriter.WriteRoomReplacements(calendar, calendarDescriptors, roomReplacements.ToList(), roomReplacements.ToDictionary(p => p.ID, p => roomReplacements.IndexOf(p) + 1), teacherAbsences.ToList(), absenceIDMap);

            // The file bytes are taken from GetFileData only after every section above has been
            // written.
            return await GetFileData();
        }

        /// <summary>
        /// Renumbers each absence's PeriodNo from its position in the date's full period list to
        /// its position among enabled periods sorted by Order, and divides Load by 10 for items
        /// whose period was found. Example: periods A, B (not enabled), C with Load 50 and PeriodNo
        /// 3 become PeriodNo 2 and Load 5.
        /// </summary>
        private void ConvertAbsensePeriod(IEnumerable<TeacherAbsence> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
        {
            foreach (var item in items)
            {
                // The key used is the first one, in the dictionary's enumeration order, that is on
                // or before the item's date. If no key qualifies, FirstOrDefault yields
                // default(DateTime), and the indexer throws KeyNotFoundException unless that value
                // is itself a key.
                var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

                // Positions are 1-based over the whole list, so a PeriodNo outside 1..Count finds
                // nothing and leaves both PeriodNo and Load unchanged.
                var periodData = periods.Select((a, i) => new { Index = i + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

                if (periodData is not null)
                {
                    // IndexOf searches for the same period object inside the enabled, sorted list.
                    // Example: a matched period whose IsEnabled is not 1 is missing from that
                    // list, so IndexOf gives -1 and PeriodNo becomes 0.
                    item.PeriodNo = periods.Where(a => a.IsEnabled.Equals((byte)1)).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
                    item.Load = item.Load / 10;
                }
            }
        }
    }
}
