/*
 * Produces a student options export as a byte array by loading a student options file through
 * SOFFileManager, merging data from a preferences file into its records through one reader-writer,
 * writing the records back, flushing and returning the file bytes. BuildTIFForSOF finds the
 * course-manager file whose import-source setting names the given options file and hands it to
 * BuildTIF. BuildTIF chooses its source file and merge rules by the file's mode.
 * Preferences-manager files have subjects, options, wait-list subjects, students and numbered
 * preferences built from submission receipts. Course-manager files have preferences and class
 * restrictions mapped onto existing options and classes, and composite class sizes recomputed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using SelteRia.Business.CourseManager;
using SelteRia.DataManagers;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.CourseManager;
using SelteRia.Model.IOMapping;
using SelteRia.Model.StudentOptions;
using static SelteRia.Model.TDS_SystemFileDetails;
using SelteRia.Model.WebPreferences;

namespace SelteRia.Business.WebPreferences
{
    public partial class FileData
    {
        /// <summary>
        /// The course manager's export to a student options file: builds the scheduling file of the course file imported
        /// from it, the one whose import-source setting names it.
        /// </summary>
        public static async Task<byte[]> BuildTIFForSOF(int sofId, int schoolId, int requestorId, WP_ExportOptions options, ILogger logger, Guid authenticationSession)
        {
            // Course-manager files are scanned in list order, and a missing "WP_ImportSource_<id>"
            // setting reads as 0, so the first file whose setting equals sofId is exported and any
            // later file naming the same id is ignored.
            foreach (var file in await GetWP_File_List(schoolId, WP_File.FileMode.CourseManager, requestorId, authenticationSession))
                if (await SettingsData.GetSetting(schoolId, "WP_ImportSource_" + file.ID, requestorId, 0) == sofId)
                    return await BuildTIF(file.ID, schoolId, requestorId, options, logger, authenticationSession);
            // Reached when no file's setting matches, which includes a school with no
            // course-manager files.
            throw new Exception("The correct file to export details to could not be identified");
        }

        /// <summary>
        /// Checks access, picks a reader for the file's mode, merges the file's data into the
        /// reader's records, then flushes and returns the reader's bytes.
        /// </summary>
        public static async Task<byte[]> BuildTIF(int fileId, int schoolId, int requestorId, WP_ExportOptions options, ILogger logger, Guid authenticationSession)
        {
            // The access check runs before anything of the file is loaded, so a refused requestor
            // gets no data.
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

            var file = await GetWP_File(fileId, requestorId);

            SOFFileManager reader;
            if (file.Mode == WP_File.FileMode.PreferencesManager)
            {
                // Preferences-manager exports build onto an options file chosen in the options
                // when one is given, and otherwise onto a new file whose version comes from the
                // options.
                if (options.SOFID.HasValue)
                {
                    await DataAccessSecurity.CheckSOFAccess(options.SOFID.Value, requestorId);
                    reader = FileManager.GetSOF(options.SOFID.Value, requestorId, logger, authenticationSession, null);
                    // The mask version follows the loaded file's own version, so the V9
                    // spare-field naming below depends on that file and not on options.Version.
                    reader.MaskVersion = reader.DataContainer.Version;
                }
                else
                {
                    reader = new SOFFileManager(requestorId, authenticationSession, logger, null);
                    reader.MaskVersion = options.Version;
                }
            }
            else
            {
                // Course-manager exports always read from the import-source file, and 0 is the
                // setting's default, meaning no source is set.
                var importSource = await SettingsData.GetSetting(schoolId, "WP_ImportSource_" + file.ID, requestorId, 0);
                if (importSource == 0)
                    throw new Exception("The correct file to export details to could not be identified");
                await DataAccessSecurity.CheckSOFAccess(importSource, requestorId);
                reader = FileManager.GetSOF(importSource, requestorId, logger, authenticationSession, null);
            }

            // All reads and writes below go through this single reader-writer, and the output only
            // reflects them after FlushAll near the end.
            var rw = await reader.GetReaderWriter();

            if (file.Mode == WP_File.FileMode.PreferencesManager)
            {
                var streams = (await StreamData.GetWP_Stream_List(fileId, true, requestorId)).ToList();

                // Only subjects with Status set are exported; each gets a fresh Guid key that is
                // saved with UpdateSubjects before the keys are written into the options file.
                var wpSubjects = (await SubjectData.GetSubjectList(fileId, requestorId, null)).Where(a => a.Status).ToArray();
                foreach (var subject in wpSubjects)
                    subject.Key = Guid.NewGuid();
                await SubjectData.UpdateSubjects(wpSubjects, schoolId, requestorId);

                // Each student in the file is given a fresh key and saved the same way, and these
                // keys become the keys of students added below.
                var wpStudents = (await StudentData.GetWP_Student_List(fileId, true, requestorId, null)).ToList();
                foreach (var student in wpStudents)
                    student.Key = Guid.NewGuid();
                await StudentData.UpdateWP_Students(wpStudents, schoolId, requestorId, false);

                //decision: fixed at first available field as submit order, study stream second then third
                int? primarySubmitOrderField = null;
                int? studyStreamField = null;
                // First throws when the options file has no student group; only the first group is
                // updated.
                var grp = rw.ReadStudentGroup().First();
                grp.DefaultUnits = file.MaxUnitCutoff;
                grp.DateModified = file.EditedOn;
                if (reader.MaskVersion == FileVersion.V9)
                {
                    // Submit order takes the first spare field that is empty or already named
                    // "Submit Order", compared case-insensitively; e.g. field 1 named "House" and
                    // field 2 empty puts it in field 2. If all three are taken, no spare field
                    // carries the order.
                    if (String.IsNullOrEmpty(grp.StudentSpareField1Name) || String.Compare(grp.StudentSpareField1Name, "Submit Order", true) == 0)
                    {
                        grp.StudentSpareField1Name = "Submit Order";
                        primarySubmitOrderField = 1;
                    }
                    else if (String.IsNullOrEmpty(grp.StudentSpareField2Name) || String.Compare(grp.StudentSpareField2Name, "Submit Order", true) == 0)
                    {
                        grp.StudentSpareField2Name = "Submit Order";
                        primarySubmitOrderField = 2;
                    }
                    else if (String.IsNullOrEmpty(grp.StudentSpareField3Name) || String.Compare(grp.StudentSpareField3Name, "Submit Order", true) == 0)
                    {
                        grp.StudentSpareField3Name = "Submit Order";
                        primarySubmitOrderField = 3;
                    }

                    // Study stream tries field 2 then field 3, and only when the file has streams.
                    // A field just claimed for submit order no longer qualifies, so submit order
                    // in field 2 pushes study stream to field 3.
                    if (streams.Any())
                    {
                        if (String.IsNullOrEmpty(grp.StudentSpareField2Name) || String.Compare(grp.StudentSpareField2Name, "Study Stream", true) == 0)
                        {
                            grp.StudentSpareField2Name = "Study Stream";
                            studyStreamField = 2;
                        }
                        else if (String.IsNullOrEmpty(grp.StudentSpareField3Name) || String.Compare(grp.StudentSpareField3Name, "Study Stream", true) == 0)
                        {
                            grp.StudentSpareField3Name = "Study Stream";
                            studyStreamField = 3;
                        }
                    }
                }

                // Every record set is read into a list so it can be edited before being written
                // back.
                var subjects = rw.ReadSubjects().ToList();
                var options1 = rw.ReadOptions().ToList();
                var classes = rw.ReadClasses().ToList();
                var constraints = rw.ReadConstraints().ToList();
                var subgridConstraints = rw.ReadSubgridConstraints().ToList();
                var lineJoins = rw.ReadLineJoins().ToList();
                var lineRestrictions = rw.ReadLineRestrictions().ToList();
                var constraintOptions = rw.ReadConstraintOptions().ToList();
                var prerequisites = rw.ReadPrerequisites().ToList();
                var classRestrictions = rw.ReadClassRestrictions().ToList();

                //remove all existing records for subjects not in the preferences file
                if (options.Overwrite) //Overwriting file entirely rather than combining as much as possible with existing file
                {
                    // Subjects not among the exported ones lose their options and everything tied
                    // to those options. Kept subjects have a MaxClassSize of 0 changed to -1, and
                    // other values stay as they are.
                    foreach (var subject in subjects)
                    {
                        // If wp subject not in file then remove all associated entities
                        if (!wpSubjects.Any(m => m.Code == subject.Code))
                        {
                                // Get all associated options
                                foreach (var option in options1.Where(m => m.SubjectID == subject.Key))
                                {
                                    // Remove data associated with options
                                    classes.RemoveAll(m => m.OptionID == option.OptionID);
                                    subgridConstraints.RemoveAll(m => m.OptionID == option.OptionID);
                                    lineJoins.RemoveAll(m => m.OptionID == option.OptionID);
                                    lineRestrictions.RemoveAll(m => m.OptionID == option.OptionID);
                                    constraintOptions.RemoveAll(m => m.OptionID == option.OptionID);
                                    prerequisites.RemoveAll(m => m.OptionID == option.OptionID);
                                }
                                // Remove options
                                options1.RemoveAll(m => m.SubjectID == subject.Key);
                        }
                        else
                        {
                            subject.MaxClassSize = subject.MaxClassSize == 0 ? -1 : subject.MaxClassSize;
                        }
                    }

                    // The IDs are gathered after the option-linked removals, so only constraints
                    // still referenced by a remaining constraint option survive the filter below.
                    var retainConstriants = constraintOptions.Select(m => m.ConstraintID).ToArray();
                    //if the constraints in this list are for options which would be removed by this? keep the constraint, but not for the option.
                    subjects.RemoveAll(m => !wpSubjects.Any(x => x.Code == m.Code));
                    constraints.RemoveAll(m => !retainConstriants.Contains(m.ConstraintID));
                }

                foreach (var subject in wpSubjects)
                {
                    // A subject with the same code takes the file's key. Its options are
                    // re-pointed first, while they still carry the old key, so they stay linked to
                    // it.
                    var match = subjects.FirstOrDefault(m => m.Code == subject.Code);
                    if (match == null)
                    {
                        subjects.Add(new SO_Subject
                        {
                            Key = subject.Key,
                            Code = subject.Code,
                            Name = subject.Name,
                            NoOfSubgrids = subject.NoOfSubgrids,
                            UnitValue = subject.UnitValue,
                            Gender = subject.Gender ?? String.Empty,
                            BOSCode = subject.BOSCode ?? String.Empty,
                        });
                    }
                    else
                    {
                        foreach (var opt in options1.Where(m => m.SubjectID == match.Key))
                            opt.SubjectID = subject.Key;
                        match.Key = subject.Key;
                    }

                    // Ensures an option exists for each subgrid 1..NoOfSubgrids and keeps the ones
                    // already there; e.g. 3 subgrids with only subgrid 2 present adds options for
                    // 1 and 3. A null NoOfSubgrids fails the comparison, so no options are added.
                    for (int index = 1; index <= subject.NoOfSubgrids; index++)
                    {
                        if (!options1.Any(m => m.SubjectID == subject.Key && m.SubgridNo == index))
                        {
                            options1.Add(new Option
                            {
                                OptionID = Guid.NewGuid(),
                                SubjectID = subject.Key,
                                SubgridNo = index,
                                NoLessons = 0,
                                NoLines = 0
                            });
                        }
                    }

                    // A "<code>-wl" wait-list subject is added for a capped subject whose
                    // preference counts exceed the cap. Without a group cap the counts are summed;
                    // with one, any single group must exceed it. E.g. CapCount 20 with counts 12
                    // and 10 makes 22 > 20 without a group cap, but neither group exceeds 20 with
                    // one.
                    var wlCode = $"{subject.Code}-wl";
                    if (subject.CapType > 0 && subject.CapCount > 0
                        && ((!subject.GroupCap
                            && subject.CapPreferences != null
                            && subject.CapPreferences.Sum(a => a.Count) > subject.CapCount)
                        || (subject.GroupCap
                            && subject.CapPreferences != null
                            && subject.CapPreferences.Any(a => a.Count > subject.CapCount))))
                    {
                        var matchWL = subjects.FirstOrDefault(m => m.Code == wlCode);
                        if (matchWL == null)
                        {
                            matchWL = new SO_Subject
                            {
                                Key = Guid.NewGuid(),
                                Code = wlCode,
                                Name = $"{subject.Name} - wait list",
                                NoOfSubgrids = subject.NoOfSubgrids,
                                UnitValue = subject.UnitValue,
                                Gender = subject.Gender ?? String.Empty,
                                BOSCode = subject.BOSCode ?? String.Empty,
                            };
                            subjects.Add(matchWL);
                        }
                        // The wait-list subject gets one option per subgrid, matching its parent
                        // subject.
                        for (int index = 1; index <= subject.NoOfSubgrids; index++)
                        {
                            if (!options1.Any(m => m.SubjectID == matchWL.Key && m.SubgridNo == index))
                            {
                                options1.Add(new Option
                                {
                                    OptionID = Guid.NewGuid(),
                                    SubjectID = matchWL.Key,
                                    SubgridNo = index,
                                    NoLessons = 0,
                                    NoLines = 0
                                });
                            }
                        }
                    }
                }

                // Max over the nullable subgrid counts is null when every count is null or there
                // are no subjects, and both grid totals then become 0.
                var maxGridLines = subjects.Max(x=>x.NoOfSubgrids);
                grp.GridLines = maxGridLines.HasValue ? maxGridLines.Value : 0;
                grp.SubgridTotal = maxGridLines.HasValue ? maxGridLines.Value : 0;
                // The merged subject-level records are written before students are read, and
                // subjects, options and classes are read again below for the preference lookups.
                rw.WriteData(subjects);
                rw.WriteData(options1);
                rw.WriteData(classes);
                rw.WriteData(subgridConstraints);
                rw.WriteData(lineJoins);
                rw.WriteData(lineRestrictions);
                rw.WriteData(constraintOptions);
                rw.WriteData(prerequisites);
                rw.WriteData(constraints);

                var students = rw.ReadStudents().ToList();
                classRestrictions = rw.ReadClassRestrictions().ToList();
                // The file's existing preferences are read but not kept, so the preferences
                // written at the end are only the ones built in the loop below.
                var preferences = new List<SelteRia.Model.IOMapping.Preference>();
                rw.ReadPreferences();
                rw.ReadClassStudents();
                rw.ReadCompletedSubjects();
                subjects = rw.ReadSubjects().ToList();
                options1 = rw.ReadOptions().ToList();
                classes = rw.ReadClasses().ToList();
                // Class codes of the preference file, by class ID, for the class a preference names.
                var wpClassCodes = (await ClassData.GetWP_Class_List(fileId, true, requestorId)).ToDictionary(c => c.ID, c => c.Code);
                rw.ReadLineJoins();
                rw.ReadSubgridConstraints();
                rw.ReadPrerequisites();

                //remove all existing records for students in file
                if (options.Overwrite)//Overwriting file entirely rather than combining as much as possible with existing file 
                {
                    // With overwrite set, students found in both sets lose their class
                    // restrictions here.
                    foreach (var student in students)
                    {
                        if (wpStudents.Any(m => m.Code == student.Code))
                        {
                            classRestrictions.RemoveAll(m => m.StudentID == student.Key);
                        }
                    }
                    // Students also in the round are removed, with their class restrictions, and rebuilt
                    // below from round data; students not in the round stay, with theirs.
                    students.RemoveAll(m => wpStudents.Any(x => x.Code == m.Code));
                }

                // Submitting students are numbered from 1 in processing order, so the order of
                // maxEntries decides each student's submit order.
                int counter = 1;
                // Resolves the chosen spare field by name, e.g. field 2 gives Student.SpareField2,
                // and stays null when no field was chosen.
                PropertyInfo studentMaxUnitsSpare = null;
                PropertyInfo studyStreamSpare = null;
                // Counts counted preferences by subject ID, then by group ID (0 when the subject
                // has no group cap), in processing order, so earlier submitters fill caps first.
                var freqTable = new Dictionary<long, Dictionary<long, int>>();
                if (primarySubmitOrderField.HasValue)
                    studentMaxUnitsSpare = typeof(Student).GetProperty("SpareField" + primarySubmitOrderField);
                if (studyStreamField.HasValue)
                    studyStreamSpare = typeof(Student).GetProperty("SpareField" + studyStreamField);
                // All preference receipts, newest first.
                var receipts = wpStudents.SelectMany(a => a.Receipts, (a, b) => new { a, b }).Where(a => a.b.Type == WP_Receipt.ReceiptTypes.Preference).OrderByDescending(a => a.b.CreatedOn);
                // GroupBy keeps the source order, so First() in each group is that student's
                // newest preference receipt time.
                var latestReceipts = receipts.GroupBy(a => a.a, a => a.b.CreatedOn).Select(c => new { StudentID = c.Key.StudentID, CreatedOn = c.First() });
                // Students with a preference receipt come first, ordered by latest receipt time
                // ascending, and students without one follow (DateTime.MaxValue); e.g. A at 09:00,
                // B at 08:30 and C with none are processed as B, A, C.
                var maxEntries = wpStudents.GroupJoin(latestReceipts, a => a.StudentID, b => b.StudentID, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b }).OrderBy(a => a.b != null ? 0 : 1).ThenBy(a => a.b?.CreatedOn ?? DateTime.MaxValue);
                foreach (var editee in maxEntries.Select(a => a.a.a))
                {
                    // Students are matched by code. After an overwrite, students in the file were
                    // removed, so they are rebuilt here with the file's key.
                    var student = students.FirstOrDefault(a => a.Code == editee.Code);                                       
                    var primReceipt = editee.Receipts.Where(a => a.Type == WP_Receipt.ReceiptTypes.Preference).OrderByDescending(a => a.CreatedOn).FirstOrDefault();

                    // With preferences, the maximum is the sum of UnitValue (null as 0) of
                    // non-reserve preferences whose subject is exported; e.g. non-reserve subjects
                    // of 2 and 1 units plus a reserve of 2 give 3. Without preferences, it is the
                    // student's positive UnitCutoff, or else the file's MaxUnitCutoff.
                    var newMaximum = (primReceipt != null && primReceipt.Preferences != null && primReceipt.Preferences.Count() > 0) ? (primReceipt.Preferences.Join(wpSubjects, a => a.SubjectID, b => b.ID, (a, b) => new { a, b }).Where(a => !a.a.Reserve).Sum(a => a.b.UnitValue ?? 0)) : (editee.UnitCutoff > 0 ? editee.UnitCutoff : file.MaxUnitCutoff);
                    if (student == null)
                    {
                        student = new Student
                        {
                            Key = editee.Key,
                            Code = editee.Code,
                            FirstName = editee.FirstName ?? String.Empty,
                            MiddleName = editee.MiddleName ?? String.Empty,
                            LastName = editee.LastName ?? String.Empty,
                            PreferredName = editee.PreferredName ?? String.Empty,
                            Gender = editee.Gender,
                            House = editee.House ?? String.Empty,
                            HomeGroup = editee.HomeGroup ?? String.Empty,
                            RollClass = editee.RollClass ?? String.Empty,
                            YearLevel = editee.YearLevel ?? String.Empty,
                            Email = editee.Email,
                            LockLessons = !editee.LockLessons, //interpretation of logic is reversed
                            SpareField1 = "",
                            SpareField2 = "",
                            SpareField3 = "",
                            BOSCode = editee.BOSCode ?? String.Empty,
                        };
                        students.Add(student);
                    }
                    student.UnitsToAssign = newMaximum;
                    // UnitCutoff receives the number of preferences on the newest receipt, or 0
                    // without one.
                    student.UnitCutoff = primReceipt?.Preferences?.Count ?? 0;

                    // Submitters get 1, 2, 3… in processing order, and non-submitters get 99999,
                    // so they sort after every submitter. The spare field gets the same value as
                    // text.
                    if (primReceipt != null)
                    {
                        if (studentMaxUnitsSpare != null)
                        {
                            studentMaxUnitsSpare.SetValue(student, counter.ToString());
                        }
                        student.SubmitOrder = counter++;
                    }
                    else
                    {
                        if (studentMaxUnitsSpare != null)
                        {
                            studentMaxUnitsSpare.SetValue(student, "99999");
                        }
                        student.SubmitOrder = 99999;
                    }

                    if (primReceipt != null)
                    {
                        // The stream name goes both to StudyStream and, when chosen, to the
                        // study-stream spare field.
                        if (primReceipt.StreamID != null)
                        {
                            var stream = streams.FirstOrDefault(m => m.ID == primReceipt.StreamID);
                            if (studyStreamSpare != null)
                            {
                                studyStreamSpare.SetValue(student, stream.Name);
                            }
                            student.StudyStream = stream.Name;
                        }

                        // PreferenceNo restarts at 1 for each student and counts only preferences
                        // that are written. Non-reserve preferences come before reserves, since
                        // false sorts first, and then follow by Order.
                        var optionNo = 1;
                        foreach (var pref in primReceipt.Preferences.Where(a => a.SubjectID != null).OrderBy(a => a.Reserve).ThenBy(a => a.Order))
                        {
                            var subject = wpSubjects.First(a => a.ID == pref.SubjectID);
                            var waitList = false;
                            // Check if wait list is enforced for the preference
                            if (!pref.Reserve && !primReceipt.IsManagerOverride && subject.CapType > 0 && subject.CapCount > 0)
                            {
                                if (!freqTable.ContainsKey(subject.ID))
                                {
                                    freqTable.Add(subject.ID, new Dictionary<long, int>());
                                }
                                long fqg = 0;
                                if (subject.GroupCap)
                                {
                                    fqg = pref.GroupID ?? 0;
                                }
                                if (!freqTable[subject.ID].ContainsKey(fqg))
                                {
                                    freqTable[subject.ID].Add(fqg, 0);
                                }
                                freqTable[subject.ID][fqg]++;
                                waitList = freqTable[subject.ID][fqg] > subject.CapCount;
                            }

                            // Picks the subject whose code, minus any "-wl" suffix, equals the
                            // file subject's code and whose wait-list suffix matches waitList. The
                            // XOR is false when both agree, so waitList true on "MAT" finds
                            // "MAT-wl".
                            var newSubject = subjects.FirstOrDefault(a => !(waitList ^ a.Code.EndsWith("-wl")) && a.Code.Substring(0, a.Code.Length - (a.Code.EndsWith("-wl") ? 3 : 0)) == subject.Code);
                            var newOption = options1.FirstOrDefault(a => a.SubjectID == newSubject?.Key && a.SubgridNo == pref.Subgrid);
                            // The class is matched by option and by the file class's code looked
                            // up by ClassID; without a ClassID the class code is compared with
                            // null.
                            var prefClass = classes.FirstOrDefault(a => a.OptionID == newOption?.OptionID && a.ClassCode == (pref.ClassID.HasValue ? wpClassCodes.GetValueOrDefault(pref.ClassID.Value) : null));

                            // A preference without a matching subject or option is not written and
                            // does not use up a PreferenceNo.
                            if (newSubject != null && newOption != null)
                            {
                                preferences.Add(new SelteRia.Model.IOMapping.Preference { StudentID = student.Key, OptionID = newOption.OptionID, PreferenceNo = optionNo++, ClassID = prefClass?.MyGuid });
                            }
                        }
                    }

                    // Up to four contacts' email addresses fill ParentEmail1 to ParentEmail4 by
                    // position in the contact list.
                    if (editee.StudentContacts.Any() && editee.StudentContacts[0].EmailAddress.Length > 0)
                    {
                        student.ParentEmail1 = editee.StudentContacts[0].EmailAddress;
                    }
                    if (editee.StudentContacts.Count() > 1 && !String.IsNullOrEmpty(editee.StudentContacts[1].EmailAddress))
                    {
                        student.ParentEmail2 = editee.StudentContacts[1].EmailAddress;
                    }
                    if (editee.StudentContacts.Count() > 2 && !String.IsNullOrEmpty(editee.StudentContacts[2].EmailAddress))
                    {
                        student.ParentEmail3 = editee.StudentContacts[2].EmailAddress;
                    }
                    if (editee.StudentContacts.Count() > 3 && !String.IsNullOrEmpty(editee.StudentContacts[3].EmailAddress))
                    {
                        student.ParentEmail4 = editee.StudentContacts[3].EmailAddress;
                    }
                }
                // Students, the remaining class restrictions and the newly built preferences are
                // written after the subject-level data written above.
                rw.WriteData(students);
                rw.WriteData(classRestrictions);
                rw.WriteData(preferences);
            }
            else
            {
                // Course-manager exports keep subjects, options, students and classes as read;
                // they write class restrictions and preferences built here, plus classes with
                // recomputed maximum sizes.
                var classRestrictions = new List<ClassRestriction>();
                var preferences = new List<SelteRia.Model.IOMapping.Preference>();

                var options2 = rw.ReadOptions();
                var classesRaw = rw.ReadClasses();
                rw.ReadLineJoins();
                rw.ReadSubgridConstraints();
                rw.ReadPrerequisites();
                var students = rw.ReadStudents();
                var subjects = rw.ReadSubjects();

                // File subjects take the key of the options-file subject with the same code, or a
                // new Guid when there is none; these keys are not saved back.
                var subjectEntries = await SubjectData.GetSubjectList(fileId, requestorId, null);
                foreach (var item in subjectEntries)
                    item.Key = subjects.FirstOrDefault(a => item.Code == a.Code)?.Key ?? Guid.NewGuid();
                var entries = (await StudentData.GetWP_Student_List(fileId, true, requestorId, null)).ToList();
                // Students are keyed the same way, by code against the options file's students.
                foreach (var item in entries)
                    item.Key = students.FirstOrDefault(a => item.Code == a.Code)?.Key ?? Guid.NewGuid();
                var classes = (await ClassData.GetWP_Class_List(fileId, true, requestorId)).ToList();
                var compositeFlat = await CompositeData.GetCM_Composite_ListForFile(schoolId, fileId, requestorId);
                var compositeInfo = await CompositeData.GetCM_CompositeDigest_ListForFile(schoolId, fileId, requestorId);

                foreach (var editee in entries)
                {
                    // Uses the newest preference receipt only.
                    var primReceipt = editee.Receipts.OrderByDescending(a => a.CreatedOn).FirstOrDefault(a => a.Type == WP_Receipt.ReceiptTypes.Preference);
                    if (primReceipt != null)
                    {
                        // Preferences are joined to file subjects by ID, then to options by
                        // subject key and subgrid (SubgridNo cast to int? to match). Classes are
                        // left-joined by ClassID and then by option and class code. Preferences
                        // without a subject or option drop out, and those without a class keep a
                        // null ClassID.
                        foreach (var entry in (from pref in primReceipt.Preferences
                                               join wpSubj in subjectEntries on pref.SubjectID equals wpSubj.ID
                                               join opt in options2 on new { SubjectID = wpSubj.Key, SubgridNo = pref.Subgrid } equals new { opt.SubjectID, SubgridNo = (int?)opt.SubgridNo }
                                               join wpClass in classes on pref.ClassID equals wpClass.ID into psc
                                               from preferenceClass in psc.DefaultIfEmpty()
                                               join sc in classesRaw on new { OptionID = opt.OptionID, ClassCode = preferenceClass?.Code } equals new { OptionID = sc.OptionID, ClassCode = sc.ClassCode } into scg
                                               from schoolClass in scg.DefaultIfEmpty()
                                               orderby pref.Order
                                               select new { Preference = pref, Subject = wpSubj, Option = opt, PrefClass = preferenceClass, SchoolClass = schoolClass }))
                        {
                            // PreferenceNo is the file's own Order value, not renumbered as in the
                            // preferences-manager branch.
                            preferences.Add(new SelteRia.Model.IOMapping.Preference { StudentID = editee.Key, OptionID = entry.Option.OptionID, PreferenceNo = entry.Preference.Order, ClassID = entry.SchoolClass?.MyGuid });
                        }
                    }

                    // For each file class listing this student's ID as restricted, every
                    // options-file class with the same code gets a restriction; e.g. code "10A" on
                    // two options yields two restrictions.
                    var restrictions = (from cs in classes
                                        join sc in classesRaw on cs.Code equals sc.ClassCode
                                        where cs.RestrictedStudents != null && cs.RestrictedStudents.Contains(editee.ID)
                                        select sc);
                    foreach (var add in restrictions)
                    {
                        classRestrictions.Add(new ClassRestriction { StudentID = editee.Key, ClassID = add.MyGuid });
                    }
                }

                // Composite rows are grouped so that each composite's classes are sized together.
                var compositeGrouping = compositeFlat.GroupBy(a => a.CompositeId).Select(b => b.ToArray());
                foreach (var coll in compositeGrouping)
                {
                    // Digest rows are matched to the composite's rows on composite ID, file name
                    // and class code.
                    var compositeClasses = coll.Join(compositeInfo, a => new { a.CompositeId, a.FileName, ClassCode = a.ClassCode }, b => new { b.CompositeId, b.FileName, ClassCode = b.Code }, (a, b) => b);

                    // Sum of targets in child subjects (sum of target for composite)
                    var compMaxClass = coll.Max(a => a.Capacity);
                    // compMaxClass is the largest capacity among the composite's rows, and
                    // totalTargets is the sum of the matched digest Actual values.
                    var totalTargets = compositeClasses.Sum(a => a.Actual);
                    // Only digest rows whose FileName equals this file's name are linked, by class
                    // code, to the options file's classes.
                    var compositeClassLookup = compositeClasses.Join(classesRaw, a => new { a.FileName, ClassCode = a.Code }, b => new { FileName = file.Name, ClassCode = b.ClassCode }, (a, b) => new { digest = a, classObj = b });

                    // Deduce the maximum class size for the composite from the composite and child targets
                    foreach (var classObj in compositeClassLookup)
                    {
                        // With no capacity, no target, or targets above capacity, each class keeps
                        // its own Actual. Otherwise capacity is shared by target ratio rounded to
                        // one decimal; e.g. Actuals 6 and 14 with capacity 30 give 0.3 × 30 = 9
                        // and 0.7 × 30 = 21.
                        classObj.classObj.MaximumClassSize = compMaxClass == 0 || totalTargets == 0 || totalTargets > compMaxClass
                            ? classObj.digest.Actual
                            // Multiply the option max class to the final target ratio
                            : (int)Math.Round((Math.Round(classObj.digest.Actual / (decimal)totalTargets, 1) * compMaxClass), 0);
                    }
                }

                rw.WriteData(classRestrictions);
                rw.WriteData(preferences);
                // Classes are written back so the new MaximumClassSize values reach the output.
                rw.WriteData(classesRaw);
            }
            // Runs after either branch and before GetFileData, which returns the file bytes.
            rw.FlushAll();

            return await reader.GetFileData();
        }
    }
}
