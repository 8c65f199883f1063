/*
 * Exports a daily-organiser file from the database. It first checks that the data container exists
 * and has finished publishing. It then reads calendar, teacher, reason, activity, archive and
 * timetable data, all keyed by one calendar ID. Each set is mapped to IO records and written
 * section by section through readerWriter, then flushed and returned as file bytes. MaskVersion
 * sets the output version, which decides whether the event and daily-change sections are written,
 * whether teacher limits are scaled, and how cycle dates and daily dates are mapped. Order
 * matters: ID lookups built from written activities and days feed later maps, and in-place fixes
 * to periods and daily-date items run before the writes that read them.
 */
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.Daily;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using PriorityPeriodAvailability = SelteRia.Model.IOMapping.PriorityPeriodAvailability;
using YardDutyReplacement = SelteRia.Model.IOMapping.YardDutyReplacement;

namespace SelteRia.DataManagers;
public partial class DOFFileManager : DataFileManager<Model.DOF, DOFFileReaderWriter>
{
    /// <summary>
    /// Output version for this export: V8 when TDBase is an EIE whose UserContext is odd (for
    /// example 3, since 3 % 2 == 1), otherwise the connection's version, which may be null; later
    /// code falls back to DataContainer.Version when it is null.
    /// </summary>
    public override FileVersion? MaskVersion
    {
        get
        {
            // The `is` check comes first, so the `as` cast in the second operand cannot yield null
            // here.
            if (TDBase is EIE && ((TDBase as EIE).UserContext % 2) == 1)
            { return FileVersion.V8; }
            else { return Connection.MaskVersion; }
        }
    }

