/*
 * Imports subjects, classes, teacher allocations and concurrent class groups from a stored SOF
 * file into a staffing file. The work happens in up to two independent phases, each switched on by
 * an import option. The base-data phase saves subjects first, then classes, then teacher links. It
 * reloads the stored lists between these steps so that later steps can use the IDs the earlier
 * inserts assigned. The group phase builds one concurrent-class constraint per SOF line. At the
 * end the method records which SOF file was the source.
 */
using Newtonsoft.Json;
using ZenvaFen;
using System.Data;
using Microsoft.Data.SqlClient;
using SelteRia.Model.StudentOptions;
using SelteRia.Model.Staffing;
using SelteRia.FileIO.ReaderWriters;
using AutoMapper;
using Microsoft.Extensions.Logging;
using SelteRia.FileIO;
using SelteRia.Model.IOMapping;
using TeacherClass = SelteRia.Model.Staffing.TeacherClass;
using SelteRia.DataManagers;
using System.ComponentModel;
using System.Data.Common;

namespace SelteRia.Business.Staffing
{
    public partial class FileData
    {
        /// <summary>
        /// The returned log holds insert and update counts for Subjects and Classes only, and both
        /// stay zero when ImportBaseData is off.
        /// </summary>
        public static async Task<ST_ImportLog> File_ImportSOF(int schoolId, int fileId, ST_ImportOptions options, int requestorId, Guid authenticationSession, ILogger logger)
        {
            SelteRia.FileIO.ReaderWriters.SOFFileReaderWriter readerWriter;
            // The SOF source is located by options.FileId, while fileId and file identify the
            // staffing file being written.
            SOFFileManager sofData = SelteRia.DataManagers.FileManager.GetSOF((int)options.FileId, requestorId, logger, authenticationSession);
            readerWriter = await sofData.GetReaderWriter();

            // The two entries are later found by Name, so these strings must match the lookups
            // that set the counts.
            ST_ImportLog importLog = new ST_ImportLog()
            {
                UpsertCounts =
                {
                    new UpsertCount { Name = "Subjects", InsertCount = 0, UpdateCount = 0 },
                    new UpsertCount { Name = "Classes", InsertCount = 0, UpdateCount = 0 }
                }
            };
            var file = await GetST_File(fileId, requestorId);

            // The lock is saved before any import writes are made.
            if (options.PreserveIntegrity)
            {
                file.Mode = ST_FileMode.AdvancedLocked;
                await UpdateST_File(file, requestorId);
            }

            List<ST_Class> classes = new List<ST_Class>();
            List<ST_Class> unsched = new List<ST_Class>();
            List<ST_Faculty> faculties = new List<ST_Faculty>();
            var teachers = (await TeacherData.GetST_Teacher_List(fileId, true, requestorId)).ToList();

            if (options.ImportBaseData)
            {
                var existingSubjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);
                var addSubjects = new List<ST_Subject>();
                var updSubjects = new List<ST_Subject>();

                var subCodeToClassesMap = new Dictionary<string, SchoolClass[]>();

                // The subjects are materialised once so that index s gives a stable position for
                // Order.
                var importSubjects = readerWriter.ReadSubjects().ToArray();
                for (int s = 0; s < importSubjects.Count(); s = s + 1)
                {
                    var impSubject = importSubjects[s];

                    // A subject is imported only if at least one class links to it through an
                    // option and sits on an existing line. The query is deferred, so each Any,
                    // Count and ToArray re-runs the joins.
                    var subClasses = from c in readerWriter.ReadClasses()
                                     join o in readerWriter.ReadOptions() on c.OptionID equals o.OptionID
                                     join l in readerWriter.ReadLines() on c.LineID equals l.LineID
                                     where o.SubjectID == impSubject.Key
                                     select c;

                    if (subClasses.Any())
                    {
                        // Matching by code ignores case. An unmatched code gets a new subject
                        // whose ID of 0 routes it to addSubjects.
                        var stSubject = existingSubjects.FirstOrDefault(x => string.Equals(x.Code, impSubject.Code, StringComparison.OrdinalIgnoreCase))
                            ?? SubjectData.GetNewST_Subject(impSubject.Code, requestorId);

                        (stSubject.ID == 0 ? addSubjects : updSubjects).Add(stSubject);

                        stSubject.Name = impSubject.Name;
                        stSubject.IsUnscheduled = false;
                        // Order is the 1-based position in the SOF and also counts skipped
                        // subjects, so the third subject gets Order 3 even if the second had no
                        // classes.
                        stSubject.Order = s + 1;
                        // Instances only grows: a stored value of 5 with 3 imported classes stays
                        // 5.
                        stSubject.Instances = subClasses.Count() > stSubject.Instances ? subClasses.Count() : stSubject.Instances;
                        // The map key is the import's exact code, so a second imported subject
                        // with the identical code would make Add throw.
                        subCodeToClassesMap.Add(impSubject.Code, subClasses.ToArray());
                        stSubject.NoOfSubgrids = 1;
                        // Load is the largest Periods among the subject's imported classes,
                        // floored at zero.
                        stSubject.Load = Math.Max(subCodeToClassesMap[impSubject.Code].Select(x => x.Periods).Max(), 0);

                    }
                }
                await SubjectData.AddST_Subjects(schoolId, addSubjects, fileId, requestorId);
                await SubjectData.UpdateST_Subjects(schoolId, updSubjects, requestorId, false);

                importLog.UpsertCounts.Where(x => x.Name == "Subjects").ToList().ForEach(x =>
                {
                    x.InsertCount = addSubjects.Count();
                    x.UpdateCount = updSubjects.Count();
                });

                // The subjects are reloaded so that those just inserted carry IDs before classes
                // are attached to them.
                existingSubjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);

