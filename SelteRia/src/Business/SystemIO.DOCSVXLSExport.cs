/*
 * Packs a calendar's daily-organiser data for one date into a zip archive and returns it as a
 * base64 string. After a calendar access check and a lookup of the school's short date pattern, it
 * loads every archive, teacher, room, student, reason and timetable bundle once and shares them
 * across the generators. options.ExportType then picks one of three branches: CSV files, TXT files
 * plus one XML file, or a single XLSX workbook stored inside the zip. The zip is written into a
 * memory stream that is read only after the archive has been disposed.
 */
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using SelteRia.Business;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using static SelteRia.Model.Teacher;
using SelteRia.Model.TDArchive;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Globalization;
using static SelteRia.Model.ExportOptions;
using Environment = System.Environment;
using File = System.IO.File;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Needs a schoolId whose school and timezone resolve, a calendarId the requestor may
        /// access, and a date for which at least one valid archive exists. Every bundle is loaded
        /// before the switch, whichever format is chosen. The switch has no default, so an
        /// ExportType other than CSV, TXT or XLS still returns the base64 text of a valid but empty
        /// zip.
        /// </summary>
        public static async Task<string> GetDOCSVXLSExport(int schoolId, int calendarId, DateTime currentDate, ExportOptions options, int requestorId)
        {
            // Awaited before any school or calendar data is read, so the access check always comes
            // ahead of every query below.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            // The school and its Timezone are dereferenced with the null-forgiving operator, so a
            // missing school or a null timezone throws here instead of producing an export.
            var school = await SchoolData.GetSchool(schoolId, requestorId);
            // The short date pattern of the culture built from the country code for the school's
            // timezone. The date-formatting generators take this string, so every date column
            // follows the school's locale and not the server's.
            string dateFormat = new CultureInfo(Geography.CountryCodeForTimeZone(school!.Timezone!))!.DateTimeFormat.ShortDatePattern;

            // The stream outlives the archive's using block so the finished bytes can still be
            // read once the archive is closed.
            using (var stream = new MemoryStream())
            {

                // leaveOpen is true because disposing a ZipArchive in Create mode writes the zip's
                // central directory. With leaveOpen false, that dispose would also close the
                // stream, and ToArray below would then lack a complete archive.
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    // One context is shared by every generator that is handed db. Those generators
                    // run their own queries, while the others work only from the bundles loaded
                    // below.
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Allows each command up to 900 seconds (15 minutes), because the
                        // generators query whole calendars inside this one request.
                        db.Database.SetCommandTimeout(900);

                        // The ID of the first valid archive for the calendar and date. If there is
                        // none, FirstOrDefaultAsync yields null and the ID access throws. Lesson
                        // cancellations and timetable days are read through this ID.
                        var archiveId = (
                                    await TDArchiveData.GetValidArchives(calendarId, currentDate, db, false).FirstOrDefaultAsync()
                                    )!.ID;

                        // Each bundle is awaited in turn, so the loads run one after another and a
                        // failure in any of them ends the export before any entry is written.
                        BaseArchiveData baseData = await TDArchiveData.GetBaseArchiveData(calendarId, currentDate, requestorId);
                        SelteRia.Model.TDArchive.BaseTeacherArchiveData baseTcData = await TDArchiveData.GetBaseTeacherArchiveData(calendarId, currentDate, requestorId);
                        IEnumerable<TimeframeArchive> timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, currentDate, 0, 5000, requestorId);
                        // The bundles come in pairs: one call takes only the calendar, and its
                        // _ForDate twin also takes currentDate. The CSV and XLS branches pass the
                        // "all" members of each pair, and the TXT branch passes the dated ones.
                        CalendarActivityBundle allCalActData = await Business.DailyOrganiser.BundleData.GetCalendarActivityData(calendarId, requestorId);
                        CalendarActivityBundle calActData = await Business.DailyOrganiser.BundleData.GetCalendarActivityData_ForDate(calendarId, currentDate, requestorId);
                        BaseTeacherDOData allTeachrData = await Business.DailyOrganiser.BundleData.GetBaseTeacherDOData(calendarId, requestorId);
                        BaseTeacherDOData teachrData = await Business.DailyOrganiser.BundleData.GetBaseTeacherDOData_ForDate(calendarId, currentDate, requestorId);
                        BaseRoomDOData allRoomDOData = await Business.DailyOrganiser.BundleData.GetBaseRoomDOData(calendarId, requestorId);
                        BaseRoomDOData roomDOData = await Business.DailyOrganiser.BundleData.GetBaseRoomDOData_ForDate(calendarId, currentDate, requestorId);
                        BaseStudentDOData allStudDOData = await Business.DailyOrganiser.BundleData.GetBaseStudentDOData(calendarId, requestorId);
                        BaseStudentDOData studDOData = await Business.DailyOrganiser.BundleData.GetBaseStudentDOData_ForDate(calendarId, currentDate, requestorId);
                        BaseEmergencyTeacherDOData emTchrData = await Business.DailyOrganiser.BundleData.GetBaseEmergencyTeacherDOData_ForDate(calendarId, currentDate, requestorId);
                        BaseReasonData reasonData = await Business.DailyOrganiser.BundleData.GetBaseReasonData(calendarId, currentDate, requestorId);
                        IEnumerable<TeacherDetail> teachrList = await Business.DailyOrganiser.TeacherDetailsData.GetTeacherDetails_List(calendarId, currentDate, requestorId, 0, 5000);
                        IEnumerable<EmergencyTeacher> emTeacList = await Business.DailyOrganiser.EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, currentDate, requestorId);
                        IEnumerable<TDS_StudentsArchive> studntList = await TDArchiveData.Students_ListForCalendar(calendarId, currentDate, 0, 5000, requestorId);
                        // Two timetable sets are built from the same timeframes, base data,
                        // teacher details and emergency teachers. They differ only in the teacher
                        // and room bundles passed in: timetables uses the dated pair and
                        // allTimetables uses the undated pair.
                        IEnumerable<TimetableData> timetables = GetTimetableData(timeframes, baseData, teachrData, roomDOData, teachrList, emTeacList);
                        IEnumerable<TimetableData> allTimetables = GetTimetableData(timeframes, baseData, allTeachrData, allRoomDOData, teachrList, emTeacList);

                        // Only the branch matching options.ExportType writes entries, and each
                        // branch writes its own fixed set of entry names.
                        switch (options.ExportType)
                        {
                            case ExportOptions.Type.CSV:
                                // Materialised once with ToList because the same list is handed to
                                // three generators: room period replacements, teacher period
                                // replacements and replacements not required.
                                var digestData = (await Business.DailyOrganiser.BundleData.GetDigestData(calendarId, null, 1)).ToList();
                                // Each line turns a generator's rows into CSV text with ToCSV and
                                // adds it to the zip under the given entry name, so each file maps
                                // to exactly one generator.
                                archive.AddToArchive("Cancel Reasons.csv", GetCancelReasons(schoolId, calendarId, db).ToCSV());
                                archive.AddToArchive("Emergency Teachers.csv", GetEmergencyTeachers(schoolId, calendarId, db).ToCSV());
                                archive.AddToArchive("Room Availability Reasons.csv", GetRoomAvailabilityReasons(schoolId, calendarId, db).ToCSV());
                                archive.AddToArchive("Room Period Replacements.csv", GetRoomPeriodReplacements(calendarId, baseData, timeframes, allRoomDOData, digestData, dateFormat).ToCSV());
                                archive.AddToArchive("Student Activities.csv", GetStudentActivities(schoolId, calendarId, db).ToCSV());
                                archive.AddToArchive("Teacher Absence Reasons.csv", GetTeacherAbsenceReasons(schoolId, calendarId, db).ToCSV());
                                archive.AddToArchive("Teacher Absences.csv", GetTeacherAbsences(baseData, timeframes, allCalActData, teachrList, allTeachrData, reasonData, dateFormat).ToCSV());
                                archive.AddToArchive("Teacher Activities.csv", GetTeacherActivities(schoolId, calendarId, db).ToCSV());
                                archive.AddToArchive("Activity Absences.csv", GetActivityAbsences(baseData, timeframes, allCalActData, teachrList, allTeachrData, reasonData, dateFormat).ToCSV());
                                archive.AddToArchive("Teacher Details.csv", GetTeacherDetails(schoolId, calendarId, teachrList, db).ToCSV());
                                // This call and the next take the same argument list and use the
                                // undated bundles, allTimetables and the shared digest list.
                                archive.AddToArchive("Teacher Period Replacements.csv", GetTeacherPeriodReplacements(calendarId, baseData, timeframes, allCalActData, teachrList, allTeachrData, emTeacList, allRoomDOData, allTimetables, digestData, dateFormat).ToCSV());
                                archive.AddToArchive("Teacher Period Replacement Not Required.csv", GetTeacherPeriodReplacementsNotRequired(calendarId, baseData, timeframes, allCalActData, teachrList, allTeachrData, emTeacList, allRoomDOData, allTimetables, digestData, dateFormat).ToCSV());
                                // Reads cancellations through archiveId and db, not through the
                                // preloaded bundles.
                                archive.AddToArchive("Lesson Cancellations.csv", GetLessonCancellations(calendarId, archiveId, db, dateFormat).ToCSV());
                                archive.AddToArchive("Teacher Yard Duty Session Replacements.csv", GetTeacherYardDutySessionReplacements(baseData, timeframes, allCalActData, teachrList, allTeachrData, emTeacList, allRoomDOData, allTimetables, dateFormat).ToCSV());
                                archive.AddToArchive("Timetable Days.csv", GetTimetableDaysDetails(archiveId, db).ToCSV());
                                archive.AddToArchive("Unsupervised Classes.csv", GetUnsupervisedClasses(schoolId, calendarId, db).ToCSV());
                                break;
                            case ExportOptions.Type.TXT:
                                // Yard duties are derived once from the dated teacher bundle and
                                // shared by four outputs: the bulletin, cancelled yard duties and
                                // the two yard-duty files.
                                var yardDuties = GetYardDutyData(timeframes, baseData, baseTcData, teachrData, teachrList);

                                // Every TXT output uses the dated forms of the bundles
                                // (calActData, teachrData, roomDOData, studDOData, timetables), so
                                // these files describe currentDate only.
                                archive.AddToArchive("NActivity.txt", GetV8NActivities(currentDate, timeframes, baseData, calActData, teachrData, roomDOData).ToTXT());
                                // The bulletin takes the widest set of inputs in this branch,
                                // including the student list, the yard duties and the reason data.
                                archive.AddToArchive("NBulletn.txt",
                                    GetV8NBulletin(currentDate, timeframes, baseData, calActData, teachrData, roomDOData, studDOData, teachrList, studntList, timetables, yardDuties, reasonData, emTeacList)
                                    .ToTXT());
                                archive.AddToArchive("NCanLess.txt", GetV8NCanLess(currentDate, timeframes, baseData, teachrData, timetables).ToTXT());
                                archive.AddToArchive("NCanYD.txt", GetV8NCanYD(currentDate, timeframes, baseData, teachrData, yardDuties).ToTXT());
                                // These generators take schoolId, calendarId and db and query for
                                // themselves, unlike the bundle-based calls around them.
                                archive.AddToArchive("NClassCF.txt", GetV8NClassCF(schoolId, calendarId, currentDate, db).ToTXT());
                                archive.AddToArchive("NCorsDet.txt", GetV8NCorsDet(baseData).ToTXT());
                                archive.AddToArchive("NDayNames.txt", GetV8NDayNames(baseData).ToTXT());
                                archive.AddToArchive("NETeachCF.txt", GetV8NETeacCF(currentDate, emTchrData, emTeacList).ToTXT());
                                archive.AddToArchive("NETRTimeT.txt", GetV8NETRTimeT(currentDate, baseData, teachrData, emTeacList, timetables).ToTXT());
                                archive.AddToArchive("NMeeting.txt", GetV8NMeeting(currentDate, baseData, baseTcData, teachrList).ToTXT());
                                archive.AddToArchive("NParams.txt", GetV8NParams(schoolId, calendarId, currentDate, db).ToTXT());
                                archive.AddToArchive("NParamTT.txt", GetV8NParamTT(baseData).ToTXT());
                                archive.AddToArchive("NPupils.txt", GetV8NPupils(studntList).ToTXT());
                                archive.AddToArchive("NRClassCF.txt", GetV8NRClassCF(baseData).ToTXT());
                                archive.AddToArchive("NRoomCF.txt", GetV8NRoomCF(baseData).ToTXT());
                                archive.AddToArchive("NRoomCh.txt", GetV8NRoomCh(
                                    timeframes, baseData, roomDOData, timetables).ToTXT());
                                archive.AddToArchive("NSchoolName.txt", GetV8NSchoolName(schoolId, calendarId, currentDate, db).ToTXT());
                                archive.AddToArchive("NStudAct.txt", GetV8NStudAct(currentDate, timeframes, baseData, calActData).ToTXT());
                                // Of the TXT generators, only this one also takes dateFormat.
                                archive.AddToArchive("NStudCh.txt", GetV8NStudCh(currentDate, dateFormat, timeframes, baseData, studDOData, studntList, timetables).ToTXT());
                                archive.AddToArchive("NStudClass.txt", GetV8NStudClass(currentDate, timeframes, baseData, studDOData, studntList, timetables).ToTXT());
                                archive.AddToArchive("NStudTT.txt", GetV8NStudTT(currentDate, timeframes, baseData, studDOData, studntList, timetables).ToTXT());
                                archive.AddToArchive("NTeachCF.txt", GetV8NTeachCF(teachrList).ToTXT());
                                archive.AddToArchive("NTeachCh.txt", GetV8NTeachCh(currentDate, timeframes, baseData, calActData, teachrData, roomDOData, teachrList, emTeacList, timetables).ToTXT());
                                archive.AddToArchive("NTeachType.txt", GetV8NTeachType(teachrList).ToTXT());
                                archive.AddToArchive("NTRTimeT.txt", GetV8NTRTimeT(timetables).ToTXT());
                                archive.AddToArchive("NTRTimeTCH.txt", GetV8NTRTimeTCH(timetables).ToTXT());
                                archive.AddToArchive("NUnAvail.txt", GetV8NUnAvail(currentDate, baseData, baseTcData, teachrList).ToTXT());
                                archive.AddToArchive("NUnSched.txt", GetV8NUnSched(schoolId, calendarId, currentDate, db).ToTXT());
                                archive.AddToArchive("NYarddty.txt", GetV8NYarddty(currentDate, teachrData, yardDuties).ToTXT());
                                archive.AddToArchive("NYarDuty.txt", GetV8NYarDuty(currentDate, timeframes, yardDuties).ToTXT());
                                archive.AddToArchive("NYDActivity.txt", GetV8NYDActivity(currentDate, timeframes, baseData, calActData, teachrData, teachrList, emTeacList).ToTXT());
                                // The archive lookup is repeated here synchronously with
                                // FirstOrDefault, using the same arguments as for archiveId, and
                                // it throws likewise when no valid archive exists. The result is
                                // serialised to XML under a fixed namespace string.
                                archive.AddToArchive("TimetableDays.xml", GetTimetableDays(TDArchiveData.GetValidArchives(calendarId, currentDate, db, false).FirstOrDefault()!.ID, db).XMLSerialize("http://www.dailyorg.example/DODV9"));
                                break;
                            case ExportOptions.Type.XLS:
                                // The workbook is built entirely in memory, and each AddSheet call
                                // below turns one generator's rows into a DataTable for a single
                                // worksheet. Most sheets here use Excel-specific generators, while
                                // cancel reasons, activity absences, room availability reasons,
                                // teacher details, absence reasons and timetable days reuse the
                                // CSV branch's generators.
                                var xlsxPkg = new ExcelPackage();

                                xlsxPkg.Workbook.AddSheet("Cancel Reasons", GetCancelReasons(schoolId, calendarId, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Room Period Replacements", GetExcelRoomPeriodReplacements(baseData, timeframes, allRoomDOData, dateFormat).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Teacher Period Replacements.csv", GetExcelTeacherPeriodReplacements(baseData, timeframes, allCalActData, teachrList, allTeachrData, emTeacList, allRoomDOData, allTimetables, dateFormat).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Teacher Period Replacements Not Required.csv", GetExcelTeacherPeriodReplacementsNotRequired(baseData, timeframes, allCalActData, teachrList, allTeachrData, emTeacList, allRoomDOData, allTimetables, dateFormat).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Teacher Yard Duty Session Replacements.csv", GetExcelTeacherYardDutySessionReplacements(baseData, timeframes, allCalActData, teachrList, allTeachrData, emTeacList, allRoomDOData, allTimetables, dateFormat).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Student Activities", GetExcelStudentActivities(schoolId, calendarId, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Teacher Activities", GetExcelTeacherActivities(schoolId, calendarId, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Activity Absences", GetActivityAbsences(baseData, timeframes, allCalActData, teachrList, allTeachrData, reasonData, dateFormat).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Emergency Teachers", GetExcelEmergencyTeacherDetails(schoolId, calendarId, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Room Availability Reasons", GetRoomAvailabilityReasons(schoolId, calendarId, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Teacher Details", GetTeacherDetails(schoolId, calendarId, teachrList, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Teacher Absences", GetExcelTeacherAbsences(baseData, timeframes, allCalActData, teachrList, allTeachrData, reasonData, dateFormat).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Teacher Absence Reasons", GetTeacherAbsenceReasons(schoolId, calendarId, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Unsupervised Classes", GetExcelUnsupervisedClasses(schoolId, calendarId, db).ToDataTable());
                                xlsxPkg.Workbook.AddSheet("Timetable Days", GetTimetableDaysDetails(archiveId, db).ToDataTable());

                                // The bytes are taken only after all sheets have been added, and
                                // the whole workbook becomes the single entry of the zip.
                                archive.AddToArchive("DOData.xlsx", xlsxPkg.GetAsByteArray());
                                break;
                        }
                    }
                }

                stream.Seek(0, SeekOrigin.Begin);

                // Convert the zip archive to a byte array
                byte[] zipArchive = stream.ToArray();

                // Base64 text is 4/3 the size of the bytes, so a 3,000,000-byte zip comes back as
                // a 4,000,000-character string.
                return Convert.ToBase64String(zipArchive);
            }
        }
    }
}
