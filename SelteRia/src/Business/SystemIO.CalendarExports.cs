/*
 * Builds Base64 payloads for a calendar on a given date, mostly zip files built in memory, plus
 * two checks on the requestor's recent imports. Each zip export first loads archive, daily
 * organiser and teacher data through the data classes. It then has helper methods turn that data
 * into CSV text or other file content and adds each result as a named entry in a ZipArchive that
 * writes over a MemoryStream. The archive leaves the stream open, so once the archive is disposed
 * the complete zip can still be copied out and encoded. The last two methods query the primary
 * database for timetable, SOF and DO files the requestor published in the past hour. One counts
 * those still processing and the other lists each file's outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using static SelteRia.Business.StaffStudentAP.Student;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Globalization;
using Calendar = SelteRia.Model.Daily.Calendar;
using LessonDigest = SelteRia.Model.Daily.LessonDigest;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// For the CSV type, builds a zip of 28 CSV files describing the calendar's day and cycle,
        /// and returns it as Base64. The access check runs before any school or calendar data is
        /// read.
        /// </summary>
        public static async Task<string> GetTDCSVXLSExport(int schoolId, int calendarId, DateTime currentDate, ExportOptions options, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            TDS_School school = await SchoolData.GetSchool(schoolId, requestorId);
            // The culture is built from the country code mapped from the school's time zone. Its
            // short date pattern is used only by the "Today's Date And Day" file.
            string dateFormat = new CultureInfo(Geography.CountryCodeForTimeZone(school.Timezone)).DateTimeFormat.ShortDatePattern;


            using (MemoryStream ms = new MemoryStream())
            {
                // The leaveOpen argument is true because disposing the archive writes the zip's
                // central directory into ms. The stream must still be usable afterwards so that
                // ToArray below can read the finished zip.
                using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    // One context serves every database-backed helper in the CSV branch and stays
                    // open until all entries are written.
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Only the first valid archive for the date is used. The database-backed
                        // files below are all built from this one archive ID, and are empty where
                        // the date has none (ID 0).
                        int archiveId = TDArchiveData.GetValidArchives(calendarId, currentDate, db).FirstOrDefault()?.ID ?? 0;

                        switch (options.ExportType)
                        {
                            case ExportOptions.Type.CSV:
                                // The awaits run one after another, and each load is scoped to the
                                // requestor. The helpers below share these results rather than
                                // loading their own data, so a change to one load affects every
                                // file that uses it.
                                string dayCode = await TDArchiveData.GetDayCode(calendarId, currentDate, requestorId);
                                Model.TDArchive.BaseArchiveData baseData = await TDArchiveData.GetBaseArchiveData(calendarId, currentDate, requestorId);
                                Model.TDArchive.BaseTeacherArchiveData baseTcData = await TDArchiveData.GetBaseTeacherArchiveData(calendarId, currentDate, requestorId);
                                IEnumerable<Model.TDArchive.TimeframeArchive> timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, currentDate, 0, 5000, requestorId);
                                CalendarActivityBundle calActData = await SelteRia.Business.DailyOrganiser.BundleData.GetCalendarActivityData(calendarId, requestorId);
                                BaseTeacherDOData teachrData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseTeacherDOData_ForDate(calendarId, currentDate, requestorId);
                                BaseRoomDOData roomDOData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseRoomDOData_ForDate(calendarId, currentDate, requestorId);
                                IEnumerable<TeacherDetail> teachrList = await SelteRia.Business.DailyOrganiser.TeacherDetailsData.GetTeacherDetails_List(calendarId, currentDate, requestorId, 0, 5000);
                                IEnumerable<EmergencyTeacher> emTeacList = await SelteRia.Business.DailyOrganiser.EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, currentDate, requestorId);
                                IEnumerable<Model.TDArchive.TDS_StudentsArchive> studntList = await TDArchiveData.Students_ListForCalendar(calendarId, currentDate, 0, 5000, requestorId);
                                BaseReasonData reasonData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseReasonData(calendarId, currentDate, requestorId);
                                // Merges timeframes, base data, teacher and room data and both
                                // teacher lists into timetable rows. In this branch only the
                                // Master Timetable Today file uses them.
                                IEnumerable<TimetableData> timetables = GetTimetableData(timeframes, baseData, teachrData, roomDOData, teachrList, emTeacList);

                                // Every room, teacher, student and timeframe activity in the
                                // bundle is given a new GUID key before any helper reads
                                // calActData. The keys therefore differ on every export, and every
                                // Student and Teacher Activities file in this call sees the same
                                // set.
                                foreach (CalendarActivityRoom itm in calActData.CalendarActivityRooms)
                                {
                                    itm.Key = Guid.NewGuid();
                                }
                                foreach (CalendarActivityTeacher itm in calActData.CalendarActivityTeachers)
                                {
                                    itm.Key = Guid.NewGuid();
                                }
                                foreach (CalendarActivityStudent itm in calActData.CalendarActivityStudents)
                                {
                                    itm.Key = Guid.NewGuid();
                                }
                                foreach (CalendarActivityTimeframe itm in calActData.CalendarActivityTimeframes)
                                {
                                    itm.Key = Guid.NewGuid();
                                }

                                // The cycle class list is read by school ID and the archive ID,
                                // while the today list is read by calendar and date. The
                                // ToCSV(true) form is used for every table here.
                                archive.AddToArchive("Class List Cycle.csv", GetClassListCycle(schoolId, archiveId, db).ToCSV(true));
                                archive.AddToArchive("Class List Today.csv", (await GetClassListToday(calendarId, archiveId, requestorId, currentDate, db)).ToCSV(true));
                                archive.AddToArchive("Emergency Teacher Details.csv", GetEmergencyTeacherDetails(schoolId, calendarId, db).ToCSV(true));
                                // Both Master Timetable builders return finished text, so their
                                // results go into the archive as they are, without ToCSV.
                                archive.AddToArchive("Master Timetable Cycle.csv", GetMasterTimetableCycleDetails(baseData, baseTcData, timeframes));
                                archive.AddToArchive("Master Timetable Today.csv", await GetMasterTimetableTodayDetails(baseData, timetables, teachrData, timeframes, roomDOData, teachrList, emTeacList, calendarId, currentDate, requestorId));
                                archive.AddToArchive("Period and Yard Duty Sessions.csv", GetPeriodAndYardDutySessions(baseData).ToCSV(true));
                                archive.AddToArchive("Period Details.csv", GetPeriodDetails(archiveId, db).ToCSV(true));
                                archive.AddToArchive("Roll Class Details.csv", GetRollClassDetails(archiveId, db).ToCSV(true));
                                archive.AddToArchive("Room Details.csv", GetRoomDetails(archiveId, db).ToCSV(true));
                                archive.AddToArchive("Student Activities Today.csv", GetTodayStudentActivitiesDetails(currentDate, dayCode, timeframes, baseData, calActData, teachrData, roomDOData, teachrList, emTeacList, reasonData).ToCSV(true));
                                // The four Student Activities Today files that list students or
                                // teachers and rooms all receive the same bundle and lists, so the
                                // new keys set above line up across them.
                                archive.AddToArchive("Student Activities Today Students.csv", GetTodayStudentActivitiesStudents(currentDate, timeframes, baseData, calActData, teachrData, roomDOData, teachrList, emTeacList, studntList).ToCSV(true));
                                archive.AddToArchive("Student Activities Today Teachers and Rooms.csv", GetTodayStudentActivitiesTeacherRoom(currentDate, timeframes, baseData, calActData, teachrData, roomDOData, teachrList, emTeacList).ToCSV(true));
                                archive.AddToArchive("Student Activities Today Teacher-Room-Students.csv", GetTodayStudentActivitiesTeacherRoomStudents(currentDate, timeframes, baseData, calActData, teachrData, roomDOData, teachrList, emTeacList, studntList).ToCSV(true));
                                archive.AddToArchive("Student Activities Today Periods and Yard Duty Sessions.csv", GetTodayStudentActivitiesPeriodsAndYardDutySessions(currentDate, timeframes, baseData, calActData).ToCSV(true));
                                archive.AddToArchive("Student Activities Today Additional Rooms.csv", GetTodayStudentActivitiesAdditionalRooms(currentDate, timeframes, baseData, calActData, roomDOData).ToCSV(true));
                                archive.AddToArchive("Student Activities Today Additional Teachers.csv", GetTodayStudentActivitiesAdditionalTeachers(currentDate, timeframes, baseData, calActData, teachrData, teachrList, emTeacList).ToCSV(true));
                                archive.AddToArchive("Student Details.csv", GetStudentDetails(studntList).ToCSV(true));
                                archive.AddToArchive("Teacher Activities Today.csv", GetTodayTeacherActivitiesDetails(currentDate, dayCode, timeframes, baseData, calActData, teachrData, roomDOData, teachrList, emTeacList, reasonData).ToCSV(true));
                                archive.AddToArchive("Teacher Activities Today Teachers.csv", GetTodayTeacherActivitiesTeacherDetails(currentDate, calActData).ToCSV(true));
                                archive.AddToArchive("Teacher Activities Today Periods and Yard Duty Sessions.csv", GetTodayTeacherActivitiesPeriodAndYardDutyDetails(currentDate, timeframes, baseData, calActData).ToCSV(true));
                                archive.AddToArchive("Teacher Details.csv", GetTeacherDetails(archiveId, db).ToCSV(true));
                                archive.AddToArchive("Timetable Days.csv", GetTimetableDaysDetails(archiveId, db).ToCSV(true));
                                // The one file that uses dateFormat. Like the Master Timetable
                                // files, its builder returns text directly.
                                archive.AddToArchive("Today's Date And Day.csv", await GetTodayDateAndDay(calendarId, requestorId, currentDate, archiveId, dateFormat, db));
                                // The today and cycle yard duty allocation builders take identical
                                // arguments, and the method chosen sets what each file contains.
                                archive.AddToArchive("Yard Duty Allocations Today.csv", GetYardDutyAllocationTodayDetails(currentDate, dayCode, timeframes, baseData, teachrData, baseTcData, teachrList).ToCSV(true));
                                archive.AddToArchive("Yard Duty Allocations.csv", GetYardDutyAllocationDetails(currentDate, dayCode, timeframes, baseData, teachrData, baseTcData, teachrList).ToCSV(true));
                                archive.AddToArchive("Yard Duty Areas.csv", GetYardDutyAreasDetails(archiveId, db).ToCSV(true));
                                archive.AddToArchive("Yard Duty Session Details.csv", GetYardDutySessionDetails(currentDate, dayCode, timeframes, baseData, baseTcData).ToCSV(true));
                                archive.AddToArchive("Year Level Details.csv", GetYearLevelDetails(archiveId, db).ToCSV(true));
                                break;
                            case ExportOptions.Type.XLS:
                                break;
                        }
                    }
                }

                ms.Seek(0, SeekOrigin.Begin);
                // ToArray copies the whole buffer, which by now holds the complete zip because the
                // archive was disposed at the end of its using block.
                byte[] zipArchive = ms.ToArray();
                return Convert.ToBase64String(zipArchive);
            }
        }

        /// <summary>
        /// Zips the daily organiser file, every valid timetable file for the date and, where there
        /// is one, a TimetableDays.xml. It returns the zip as Base64. Each file manager is
        /// recorded as soon as it is obtained so that the finally block can dispose it, even if a
        /// later step throws.
        /// </summary>
        public static async Task<string> GetDOFExport(int calendarId, DateTime currentDate, ExportOptions options, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            // The calendar is needed for its DOFID. If DOFID has no value, .Value below throws
            // InvalidOperationException before any manager is opened.
            Calendar calendar = await SelteRia.Business.DailyOrganiser.CalendarData.GetCalendar(calendarId, requestorId);
            // Holds every file manager opened so far, so that the finally block can dispose
            // exactly those, whether the export succeeds or fails.
            List<FileManager> openManagers = new List<FileManager>();

            LogInfo("DO file export started");
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        // A NullLogger is passed, so anything the manager logs is discarded. Only
                        // the LogInfo calls in this method record progress.
                        DOFFileManager doManager = FileManager.GetDOF(calendar.DOFID.Value, requestorId, Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance);
                        LogInfo($"Exporting DO file: {doManager.DataContainer.Name} started at location {doManager.FilePath}");
                        openManagers.Add(doManager);
                        // The mask version is set before the name is compiled and the content is
                        // read, so both use it.
                        doManager.MaskVersion = options.MaskVersion;
                        string doName = doManager.CompileName(options.ConvertDONamesForPublish);

                        // The DO file's content is taken for currentDate, while the TD files below
                        // are read with no date argument.
                        archive.AddToArchive(doName, await doManager.Get(currentDate));
                        LogInfo($"Exporting DO file: {doManager.DataContainer.Name} finished");

                        Archive_TD[] archives;
                        XmlDailyOrganiserDayData? timetableDaysData;
                        // The context is only needed to find the valid archives and the timetable
                        // days. It is disposed before the file managers read their files.
                        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                        {
                            //Fetch Data
                            archives = TDArchiveData.GetValidArchives(calendarId, currentDate, db).ToArray();
                            // Timetable days come from the first valid archive only. When there is
                            // no valid archive the value stays null and TimetableDays.xml is not
                            // written.
                            timetableDaysData = archives.Length > 0 ? GetTimetableDays(archives[0].ID, db) : null;
                        }

                        foreach (Archive_TD archiveTable in archives)
                        {
                            // Each valid archive contributes its own TD file, in the order
                            // GetValidArchives returned them.
                            TDFFileManager tdManager = FileManager.GetTDF(archiveTable.TDFID, requestorId, Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance);
                            LogInfo($"Exporting TD file: {tdManager.DataContainer.Name} started");
                            openManagers.Add(tdManager);
                            tdManager.MaskVersion = options.MaskVersion;
                            string tdfxName = tdManager.CompileName(options.ConvertTDNamesForPublish);
                            // The entry name is the edit time as 12 digits (yyMMddHHmmss), an
                            // underscore, the archive start date as 6 digits (yyMMdd), another
                            // underscore, then the compiled name minus its first segment. For
                            // example, "A_B_C" keeps "B_C". A name with no underscore, or whose
                            // first underscore is at index 0 such as "_B", is kept whole, because
                            // the test is IndexOf > 0.
                            string fileName = tdManager.DataContainer.EditedOn.ToString("yyMMddHHmmss") + "_" + archiveTable.StartDate.ToString("yyMMdd") + "_" + (tdfxName.IndexOf("_") > 0 ? tdfxName.Substring(tdfxName.IndexOf("_") + 1) : tdfxName);

                            archive.AddToArchive(fileName, await tdManager.Get());
                            LogInfo($"Exporting TD file: {tdManager.DataContainer.Name} finished");
                        }

                        // This test matches the one that set timetableDaysData, so the value
                        // serialized here is never null.
                        if (archives.Length > 0)
                        {
                            // The XML is serialized with the given namespace URI, so anything
                            // reading the file must expect elements in that namespace.
                            archive.AddToArchive("TimetableDays.xml", UtilityMethods.XMLSerialize(timetableDaysData, "http://www.vendor.example/DODV9"));
                        }
                    }

                    LogInfo("DO export completed");
                    ms.Seek(0, SeekOrigin.Begin);
                    // The zip is complete at this point because the inner using has already
                    // disposed the archive. The finally block still runs after this return value
                    // is computed.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                // The error is logged with its stack trace, and the bare throw rethrows the
                // original exception with its stack intact.
                LogInfo($"An error occurred while exporting: {ex.Message}\n{ex.StackTrace}");
                throw;
            }
            finally
            {
                // Managers are disposed in the order they were opened. A manager whose Get failed
                // is still disposed, because it was recorded right after it was obtained.
                foreach (FileManager manager in openManagers)
                {
                    manager.Dispose();
                }
                LogInfo("File disposal completed");
            }
        }

        /// <summary>
        /// Builds a zip holding one Timetable.txt made from the merged timetable rows and the
        /// teacher and room data, and returns it as Base64.
        /// </summary>
        public static async Task<string> GetSimonExport(int calendarId, DateTime currentDate, ExportOptions options, int requestorId)
        {
            //Fetch Data
            Model.TDArchive.BaseArchiveData baseData = await TDArchiveData.GetBaseArchiveData(calendarId, currentDate, requestorId);
            // Timeframes and teacher details are fetched with the same 0 and 5000 arguments used
            // by the other exports in this file.
            IEnumerable<Model.TDArchive.TimeframeArchive> timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, currentDate, 0, 5000, requestorId);
            BaseTeacherDOData teachrData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseTeacherDOData_ForDate(calendarId, currentDate, requestorId);
            BaseRoomDOData roomDOData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseRoomDOData_ForDate(calendarId, currentDate, requestorId);
            IEnumerable<TeacherDetail> teachrList = await SelteRia.Business.DailyOrganiser.TeacherDetailsData.GetTeacherDetails_List(calendarId, currentDate, requestorId, 0, 5000);
            IEnumerable<EmergencyTeacher> emTeacList = await SelteRia.Business.DailyOrganiser.EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, currentDate, requestorId);
            // The merged rows are built the same way as in the CSV export, so Timetable.txt and
            // Master Timetable Today start from identical timetable data.
            IEnumerable<TimetableData> timetables = GetTimetableData(timeframes, baseData, teachrData, roomDOData, teachrList, emTeacList);

            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    // This is the one entry in this file written with ToCSV(false) rather than
                    // ToCSV(true).
                    archive.AddToArchive("Timetable.txt", GetSimonTimetableData(timetables, teachrData, roomDOData).ToCSV(false));
                }

                ms.Seek(0, SeekOrigin.Begin);
                byte[] zipArchive = ms.ToArray();
                return Convert.ToBase64String(zipArchive);
            }
        }

        /// <summary>
        /// Builds a zip of five CSV files on activity-based absences, teacher absences and period
        /// and yard duty replacements, and returns it as Base64. All five format their dates with
        /// the school's short date pattern.
        /// </summary>
        public static async Task<string> GetEWorkSpaceExportData(int schoolId, int calendarId, DateTime currentDate, ExportOptions options, int requestorId)
        {
            TDS_School school = await SchoolData.GetSchool(schoolId, requestorId);
            string dateFormat = new CultureInfo(Geography.CountryCodeForTimeZone(school.Timezone)).DateTimeFormat.ShortDatePattern;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    using (TDSContext db = new(TDSContext.ConnectionType.Primary))
                    {
                        db.Database.SetCommandTimeout(300);
                        // Unlike the CSV export, this export loads the All variant of the base
                        // archive data and the teacher and room data that are not tied to a date.
                        // The timeframes, reasons and teacher lists are still loaded for
                        // currentDate.
                        Model.TDArchive.BaseArchiveData baseData = await TDArchiveData.GetBaseArchiveDataAll(calendarId, currentDate, requestorId);
                        IEnumerable<Model.TDArchive.TimeframeArchive> timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, currentDate, 0, 5000, requestorId);
                        CalendarActivityBundle calActData = await SelteRia.Business.DailyOrganiser.BundleData.GetCalendarActivityData(calendarId, requestorId);
                        BaseTeacherDOData teachrData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseTeacherDOData(calendarId, requestorId);
                        BaseRoomDOData roomDOData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseRoomDOData(calendarId, requestorId);
                        BaseReasonData reasonData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseReasonData(calendarId, currentDate, requestorId);
                        IEnumerable<TeacherDetail> teachrList = await SelteRia.Business.DailyOrganiser.TeacherDetailsData.GetTeacherDetails_List(calendarId, currentDate, requestorId, 0, 5000);
                        IEnumerable<EmergencyTeacher> emTeacList = await SelteRia.Business.DailyOrganiser.EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, currentDate, requestorId);

                        // The timetable rows feed the three replacement files and are not used by
                        // the two absence files.
                        IEnumerable<TimetableData> timetables = GetTimetableData(timeframes, baseData, teachrData, roomDOData, teachrList, emTeacList);

                        // The digest rows are materialized once into a list, because both period
                        // replacement builders receive and read the same list.
                        List<LessonDigest> digestData = (await SelteRia.Business.DailyOrganiser.BundleData.GetDigestData(calendarId, null, 1)).ToList();

                        archive.AddToArchive("Absences based on Activities.csv", GetActivityAbsences(baseData, timeframes, calActData, teachrList, teachrData, reasonData, dateFormat).ToCSV(true));
                        archive.AddToArchive("Teacher Absences.csv", GetTeacherAbsences(baseData, timeframes, calActData, teachrList, teachrData, reasonData, dateFormat).ToCSV(true));
                        // The replacement builder and the not-required builder below take
                        // identical arguments, so which rows land in each file depends only on the
                        // method chosen.
                        archive.AddToArchive("Teacher Period Replacements.csv", GetTeacherPeriodReplacements(calendarId, baseData,timeframes, calActData, teachrList, teachrData, emTeacList, roomDOData, timetables, digestData, dateFormat).ToCSV(true));
                        archive.AddToArchive("Teacher Period Replacement Not Required.csv", GetTeacherPeriodReplacementsNotRequired(calendarId, baseData, timeframes, calActData, teachrList, teachrData, emTeacList, roomDOData, timetables, digestData, dateFormat).ToCSV(true));
                        archive.AddToArchive("Teacher Yard Duty Session Replacements.csv", GetTeacherYardDutySessionReplacements(baseData, timeframes, calActData, teachrList, teachrData, emTeacList, roomDOData, timetables, dateFormat).ToCSV(true));
                    }
                }

                ms.Seek(0, SeekOrigin.Begin);
                byte[] zipArchive = ms.ToArray();
                return Convert.ToBase64String(zipArchive);
            }
        }

        /// <summary>
        /// Returns Base64 of the roll for a teacher's class at the given timeframe order number on
        /// the date. The student display options are passed through to the roll query unchanged.
        /// </summary>
        public static async Task<string> RollForTeacherClassExport(int calendarId, string teacherCode, int tfOrderNum, DateTime date, StudentDisplayOptions sdo, ExportOptions options, int requestorId)
        {
            IEnumerable<string[]> studentTable = await GetRollForTeacherClass(calendarId, requestorId, teacherCode, tfOrderNum, date, sdo);
            // Starts as an empty array, so an export type other than CSV, TXT or XLS returns an
            // empty string.
            byte[] res = new byte[] { };
            switch (options.ExportType)
            {
                case ExportOptions.Type.CSV:
                // CSV and TXT fall through to the same branch and give identical bytes, an ASCII
                // encoding of the CSV text.
                case ExportOptions.Type.TXT:
                    res = System.Text.Encoding.ASCII.GetBytes(studentTable.ToCSV(true));
                    break;
                case ExportOptions.Type.XLS:
                    // The XLS branch builds a workbook in memory with a single sheet named
                    // "Students" made from the same table, and returns the package's bytes.
                    using (OfficeOpenXml.ExcelPackage p = new OfficeOpenXml.ExcelPackage())
                    {
                        p.Workbook.AddSheet("Students", studentTable.ToDataTable());
                        res = p.GetAsByteArray();
                    }
                    break;
            }
            return Convert.ToBase64String(res);
        }

        /// <summary>
        /// Returns true only when none of the requestor's timetable, SOF or DO files is still
        /// Processing. A file counts only if it is in a published folder, was edited within the
        /// last hour, and is neither recycled nor deleted. Files older than an hour are ignored
        /// even if they are still processing.
        /// </summary>
        public static bool AllImportsCompleted(int requestorId)
        {
            bool res = false;
            int importCount;
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Union removes duplicate IDs, so the same ID number in two tables counts once.
                // Since the count is only compared with zero, this never changes the result: any
                // match gives a count of at least one.
                importCount = db.TDFXes.Where(a => a.PublishedBy == requestorId && a.Status == (int)Stateful.CurrentStatus.Processing && a.Folder.Published && a.EditedOn >= DatesAndTimes.Now.AddHours(-1) && !a.RecycledOn.HasValue && !a.Deleted).Select(a => a.ID)
                    .Union(db.SOFXes.Where(a => a.PublishedBy == requestorId && a.Status == (int)Stateful.CurrentStatus.Processing && a.Folder.Published && a.EditedOn >= DatesAndTimes.Now.AddHours(-1) && !a.RecycledOn.HasValue && !a.Deleted).Select(a => a.ID))
                    .Union(db.DOFs.Where(a => a.PublishedBy == requestorId && a.Status == (int)Stateful.CurrentStatus.Processing && a.Folder.Published && a.EditedOn >= DatesAndTimes.Now.AddHours(-1) && !a.RecycledOn.HasValue && !a.Deleted).Select(a => a.ID))
                    .Count();
                LogInfo($"{importCount} outstanding imports for user {requestorId}");
                // For example, two processing TD files and none elsewhere give importCount 2 and a
                // result of false.
                res = importCount == 0;
            }
            return res;
        }

        /// <summary>
        /// The requestor's timetable, SOF and DO files edited in the last hour under the same
        /// filter as AllImportsCompleted, each with whether its import ended without error, its
        /// status message and the published folder it went to.
        /// </summary>
        public static IEnumerable<PublishResult> AllImportNames(int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The cut-off is taken once, so all three queries use the same instant.
                var since = DatesAndTimes.Now.AddHours(-1);
                // Success is true for any status other than Error, so a file still Processing is
                // reported as successful. Concat keeps duplicates, unlike the Union in
                // AllImportsCompleted. ToList runs the query while the context is still open. A
                // deferred query returned from here would run after the using block has disposed
                // the context.
                return db.TDFXes.Where(a => a.PublishedBy == requestorId && a.Folder.Published && a.EditedOn >= since && !a.RecycledOn.HasValue && !a.Deleted)
                        .Select(a => new PublishResult { Success = a.Status != (int)Stateful.CurrentStatus.Error, Name = a.DisplayName, Details = a.StatusMessage, PublishedGroup = a.Folder.Name })
                    .Concat(db.SOFXes.Where(a => a.PublishedBy == requestorId && a.Folder.Published && a.EditedOn >= since && !a.RecycledOn.HasValue && !a.Deleted)
                        .Select(a => new PublishResult { Success = a.Status != (int)Stateful.CurrentStatus.Error, Name = a.DisplayName, Details = a.StatusMessage, PublishedGroup = a.Folder.Name }))
                    .Concat(db.DOFs.Where(a => a.PublishedBy == requestorId && a.Folder.Published && a.EditedOn >= since && !a.RecycledOn.HasValue && !a.Deleted)
                        .Select(a => new PublishResult { Success = a.Status != (int)Stateful.CurrentStatus.Error, Name = a.DisplayName, Details = a.StatusMessage, PublishedGroup = a.Folder.Name }))
                    .ToList();
            }
        }
    }
}