                var existingClasses = await ClassData.GetST_Class_List(fileId, true, requestorId);

                updSubjects = new List<ST_Subject>();
                var addClasses = new List<ST_Class>();
                var updClasses = new List<ST_Class>();
                var generatedUpsertAdjustment = 0;
                var impSubjectClasses = Array.Empty<SchoolClass>();

                // This join ignores case when pairing stored subjects with imported codes. impCode
                // keeps the import's spelling, which is the exact key used in subCodeToClassesMap.
                foreach (var (stSubject, impCode) in existingSubjects.Join(readerWriter.ReadSubjects(), x => x.Code, y => y.Code, (x, y) => (x, y.Code), StringComparer.OrdinalIgnoreCase))
                {
                    if (subCodeToClassesMap.TryGetValue(impCode, out impSubjectClasses!))
                    {
                        var stSubjectClasses = existingClasses.Where(x => x.SubjectID == stSubject.ID).ToList();
                        // Generated classes are placeholders. They are reused for imported classes
                        // that match no stored non-generated class by code.
                        var dbNewClasses = stSubjectClasses.Where(x => x.Generated).ToList();
                        var dbExistingClasses = stSubjectClasses.Where(x => !x.Generated);
                        var impNewClasses = impSubjectClasses.Where(c => !dbExistingClasses.Any(sc => string.Equals(sc.Code, c.ClassCode, StringComparison.OrdinalIgnoreCase)));
                        var impExistingClasses = impSubjectClasses.Except(impNewClasses);

                        var updSubject = false;

                        // Placeholders are topped up to the number of new imported classes, so 2
                        // placeholders with 4 new classes creates 2 more. Each new class joins
                        // stSubjectClasses, so the next InstanceNo keeps rising.
                        while (dbNewClasses.Count() < impNewClasses.Count())
                        {
                            var newClass = ClassData.GetNewST_Class("", requestorId);
                            newClass.SubjectID = stSubject.ID;
                            newClass.InstanceNo = stSubjectClasses.Max(x => x.InstanceNo) + 1;
                            newClass.Generated = true;

                            dbNewClasses.Add(newClass);
                            stSubjectClasses.Add(newClass);

                            stSubject.Instances++;
                            updSubject = true;
                        }

                        if (updSubject)
                        {
                            updSubjects.Add(stSubject);
                        }

                        // Zip pairs new imported classes with placeholders in order, and any spare
                        // placeholders are left untouched.
                        var classPairs = impNewClasses.Zip(dbNewClasses, (x, y) => new { ImportClass = x, dbClass = y }).ToList();

                        classPairs.AddRange(impExistingClasses.Join(dbExistingClasses, x => x.ClassCode, y => y.Code, (x, y) => new
                        {
                            ImportClass = x,
                            dbClass = y
                        }));

                        foreach (var c in classPairs)
                        {
                            // A stored placeholder being filled goes down the update path but is
                            // counted here so the log can report it as an insert.
                            if (c.dbClass.ID > 0 && c.dbClass.Generated)
                            {
                                generatedUpsertAdjustment++;
                            }

                            var line = readerWriter.ReadLines().FirstOrDefault(l => l.LineID == c.ImportClass.LineID);

                            c.dbClass.Code = c.ImportClass.ClassCode;
                            // A class whose line is not found gets subgrid 0.
                            c.dbClass.Subgrid = line?.SubgridNo ?? 0;
                            c.dbClass.Name = c.ImportClass.ClassCode;
                            // Clearing Generated makes this a real class, so later imports match
                            // it by code rather than reuse it as a placeholder.
                            c.dbClass.Generated = false;
                            c.dbClass.FileID = fileId;

                            (c.dbClass.ID > 0 ? updClasses : addClasses).Add(c.dbClass);
                        }

                    }
                }
                await ClassData.AddST_Classes(addClasses, fileId, requestorId);
                await ClassData.UpdateST_Classes(updClasses, requestorId);

