/*
 * Finds timetable, student-options and daily-organiser file records that are flagged for
 * publishing, for one school or for every school, and publishes each one in turn through its
 * FileManager. All TDF records are handled before any SOF record, and all SOF records before any
 * DOF record. Exceptions are logged and do not reach the caller, both for each single file and for
 * the run as a whole. The same class also supplies blank starting content for several file
 * formats, either read from embedded template resources or built from inline XML or JSON text
 * encoded as UTF-8. It also reads a file's system log rows through a stored procedure and sorts
 * them by their DataType number into the lists of a SystemLog model.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using System.Data.SqlClient;
using System.Text;
using ZenvaFen;
using BCrypt.Net;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.Extensions.Logging;
using HtmlAgilityPack;
using static SelteRia.DBData.Primary.TDSContext;
using System.Diagnostics;
using Azure.Messaging.ServiceBus;
using System.Security.Authentication;
using SystemLog = SelteRia.Model.SystemLog;

namespace SelteRia.Business
{
    /// <summary>
    /// Support class for all System IO operations
    /// </summary>
    public partial class SystemIO
    {
        /// <summary>
        /// Publishes items that need Publishing for all schools (default) or a requested school ID and requestors ID - run by the
        ///  worker every minute in each school's database (ScheduledJobs)
        /// </summary>
        /// <param name="schoolId">the school ID</param>
        /// <param name="requestorId">the ID of the user making the request</param>
        /// <param name="authenticationSession">authentication token for the user making the request</param>
        public static void UnifiedPublishing(int schoolId, int requestorId, Guid authenticationSession, ILogger logger)
        {
            // An exception outside a file's own publish ends the whole run at the point it occurs.
            // Files not yet reached keep their NeedsPublish flag and remain eligible for a later
            // trigger.
            try
            {
                // One context serves all three queries below. Where and Select are deferred LINQ
                // operators, so each query only runs when its foreach starts enumerating it, and
                // that must happen inside this block, before the context is disposed.
                using (var ctx = new TDSContext(ConnectionType.Primary))
                {
                    // A schoolId of 0 switches the school test off. With 0, flagged rows from
                    // every school match; with 12, only rows whose SchoolID is 12 match. Rows
                    // marked Deleted are skipped even when NeedsPublish is still true, and only
                    // the IDs are selected, so the full record is loaded later through the
                    // manager.
                    var tdfIds = ctx.TDFXes.Where(p => (p.SchoolID.Equals(schoolId) || schoolId.Equals(0)) && p.NeedsPublish.Equals(true)
                            && !p.Deleted).Select(p => p.ID);
                    // Files are published one at a time, in the order the query returns them, and
                    // each publish is waited on before the next ID is read.
                    foreach (var tdfId in tdfIds)
                    {
                        // The requestor ID, logger and authentication session are passed through
                        // unchanged to the manager. The using block disposes the manager right
                        // after its publish call returns or fails.
                        using (var tdfMgr = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession))
                        {
                            // PublishFlagged catches its own exceptions, so a file whose publish
                            // fails is logged and the loop moves on to the next flagged file.
                            PublishFlagged(tdfMgr);
                        }
                    }

                    // The student-options query uses the same school, NeedsPublish and Deleted
                    // filter. It only starts once every flagged TDF record has been handled.
                    var sofIds = ctx.SOFXes.Where(p => (p.SchoolID.Equals(schoolId) || schoolId.Equals(0)) && p.NeedsPublish.Equals(true)
                            && !p.Deleted).Select(p => p.ID);
                    foreach (var sofId in sofIds)
                    {
                        // SOF records are loaded through GetSOF with the same requestor, logger
                        // and session used for the TDF records.
                        using (var sofMgr = FileManager.GetSOF(sofId, requestorId, logger, authenticationSession))
                        {
                            PublishFlagged(sofMgr);
                        }
                    }

                    // Daily-organiser records come from the DOFs set, under the same filter, and
                    // are handled last.
                    var dofIds = ctx.DOFs.Where(p => (p.SchoolID.Equals(schoolId) || schoolId.Equals(0)) && p.NeedsPublish.Equals(true)
                            && !p.Deleted).Select(p => p.ID);
                    foreach (var dofId in dofIds)
                    {
                        // Each DOF manager is disposed after its own publish, just like the TDF
                        // and SOF managers above.
                        using (var dofMgr = FileManager.GetDOF(dofId, requestorId, logger, authenticationSession))
                        {
                            PublishFlagged(dofMgr);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure while logging is swallowed here as well. Together with the outer
                // catch, this means no exception leaves UnifiedPublishing, and the caller gets no
                // sign that the run ended early.
                try
                {
                    // This message has the same format as the one for a single file failure: the
                    // exception message, a newline, then the stack trace.
                    LogError(string.Format("An error occurred while publishing items: {0}\n{1}", ex.Message, ex.StackTrace));
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Publishes one flagged file and waits for it, before its manager is disposed. A failure is
        /// logged and the run goes on with the next file, so one file that can't be published holds
        /// back none of the others.
        /// </summary>
        private static void PublishFlagged(FileManager manager)
        {
            // Publish is asynchronous, but it is blocked on here so the surrounding using block
            // cannot dispose the manager while the publish is still running.
            try
            {
                // ConfigureAwait(false) lets the awaited work continue without returning to a
                // captured synchronization context, which lowers the risk of deadlock when
                // blocking this way. GetAwaiter().GetResult() rethrows the original exception
                // instead of wrapping it in an AggregateException, so the catch below logs the
                // real message.
                manager.Publish().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Only the exception text and stack trace are logged. After this the method
                // returns normally, so the caller goes on to dispose the manager and handle the
                // next file.
                LogError(string.Format("An error occurred while publishing items: {0}\n{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns blank v9 sofx data to be sent to the client
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankSOFX()
        {
            // The template is read from the resources embedded in the assembly that contains
            // SystemIO, under the given resource name. The bytes are returned exactly as stored,
            // with no re-encoding.
            return Resources.GetEmbeddedResource(@"Templates.Template.sofx", typeof(SystemIO).Assembly);
        }


        /// <summary>
        /// Returns blank v9 sof data to be sent to the client
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankSOF9()
        {
            // This is a verbatim string literal, so each doubled quote becomes a single quote in
            // the output, and all the leading spaces, tabs and line breaks between elements are
            // kept in the returned UTF-8 bytes. The document has a filled-in Settings block, and
            // every collection element after it is empty.
            return Encoding.UTF8.GetBytes(@"<?xml version=""1.0""?>
                                            <StudentOptionsData xmlns=""http://www.school-scheduler.example/S0V9"">
	                                            <Settings>
		                                            <GridLines>8</GridLines>
		                                            <ShowRollClass>false</ShowRollClass>
		                                            <ShowHomeGroup>false</ShowHomeGroup>
		                                            <ShowYearLevel>false</ShowYearLevel>
		                                            <ShowStudentCode>false</ShowStudentCode>
		                                            <ShowGender>false</ShowGender>
		                                            <ShowHouse>false</ShowHouse>
		                                            <DefaultPeriods>1</DefaultPeriods>
		                                            <DefaultCodeLength>0</DefaultCodeLength>
		                                            <DefaultUnits>8</DefaultUnits>
		                                            <AddSuffix>2</AddSuffix>
		                                            <SuffixType>0</SuffixType>
		                                            <AddSubgridNo>false</AddSubgridNo>
		                                            <AddLineChar>false</AddLineChar>
		                                            <RestartSuffixOnEachLine>false</RestartSuffixOnEachLine>
		                                            <DateModified>41458.483055625</DateModified>
		                                            <TimetableNotice></TimetableNotice>
		                                            <TimetableClassesSaved></TimetableClassesSaved>
		                                            <SubgridTotal>1</SubgridTotal>
		                                            <StudentSpareField1Name></StudentSpareField1Name>
		                                            <StudentSpareField2Name></StudentSpareField2Name>
		                                            <StudentSpareField3Name></StudentSpareField3Name>
		                                            <OptionSpareFieldName></OptionSpareFieldName>
	                                            </Settings>
	                                            <Students>
	                                            </Students>
	                                            <Subjects>
	                                            </Subjects>
	                                            <Lines>
	                                            </Lines>
	                                            <Options>
	                                            </Options>
	                                            <Classes>
	                                            </Classes>
	                                            <Preferences>
	                                            </Preferences>
                                            </StudentOptionsData>");
        }

        /// <summary>
        /// Returns blank v9x sof data to be sent to the client
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankSFX()
        {
            // This is JSON, not XML. Settings is an array that holds a single settings object, and
            // each data collection after it starts as an empty array. ConvertedFromV9 is set to
            // true in this blank content.
            return Encoding.UTF8.GetBytes(@"{
  ""Settings"":  
  [
    {
      ""DefaultStudentUnits"": 8,
      ""LinesProposed"": 8,
      ""DefaultPeriods"": 1,
      ""DefaultCodeLength"": 0,
      ""AddSuffix"": 2,
      ""SuffixType"": 0,
      ""Subgrids"": 1,
      ""ShowRollClass"":false,
      ""ShowYearLevel"":false,
      ""ShowHomeGroup"":false,
      ""ShowHouse"":false,
      ""ShowGender"":false,
      ""ShowWebChoices"":false,
      ""ShowStudentCode"":false,
      ""RestartSuffixOnLineorSubgrid"":0,
      ""AddSubgridNo"":false,
      ""AddLineChar"":false,
      ""TimetableNotice"":"""",
      ""TimetableClassesSaved"":"""",
      ""StudentSpareField1"":"""",
      ""StudentSpareField2"":"""",
      ""StudentSpareField3"":"""",
      ""OptionSpareField1"":"""",
      ""ConvertedFromV9"":true,
      ""ClassCodeComponents"":""Option code,Sub-grid no"",
      ""DateModified"":43476.658653588    
    }  
  ],
  ""Lines"": [],
  ""Subjects"": [],
  ""Options"": [],
  ""Students"": [],
  ""Classes"": []
}");
        }

        /// <summary>
        /// Returns blank v9x tdf data to be sent to the client.
        /// NOTE: only supports v9x TDFs (no v9)
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankTDFX()
        {
            // This works like GetBlankSOFX but reads the tdfx template resource. As the summary
            // says, only the v9x TDF format comes from a resource; the v9 TDF content is built
            // inline below.
            return Resources.GetEmbeddedResource(@"Templates.Template.tdfx", typeof(SystemIO).Assembly);
        }

        /// <summary>
        /// Returns blank v9 tdf data to be sent to the client
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankTDF9()
        {
            // The inline XML is encoded to UTF-8 with its indentation whitespace included.
            // Settings holds default values, and each of the many collection elements that follow
            // is present but empty, so the client gets every section even for a new file.
            return Encoding.UTF8.GetBytes(@"<?xml version=""1.0""?>
                                            <TimetableDevelopmentData xmlns=""http://www.school-scheduler.example/TDV9"">
	                                            <Settings>
		                                            <ConsecutivePeriods>0</ConsecutivePeriods>
		                                            <ProposedTeacherLoad>320</ProposedTeacherLoad>
		                                            <Lopsided>false</Lopsided>
		                                            <PeriodsTeachersOff>0</PeriodsTeachersOff>
		                                            <LoadMinutes>0</LoadMinutes>
		                                            <DefaultSuffixLength>1</DefaultSuffixLength>
		                                            <MoveBetweenSites>false</MoveBetweenSites>
		                                            <MaxDaySpread>true</MaxDaySpread>
		                                            <Successive2Periods>false</Successive2Periods>
		                                            <Successive3Periods>false</Successive3Periods>
		                                            <Allocation>0</Allocation>
		                                            <Blocking>0</Blocking>
		                                            <DateModified>41458.4837414352</DateModified>
		                                            <SiteNo>1</SiteNo>
		                                            <TeacherSpareFieldTitle1></TeacherSpareFieldTitle1>
		                                            <TeacherSpareFieldTitle2></TeacherSpareFieldTitle2>
		                                            <TeacherSpareFieldTitle3></TeacherSpareFieldTitle3>
		                                            <StudentSpareFieldTitle1></StudentSpareFieldTitle1>
		                                            <StudentSpareFieldTitle2></StudentSpareFieldTitle2>
		                                            <StudentSpareFieldTitle3></StudentSpareFieldTitle3>
		                                            <OptionSpareFieldTitle></OptionSpareFieldTitle>
		                                            <DOStartDate>0</DOStartDate>
		                                            <TimetableNotice></TimetableNotice>
	                                            </Settings>
	                                            <Faculties>
	                                            </Faculties>
	                                            <Teachers>
	                                            </Teachers>
	                                            <YearLevels>
	                                            </YearLevels>
	                                            <Rooms>
	                                            </Rooms>
	                                            <Classes>
	                                            </Classes>
	                                            <MRCGs>
	                                            </MRCGs>
	                                            <MRCGClassGroups>
	                                            </MRCGClassGroups>
	                                            <RollClasses>
	                                            </RollClasses>
	                                            <RURs>
	                                            </RURs>
	                                            <RURRooms>
	                                            </RURRooms>
	                                            <RURReferences>
	                                            </RURReferences>
	                                            <FacultyTeachers>
	                                            </FacultyTeachers>
	                                            <Days>
	                                            </Days>
	                                            <Periods>
	                                            </Periods>
	                                            <YardDutyAreas>
	                                            </YardDutyAreas>
	                                            <YardDutySessions>
	                                            </YardDutySessions>
	                                            <YardDuties>
	                                            </YardDuties>
	                                            <ClassGroups>
	                                            </ClassGroups>
	                                            <Courses>
	                                            </Courses>
	                                            <Meetings>
	                                            </Meetings>
	                                            <MeetingTeachers>
	                                            </MeetingTeachers>
	                                            <UnscheduledDuties>
	                                            </UnscheduledDuties>
	                                            <TeacherUnavailables>
	                                            </TeacherUnavailables>
	                                            <Allocations>
	                                            </Allocations>
	                                            <MeetingAllocations>
	                                            </MeetingAllocations>
	                                            <MeetingPreallocations>
	                                            </MeetingPreallocations>
	                                            <TimetableEdits>
	                                            </TimetableEdits>
	                                            <StudentFiles>
	                                            </StudentFiles>
	                                            <Timetables>
	                                            </Timetables>
	                                            <Students>
	                                            </Students>
	                                            <StudentLessons>
	                                            </StudentLessons>
                                            </TimetableDevelopmentData>");
        }

        /// <summary>
        /// Returns blank v9x tfx data to be sent to the client
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankTFX()
        {
            // This is the JSON counterpart for the v9x timetable format. It has a single settings
            // object inside the Settings array, and every collection is an empty array, including
            // both Timetables and Timetable.
            return Encoding.UTF8.GetBytes(@"{
  ""Settings"":  
  [
    {
      ""TeacherProposedLoad"": 2400,
      ""ConsecutivePeriods"": 0,
      ""PeriodsTeacherOff"": 0,
      ""DefaultSuffixLength"": 1,
      ""LoadMinutes"": 0,
      ""Sites"": 1,
      ""MoveBetweenSites"":false,
      ""OptimiseSpread"":false,
      ""MaxDaySpread"":true,
      ""Successive2Periods"":false,
      ""Successive3Periods"":false,
      ""ConvertedFromV9"":true,
      ""TimetableNotice"":"""",
      ""TeacherSpareField1"":"""",
      ""TeacherSpareField2"":"""",
      ""TeacherSpareField3"":"""",
      ""StudentSpareField1"":"""",
      ""StudentSpareField2"":"""",
      ""StudentSpareField3"":"""",
      ""OptionSpareField1"":"""",
      ""DefaultDOArchivePath"":"""",
      ""DefaultGAArchivePath"":"""",
      ""DateModified"":43872.5876968056,
      ""DOStartDate"":0,
      ""LastAllocation"":43598.5388089583,
      ""LastBlocking"":42005.719735625    
    }  
  ],
  ""Days"": [],
  ""Periods"": [],
  ""YardDutySessions"": [],
  ""YearLevels"": [],
  ""RollClasses"": [],
  ""FacultyGroups"": [],
  ""YardDutyAreas"": [],
  ""Teachers"": [],
  ""Faculties"": [],
  ""Rooms"": [],
  ""StudentFiles"": [],
  ""ClassNames"": [],
  ""UnscheduledDuties"": [],
  ""Meetings"": [],
  ""RURs"": [],
  ""ClassGroups"": [],
  ""MRCGs"": [],
  ""YardDuties"": [],
  ""Groups"": [],
  ""Students"": [],
  ""Timetables"": [],
  ""Timetable"": []
}");
        }

        /// <summary>
        /// Returns blank v9x dof data to be sent to the client
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankDOFX()
        {
            // The daily-organiser v9x template is read from the same assembly's embedded
            // resources, in the same way as the sofx and tdfx templates.
            return Resources.GetEmbeddedResource(@"Templates.Template.dofx", typeof(SystemIO).Assembly);
        }

        /// <summary>
        /// Returns blank v9 dof data to be sent to the client
        /// </summary>
        /// <returns></returns>
        public static byte[] GetBlankDOF9()
        {
            // In this XML, StartDate, FinishDate, StartDay, ActiveDate and ArchivePath are empty
            // elements, and only the Monday to Friday Use flags are true. Every collection element
            // below Settings is empty.
            return Encoding.UTF8.GetBytes(@"<?xml version=""1.0""?>
                                            <DailyOrganiserData xmlns=""http://www.school-scheduler.example/DOV9"">
	                                            <Settings>
                                                    <StartDate></StartDate>
                                                    <FinishDate></FinishDate>
                                                    <Continuous>false</Continuous>
                                                    <StartDay></StartDay>
                                                    <UseSunday>false</UseSunday>
                                                    <UseMonday>true</UseMonday>
                                                    <UseTuesday>true</UseTuesday>
                                                    <UseWednesday>true</UseWednesday>
                                                    <UseThursday>true</UseThursday>
                                                    <UseFriday>true</UseFriday>
                                                    <UseSaturday>false</UseSaturday>
                                                    <EmergencyTeacherSpareFieldName1></EmergencyTeacherSpareFieldName1>
                                                    <EmergencyTeacherSpareFieldName2></EmergencyTeacherSpareFieldName2>
                                                    <EmergencyTeacherSpareFieldName3></EmergencyTeacherSpareFieldName3>
                                                    <EmergencyTeacherName></EmergencyTeacherName>
                                                    <ActiveDate></ActiveDate>
                                                    <ArchivePath></ArchivePath>
	                                            </Settings>
	                                            <TeacherAbsenceReasons>
	                                            </TeacherAbsenceReasons>
	                                            <CancelReasons>
	                                            </CancelReasons>
	                                            <RoomAvailabilityReasons>
	                                            </RoomAvailabilityReasons>
	                                            <Teachers>
	                                            </Teachers>
	                                            <TeacherArchives>
	                                            </TeacherArchives>
	                                            <EmergencyTeachers>
	                                            </EmergencyTeachers>
	                                            <TimetableDays>
	                                            </TimetableDays>
	                                            <UnsupervisedClasses>
	                                            </UnsupervisedClasses>
	                                            <CycleDates>
	                                            </CycleDates>
	                                            <Bulletins>
	                                            </Bulletins>
	                                            <Notices>
	                                            </Notices>
	                                            <CalendarActivities>
	                                            </CalendarActivities>
	                                            <CalendarActivityDays>
	                                            </CalendarActivityDays>
	                                            <CalendarActivityPeriods>
	                                            </CalendarActivityPeriods>
	                                            <CalendarActivityYardDuties>
	                                            </CalendarActivityYardDuties>
	                                            <CalendarActivityRollClasses>
	                                            </CalendarActivityRollClasses>
	                                            <CalendarActivityRooms>
	                                            </CalendarActivityRooms>
	                                            <CalendarActivityTeachers>
	                                            </CalendarActivityTeachers>
	                                            <CalendarActivityTeacherRoomLinks>
	                                            </CalendarActivityTeacherRoomLinks>
	                                            <CalendarActivityStudents>
	                                            </CalendarActivityStudents>
	                                            <ValidationPeriods>
	                                            </ValidationPeriods>
	                                            <StatisticsFiles>
	                                            </StatisticsFiles>
                                            </DailyOrganiserData>");
        }

        /// <summary>
        /// Returns a collection of logs stored in the system
        /// </summary>
        public static async Task<SystemLog> GetSystemLogs(int fileId)
        {
            // This empty list is replaced below by the list built from the stored procedure rows.
            List<SystemLogEntry> logEntries = new List<SystemLogEntry>();
            // The context is disposed at the end of this block, so all database work and
            // materialisation has to finish inside it.
            using (TDSContext _db = new TDSContext(ConnectionType.Primary))
            {
                // The stored procedure is awaited and returns an array of database log rows for
                // the given fileId.
                DBData.Primary.Model.SystemLog[] systemLogs = await _db.StoredProcedures.DO_GetSystemLogs(fileId);

                // Each database row is copied into a new SystemLogEntry that keeps five fields.
                // ToList materialises the copies while the context is still open, so the grouping
                // below runs purely in memory.
                logEntries = systemLogs.Select(p => new SystemLogEntry()
                {
                    DataID = p.DataID,
                    FieldName = p.FieldName,
                    StartValue = p.StartValue,
                    EndValue = p.EndValue,
                    DataType = p.DataType
                }).ToList();
            }

            // Each of the 32 properties gets its own list, holding the entries whose DataType
            // equals the number given for it. The 32 numbers are all different, so each entry
            // lands in at most one list; for example, an entry with DataType 39 goes only into
            // TeacherAbsences. An entry whose DataType is not among these numbers, such as 63,
            // goes into no list and is dropped. The full entry list is scanned once for each
            // property.
            var systemLog = new SystemLog()
            {
                BulletingMessage = GetSystemLogEntry(69, logEntries),
                CalendarActivities = GetSystemLogEntry(36, logEntries),
                CalendarActivityAdditionalRoom = GetSystemLogEntry(68, logEntries),
                CalendarActivityAdditionalTeacher = GetSystemLogEntry(64, logEntries),
                CalendarActivityDays = GetSystemLogEntry(59, logEntries),
                CalendarActivityRollClasses = GetSystemLogEntry(61, logEntries),
                CalendarActivityRooms = GetSystemLogEntry(62, logEntries),
                CalendarActivityStudents = GetSystemLogEntry(38, logEntries),
                CalendarActivityTeacherRoomLink = GetSystemLogEntry(45, logEntries),
                CalendarActivityTeachers = GetSystemLogEntry(37, logEntries),
                CalendarActivityTimeframes = GetSystemLogEntry(60, logEntries),
                CalendarDayEdits = GetSystemLogEntry(77, logEntries),
                Calendars = GetSystemLogEntry(35, logEntries),
                CancellationReasons = GetSystemLogEntry(44, logEntries),
                DOSettings = GetSystemLogEntry(83, logEntries),
                EmergencyTeacherAvailability = GetSystemLogEntry(67, logEntries),
                EmergencyTeachers = GetSystemLogEntry(82, logEntries),
                LessonCancellations = GetSystemLogEntry(40, logEntries),
                LoadAdjustments = GetSystemLogEntry(70, logEntries),
                ReminderMessage = GetSystemLogEntry(65, logEntries),
                RoomAvailability = GetSystemLogEntry(71, logEntries),
                RoomAvailabilityReasons = GetSystemLogEntry(43, logEntries),
                RoomEdits = GetSystemLogEntry(72, logEntries),
                RoomExtension = GetSystemLogEntry(75, logEntries),
                RoomReplacement = GetSystemLogEntry(73, logEntries),
                StudentAttendanceChange = GetSystemLogEntry(66, logEntries),
                TeacherAbsenceReasons = GetSystemLogEntry(81, logEntries),
                TeacherAbsences = GetSystemLogEntry(39, logEntries),
                TeacherDetails = GetSystemLogEntry(74, logEntries),
                TeacherReplacements = GetSystemLogEntry(78, logEntries),
                UnsupervisedClasses = GetSystemLogEntry(79, logEntries),
                YardDutyCancellations = GetSystemLogEntry(80, logEntries)
            };

            // When the stored procedure returns no rows, every property of the returned SystemLog
            // holds an empty list rather than null.
            return systemLog;
        }

        /// <summary>
        /// returns a collection of system log entries
        /// </summary>
        /// <param name="dataTypeId"></param>
        /// <param name="systemLogEntries"></param>
        /// <returns></returns>
        internal static List<SystemLogEntry> GetSystemLogEntry(int dataTypeId, IEnumerable<SystemLogEntry> systemLogEntries)
        {
            // The list created here is thrown away on the next line, which assigns the filtered
            // result in its place.
            List<SystemLogEntry> systemLogEntry = new List<SystemLogEntry>();
            // Where keeps the source order and ToList copies the matches into a new list, so a
            // dataTypeId with no matches gives an empty list. A null systemLogEntries makes Where
            // throw ArgumentNullException.
            systemLogEntry = systemLogEntries.Where(x => x.DataType == dataTypeId).ToList();
            // The returned list is new, but the entries in it are the same SystemLogEntry objects
            // as in the source collection.
            return systemLogEntry;
        }

    }
}
