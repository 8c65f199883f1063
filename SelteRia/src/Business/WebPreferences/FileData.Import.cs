/*
 * Imports a spreadsheet into one web-preferences file of a school, after checking the caller's
 * access to the file and to the source. The spreadsheet holds students and subjects and, depending
 * on the options, completed subjects or a full set of lines, classes, constraints and preferences.
 * Rows read through the source's reader-writer are matched to school records and to the file's own
 * records by code, key or composite key. Each kind of row is split into add, update and delete
 * lists that are written in batches. Subjects and students must go first because every later step
 * resolves rows through wpSubjects and wpStudents, and lines are saved before classes, which take
 * their line IDs from them. The file's mode, read once at the start, decides deletions, parent
 * contacts and how preferences merge; a null options value runs every step and switches the file
 * to CourseManager mode.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.StudentOptions;
using SelteRia.Model.WebPreferences;
using WP_Class = SelteRia.Model.WebPreferences.WP_Class;
using WP_Constraint = SelteRia.Model.WebPreferences.WP_Constraint;
using WP_File = SelteRia.Model.WebPreferences.WP_File;
using WP_Line = SelteRia.Model.WebPreferences.WP_Line;
using WP_Preference = SelteRia.Model.WebPreferences.WP_Preference;
using WP_Receipt = SelteRia.Model.WebPreferences.WP_Receipt;
using WP_Student = SelteRia.Model.WebPreferences.WP_Student;
using WP_Subject = SelteRia.Model.WebPreferences.WP_Subject;
using Contact = SelteRia.Model.Contact;
using EmailAddress = SelteRia.Model.EmailAddress;
using Student = SelteRia.Model.Student;

using ZenvaFen;

using ZenvaFen.Dependency;
using ZenvaFen.Security;
using ZenvaFen.Extensions;



namespace SelteRia.Business.WebPreferences
{
    public partial class FileData
    {
        /// <summary>
        /// A null options value means a full import: subjects, students, lines, classes,
        /// constraints and preferences. The returned list holds insert and update counts, one entry
        /// per kind of record, in the order the entries were added.
        /// </summary>
        public static async Task<IEnumerable<ISpreadsheetImportResult>> File_Import(int schoolId, int fileId, int sofId, WP_ImportOptions options, int requestorId, Guid authenticationSession, ILogger logger)
        {
            // Access to the target file and to the source is checked before any data is read or
            // written.
            await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);
            await DataAccessSecurity.CheckSOFAccess(sofId, requestorId);
            // Every Read call below goes through this one reader-writer, so all spreadsheet data
            // comes from the same source.
            var sofData = FileManager.GetSOF(sofId, requestorId, logger, authenticationSession);
            var readerWriter = await sofData.GetReaderWriter();

            // The permissions decide both the pre-check below and whether existing subject and
            // student counts may be raised. The school's subject and student lists are loaded once
            // and reused for every match by code.
            var permissions = await AuthenticationData.GetUserPermissions(requestorId, authenticationSession);
            var subjects = (await SelteRia.Business.SubjectData.GetSubjectList(schoolId, requestorId)).ToList();
            var students = (await SelteRia.Business.StudentData.GetStudentList(schoolId, requestorId)).ToList();

            // Spreadsheet rows are materialised once with ToList because they are enumerated many
            // times below.
            var studentData = readerWriter.ReadStudents().ToList();
            var subjectData = readerWriter.ReadSubjects().ToList();

            // Without multi-write permission an import may only reference students that already
            // exist, and one unknown code stops the whole import before any write. Example:
            // existing codes S1 and S2 with import codes S1 and S3 throws, because S3 is absent. A
            // null options value counts as selecting students.
            if ((options == null || options.Students) && !permissions.CanMultiWrite(Security.Permission.Student))
            {
                string[] existingCodes = students.Select(a => a.Code).ToArray();
                string[] allImportCodes = studentData.Select(a => a.Code).ToArray();

                if (allImportCodes.Any(a => !existingCodes.Contains(a)))
                    throw new UnauthorizedAccessException("The file being imported has students not found in the main dataset and you do not have permissions to create them, please contact your Global Administrator to import this file into the Student recordset of the Management Portal");
            }

            // wpSubjects stays null unless the subjects block runs. The completed-subjects block
            // needs options.Subjects and the full import needs null options, so both only read it
            // after it has been loaded.
            List<WP_Subject> wpSubjects = null;
            if ((options == null || options.Subjects) && !permissions.CanMultiWrite(Security.Permission.Subject))
            {
                string[] existingCodes = subjects.Select(a => a.Code).ToArray();
                string[] allImportCodes = subjectData.Select(a => a.Code).ToArray();

                if (allImportCodes.Any(a => !existingCodes.Contains(a)))
                    throw new UnauthorizedAccessException("The file being imported has subjects not found in the main dataset and you do not have permissions to create them, please contact your Global Administrator to import this file into the Subject recordset of the Management Portal");
            }

            var result = new List<ISpreadsheetImportResult>();
            var file = await GetWP_File(fileId, requestorId);
            // The file's mode decides whether rows missing from the import are deleted and whether
            // parent contacts are created.
            var fileMode = file.Mode;

            // New subjects and students are numbered on from the highest existing order. Example:
            // a largest OrderNo of 12 gives new subjects 13, 14 and so on. An empty list starts
            // numbering at 1.
            int subjectIndex = subjects.Any() ? subjects.Max(a => a.OrderNo) : 0;
            int studentIndex = students.Any() ? students.Max(a => a.Order) : 0;

            // The result list keeps the order StudentGroup, Students, Subjects, CompletedSubjects.
            // StudentGroup never receives counts here and is removed again at the end of a full
            // import.
            var studentCounts = new ISpreadsheetImportResult() { Name = "Students" };
            var subjectCounts = new ISpreadsheetImportResult() { Name = "Subjects" };
            var completedCounts = new ISpreadsheetImportResult() { Name = "CompletedSubjects" };

            result.Add(new ISpreadsheetImportResult() { Name = "StudentGroup" });
            result.Add(studentCounts);
            result.Add(subjectCounts);
            result.Add(completedCounts);

            if (options == null || options.Subjects)
            {

                var addSubjects = new List<Subject>();
                var updSubjects = new List<Subject>();
                var delSubjects = new List<WP_Subject>();

                // subjectIds gathers the school subject IDs to link to the file: existing ones as
                // they are matched, and new ones only after AddSubjects returns them with IDs.
                var subjectIds = new List<int>();

                foreach (var item in subjectData)
                {
                    // Subjects are matched by Code only. A subject code that repeats in the file
                    // and is not yet in the dataset is added once, from its first row.
                    var nSubject = subjects.FirstOrDefault(a => a.Code == item.Code);
                    if (nSubject == null)
                    {
                        // The continue also skips the unit value step at the end of the loop for
                        // the repeated row, so a repeated new code keeps the values of its first
                        // row.
                        if (addSubjects.Any(a => a.Code == item.Code))
                            continue;
                        // New subjects take the next order number and carry the requestor and the
                        // current UTC time in their audit fields.
                        nSubject = new Subject()
                        {
                            Code = item.Code,
                            Name = item.Name,
                            NoOfSubgrids = item.NoOfSubgrids,
                            YearLevel = item.YearLevel,
                            Gender = item.Gender.GenderToShort(),
                            UnitValue = item.UnitValue,
                            SubjectValue = item.SubjectValue,
                            OrderNo = ++subjectIndex,
                            Key = item.Key,
                            CreatedBy = requestorId,
                            CreatedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            EditedOn = DateTime.UtcNow
                        };
                        addSubjects.Add(nSubject);

                        subjectCounts.InsertCount++;
                    }
                    else
                    {
                        // The key is always overwritten from the spreadsheet, because options
                        // later point at subjects by this key.
                        nSubject.Key = item.Key;

                        if (permissions.CanMultiWrite(Security.Permission.Subject))
                        {
                            // The subgrid count is only ever raised, and null means no value.
                            // Example: existing 2 with import 3 gives 3, existing null with import
                            // 2 gives 2, and import null keeps the existing value. This merge
                            // needs multi-write permission.
                            nSubject.NoOfSubgrids = item.NoOfSubgrids == null ? nSubject.NoOfSubgrids == null ? null : nSubject.NoOfSubgrids.Value : nSubject.NoOfSubgrids == null ? item.NoOfSubgrids : Math.Max(nSubject.NoOfSubgrids.Value, item.NoOfSubgrids.Value);
                        }

                        // A code that repeats in the spreadsheet and matches an existing subject
                        // is added to updSubjects and subjectIds, and counted, once per row.
                        updSubjects.Add(nSubject);
                        subjectIds.Add(nSubject.ID);

                        subjectCounts.UpdateCount++;
                    }

                    // Unit values are copied for new and existing subjects alike, without a
                    // permission check. A null options value includes this step.
                    if (options == null || options.ImportUnitValues)
                        nSubject.UnitValue = item.UnitValue;
                }

                if (addSubjects.Any())
                {
                    // New Subject objects have no ID until they are saved, so their IDs are taken
                    // from the list AddSubjects returns.
                    var addedSubjects = await SelteRia.Business.SubjectData.AddSubjects(addSubjects, schoolId, requestorId);
                    subjectIds.AddRange(addedSubjects.Select(a => a.ID));
                }
                if (updSubjects.Any())
                    await SelteRia.Business.SubjectData.UpdateSubjects(updSubjects, schoolId, requestorId);

                // The collected school subject IDs are linked to the file. The reload then yields
                // the file-level subjects that every later lookup uses.
                await SubjectData.ImportSubjects(subjectIds, fileId, requestorId);

                wpSubjects = (await SubjectData.GetSubjectList(fileId, requestorId)).ToList();

                // Outside PreferencesManager mode, file subjects whose code is missing from the
                // spreadsheet are deleted, so the file mirrors the spreadsheet. In that mode,
                // extra subjects are kept.
                if (fileMode != WP_File.FileMode.PreferencesManager)
                {
                    foreach (var wpSubject in wpSubjects)
                        if (!subjectData.Any(a => a.Code == wpSubject.Code))
                            if (!delSubjects.Contains(wpSubject))
                                delSubjects.Add(wpSubject);
                }

                // Deleted subjects leave the in-memory list before the database delete, so later
                // lookups cannot resolve rows to them.
                foreach (var delSubject in delSubjects)
                    wpSubjects.Remove(delSubject);

                if (delSubjects.Any())
                    await SubjectData.DeleteSubjects(delSubjects.Select(a => a.ID), requestorId);
            }

            List<WP_Student> wpStudents = null;

            if (options == null || options.Students)
            {
                var addStudents = new List<Student>();
                var updStudents = new List<Student>();
                var delStudents = new List<WP_Student>();

                var addContacts = new List<Contact>();
                var updContacts = new List<Contact>();
                var studentIds = new List<long>();

                foreach (var item in studentData)
                {
                    var nStudent = students.FirstOrDefault(a => a.Code == item.Code);
                    if (nStudent == null)
                    {
                        // Duplicate student codes in the file produce only one new student. For a
                        // repeated code the student already queued for adding is reused.
                        nStudent = addStudents.FirstOrDefault(a => a.Code == item.Code);
                        if (nStudent == null)
                        {
                            // A blank first or last name is filled from the other, so one given
                            // name fills both. UnitCutoff is set from the UnitsToAssign column,
                            // and a null YearLevel becomes an empty string.
                            nStudent = new Student()
                            {
                                Code = item.Code,
                                BOSCode = item.BOSCode,
                                YearLevel = item.YearLevel ?? "",
                                HomeGroup = item.HomeGroup,
                                House = item.House,
                                RollClass = item.RollClass,
                                FirstName = item.FirstName == null || item.FirstName.Length == 0 ? item.LastName : item.FirstName,
                                MiddleName = item.MiddleName,
                                LastName = item.LastName == null || item.LastName.Length == 0 ? item.FirstName : item.LastName,
                                PreferredName = item.PreferredName,
                                Gender = item.Gender.GenderToShort(),
                                Email = item.Email,
                                UnitCutoff = item.UnitsToAssign,
                                UnitsToAssign = item.UnitsToAssign,
                                Key = item.Key,
                                Order = ++studentIndex
                            };
                            addStudents.Add(nStudent);

                            studentCounts.InsertCount++;
                        }
                    }
                    else
                    {
                        // The key is overwritten for the same reason as with subjects: preference
                        // and restriction rows find students by it.
                        nStudent.Key = item.Key;

                        if (permissions.CanMultiWrite(Security.Permission.Student))
                        {
                            // With multi-write permission, counts are only raised, and only by a
                            // positive import value. Example: existing 4 with import 6 gives 6,
                            // with import 3 keeps 4, and with import 0 keeps 4.
                            nStudent.UnitCutoff = item.UnitCutoff > 0 ? Math.Max(nStudent.UnitCutoff, item.UnitCutoff) : nStudent.UnitCutoff;
                            nStudent.UnitsToAssign = item.UnitsToAssign > 0 ? Math.Max(nStudent.UnitsToAssign, item.UnitsToAssign) : nStudent.UnitsToAssign;
                        }

                        // The Contains checks keep each existing student once in the update list,
                        // the count and the ID list, even when its code repeats.
                        if (!updStudents.Contains(nStudent))
                        {
                            updStudents.Add(nStudent);
                            studentCounts.UpdateCount++;
                        }

                        if (!studentIds.Contains(nStudent.ID))
                            studentIds.Add(nStudent.ID);
                    }
                    // && binds tighter than ||, so a null options value always overwrites.
                    // Otherwise ImportStudentUnits must be set and the file must not have
                    // ManagerOverride. Both fields take UnitsToAssign, which replaces the max
                    // merge above; for a repeated new code, the last row's value wins.
                    if (options == null || options.ImportStudentUnits && !file.ManagerOverride)
                    {
                        nStudent.UnitCutoff = item.UnitsToAssign;
                        nStudent.UnitsToAssign = item.UnitsToAssign;
                    }
                }

                if (addStudents.Any())
                {
                    // As with subjects, IDs of new students come from the list that AddStudents
                    // returns.
                    var addedStudents = await SelteRia.Business.StudentData.AddStudents(addStudents, schoolId, requestorId);
                    studentIds.AddRange(addedStudents.Select(a => a.ID));
                }
                if (updStudents.Any())
                    await SelteRia.Business.StudentData.AddOrUpdateStudents(schoolId, requestorId, updStudents, true);

                // The school students are linked to this file. The IDs are cast from long to int
                // for this call.
                await StudentData.BatchAddStudents(studentIds.Select(a => (int)a), fileId, requestorId);

                wpStudents = (await StudentData.GetWP_Student_List(fileId, true, requestorId)).ToList();

                IEnumerable<Contact> contacts = null;
                // Contacts are loaded only in PreferencesManager mode and stay null otherwise.
                // They are only read under the same mode check.
                if (fileMode == WP_File.FileMode.PreferencesManager)
                    contacts = await ContactData.GetContactList(wpStudents.Select(a => a.PersonID), requestorId);

                foreach (var item in studentData)
                {
                    // First needs every spreadsheet code to be in the reloaded file list, or it
                    // throws InvalidOperationException. Each file student named in the spreadsheet
                    // is set active and allowed prerequisite breaches.
                    var wpStudent = wpStudents.First(a => a.Code == item.Code);
                    wpStudent.AllowPrerequisiteBreaches = true;
                    wpStudent.Status = true;

                    if (fileMode == WP_File.FileMode.PreferencesManager)
                    {
                        // parentIndex numbers parents per student in the order of the non-empty
                        // email columns. Example: with ParentEmail1 and ParentEmail3 set and
                        // ParentEmail2 empty, the contacts become Parent/Caregiver 1 and
                        // Parent/Caregiver 2.
                        int parentIndex = 0;

                        var studentContacts = contacts.Where(a => a.OwnerID == wpStudent.PersonID);

                        var addresses = new List<string>();
                        if (!String.IsNullOrEmpty(item.ParentEmail1))
                            addresses.Add(item.ParentEmail1);
                        if (!String.IsNullOrEmpty(item.ParentEmail2))
                            addresses.Add(item.ParentEmail2);
                        if (!String.IsNullOrEmpty(item.ParentEmail3))
                            addresses.Add(item.ParentEmail3);
                        if (!String.IsNullOrEmpty(item.ParentEmail4))
                            addresses.Add(item.ParentEmail4);

                        foreach (var address in addresses)
                        {
                            // A contact matches when any of its emails equals the address by exact
                            // string comparison; a contact with null Emails never matches. A
                            // matched contact's first name is overwritten with the numbered label.
                            var existing = studentContacts.FirstOrDefault(a => a.Emails?.Any(b => b.Address == address) == true);
                            // A new contact gets one primary email, empty street address and phone
                            // arrays, empty middle and last names, and gender "N".
                            if (existing is null)
                                addContacts.Add(new Contact() { OwnerID = wpStudent.PersonID, FirstName = $"Parent/Caregiver {++parentIndex}", MiddleName = "", LastName = "", Gender = "N", Addresses = Array.Empty<StreetAddress>(), Emails = [new EmailAddress() { Primary = true, Address = address }], Numbers = Array.Empty<PhoneNumber>() });
                            else
                            {
                                existing.FirstName = $"Parent/Caregiver {++parentIndex}";
                                updContacts.Add(existing);
                            }
                        }
                    }
                }

                // Students follow the same deletion rule as subjects: outside PreferencesManager
                // mode, file students missing from the spreadsheet are deleted.
                if (fileMode != WP_File.FileMode.PreferencesManager)

                {
                    foreach (var wpStudent in wpStudents)
                        if (!studentData.Any(a => a.Code == wpStudent.Code))
                            if (!delStudents.Contains(wpStudent))
                                delStudents.Add(wpStudent);
                }

                foreach (var delStudent in delStudents)
                    wpStudents.Remove(delStudent);

                // Contacts are saved first, then the file students with deleted ones already
                // removed from the list, and the deletions last.
                if (addContacts.Any())
                    await ContactData.AddContacts(addContacts, requestorId);
                if (updContacts.Any())
                    await ContactData.UpdateContacts(updContacts, requestorId);

                await StudentData.UpdateWP_Students(wpStudents, schoolId, requestorId, false);

                if (delStudents.Any())
                    await StudentData.DeleteWP_Students(delStudents.Select(a => a.ID), requestorId);
            }

            // Completed subjects are only imported when options are given, both students and
            // subjects are selected, and ImportCompletedSubjects is true. A null options value
            // skips this block and handles preferences later instead.
            if (options != null && options.Students && options.Subjects && options.ImportCompletedSubjects)
            {
                var updSubjects = new List<WP_Subject>();
                var updStudents = new List<WP_Student>();

                var fileOptions = readerWriter.ReadOptions();

                // Preference rows and completed-subject rows are read together, and only rows that
                // name a class are used.
                var completed =
                    readerWriter.ReadPreferences().Union(readerWriter.ReadCompletedSubjects())
                        .Where(x => x.ClassID != null);

                foreach (var item in completed)
                {
                    // The student is found by key. The subject is found in two steps: the option's
                    // SubjectID leads to a spreadsheet subject key, and that subject's code leads
                    // to the file subject. A row is skipped when any of these lookups fails.
                    var student = wpStudents.FirstOrDefault(a => a.Key == item.StudentID);
                    var option = fileOptions.FirstOrDefault(a => a.OptionID == item.OptionID);
                    var subject = wpSubjects.FirstOrDefault(a => a.Code == subjectData.FirstOrDefault(b => b.Key == option?.SubjectID)?.Code);

                    if (student != null && option != null && subject != null)
                    {
                        // Each student has one Completed receipt, created the first time it is
                        // needed. Single then throws if the student already holds more than one.
                        if (!student.Receipts.Any(a => a.Type == WP_Receipt.ReceiptTypes.Completed))
                        {
                            student.Receipts.Add(new WP_Receipt() { Type = WP_Receipt.ReceiptTypes.Completed });
                        }

                        var receipt = student.Receipts.Single(a => a.Type == WP_Receipt.ReceiptTypes.Completed);

                        // Rows for the same subject and subgrid add only one completed preference,
                        // so a subject named both as a preference and as completed counts once.
                        if (!receipt.Preferences.Any(a => a.SubjectID == subject.ID && a.Subgrid == option.SubgridNo))
                        {
                            receipt.Preferences.Add(new WP_Preference()
                            {
                                SubjectID = subject.ID,
                                Subgrid = option.SubgridNo,
                                Reserve = false,
                                YesNo = false,
                                CreatedBy = requestorId,
                                CreatedOn = ZenvaFen.DatesAndTimes.Now,
                                EditedBy = requestorId,
                                EditedOn = ZenvaFen.DatesAndTimes.Now
                            });
                            completedCounts.InsertCount++;
                        }

                        // Any subject with at least one completed row is marked inactive.
                        subject.Status = false;

                        if (!updStudents.Contains(student))
                            updStudents.Add(student);

                        if (!updSubjects.Contains(subject))
                            updSubjects.Add(subject);
                    }
                }

                if (updStudents.Any())
                    await StudentData.UpdateWP_Students(updStudents, schoolId, requestorId, false);

                if (updSubjects.Any())
                    await SubjectData.UpdateSubjects(updSubjects, schoolId, requestorId);
            }

            if (options == null)
            {
                // This entry is renamed because the full import fills it with preference counts
                // instead of completed-subject counts.
                completedCounts.Name = "Preferences";

                var lineCounts = new ISpreadsheetImportResult() { Name = "Lines" };
                var classCounts = new ISpreadsheetImportResult() { Name = "Classes" };
                var constraintCounts = new ISpreadsheetImportResult() { Name = "Constraints" };

                result.Add(lineCounts);
                result.Add(classCounts);
                result.Add(constraintCounts);

                var lineData = readerWriter.ReadLines();
                var lines = (await LineData.GetWP_Line_List(fileId, true, requestorId)).ToList();

                var addLines = new List<WP_Line>();
                var updLines = new List<WP_Line>();
                var delLines = new List<WP_Line>();

                var lineLookup = new Dictionary<Guid, string>();

                // Spreadsheet lines are left-joined to file lines by code. A line with no match
                // gets a fresh object whose ID is not positive, which sends it down the insert
                // path below.
                foreach (var item in lineData.GroupJoin(lines, a => a.LineCode, b => b.Code, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b }))
                {
                    WP_Line nLine = item.Exsiting ?? LineData.GetNewWP_Line(fileId, item.Import.LineCode, requestorId);

                    // LineTagID points at another spreadsheet line, and the tag level is that
                    // line's LineNo. Example: a tag pointing at the line numbered 3 gives TagLevel
                    // 3. An unknown ID gives 0, and a null or empty Guid gives null.
                    var tagNo = item.Import.LineTagID == null || item.Import.LineTagID == Guid.Empty ? null : (int?)(lineData.FirstOrDefault(a => a.LineID == item.Import.LineTagID)?.LineNo ?? 0);

                    nLine.Name = item.Import.LineName;
                    nLine.Number = item.Import.LineNo;
                    nLine.TagLevel = tagNo;
                    nLine.Subgrid = item.Import.SubgridNo;
                    // lineLookup maps spreadsheet line IDs to codes for the class step. Value
                    // throws on a null LineID, and Add throws when the same LineID is added twice.
                    lineLookup.Add(item.Import.LineID.Value, nLine.Code);

                    if (nLine.ID > 0)
                    {
                        updLines.Add(nLine);
                        lineCounts.UpdateCount++;
                    }
                    else
                    {
                        addLines.Add(nLine);
                        lineCounts.InsertCount++;
                    }
                }

                if (addLines.Any())
                {
                    // lines is replaced by the saved new lines and then extended with the saved
                    // updated ones, so afterwards it holds only lines written in this run. Classes
                    // look up their line in this list.
                    lines = (await LineData.AddWP_Lines(addLines, fileId, schoolId, requestorId)).ToList();
                }

                if (updLines.Any())
                {
                    lines.AddRange(await LineData.UpdateWP_Lines(updLines, requestorId));
                }

                // After a reload, file lines whose code is missing from the spreadsheet are
                // deleted. Unlike subjects and students, this step has no mode check.
                var wpLines = (await LineData.GetWP_Line_List(fileId, true, requestorId)).ToList();
                foreach (var wpLine in wpLines)
                    if (!lineData.Any(a => a.LineCode == wpLine.Code))
                        if (!delLines.Contains(wpLine))
                            delLines.Add(wpLine);

                foreach (var delLine in delLines)
                    wpLines.Remove(delLine);

                if (delLines.Any())
                    await LineData.DeleteWP_Lines(delLines.Select(a => a.ID), requestorId);

                var fileOptions = readerWriter.ReadOptions();

                var classData = readerWriter.ReadClasses();
                var restrictedClassData = readerWriter.ReadClassRestrictions();

                var wpClasses = (await ClassData.GetWP_Class_List(fileId, true, requestorId)).ToList();

                var addClasses = new List<WP_Class>();
                var updClasses = new List<WP_Class>();
                var delClasses = new List<WP_Class>();

                var classLookup = new Dictionary<Guid, string>();
                int classIndex = 0;

                var sameLookup = new List<string>();
                var sameAsLookup = new List<int>();

                // Class rows are inner-joined to options, so a class without an option is dropped.
                // They are then left-joined to file classes on class code together with the
                // option's subgrid, so the same code in two subgrids makes two classes.
                var importClasses = classData.Join(fileOptions, a => a.OptionID, b => b.OptionID, (a, b) => new { a, b }).GroupJoin(wpClasses, a => new { classCode = a.a.ClassCode, subGrid = a.b.SubgridNo }, b => new { classCode = b.Code, subGrid = b.Subgrid }, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a.a, Exsiting = b }).ToArray();
                foreach (var item in importClasses)
                {
                    var nClass = item.Exsiting ?? ClassData.GetNewWP_Class(fileId, item.Import.ClassCode, requestorId);
                    var option = fileOptions.FirstOrDefault(a => a.OptionID == item.Import.OptionID);
                    // Each class row must name an option, a subject key and a spreadsheet line
                    // known here, or the lookups and the assignments below throw.
                    var subject = wpSubjects.FirstOrDefault(a => a.Key == option.SubjectID);
                    var line = lines.FirstOrDefault(a => a.Code == lineLookup[item.Import.LineID]);

                    nClass.SubjectID = subject.ID;
                    nClass.LineID = line.ID;
                    nClass.LessonNumber = item.Import.LessonNo;
                    nClass.MaxStudents = item.Import.MaximumClassSize;
                    nClass.TagLevel = item.Import.TagLevel;

                    // Class numbers follow the position in importClasses, starting at 1, and
                    // replace any existing number.
                    nClass.Number = ++classIndex;
                    nClass.TeacherCode = item.Import.TeacherCode ?? "";
                    nClass.RoomCode = item.Import.RoomCode ?? "";
                    nClass.Subgrid = option.SubgridNo;

                    int? sameTag = null;

                    // SameID strings and SameAs numbers each map to a 1-based tag in order of
                    // first appearance, counted separately. Example: SameIDs A, B, A give tags 1,
                    // 2, 1.
                    if (item.Import.SameID != null)
                    {
                        if (!sameLookup.Contains(item.Import.SameID))
                            sameLookup.Add(item.Import.SameID);

                        sameTag = sameLookup.IndexOf(item.Import.SameID) + 1;
                    }
                    else if (item.Import.SameAs > 0)
                    {
                        if (!sameAsLookup.Contains(item.Import.SameAs))
                            sameAsLookup.Add(item.Import.SameAs);

                        sameTag = sameAsLookup.IndexOf(item.Import.SameAs) + 1;
                    }

                    nClass.SameLevel = sameTag;

                    // A restriction row is traced to a file student through four joins:
                    // restriction to spreadsheet student by Key, to the dataset student by Code,
                    // to the file student by the dataset ID. Only restrictions for this class are
                    // kept.
                    nClass.RestrictedStudents = restrictedClassData
                        .Join(studentData, a => a.StudentID, b => b.Key, (a, b) => new { a, b })
                        .Join(students, a => a.b.Code, c => c.Code, (a, c) => new { a, c })
                        .Join(wpStudents, a => a.c.ID, d => d.StudentID, (a, d) => new { a, d })
                        .Where(a => a.a.a.a.ClassID == item.Import.MyGuid)
                        .Select(a => a.d.ID)
                        .Distinct()
                        .ToArray();

                    // classLookup lets preference rows resolve a class Guid to a code. Add throws
                    // if the same Guid is added twice.
                    classLookup.Add(item.Import.MyGuid, item.Import.ClassCode);

                    if (nClass.ID > 0)
                    {
                        updClasses.Add(nClass);
                        classCounts.UpdateCount++;
                    }
                    else
                    {
                        addClasses.Add(nClass);
                        classCounts.InsertCount++;
                    }
                }

                if (addClasses.Any())
                {
                    // As with lines, wpClasses is replaced by the saved new classes, with the
                    // updated ones appended.
                    wpClasses = (await ClassData.AddWP_Classes(addClasses, fileId, schoolId, requestorId)).ToList();
                }

                if (updClasses.Any())
                {
                    wpClasses.AddRange(await ClassData.UpdateWP_Classes(updClasses, requestorId));
                }

                // Classes in wpClasses whose code is missing from the spreadsheet are deleted. The
                // match is by code alone, without the subgrid.
                foreach (var wpClass in wpClasses)
                    if (!classData.Any(a => a.ClassCode == wpClass.Code))
                        if (!delClasses.Contains(wpClass))
                            delClasses.Add(wpClass);

                foreach (var delClass in delClasses)
                    wpClasses.Remove(delClass);

                if (delClasses.Any())
                    await ClassData.DeleteWP_Classes(delClasses.Select(a => a.ID), requestorId);

                var constraintsData = readerWriter.ReadConstraints();
                var constraintsOptionData = readerWriter.ReadConstraintOptions();

                var wpConstraints = (await ConstraintData.GetWP_Constraint_List(fileId, true, requestorId)).ToList();

                var addConstraints = new List<WP_Constraint>();
                var updConstraints = new List<WP_Constraint>();
                var delConstraints = new List<WP_Constraint>();

                foreach (var constraint in constraintsData.Where(a => a.TypeStr?.Length > 0))
                {
                    // Only these three texts set a type. A row with other text keeps the TypeOf
                    // value it was read with.
                    if (constraint.TypeStr == "More Than")
                        constraint.TypeOf = 3;
                    else if (constraint.TypeStr == "Less Than")
                        constraint.TypeOf = 4;
                    else if (constraint.TypeStr == "Equal To")
                        constraint.TypeOf = 5;
                }

                // Constraint rows are joined to their option rows, filtered to types 3 to 5, and
                // grouped so each constraint carries its options. Each group is then left-joined
                // to file constraints on group number and type.
                var importConstraints = constraintsData.Join(constraintsOptionData, a => a.ConstraintID, b => b.ConstraintID, (a, b) => new { a, b }).Where(a => a.a.TypeOf == 3 || a.a.TypeOf == 4 || a.a.TypeOf == 5).GroupBy(a => a.a, a => a.b).Select(c => new { Constraint = c.Key, ConstraintOptions = c.ToArray() }).GroupJoin(wpConstraints, a => new { number = a.Constraint.GroupNo, type = a.Constraint.TypeOf }, b => new { number = b.Number, type = b.Type }, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { Import = a.a, Exsiting = b });
                foreach (var item in importConstraints)
                {
                    var nConstraint = item.Exsiting ?? ConstraintData.GetNewWP_Constraint(fileId, null, requestorId);

                    nConstraint.Number = item.Import.Constraint.GroupNo;
                    nConstraint.Type = item.Import.Constraint.TypeOf;
                    nConstraint.Limit = item.Import.Constraint.Limit;
                    // Each constraint option's spreadsheet subject is resolved by key and then by
                    // code to a file subject. Repeated IDs are removed.
                    nConstraint.SubjectIDs =
                       fileOptions
                            .Join(subjectData, a => a.SubjectID, b => b.Key, (a, b) => new { a, b })
                            .Join(wpSubjects, a => a.b.Code, c => c.Code, (a, c) => new { a, c })
                            .Where(a => item.Import.ConstraintOptions.Any(b => b.OptionID == a.a.a.OptionID))
                            .Select(a => a.c.ID)
                            .Distinct()
                            .ToArray();


                    if (nConstraint.ID > 0)
                    {
                        updConstraints.Add(nConstraint);
                        constraintCounts.UpdateCount++;
                    }
                    else
                    {
                        addConstraints.Add(nConstraint);
                        constraintCounts.InsertCount++;
                    }
                }

                if (addConstraints.Any())
                {
                    await ConstraintData.AddWP_Constraints(addConstraints, fileId, schoolId, requestorId);
                }

                if (updConstraints.Any())
                {
                    await ConstraintData.UpdateWP_Constraints(updConstraints, requestorId);
                }

                // A file constraint is kept if any spreadsheet constraint row has the same group
                // number and type. Rows dropped above, such as those without options, still count
                // here.
                foreach (var wpConstraint in wpConstraints)
                    if (!constraintsData.Any(a => a.GroupNo == wpConstraint.Number && a.TypeOf == wpConstraint.Type))
                        if (!delConstraints.Contains(wpConstraint))
                            delConstraints.Add(wpConstraint);

                foreach (var delConstraint in delConstraints)
                    wpConstraints.Remove(delConstraint);

                if (delConstraints.Any())
                    await ConstraintData.DeleteWP_Constraints(delConstraints.Select(a => a.ID), requestorId);

                var updStudents = new List<WP_Student>();

                var preferences = readerWriter.ReadPreferences();

                // allStudentIds starts with every file student key, and each key with preference
                // rows is removed from it. The students left over lose their Preference receipts
                // below.
                var allStudentIds = wpStudents.Select(a => a.Key).Distinct().ToList();

                foreach (var studentItem in preferences.GroupBy(a => a.StudentID).Select(b => b))
                {

                    // Every StudentID in the preference rows must match a file student; a missing
                    // match leaves student null and fails at the next line.
                    var student = wpStudents.FirstOrDefault(a => a.Key == studentItem.Key);

                    // availableUnits is each student's unit budget. Preferences that push it below
                    // zero are marked as reserves.
                    int availableUnits = student.UnitsToAssign;

                    allStudentIds.Remove(studentItem.Key);

                    var oldReceipt = student.Receipts.FirstOrDefault(a => a.Type == WP_Receipt.ReceiptTypes.Preference);

                    var newReceipt = new WP_Receipt() { Type = WP_Receipt.ReceiptTypes.Preference };

                    // For each PreferenceNo only the first row is kept, in ascending order. The
                    // rows are left-joined to their option, then to the file subject by key, then
                    // to a file class by the looked-up class code and the option's subgrid.
                    var newPreferences = studentItem.GroupBy(a => a.PreferenceNo).OrderBy(a => a.First().PreferenceNo).Select(a => a.First()).ToArray().GroupJoin(fileOptions, a => a.OptionID, b => b.OptionID, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a.a, b }).GroupJoin(wpSubjects, a => a.b?.SubjectID, c => c.Key, (a, c2) => new { a, c2 }).SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => new { a.a.a, a.a.b, c }).GroupJoin(wpClasses, a => new { classCode = a.a.ClassID.HasValue ? classLookup.GetValueOrDefault(a.a.ClassID.Value) : null, subGrid = a.b?.SubgridNo }, d => new { classCode = d.Code, subGrid = (int?)d.Subgrid }, (a, d2) => new { a, d2 }).SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => new { Preference = a.a.a, Option = a.a.b, Subject = a.a.c, Class = d }).ToArray();
                    foreach (var item in newPreferences)
                    {
                        if (item.Option != null)
                        {
                            if (item.Subject != null)
                            {
                                // Units are taken off before the reserve test. Example: a budget
                                // of 4 and subjects worth 2 units each leave 2, then 0, then -2,
                                // so only the third preference becomes a reserve.
                                availableUnits -= item.Subject.UnitValue ?? 0;

                                // When a subject and subgrid repeat under another rank, one
                                // preference is kept. The later rank overwrites its order, class
                                // and reserve flag.
                                var preference = newReceipt.Preferences.FirstOrDefault(a => a.SubjectID == item.Subject.ID && a.Subgrid == item.Option.SubgridNo);
                                if (preference == null)
                                {
                                    newReceipt.Preferences.Add(new WP_Preference()
                                    {
                                        SubjectID = item.Subject.ID,
                                        Subgrid = item.Option.SubgridNo,
                                        Order = item.Preference.PreferenceNo,
                                        ClassID = item.Class?.ID,
                                        Reserve = availableUnits < 0,
                                        YesNo = false,
                                        CreatedBy = requestorId,
                                        CreatedOn = ZenvaFen.DatesAndTimes.Now,
                                        EditedBy = requestorId,
                                        EditedOn = ZenvaFen.DatesAndTimes.Now
                                    });
                                }
                                else
                                {
                                    preference.Order = item.Preference.PreferenceNo;
                                    preference.ClassID = item.Class?.ID;
                                    preference.Reserve = availableUnits < 0;
                                    preference.EditedBy = requestorId;
                                    preference.EditedOn = ZenvaFen.DatesAndTimes.Now;
                                }
                            }
                        }
                    }

                    if (fileMode == WP_File.FileMode.CourseManager || fileMode == WP_File.FileMode.CourseManagerImporting)
                    {
                        if (oldReceipt != null)
                        {
                            // In the CourseManager modes, preferences are merged by Order. A
                            // matching order takes the new subject and class but keeps its other
                            // fields, including Reserve.
                            foreach (var subSubItem in oldReceipt.Preferences.Join(newReceipt.Preferences, a => a.Order, b => b.Order, (a, b) => new { Exitsing = a, Inbound = b }).ToArray())
                            {
                                subSubItem.Exitsing.SubjectID = subSubItem.Inbound.SubjectID;
                                subSubItem.Exitsing.ClassID = subSubItem.Inbound.ClassID;
                                completedCounts.UpdateCount++;
                            }
                            // Incoming orders with no existing match are appended to the old
                            // receipt.
                            foreach (var subSubItem in newReceipt.Preferences.GroupJoin(oldReceipt.Preferences, a => a.Order, b => b.Order, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a.a, b }).Where(a => a.b == null).ToArray())
                            {
                                oldReceipt.Preferences.Add(subSubItem.a);
                                completedCounts.InsertCount++;
                            }

                            // Existing orders with no incoming match are removed, and these
                            // removals are not counted.
                            foreach (var subSubItem in oldReceipt.Preferences.GroupJoin(newReceipt.Preferences, a => a.Order, b => b.Order, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a.a, b }).Where(a => a.b == null).ToArray())
                            {
                                oldReceipt.Preferences.Remove(subSubItem.a);
                            }
                        }
                        else
                        {
                            student.Receipts.Add(newReceipt);
                            completedCounts.InsertCount += newReceipt.Preferences.Count;
                        }
                    }
                    else
                    {
                        // Other modes replace the Preference receipt outright, and these
                        // replacements are not counted.
                        student.Receipts.RemoveAll(a => a.Type == WP_Receipt.ReceiptTypes.Preference);
                        student.Receipts.Add(newReceipt);
                    }

                    if (!updStudents.Contains(student))
                        updStudents.Add(student);
                }

                // Students with no preference rows in the spreadsheet have their Preference
                // receipts removed and are saved with the rest.
                foreach (var student in wpStudents.Where(a => allStudentIds.Contains(a.Key)))
                    if (student.Receipts.Any(a => a.Type == WP_Receipt.ReceiptTypes.Preference))
                    {
                        student.Receipts.RemoveAll(a => a.Type == WP_Receipt.ReceiptTypes.Preference);

                        if (!updStudents.Contains(student)) updStudents.Add(student);
                    }

                if (updStudents.Any())
                    await StudentData.UpdateWP_Students(updStudents, schoolId, requestorId, true);

                // After the links are built, the file switches to CourseManager mode. Later
                // imports of this file therefore take the merge path for preferences and the
                // deletion paths for subjects and students.
                await SelteRia.Business.CourseManager.FileData.BuildFileLinksForWP(schoolId, fileId);

                file.Mode = WP_File.FileMode.CourseManager;
                await UpdateWP_File(file, requestorId);

                result.RemoveAll(a => a.Name == "StudentGroup");
            }

            // The source ID is stored under a setting keyed by this file's ID, and it is written
            // for every import, full or partial.
            await SettingsData.AddSetting(schoolId, $"WP_ImportSource_{file.ID}", sofId.ToString(), requestorId);

            return result;
        }
    }
}
