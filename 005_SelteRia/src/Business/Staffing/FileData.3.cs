using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;
using SelteRia.DBData.Primary;
using SelteRia.Model.Staffing;
using ZenvaFen;
using ZenvaFen.Extensions;

namespace SelteRia.Business.Staffing;

public partial class FileData {
	public static async Task<ST_ImportLog> File_ImportST(
		int schoolId, int fileId,
		ST_ImportOptions options, int requestorId, Guid authenticationSession) {
		// A null options value returns an empty log rather than throwing.
		if (options is null)
			return new ST_ImportLog();

		ST_ImportLog importLog = await UpsertImport(schoolId, fileId, options, requestorId);

		return importLog;
	}

	public static async Task<IEnumerable<byte>> File_ExportXls(int fileId, int requestorId) {
		using (MemoryStream stream = new MemoryStream()) {
			// leaveOpen is true so disposing the archive writes the zip central directory without
			// closing the stream; without it, ToArray would still work but the archive must be
			// disposed before the bytes are read.
			using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true)) {
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
					ExcelPackage xlsxPkg = new ExcelPackage();

					xlsxPkg.Workbook.AddSheet("Year Levels", (await GetYearLevels(fileId, db)).ToDataTable("YearCode"));
					xlsxPkg.Workbook.AddSheet("Faculty Groups", (await GetFacultyGroups(fileId, db)).ToDataTable("GroupCode", "GroupName"));
					xlsxPkg.Workbook.AddSheet("Faculties", (await GetFaculties(fileId, db)).ToDataTable("GroupCode", "FacultyCode", "FacultyName"));
					// The false flag is passed to the teacher, subject, duty and allocation
					// queries for the spreadsheet, while the JSON export passes true; the column
					// names listed must match properties of the returned items.
					xlsxPkg.Workbook.AddSheet("Teachers", (await GetTeachers(fileId, db, false)).ToDataTable("TeacherCode", "Title", "FirstName", "MiddleName", "LastName", "ProposedLoad", "DaysUnavailable", "EmailAddress"));
					xlsxPkg.Workbook.AddSheet("Subjects", (await GetSubjects(fileId, db, false)).ToDataTable("SubjectCode", "SubjectName", "AcademicPeriod", "YearLevel", "Load", "Instances", "Semester1", "Semester2"));
					xlsxPkg.Workbook.AddSheet("Unscheduled Duties", (await GetUnscheduled(fileId, db, false)).ToDataTable("DutyCode", "DutyName", "AcademicPeriod", "Load", "Instances"));
					xlsxPkg.Workbook.AddSheet("Faculty Subjects", (await GetFacultySubjects(fileId, db)).ToDataTable("FacultyCode", "SubjectCode"));
					xlsxPkg.Workbook.AddSheet("Faculty Teachers", (await GetFacultyTeachers(fileId, db)).ToDataTable("FacultyCode", "TeacherCode"));
					xlsxPkg.Workbook.AddSheet("Faculty Classes", (await GetFacultyClasses(fileId, db)).ToDataTable("FacultyCode", "ClassCode"));
					// Column names here use underscores, unlike the other sheets, so they must
					// match the allocation item property names as they stand.
					xlsxPkg.Workbook.AddSheet("Teacher Classes", (await GetTeacherClassAllocations(fileId, db, false)).ToDataTable("Class_Code", "Teacher_Code", "Load"));
					xlsxPkg.Workbook.AddSheet("Teacher Unscheduled Duties", (await GetTeacherUnscheduledAllocations(fileId, db, false)).ToDataTable("DutyCode", "Duty_Name", "Teacher_Code", "Load"));

					archive.AddToArchive("StaffingDataExport.xlsx", xlsxPkg.GetAsByteArray());
				}
			}

			// The archive block has closed by here, so the stream holds a complete zip; ToArray
			// copies the whole buffer regardless of position.
			stream.Seek(0, System.IO.SeekOrigin.Begin);
			return stream.ToArray();
		}
	}

	public static async Task<IEnumerable<byte>> File_ExportJson(int fileId, int requestorId) {
		using (MemoryStream stream = new MemoryStream()) {
			using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true)) {
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
					// Each query is awaited in turn because all share one context, which cannot
					// run concurrent operations.
					var staffingDataToExport = new {
						YearLevels = await GetYearLevels(fileId, db),
						FacultyGroups = await GetFacultyGroups(fileId, db),
						Faculties = await GetFaculties(fileId, db),
						Teachers = await GetTeachers(fileId, db, true),
						Subjects = await GetSubjects(fileId, db, true),
						UnscheduledDuties = await GetUnscheduled(fileId, db, true),
						FacultySubjects = await GetFacultySubjects(fileId, db),
						FacultyTeachers = await GetFacultyTeachers(fileId, db),
						FacultyClasses = await GetFacultyClasses(fileId, db),
						TeacherClassAllocations = await GetTeacherClassAllocations(fileId, db, true),
						TeacherUnscheduledAllocations = await GetTeacherUnscheduledAllocations(fileId, db, true)
					};

					// The file name carries the export date as yyyy-MM-dd, for example
					// Staffing_Export_2024-03-07.json, while the spreadsheet name is fixed.
					archive.AddToArchive(
						$"Staffing_Export_{DatesAndTimes.Now.ToString("yyyy-MM-dd")}.json",
						System.Text.Encoding.UTF8.GetBytes(
							Newtonsoft.Json.JsonConvert.SerializeObject(staffingDataToExport, Newtonsoft.Json.Formatting.Indented)
						)
					);
				}
			}

			stream.Seek(0, System.IO.SeekOrigin.Begin);
			return stream.ToArray();
		}
	}
}
