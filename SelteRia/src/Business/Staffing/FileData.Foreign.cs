/*
 * Builds two downloadable staffing exports for one file, each returned as the bytes of a zip
 * archive that holds a single entry: either an xlsx workbook with one sheet per query, or an
 * indented JSON document with one property per query. Both exports open one primary TDSContext and
 * pass it, with the file id, to the same private Get* queries, awaiting them one after another on
 * that shared context. An isJson flag on several queries chooses between a nested per-teacher
 * shape for JSON and a flatter shape for the spreadsheet. The flat allocation shapes are assembled
 * in memory from enrolment-count and timetable dictionaries. The zip stream is copied out only
 * after the archive has been disposed.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;
using SelteRia.DBData.Primary;
using SelteRia.Model.Staffing;
using ZenvaFen;
using ZenvaFen.Extensions;
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelteRia.Model;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;
using System.Text;
using SelteRia.DataManagers;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.Model.IOMapping;
using System.Reflection.Metadata;
using System.Data.SqlTypes;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.FileIO;
using Microsoft.Extensions.Logging;
using System.Net.Mail;
using ITfoxtec.Identity.Saml2;
using System.Security.Cryptography;

namespace SelteRia.Business.Staffing
{
    // The staffing spreadsheet and JSON exports and their data queries, moved out of FileData.ImportST
    // and FileData.ExportAndBundle: they read P_* tables (P_Teacher, P_Class, P_Enrolment, P_Timetable, weights)
    // of a schema this product lacks.
    public partial class FileData
    {
	/// <summary>
	/// Runs each query in turn on one context and turns each result into a DataTable with the
	/// listed column names. Each table becomes a named sheet, the whole workbook is stored as the
	/// only zip entry, and the zip bytes are returned as a byte array.
	/// </summary>
	public static async Task<IEnumerable<byte>> File_ExportXls(int fileId, int requestorId) {
		// The memory stream outlives the archive, so its bytes can still be copied after the
		// archive has been disposed.
		using (MemoryStream stream = new MemoryStream()) {
			// leaveOpen is true so disposing the archive writes the zip central directory without
			// closing the stream; without it, ToArray would still work but the archive must be
			// disposed before the bytes are read.
			using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true)) {
				// One context serves every sheet's query and is disposed before the archive block
				// ends, after the workbook bytes have been added.
				using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
					// The package keeps the whole workbook in memory until GetAsByteArray
					// serialises it below.
					ExcelPackage xlsxPkg = new ExcelPackage();

					// Sheets appear in the workbook in the order they are added here, and each
					// await completes before the next query starts on the shared context.
					xlsxPkg.Workbook.AddSheet("Year Levels", (await GetYearLevels(fileId, db)).ToDataTable("YearCode"));
					xlsxPkg.Workbook.AddSheet("Faculty Groups", (await GetFacultyGroups(fileId, db)).ToDataTable("GroupCode", "GroupName"));
					xlsxPkg.Workbook.AddSheet("Faculties", (await GetFaculties(fileId, db)).ToDataTable("GroupCode", "FacultyCode", "FacultyName"));
					// The false flag is passed to the teacher, subject, duty and allocation
					// queries for the spreadsheet, while the JSON export passes true; the column
					// names listed must match properties of the returned items.
					xlsxPkg.Workbook.AddSheet("Teachers", (await GetTeachers(fileId, db, false)).ToDataTable("TeacherCode", "Title", "FirstName", "MiddleName", "LastName", "ProposedLoad", "DaysUnavailable", "EmailAddress"));
					// The spreadsheet branch of GetSubjects renames Length and Size to Periods and
					// PeriodSize and passes Description through unchanged, so that value may be
					// null.
					xlsxPkg.Workbook.AddSheet("Subjects", (await GetSubjects(fileId, db, false)).ToDataTable("SubjectCode", "SubjectName", "AcademicPeriod", "YearLevel", "Load", "Instances", "Semester1", "Semester2"));
					// The non-JSON branch of GetUnscheduled yields bare decimal enrolment counts,
					// one per anytime class in the file, rather than objects with named fields.
					xlsxPkg.Workbook.AddSheet("Unscheduled Duties", (await GetUnscheduled(fileId, db, false)).ToDataTable("DutyCode", "DutyName", "AcademicPeriod", "Load", "Instances"));
					// The three faculty sheets share one shape: each row resolves weight-group ids
					// to a faculty value and to a subject, teacher or class id.
					xlsxPkg.Workbook.AddSheet("Faculty Subjects", (await GetFacultySubjects(fileId, db)).ToDataTable("FacultyCode", "SubjectCode"));
					xlsxPkg.Workbook.AddSheet("Faculty Teachers", (await GetFacultyTeachers(fileId, db)).ToDataTable("FacultyCode", "TeacherCode"));
					xlsxPkg.Workbook.AddSheet("Faculty Classes", (await GetFacultyClasses(fileId, db)).ToDataTable("FacultyCode", "ClassCode"));
					// Column names here use underscores, unlike the other sheets, so they must
					// match the allocation item property names as they stand.
					xlsxPkg.Workbook.AddSheet("Teacher Classes", (await GetTeacherClassAllocations(fileId, db, false)).ToDataTable("Class_Code", "Teacher_Code", "Load"));
					// Only anytime classes that have an allocated teacher, at least one enrolment
					// and no timetable row for their SplitId reach this sheet.
					xlsxPkg.Workbook.AddSheet("Teacher Unscheduled Duties", (await GetTeacherUnscheduledAllocations(fileId, db, false)).ToDataTable("DutyCode", "Duty_Name", "Teacher_Code", "Load"));

					// The entry is written while the archive is still open, so disposing the
					// archive includes it in the central directory.
					archive.AddToArchive("StaffingDataExport.xlsx", xlsxPkg.GetAsByteArray());
				}
			}

			// The archive block has closed by here, so the stream holds a complete zip; ToArray
			// copies the whole buffer regardless of position.
			stream.Seek(0, System.IO.SeekOrigin.Begin);
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Gathers the same eleven query results into one anonymous object, passing isJson as true for
	/// teachers, subjects, duties and allocations. The object's property names become the JSON
	/// keys, and the document is zipped as UTF-8 bytes.
	/// </summary>
	public static async Task<IEnumerable<byte>> File_ExportJson(int fileId, int requestorId) {
		using (MemoryStream stream = new MemoryStream()) {
			// As in the spreadsheet export, leaveOpen is true so that the stream survives the
			// disposal of the archive.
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

        /// <summary>
        /// Returns one row per teaching room group in the file. Year levels are not merged, so a
        /// year level shared by three groups appears three times.
        /// </summary>
        private static async Task<IEnumerable> GetYearLevels(int fileId, TDSContext db)
        {
            return await db.P_Teaching_Room_Group
                .Where(trg => trg.FileId == fileId)
                .Select(trg => new
                {
                    YearLevel = trg.YearLevel
                })
                .ToListAsync();
        }

        /// <summary>
        /// Pairs each faculty group's ID with its FTE value, which is exposed under the name
        /// Description.
        /// </summary>
        private static async Task<IEnumerable> GetFacultyGroups(int fileId, TDSContext db)
        {
            return await db.P_Faculty_Group
                .Where(fg => fg.FileId == fileId)
                .Select(fg => new
                {
                    ID = fg.ID,
                    Description = fg.FTE
                })
                .ToListAsync();
        }

        /// <summary>
        /// Returns the ID and Note of each faculty in the file. The filter and projection lambdas
        /// use different parameter names, but both refer to the same P_Faculty row.
        /// </summary>
        private static async Task<IEnumerable> GetFaculties(int fileId, TDSContext db)
        {
            return await db.P_Faculty
                .Where(tea => tea.FileId == fileId)
                .Select(fac => new
                {
                    ID = fac.ID,
                    Note = fac.Note
                })
                .ToListAsync();
        }

        /// <summary>
        /// Both branches return one item per teacher in the file, materialised by ToListAsync. The
        /// JSON branch nests the load figures under Data and exposes Note as Data.Class. The
        /// spreadsheet branch keeps only ID, Note and Pattern. The default of false matches the
        /// spreadsheet export.
        /// </summary>
        private static async Task<IEnumerable> GetTeachers(int fileId, TDSContext db, bool isJson = false)
        {
            if (isJson)
            {
                return await db.P_Teacher
                    .Where(tea => tea.FileId == fileId)
                    .Select(tea => new
                    {
                        ID = tea.ID,
                        Text = tea.Code,
                        Pattern = tea.Pattern,
                        Data = new
                        {
                            TeachingLoad = tea.TeachingLoad,
                            Entitlement = tea.Entitlement,
                            RelievingLoad = tea.RelievingLoad,
                            Recreation = tea.Recreation,
                            RecFactor = tea.RecFactor,
                            Class = tea.Note
                        }
                    })
                    .ToListAsync();
            } else
            {
                return await db.P_Teacher
                    .Where(tea => tea.FileId == fileId)
                    .Select(tea => new
                    {
                        ID = tea.ID,
                        Note = tea.Note,
                        Pattern = tea.Pattern
                    })
                    .ToListAsync();
            }
        }

        /// <summary>
        /// Both branches list every subject in the file. The JSON branch nests the timing and
        /// offering fields under Data and maps Options to SubjectType. Its Description uses Text
        /// when Description is null, so a subject with Description null and Text "Maths" exports
        /// "Maths".
        /// </summary>
        private static async Task<IEnumerable> GetSubjects(int fileId, TDSContext db, bool isJson = false)
        {
            if (isJson)
            {
                return await db.P_Subject
                   .Where(sub => sub.FileId == fileId)
                   .Select(sub => new
                   {
                       ID = sub.ID,
                       Text = sub.Code,
                       Pattern = sub.Pattern,
                       Description = (sub.Description == null ? sub.Text : sub.Description),// Infer the description from the Text field when not set
                       PreferredRoom = sub.RoomPreference,
                       CodeGenScheme = sub.CodeGenScheme,
                       PreferredTime = sub.TimePreference,
                       Canceled = sub.Canceled,
                       AnyTime = sub.Anytime,
                       OneLocation = sub.Onelocation,
                       Data = new
                       {
                           Length = sub.Length,
                           Size = sub.Size,
                           OptimalStart = sub.Optimalstart,
                           SubjectType = sub.Options,
                           GradeOffering = sub.Gradeoffering
                       }
                   })
                   .ToListAsync();
            }
            else
            {
                return await db.P_Subject
                   .Where(sub => sub.FileId == fileId)
                   .Select(sub => new
                   {
                       ID = sub.ID,
                       Text = sub.Code,
                       Periods = sub.Length,
                       PeriodSize = sub.Size,
                       OptimalStart = sub.Optimalstart,
                       Options = sub.Options,
                       Canceled = sub.Canceled,
                       Anytime = sub.Anytime,
                       OneLocation = sub.Onelocation,
                       PreferredRoom = sub.RoomPreference,
                       Description = sub.Description
                   })
                   .ToListAsync();
            }
        }

        /// <summary>
        /// With isJson set, returns each teacher with their anytime classes that have at least one
        /// enrolment against the class's SplitId. Otherwise, returns one enrolment count per
        /// anytime class in the file, with 0 for classes that have no enrolments.
        /// </summary>
        private static async Task<IEnumerable> GetUnscheduled(int fileId, TDSContext db, bool isJson = false)
        {
            // The JSON branch repeats the teacher shape from GetTeachers and adds an Unscheduled
            // collection built from correlated subqueries. A teacher with no qualifying class
            // still appears, with an empty collection.
            if (isJson)
            {
                // A class qualifies only if enrolments exist against its SplitId. The same
                // enrolment count is evaluated once in the filter and again for Size, so Size is
                // always at least 1.
                return await db.P_Teacher
                    .Where(tea => tea.FileId == fileId)
                    .Select(tea => new
                    {
                        ID = tea.ID,
                        Text = tea.Code,
                        Pattern = tea.Pattern,
                        Data = new
                        {
                            TeachingLoad = tea.TeachingLoad,
                            Entitlement = tea.Entitlement,
                            RelievingLoad = tea.RelievingLoad,
                            Recreation = tea.Recreation,
                            RecFactor = tea.RecFactor,
                            Class = tea.Note
                        },
                        Unscheduled = db.P_Class
                        .Where(cla => cla.TeacherId == tea.ID && cla.P_Subject.Anytime == true)
                        .Where(cla => db.P_Enrolment
                            .Where(enr => enr.ClassId == cla.SplitId)
                            .Count() > 0)
                        .Select(cla => new
                        {
                            Size = db.P_Enrolment.Where(enr => enr.ClassId == cla.SplitId).Count(),
                            Text = cla.Name,
                            Id = cla.ID
                        })
                    })
                    .ToListAsync();
            } else
            {
                // Only the IDs of anytime classes in this file are loaded, and their list order
                // fixes the order of the counts returned below.
                var anyTimeClasses = await db.P_Class
                    .Where(cla => cla.FileId == fileId && cla.P_Subject.Anytime == true)
                    .Select(cla => cla.ID)
                    .ToListAsync(default);

                // Enrolments with ClassId 0 are left out before grouping. This query is not
                // filtered by file, so it counts enrolments across every file.
                var enrolmentCounts = await db.P_Enrolment
                    .Where(enr => enr.ClassId != 0)
                    .GroupBy(enr => enr.ClassId, enr => enr.ID)
                    .ToDictionaryAsync(grp => grp.Key, grp => (decimal)grp.Count(), default);

                // Lookup is by the class's own ID here, while the JSON branch counts by SplitId,
                // so the two branches can give different sizes for the same class.
                return anyTimeClasses.Select(cla => enrolmentCounts.ContainsKey(cla) ? enrolmentCounts[cla] : 0);
            }
        }

        /// <summary>
        /// For each faculty-subject weight in the file, Faculty is the FTE of the faculty group
        /// behind its faculty group weight, and Subject is the SubjectId behind its subject group
        /// weight. FirstOrDefault yields the type's default when no weight row has the referenced
        /// id.
        /// </summary>
        private static async Task<IEnumerable> GetFacultySubjects(int fileId, TDSContext db)
        {
            return await db.P_Faculty_Subject_Weight
                .Where(fs => fs.FileId == fileId)
                .Select(fs => new
                {
                    ID = fs.ID,
                    Faculty = db.P_Faculty_Group_Weight.Where(grp => grp.ID == fs.FacultyGroupWeightId).Select(grp => grp.P_Faculty_Group.FTE).FirstOrDefault(),
                    Subject = db.P_Subject_Group_Weight.Where(grp => grp.ID == fs.SubjectGroupWeightId).Select(grp => grp.SubjectId).FirstOrDefault(),
                    Weighting = fs.Weight
                })
                .ToListAsync();
    }

        /// <summary>
        /// Follows the GetFacultySubjects pattern, except that Faculty is the FacultyGroupId itself
        /// rather than the group's FTE, and Teacher is the TeacherId behind the teacher group
        /// weight.
        /// </summary>
        private static async Task<IEnumerable> GetFacultyTeachers(int fileId, TDSContext db)
        {
            return await db.P_Faculty_Teacher_Weight
                .Where(ft => ft.FileId == fileId)
                .Select(ft => new
                {
                    ID = ft.ID,
                    Faculty = db.P_Faculty_Group_Weight.Where(grp => grp.ID == ft.FacultyGroupWeightId).Select(grp => grp.FacultyGroupId).FirstOrDefault(),
                    Teacher = db.P_Teacher_Group_Weight.Where(grp => grp.ID == ft.TeacherGroupWeightId).Select(grp => grp.TeacherId).FirstOrDefault(),
                    Weighting = ft.Weight
                })
                .ToListAsync();
        }

        /// <summary>
        /// Follows the same pattern again: Faculty is the FacultyGroupId and Class is the ClassId
        /// behind the class group weight, with a default value when no weight row matches.
        /// </summary>
        private static async Task<IEnumerable> GetFacultyClasses(int fileId, TDSContext db)
        {
            return await db.P_Faculty_Class_Weight
                .Where(fc => fc.FileId == fileId)
                .Select(fc => new
                {
                    ID = fc.ID,
                    Faculty = db.P_Faculty_Group_Weight.Where(grp => grp.ID == fc.FacultyGroupWeightId).Select(grp => grp.FacultyGroupId).FirstOrDefault(),
                    Class = db.P_Class_Group_Weight.Where(grp => grp.ID == fc.ClassGroupWeightId).Select(grp => grp.ClassId).FirstOrDefault(),
                    Weighting = fc.Weight
                })
                .ToListAsync();

        }

        /// <summary>
        /// With isJson set, returns each teacher with every class they hold, plus its enrolment
        /// count and first timetable position, all looked up by SplitId. Otherwise, returns a flat
        /// list with one entry per allocated class.
        /// </summary>
        private static async Task<IEnumerable> GetTeacherClassAllocations(int fileId, TDSContext db, bool isJson = false)
        {
            // Every class a teacher holds is included, whether or not it has enrolments. Size
            // counts enrolments by SplitId. Area, Dayslot, Room and Description each come from
            // their own FirstOrDefault subquery and take default values when no timetable row
            // exists.
            if (isJson)
            {
                return await db.P_Teacher
                    .Where(tea => tea.FileId == fileId)
                    .Select(tea => new
                    {
                        ID = tea.ID,
                        Text = tea.Code,
                        Pattern = tea.Pattern,
                        Data = new
                        {
                            TeachingLoad = tea.TeachingLoad,
                            Entitlement = tea.Entitlement,
                            RelievingLoad = tea.RelievingLoad,
                            Recreation = tea.Recreation,
                            RecFactor = tea.RecFactor,
                            Class = tea.Note
                        },
                        Classes = db.P_Class
                        .Where(cla => cla.TeacherId == tea.ID)
                        .Select(cla => new
                        {
                            Size = db.P_Enrolment.Where(enr => enr.ClassId == cla.SplitId).Count(),
                            PositionNote = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Description).FirstOrDefault(),
                            Position = new
                            {
                                Area = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Area).FirstOrDefault(),
                                Dayslot = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Dayslot).FirstOrDefault(),
                                Room = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Room).FirstOrDefault()
                            },
                            Text = cla.Name,
                            Id = cla.ID
                        })
                    })
                    .ToListAsync();
            }
            else
            {
                // Keeping only a positive TeacherId skips unallocated classes, whose TeacherId is
                // 0.
                var teacherClasses = await db.P_Class
                    .Where(cla => cla.FileId == fileId && cla.TeacherId > 0)
                    .Select(cla => new
                    {
                        cla.ID,
                        cla.TeacherId,
                        cla.SplitId
                    })
                    .ToListAsync(default);

                // Counts are cast to decimal, so Size below is decimal and its 0 fallback becomes
                // 0m. The lookups later use SplitId rather than the class's own ID.
                var enrolmenCounts = await db.P_Enrolment
                    .Where(enr => enr.ClassId != 0)
                    .GroupBy(enr => enr.ClassId, enr => enr.ID)
                    .ToDictionaryAsync(grp => grp.Key, grp => (decimal)grp.Count(), default);

                // ToDictionaryAsync throws if two timetable rows share a ClassId, so this relies
                // on at most one row per class. It also reads the timetable across all files.
                var classPositions = await db.P_Timetable
                    .ToDictionaryAsync(ttt => ttt.ClassId, ttt => new
                    {
                        ttt.RoomId,
                        ttt.Id,
                        ttt.Description  
                    }, default);

                // Grouping by teacher is flattened again by the return, so the only effect is that
                // entries come out ordered by teacher in order of first appearance.
                var allocations = teacherClasses.GroupBy(cla => cla.TeacherId, cla => new
                {
                    Size = enrolmenCounts.ContainsKey(cla.SplitId) ? enrolmenCounts[cla.SplitId] : 0,
                    PositionId = classPositions.ContainsKey(cla.SplitId) ? classPositions[cla.SplitId].Id : 0,
                    PositionNote = classPositions.ContainsKey(cla.SplitId) ? classPositions[cla.SplitId].Description : "",
                    RoomId = classPositions.ContainsKey(cla.SplitId) ? classPositions[cla.SplitId].RoomId : 0,
                    Id = cla.ID
                });

                // Example: classes A (teacher 7, split 20), B (teacher 3, split 21) and C (teacher
                // 7, split 22) come out in the order A, C, B. With counts {20: 4} and a timetable
                // row only for 22, A gets Size 4 and PositionId 0, while C gets Size 0 plus that
                // row's Id, Description and RoomId.
                return allocations.SelectMany(teacher => teacher);
            }
        }

        /// <summary>
        /// Unscheduled means an anytime class with no timetable row for its SplitId and at least
        /// one enrolment. Both branches apply these rules, and the non-JSON branch also requires an
        /// allocated teacher.
        /// </summary>
        private static async Task<IEnumerable> GetTeacherUnscheduledAllocations(int fileId, TDSContext db, bool isJson = false)
        {
            // Same teacher shape as GetTeachers. Because a class passes only when no timetable row
            // has its SplitId, the PositionNote and Position subqueries for the listed classes
            // always find no row and yield default values.
            if (isJson)
            {
                return await db.P_Teacher
                    .Where(tea => tea.FileId == fileId)
                    .Select(tea => new
                    {
                        ID = tea.ID,
                        Text = tea.Code,
                        Pattern = tea.Pattern,
                        Data = new
                        {
                            TeachingLoad = tea.TeachingLoad,
                            Entitlement = tea.Entitlement,
                            RelievingLoad = tea.RelievingLoad,
                            Recreation = tea.Recreation,
                            RecFactor = tea.RecFactor,
                            Class = tea.Note
                        },
                        Unscheduled = db.P_Class
                            .Where(cla => cla.TeacherId == tea.ID && cla.P_Subject.Anytime == true)
                            .Where(cla => db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Count() <= 0)
                            .Where(cla => db.P_Enrolment
                                .Where(enr => enr.ClassId == cla.SplitId)
                                .Count() > 0)
                            .Select(cla => new
                            {
                                Size = db.P_Enrolment.Where(enr => enr.ClassId == cla.SplitId).Count(),
                                PositionNote = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Description).FirstOrDefault(),
                                Position = new
                                {
                                    Area = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Area).FirstOrDefault(),
                                    Dayslot = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Dayslot).FirstOrDefault(),
                                    Room = db.P_Timetable.Where(ttt => ttt.ClassId == cla.SplitId).Select(ttt => ttt.Room).FirstOrDefault()
                                },
                                Text = cla.Name,
                                Id = cla.ID
                            })
                    })
                    .ToListAsync();
            } else
            {
                // Unlike the JSON branch, this branch also drops classes with TeacherId 0 before
                // any timetable or enrolment test.
                var anyTimeClasses = await db.P_Class
                    .Where(cla => cla.FileId == fileId && cla.P_Subject.Anytime == true && cla.TeacherId > 0)
                    .Select(cla => new
                    {
                        cla.ID,
                        cla.TeacherId,
                        cla.SplitId
                    })
                    .ToListAsync(default);

                // Counts every enrolment with a nonzero ClassId. The dictionary is used below both
                // as a filter and as the source of Size, and lookups are by SplitId.
                var enrolmenCounts = await db.P_Enrolment
                    .Where(enr => enr.ClassId != 0)
                    .GroupBy(enr => enr.ClassId, enr => enr.ID)
                    .ToDictionaryAsync(grp => grp.Key, grp => (decimal)grp.Count(), default);

                // Here the timetable dictionary serves only to test whether a class's SplitId has
                // been timetabled.
                var classPositions = await db.P_Timetable
                    .ToDictionaryAsync(ttt => ttt.ClassId, ttt => new
                    {
                        ttt.RoomId,
                        ttt.Id,
                        ttt.Description
                    }, default);

                // Because only classes absent from classPositions pass, Desc and RoomId below
                // always come out as 0, and Size is always taken from an existing positive count.
                var preAllocations = anyTimeClasses
                    .Where(cla => classPositions.ContainsKey(cla.SplitId) == false)
                    .Where(cla => enrolmenCounts.ContainsKey(cla.SplitId) && enrolmenCounts[cla.SplitId] > 0);

                // Example: anytime classes X (teacher 2, split 40) and Y (teacher 2, split 41),
                // with counts {40: 5} and a timetable row for 41. Y is dropped as timetabled, and
                // X yields Size 5, Desc 0, RoomId 0 and X's own Id.
                var allocations = preAllocations.GroupBy(cla => cla.TeacherId, cla => new
                {
                    Size = enrolmenCounts.ContainsKey(cla.SplitId) ? enrolmenCounts[cla.SplitId] : 0,
                    Desc = classPositions.ContainsKey(cla.SplitId) ? classPositions[cla.SplitId].Id : 0,
                    RoomId = classPositions.ContainsKey(cla.SplitId) ? classPositions[cla.SplitId].RoomId : 0,
                    Id = cla.ID
                });

                // Flattening gives one entry per qualifying class, ordered by teacher in
                // first-appearance order. The sequence is deferred but reads only in-memory data,
                // so it stays valid after the context is disposed.
                return allocations.SelectMany(teacher => teacher);
            }
        }
    }
}