                importLog.UpsertCounts.Where(x => x.Name == "Classes").ToList().ForEach(x =>
                {
                    // With 3 added and 5 updated, of which 2 were stored placeholders, the log
                    // shows 5 inserted and 3 updated.
                    x.InsertCount = addClasses.Count + generatedUpsertAdjustment;
                    x.UpdateCount = updClasses.Count - generatedUpsertAdjustment;
                });

                // This saves the subjects whose Instances grew because new placeholder classes
                // were created.
                await SubjectData.UpdateST_Subjects(schoolId, updSubjects, requestorId, false);

                // The data is reloaded so that classes inserted above have IDs to link teachers
                // to.
                var existingTeachers = await TeacherData.GetST_Teacher_List(fileId, true, requestorId);
                existingClasses = await ClassData.GetST_Class_List(fileId, true, requestorId);
                existingSubjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);

                var importClassesWithTeacher = readerWriter.ReadClasses().Where(x => x.TeacherCode != null);
                foreach (var existingTeacher in existingTeachers)
                {
                    // A teacher's classes are the stored classes whose code matches an imported
                    // class carrying that teacher's code.
                    var teacherClasses = from ic in importClassesWithTeacher.Where(ic => ic.TeacherCode == existingTeacher.Code)
                                         join ec in existingClasses on ic.ClassCode equals ec.Code
                                         select ec;

                    // Only allocations whose Current flag equals ImportAllocations are replaced,
                    // and the other kind is kept.
                    existingTeacher.Classes.RemoveAll(x => x.Current == options.ImportAllocations);
                    existingTeacher.Classes.AddRange(teacherClasses.Select(x =>
                    {
                        // First throws if no stored subject has the class's SubjectID. The
                        // allocation's Load is taken from the subject, not from the class.
                        var stSubject = existingSubjects.First(y => y.ID == x.SubjectID);
                        return new TeacherClass
                        {
                            ClassID = x.ID,
                            Current = options.ImportAllocations,
                            LinkID = 0,
                            Load = stSubject.Load,
                            Subgrid = x.Subgrid,
                            AutoAllocated = false
                        };
                    }));
                }
                await TeacherData.UpdateST_Teachers(schoolId, existingTeachers, requestorId);
            }

            if (options.ImportConcurrentGroups)
            {
                // This phase reads classes fresh, so it can run with or without the base-data
                // import.
                var existingBlockGroups = (await ConstraintData.GetST_Constraint_ListForType(file.ID, ST_Constraint.ConstriantType.ClassGroupConcurrent, true, requestorId));
                var existingClasses = (await ClassData.GetST_Class_List(fileId, true, requestorId)).ToList();

                // Overwriting deletes every stored concurrent-group constraint and then empties
                // the list, so each line produces a new group.
                if (options.OverwriteExistingGroups)
                {
                    if (existingBlockGroups.Any())
                    {
                        await ConstraintData.DeleteST_Constraints(existingBlockGroups.Select(a => a.ID).ToArray(), requestorId);
                    }
                    existingBlockGroups = Array.Empty<ST_Constraint>();
                }

                var addGroups = new List<ST_Constraint>();
                var updGroups = new List<ST_Constraint>();

                foreach (var line in readerWriter.ReadLines())
                {
                    // A LineNo of 0 falls back to parsing LineName. If parsing fails, TryParse
                    // leaves lineNo at 0.
                    var lineNo = line.LineNo;
                    if(line.LineNo == 0)
                    {
                        int.TryParse(line.LineName, out lineNo);
                    }
                    // The display name is cut to 100 characters before ", Line n" is appended.
                    // This name is the only key used to find the group on a later import, so
                    // changing its format would create new groups instead of updating old ones.
                    var name = sofData.DataContainer.DisplayName.Substring(0, Math.Min(100, sofData.DataContainer.DisplayName.Length)) + ", Line " + lineNo;

                    var newGroup = existingBlockGroups.FirstOrDefault(x => x.Name == name)
                        ?? ConstraintData.GetNewST_Constraint("", requestorId);

                    newGroup.FileID = file.ID;
                    newGroup.Type = ST_Constraint.ConstriantType.ClassGroupConcurrent;
                    newGroup.Name = name;

                    // The classes on this line are joined to stored classes by exact code, so an
                    // imported class with no stored counterpart is left out.
                    var lineClasses = from a in readerWriter.ReadClasses().Join(existingClasses, ic => ic.ClassCode, ec => ec.Code, (ic, ec) => new { ic, ec })
                                      where a.ic.LineID == line.LineID
                                      select a.ec;


                    foreach (var classItem in lineClasses)
                    {
                        // Classes already in the group are skipped so that a re-import adds no
                        // duplicates. Members no longer on the line are not removed.
                        if (!newGroup.Classes.Any(x => x.ClassID == classItem.ID))
                        {
                            var newGroupClass = ConstraintData.GetNewST_ConstraintClass(classItem.Code, requestorId);
                            newGroupClass.ClassID = classItem.ID;
                            newGroupClass.SplitID = null;
                            newGroup.Classes.Add(newGroupClass);
                        }
                    }
                    // A line with no matching classes produces no group, and an unsaved empty
                    // group is dropped.
                    if (newGroup.Classes.Any())
                    {
                        (newGroup.ID > 0 ? updGroups : addGroups).Add(newGroup);
                    }

                }
                await ConstraintData.AddST_Constraints(addGroups, file.ID, requestorId);
                await ConstraintData.UpdateST_Constraints(updGroups, requestorId);
            }

            // The setting is keyed by the staffing file's ID and stores the ID of the SOF file it
            // was imported from.
            await SettingsData.AddSetting(schoolId, "ST_SOImportSource_" + file.ID, options.FileId.ToString(), requestorId);

            return importLog;
        }
    }
}
