using System;
using ZenvaFen;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;
using System.Text;
using SelteRia.DataManagers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.Model.IOMapping;
using System.Reflection.Metadata;
using System.Data.SqlTypes;
using SelteRia.Model.Staffing;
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
    public partial class FileData
    {
        /// <summary>
        /// Writes the current teacher for each class into the linked schedule file identified by
        /// sofId and returns the whole file's bytes. Matching is by class code, not by database ID.
        /// </summary>
        public static async Task<IEnumerable<byte>> File_ExportSO(int fileId, int sofId, int requestorId, Guid authenticationSession, ILogger logger)
        {
            IEnumerable<ST_Teacher> teachers = await TeacherData.GetST_Teacher_List(fileId, true, requestorId);
            IEnumerable<ST_Class> classes = await ClassData.GetST_Class_List(fileId, true, requestorId);

            var sofData = DataManagers.FileManager.GetSOF(sofId, requestorId, logger, authenticationSession, null);
            SOFFileReaderWriter readerWriter = await sofData.GetReaderWriter();


            // Builds class code to teacher code from current allocations only. When several
            // teachers hold a class with the same code, the first teacher in the grouped sequence
            // wins, so the result depends on the order GetST_Teacher_List returns. Allocations
            // whose ClassID has no match in the class list are dropped by the join.
            var classAllocations = teachers.SelectMany(tea => tea.Classes.Where(c => c.Current), (tea, tcl) => new { tea, tcl })
                .Join(classes, a => a.tcl.ClassID, cla => cla.ID, (a, cla) => new { a, cla })
                .GroupBy(x => x.cla.Code, x => x.a.tea)
                .Select(g => new { ClassCode = g.Key, TeacherCode = g.FirstOrDefault().Code })
                .ToDictionary(x => x.ClassCode, x => x.TeacherCode);


            IEnumerable<SchoolClass> soClasses = readerWriter.ReadClasses();
            foreach (var soClass in soClasses)
            {
                // A class code in the schedule file with no current allocation gets its teacher
                // cleared, so any teacher already written for that class in the file is removed.
                if (classAllocations.ContainsKey(soClass.ClassCode))
                {
                    soClass.TeacherCode = classAllocations[soClass.ClassCode];
                }
                else
                {
                    soClass.TeacherCode = null;
                }
            }

            // Classes are written before FlushAll so the updated teacher codes are in the data
            // that GetFileData returns.
            readerWriter.WriteClasses(soClasses);
            readerWriter.FlushAll();
            // The bytes are decoded as UTF-8 and encoded again, so invalid sequences in the stored
            // file come back as U+FFFD replacement bytes and a leading BOM is kept as text rather
            // than passed through as raw bytes.
            return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(await sofData.GetFileData()));
        }

        /// <summary>
        /// Marks every class in the file as generated and sets every subject's code scheme back to
        /// the file's default. Classes are saved before subjects, each in its own update call, so a
        /// failure in the subject update leaves the class flags already saved.
        /// </summary>
        public static async Task File_ResetGeneratedFlags(int schoolId, int fileId, int requestorId)
        {
            // The file is loaded first because its DefaultCodeScheme is applied to every subject
            // below.
            ST_File file = await GetST_File(fileId, requestorId);

            IEnumerable<ST_Class> classes = await ClassData.GetST_Class_List(fileId, true, requestorId);
            foreach (var c in classes)
            {
                c.Generated = true;
            }
            await ClassData.UpdateST_Classes(classes, requestorId);

            IEnumerable<ST_Subject> subjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);
            foreach (var c in subjects)
            {
                c.CodeGenScheme = file.DefaultCodeScheme;
            }
            // The false argument is passed through unchanged; its meaning is decided inside
            // UpdateST_Subjects.
            await SubjectData.UpdateST_Subjects(schoolId, subjects, requestorId, false);
        }

        private class ClassSplit
        {
            public ST_Class Class { get; set; }
            public SplitEntry Split { get; set; }
        }

        private class SplitEntry
        {
            public int ClassID { get; set; }
            public int SplitID { get; set; }
            public decimal Load { get; set; }
        }


        /// <summary>
        /// Pairs a set of indexed entries with indexed teachers; U is restricted to TargetEntry of
        /// T so each target carries an Index beside its Entry.
        /// </summary>
        private class Target<T,U> where U : TargetEntry<T>
        {
            public IEnumerable<U> Targets { get; set; }
            public IEnumerable<TargetEntry<TDS_Teacher>> Teachers { get; set; }
        }

        private class TargetEntry<T>
        {
            public int Index { get; set; }
            public T Entry { get; set; }
        }

        #region Data Objects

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
                var teacherClasses = await db.P_Class
                    .Where(cla => cla.FileId == fileId && cla.TeacherId > 0)
                    .Select(cla => new
                    {
                        cla.ID,
                        cla.TeacherId,
                        cla.SplitId
                    })
                    .ToListAsync(default);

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
                var anyTimeClasses = await db.P_Class
                    .Where(cla => cla.FileId == fileId && cla.P_Subject.Anytime == true && cla.TeacherId > 0)
                    .Select(cla => new
                    {
                        cla.ID,
                        cla.TeacherId,
                        cla.SplitId
                    })
                    .ToListAsync(default);

                var enrolmenCounts = await db.P_Enrolment
                    .Where(enr => enr.ClassId != 0)
                    .GroupBy(enr => enr.ClassId, enr => enr.ID)
                    .ToDictionaryAsync(grp => grp.Key, grp => (decimal)grp.Count(), default);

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

                var allocations = preAllocations.GroupBy(cla => cla.TeacherId, cla => new
                {
                    Size = enrolmenCounts.ContainsKey(cla.SplitId) ? enrolmenCounts[cla.SplitId] : 0,
                    Desc = classPositions.ContainsKey(cla.SplitId) ? classPositions[cla.SplitId].Id : 0,
                    RoomId = classPositions.ContainsKey(cla.SplitId) ? classPositions[cla.SplitId].RoomId : 0,
                    Id = cla.ID
                });

                return allocations.SelectMany(teacher => teacher);
            }
        }

        /// <summary>
        /// Collects the file's faculties, teachers, subjects, classes and constraints into one
        /// bundle. The loads run one after another, not in parallel, and any failure stops the
        /// bundle from being returned.
        /// </summary>
        public static async Task<ST_Bundle> File_Bundle(int fileId, int requestorId)
        {
            ST_Bundle result = new ST_Bundle();
            result.Faculties = await FacultyData.GetST_Faculty_List(fileId, true, requestorId);
            result.Teachers = await TeacherData.GetST_Teacher_List(fileId, true, requestorId);
            result.Subjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);
            result.Classes = await ClassData.GetST_Class_List(fileId, true, requestorId);
            result.Constraints = await ConstraintData.GetST_Constraint_List(fileId, true, requestorId);

            return result;
        }

        #endregion
    }
}