    /// <summary>
    /// Builds the whole file in readerWriter and returns its bytes. It throws if no container is
    /// loaded or if publishing is still in progress.
    /// </summary>
    protected override async Task<byte[]?> GetDataFromDB()
    {
        if(DataContainer != null)
        {
            // A null PublishStatus and Normal both allow export; any other status stops the export
            // before anything is read or written.
            if(DataContainer.PublishStatus != null && DataContainer.PublishStatus != Model.Stateful.CurrentStatus.Normal)
            {
                throw new Exception("File data cannot be exported prior to publish completion");
            }
            LogInfo($"DO file export:{DataContainer.Name} beginning");
            // The calendar is resolved from FileID and UserContext, and its ID keys every database
            // read that follows.
            var calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);
            LogInfo($"DO file export:{DataContainer.Name} calendar read complete");
            // Emergency (CRT) teachers are read here but written much later. They are also passed,
            // together with the regular teachers, into the daily-date mapping.
            var teachersCRT = await GetEmergencyTeachers(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} CRT read complete");
            var teachers = await GetTeachers(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} teacher read complete");
            // Each reason read combines the calendar ID with the reasons already held by
            // readerWriter; the results are dictionaries keyed by Guid.
            var absenceReasons = await GetAbsenceReasons(calendar.ID, readerWriter.ReadAbsenceReasons());
            LogInfo($"DO file export:{DataContainer.Name} absence reason read complete");
            var cancelReasons = await GetCancelReasons(calendar.ID, readerWriter.ReadCancelReasons());
            LogInfo($"DO file export:{DataContainer.Name} cancel reason read complete");
            var availableReasons = await GetAvailabilityReasons(calendar.ID, readerWriter.ReadRoomAvailabilityReasons());
            LogInfo($"DO file export:{DataContainer.Name} availability reason read complete");

            // Guid-to-Id lookups taken from the reason dictionaries; availabilityReasonIdLookup is
            // passed on to the daily-date mapping.
            Dictionary<Guid, int> absenceReasonIdLookup = absenceReasons.ToDictionary(p => p.Key, p => p.Value.Id);
            Dictionary<Guid, int> cancelReasonIdLookup = cancelReasons.ToDictionary(p => p.Key, p => p.Value.Id);
            Dictionary<Guid, int> availabilityReasonIdLookup = availableReasons.ToDictionary(p => p.Key, p => p.Value.Id);

            var activities = await GetActivities(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} activities read complete");
            var activityDays = await GetActivityDays(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} activity days read complete");
            var activityRollClasses = await GetActivityRollClasses(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} activity roll class read complete");
            var activityTeachers = await GetActivityTeachers(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} activity teacher read complete");
            var activityTeacherLinks = await GetActivityTeacherLinks(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} activity teacher links read complete");
            var activityRooms = await GetActivityRooms(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} activity rooms read complete");
            var activityStudents = await GetActivityStudents(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} activity students read complete");
            // The same reader runs twice, with false giving ordinary period sessions and true
            // giving yard-duty sessions.
            var activityPeriods = await GetActivityPeriods(calendar.ID, false);
            LogInfo($"DO file export:{DataContainer.Name} activity periods read complete");
            var activityYardDuties = await GetActivityPeriods(calendar.ID, true);
            LogInfo($"DO file export:{DataContainer.Name} activity yard duties read complete");
            // Union drops entries that compare equal, so a session present in both sets appears
            // once in the combined array handed to the activity mapping.
            var combinedSessions = activityPeriods.Union(activityYardDuties).ToArray();
            var datesAndTimetables = await TimetableDayData.GetDatesAndTimetableArchiveDays_FromCalendar(calendar.ID, UserContext, true);
            LogInfo($"DO file export:{DataContainer.Name} dates and timetable archive days read complete");
            var archiveDays = await GetArchiveDays(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive days read complete");
            var archivePeriods = await GetArchivePeriods(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive periods read complete");
            var archiveYardSessions = await GetArchiveYardDutySessions(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive yard duty sessions read complete");
            var archiveYardAreas = await GetArchiveYardDutyAreas(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive yard duty areas read complete");
            var archiveStudents = await GetArchiveStudents(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive students read complete");
            var archiveRooms = await GetArchiveRooms(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive rooms read complete");
            var archiveTimetables = await GetArchiveTimetables(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive timetables read complete");
            var archiveClasses = await GetArchiveClasses(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive classes read complete");
            var archiveRollClasses = await GetArchiveRollClasses(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive roll classes read complete");
            var timeframes = await GetTimeframes(calendar.ID);
            LogInfo($"DO file export:{DataContainer.Name} archive timeframes read complete");
            // Flattens archivePeriods into (date, period) pairs so that each period can be matched
            // with the day list for its own date.
            var timeframeDays = archivePeriods.SelectMany(a => a.Value, (a, p) => new { Date = a.Key, Period = p });
            foreach (var period in timeframeDays)
            {
                // A period's DayNo becomes the Order of the archive day on the same date whose ID
                // equals the period's DayID. For example, DayID 5 matched to a day with Order 3
                // gives DayNo 3. A missing date or a missing ID gives 0. The period objects are
                // updated in place, so later maps that take archivePeriods see these values.
                period.Period.DayNo = archiveDays.ContainsKey(period.Date) ? archiveDays[period.Date].FirstOrDefault(a => a.ID == period.Period.DayID)?.Order ?? 0 : 0;
                period.Period.DayOrder = period.Period.DayNo;
            }
            LogInfo($"DO file export:{DataContainer.Name} datagather complete");

            //PROVIDE SETTINGS DATA FIRST
            var settings = await GetSettings(calendar.ID);
            // Settings are written first, using the first settings row (or null if there is none)
            // and the day list of the last archiveDays entry; Last throws if archiveDays is empty.
            readerWriter.WriteSettings(new[] { Model.IOMapping.Settings.Map(settings.FirstOrDefault(), calendar, archiveDays.Last().Value, CurrentDate) });
            LogInfo($"DO file export:{DataContainer.Name} Setting write complete");

            List<Model.IOMapping.TimetableDay> days = new List<Model.IOMapping.TimetableDay>();
            // Timetable day codes and names are taken only from the last archiveDays entry, the
            // same entry that the settings use.
            foreach (var item in archiveDays.Last().Value)
            {
                days.Add(new Model.IOMapping.TimetableDay()
                {
                    Code = item.Code,
                    Name = item.Name
                });

            }
            readerWriter.WriteDays(days);
            LogInfo($"DO file export:{DataContainer.Name} Timetable Days");
            readerWriter.WriteAbsenceReasons(TeacherAbsenceReason.Map(absenceReasons));
            LogInfo($"DO file export:{DataContainer.Name} Absence Reason write complete");
            readerWriter.WriteCancelReasons(CancelReason.Map(cancelReasons));
            LogInfo($"DO file export:{DataContainer.Name} Cancel Reason write complete");
            readerWriter.WriteRoomAvailabilityReasons(RoomAvailabilityReason.Map(availableReasons));
            LogInfo($"DO file export:{DataContainer.Name} Availability Reason write complete");
            var bulletins = await GetBulletins(calendar.ID);
            readerWriter.WriteBulletins(Bulletin.Map(bulletins));
            LogInfo($"DO file export:{DataContainer.Name} Bulletin write complete");
            // Activities are mapped from the combined period and yard-duty sessions plus archive,
            // timeframe and reason data. The resulting list supplies the IDs used by every later
            // activity section.
            var activityList = CalendarActivity.Map(
                                                activities,
                                                activityDays,
                                                activityRollClasses,
                                                combinedSessions,
                                                activityTeachers,
                                                archiveDays,
                                                timeframes,
                                                archivePeriods,
                                                archiveYardSessions,
                                                absenceReasons,
                                                cancelReasons,
                                                availableReasons);
            // Maps each record Id to its CalendarActivityID for the day and roll-class maps below;
            // a duplicate Id would make ToDictionary throw.
            var activityIdLookup = activityList.ToDictionary(p => p.Id, q => q.CalendarActivityID);
            readerWriter.WriteActivities(activityList);
            LogInfo($"DO file export:{DataContainer.Name} Activity write complete");
            // Event sections are skipped only when the container is V8 and the mask is not V8. Any
            // non-V8 container, or a V8 mask, writes them.
            if (DataContainer.Version != FileVersion.V8 || MaskVersion == FileVersion.V8)
            {
                readerWriter.WriteActivityEventPeriods(CalendarActivityEventPeriod.Map(activities, activityDays, activityPeriods, activityTeachers, activityTeacherLinks, activityRooms, archiveDays, timeframes, archivePeriods, datesAndTimetables));
                LogInfo($"DO file export:{DataContainer.Name} Activity Event Period write complete");
                readerWriter.WriteActivityEventYardDuties(CalendarActivityEventYardDuty.Map(activities, activityDays, activityYardDuties, activityTeachers, activityTeacherLinks, activityRooms, archiveDays, timeframes, archivePeriods, archiveYardSessions, datesAndTimetables));
                LogInfo($"DO file export:{DataContainer.Name} Activity Event Yard Duty write complete");
                readerWriter.WriteActivityEventStudents(CalendarActivityEventStudent.Map(activities, activityDays, activityYardDuties, activityStudents, archiveStudents));
                LogInfo($"DO file export:{DataContainer.Name} Activity Event Student write complete");
            }
            var dayList = CalendarActivityDay.Map(activityDays, activityIdLookup);
            // Record Id to CalendarActivityDayID lookup; a null day ID is stored as 0. It is used
            // by the period, yard-duty, room, teacher, link and student maps.
            var activityDayIdLookup = dayList.ToDictionary(p => p.Id, q => q.CalendarActivityDayID.GetValueOrDefault());
            readerWriter.WriteActivityDays(dayList);
            LogInfo($"DO file export:{DataContainer.Name} Activity Day write complete");
            readerWriter.WriteActivityPeriods(CalendarActivityTimeframePeriod.Map(activityPeriods, activityDays, timeframes, archivePeriods, activityDayIdLookup));
            LogInfo($"DO file export:{DataContainer.Name} Activity Period write complete");
            readerWriter.WriteActivityYardDuties(CalendarActivityTimeframeYardDuty.Map(activityYardDuties, activityDays, timeframes, archiveYardSessions, archivePeriods, activityDayIdLookup));
            LogInfo($"DO file export:{DataContainer.Name} Activity Yard Duty write complete");
            readerWriter.WriteActivityRollClasses(CalendarActivityRollClass.Map(activityRollClasses, activityIdLookup));
            LogInfo($"DO file export:{DataContainer.Name} Activity Roll Class write complete");
            // Rooms are read again from the database here rather than reusing activityRooms.
            var rooms = CalendarActivityRoom.Map(await GetActivityRooms(calendar.ID), activityDayIdLookup);
            readerWriter.WriteActivityRooms(rooms);
            LogInfo($"DO file export:{DataContainer.Name} Activity Room write complete");
            readerWriter.WriteActivityTeachers(CalendarActivityTeacher.Map(activityTeachers, activityDayIdLookup));
            LogInfo($"DO file export:{DataContainer.Name} Activity Teacher write complete");
            var tempLink = await GetActivityTeacherLinks(calendar.ID);
            // Links use both the activity and the day lookups, plus activityDays, to resolve their
            // parent IDs.
            var links = CalendarActivityTeacherRoomLink.Map(tempLink, activityIdLookup, activityDayIdLookup, activityDays);
            readerWriter.WriteActivityTeacherRoomLinks(links);
            LogInfo($"DO file export:{DataContainer.Name} Activity Teacher Link write complete");
            var tempActStudents = await GetActivityStudents(calendar.ID);
            // Students need the link records just built, keyed from link Id to
            // CalendarActivityTeacherRoomLinkID, so this section must follow the link write.
            readerWriter.WriteActivityStudents(CalendarActivityStudent.Map(tempActStudents, activityDayIdLookup, links.ToDictionary(p => p.Id, q => q.CalendarActivityTeacherRoomLinkID)));
            LogInfo($"DO file export:{DataContainer.Name} Activity Student write complete");
            var cycledates = await GetCycleDates(calendar.ID);
            // Cycle dates are mapped for the mask version when it is set, otherwise for the
            // container's own version.
            readerWriter.WriteCycleDates(Model.IOMapping.CycleDate.Map(cycledates, MaskVersion ?? DataContainer.Version));
            LogInfo($"DO file export:{DataContainer.Name} Cycle Dates write complete");
            var notices = await GetNotices(calendar.ID);
            readerWriter.WriteNotices(DailyNotice.Map(notices));
            LogInfo($"DO file export:{DataContainer.Name} Messages write complete");
            var emergencyTeachers = await GetEmergencyTeachersLookup(calendar.ID);
            var teacherDetails = await EmergencyTeacher.Map(teachersCRT, emergencyTeachers, UserContext);
            readerWriter.WriteEmergencyTeachers(teacherDetails);
            LogInfo($"DO file export:{DataContainer.Name} Emergency Teacher write complete");
            IEnumerable<Model.Daily.TeacherDetail> norlavex_Teachers;
            // With a CurrentDate set, teacher details are read for that date; without it, the
            // overload that takes only the calendar and context is used.
            if (CurrentDate != null)
            {
                norlavex_Teachers = await TeacherDetailsData.GetTeacherDetails_List(calendar.ID, CurrentDate.Value, UserContext);
            }
            else
            {
                norlavex_Teachers = await TeacherDetailsData.GetTeacherDetails_List(calendar.ID, UserContext);
            }
                
            var td = Model.IOMapping.TeacherDetail.Map(norlavex_Teachers);
            // For V8 masks the uncounted, cycle and overall limits are divided by ten before
            // writing; for example, a CycleLimit of 120 becomes 12.
            if (MaskVersion == FileVersion.V8)
            {
                foreach (var teach in td)
                {
                    teach.Uncounted = teach.Uncounted / 10;
                    teach.CycleLimit = teach.CycleLimit / 10;
                    teach.OverallLimit = teach.OverallLimit / 10;
                }
            }
            readerWriter.WriteTeachers(td);
            LogInfo($"DO file export:{DataContainer.Name} Teacher write complete");
            var classesUnsup = await GetUnsupervisedClasses(calendar.ID);
            readerWriter.WriteUnsupervisedClasses(UnsupervisedClass.Map(classesUnsup));
            LogInfo($"DO file export:{DataContainer.Name} Unsupervised Class write complete");
            var dailyDates = await GetDailyDates(calendar.ID);
            // Daily dates bring together nearly all archive data, both teacher sets, the reasons
            // and the availability lookup, and are mapped for the effective version. Their nested
            // collections feed every section in the block below.
            var dates = Daily_Date.Map(dailyDates, archiveDays, timeframes, archivePeriods, archiveYardSessions, archiveYardAreas, archiveTimetables,
                                       archiveClasses, archiveRollClasses, archiveRooms, teachersCRT, teachers, cancelReasons, availabilityReasonIdLookup, absenceReasons, MaskVersion ?? DataContainer.Version);
            readerWriter.WriteDates(dates);
            LogInfo($"DO file export:{DataContainer.Name} Daily Date write complete");
            // The same version rule as the event sections above decides whether the daily-change
            // sections are written.
            if (DataContainer.Version != FileVersion.V8 || MaskVersion == FileVersion.V8)
            {
                // Each Convert step adjusts in place the same items that the following write
                // enumerates, so it must run before that write.
                ConvertAbsensePeriod(dates.SelectMany(a => a.TeacherAbsences), archivePeriods);
                // Absences whose IsYardDuty is -1 are written as absences. The others are merged
                // into the yard-duty replacements further down.
                readerWriter.WriteAbsences(dates.SelectMany(a => a.TeacherAbsences, (a, b) => new { a, b }).Where(a => a.b.IsYardDuty == -1).Select(a => a.b).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Absence write complete");
                ConvertLoadAdjust(dates.SelectMany(a => a.LoadAdjustments));
                readerWriter.WriteLoadAdjustments(dates.SelectMany(a => a.LoadAdjustments).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Load Adjustment write complete");
                ConvertAttendancePeriod(dates.SelectMany(a => a.AttendenceChanges), archivePeriods);
                readerWriter.WriteAttendanceChanges(dates.SelectMany(a => a.AttendenceChanges).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Attendance Change write complete");
                ConvertLessonCancelPeriod(dates.SelectMany(a => a.LessonCancellations), archivePeriods);
                readerWriter.WriteLessonCancellations(dates.SelectMany(a => a.LessonCancellations).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Cancellation Period write complete");
                ConvertYardDutyCancelPeriod(dates.SelectMany(a => a.YardDutyCancellations), archivePeriods);
                readerWriter.WriteYDCancellations(dates.SelectMany(a => a.YardDutyCancellations).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Cancellation Yard Duty write complete");
                ConvertEmTeacherAvailablesPeriod(dates.SelectMany(a => a.EmergencyTeacherAvailables), archivePeriods);
                readerWriter.WriteEmergencyTeacherAvailables(dates.SelectMany(a => a.EmergencyTeacherAvailables).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Emergency Teacher Available write complete");
                ConvertEmTeacherYDAvailablesPeriod(dates.SelectMany(a => a.EmergencyTeacherYardDutyAvailables), archivePeriods);
                readerWriter.WriteEmergencyTeacherYardDutyAvailables(dates.SelectMany(a => a.EmergencyTeacherYardDutyAvailables).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Emergency Teacher Yard Duty Available write complete");
                // Only room replacements with a non-empty ReplacementRoomCode are converted and
                // written; the same filter is repeated for both steps so they act on the same
                // items.
                ConvertRoomReplacementPeriod(dates.SelectMany(a => a.RoomReplacements).Where(a => a.ReplacementRoomCode.Length > 0), archivePeriods);
                readerWriter.WriteRoomReplacements(dates.SelectMany(a => a.RoomReplacements).Where(a => a.ReplacementRoomCode.Length > 0).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Room Replacement write complete");
                ConvertPeriodReplacementPeriod(dates.SelectMany(a => a.PeriodReplacements).Where(a => a.ReplacementTeacherCode.Length > 0), archivePeriods);
                // Period replacements get their periods converted and then their row numbers set
                // for this calendar, both before the write that uses the same filter.
                ConvertRowNumbers(calendar.ID, dates.SelectMany(a => a.PeriodReplacements).Where(a => a.ReplacementTeacherCode.Length > 0));
                readerWriter.WritePeriodReplacements(dates.SelectMany(a => a.PeriodReplacements).Where(a => a.ReplacementTeacherCode.Length > 0).Select(a => a).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Period Replacement write complete");
                ConvertYardDutyReplacementPeriod(dates.SelectMany(a => a.YardDutyReplacements).Where(a => a.ReplacementTeacherCode.Length > 0), archivePeriods);
                // Yard-duty absences are merged with the yard-duty replacements, after the
                // replacements' periods have been converted.
                var ydr = MergeAbsencesWithReplacements(dates.SelectMany(a => a.TeacherAbsences, (a, b) => new { a, b }).Where(a => a.b.IsYardDuty != -1).Select(a => a.b),
                                                        dates.SelectMany(a => a.YardDutyReplacements).Select(a => a)).ToArray();
                // Keeps the first record for each YardDutyReplacementID, so two merged records
                // with ID 7 produce one written row.
                readerWriter.WriteYardDutyReplacements(ydr.GroupBy(b => b.YardDutyReplacementID).Select(b => b.First()).ToArray());
                LogInfo($"DO file export:{DataContainer.Name} Yard Duty Replacement write complete");
            }
            // Flushing comes after every section has been written; GetFileData then returns the
            // flushed bytes.
            readerWriter.FlushAll();

            LogInfo($"DO file export:{DataContainer.Name} flush complete");
        }
        else
        {
            // Reached when DataContainer is null: nothing has been read or written at this point.
            throw new Exception("Error: Unable to restore DOF file ");
        }
        return await GetFileData();
    }
}
