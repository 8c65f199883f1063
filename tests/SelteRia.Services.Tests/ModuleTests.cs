/*
 * Integration tests that sign in to the test server and run client calls for staffing, course
 * manager, preferences and options files, report shares, the dashboard, digests and
 * recommendations. Results are checked through the API and, where the API does not show them, by
 * reading the school database through TDSContext. Each test makes its own data and uses Guid-based
 * codes and names so it does not collide with data from other tests in the shared "Server"
 * collection, which xUnit runs one test at a time. Private helpers seed rows straight into the
 * database, build V9 files by filling the blanks from SystemIO, and read exported bytes back
 * through temporary files and the file reader/writers. A session from Server.SignIn comes first,
 * and each client call then runs inside As so that it carries that session.
 */
using BrataZo.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.StudentOptions;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using CourseManager = BrataZo.Client.CourseManager;
using FileVersion = SelteRia.Model.TDS_SystemFileDetails.FileVersion;
using IOMapping = SelteRia.Model.IOMapping;
using PreferencesManager = BrataZo.Client.PreferencesManager;
using Primary = SelteRia.DBData.Primary.Model;
using ReportShare = SelteRia.DBData.Primary.Model.ReportShare;
using Sharing = BrataZo.Client.Sharing;
using ST_Constraint = SelteRia.Model.Staffing.ST_Constraint;
using ST_File = BrataZo.Services.ST_File;
using ST_ImportOptions = BrataZo.Services.ST_ImportOptions;
using ST_Subject = BrataZo.Services.ST_Subject;
using ST_Teacher = SelteRia.Model.Staffing.ST_Teacher;
using Staffing = BrataZo.Client.Staffing;
using StudentOptions = BrataZo.Client.StudentOptions;
using UIDigests = BrataZo.Client.UIDigests;
using WP_File = BrataZo.Services.WP_File;
using WP_Group = BrataZo.Services.WP_Group;
using WP_Preference = BrataZo.Services.WP_Preference;
using WP_Receipt = BrataZo.Services.WP_Receipt;

namespace SelteRia.Services.Tests;

/// <summary>
/// The module jobs through 001's wrappers as they call the server: staffing, course manager, preferences manager and
/// student options files, report sharing, the dashboard, the digests and the recommendations.
/// </summary>
[Collection("Server")]
public class ModuleTests
{
    /// <summary>
    /// Runs a client call inside CallContext's auth context for the session and returns the call's
    /// result; the overload below is for calls that return nothing.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);
    private static Task As(Guid session, Func<Task> call) => CallContext.CallInAuthContext(session, call);

    [Fact]
    public async Task StaffingFile_TeacherAllocatedToClass_ThenRemoveAllStaffing()
    {
        var session = await Server.SignIn();
        var file = await StaffingFileWithSubject(session, "MAT");
        // The subject's one instance is its generated class.
        var cls = Assert.Single(await As(session, () => Staffing.Class_List(file.Id)));

        // The helper adds the teacher and then updates it with the class, so the returned teacher
        // already holds the allocation.
        var teacher = await TeacherAllocatedTo(session, file.Id, "TTE", cls.ID);
        // The teacher object here keeps the classes it had before removal; the fresh read on the
        // next line is what shows the removal.
        await As(session, () => Staffing.Teacher_RemoveAllStaffing([teacher], file.Id));
        var after = await As(session, () => Staffing.Teacher_Get(teacher.ID));

        // The assertion runs on the object returned before removal: it shows the allocation
        // existed, and the next assertion shows it is gone.
        Assert.Equal(cls.ID, Assert.Single(teacher.Classes).ClassID);
        Assert.Empty(after.Classes);
    }

    [Fact]
    public async Task StaffingConstraint_ImportedIntoAnotherFile()
    {
        var session = await Server.SignIn();
        var source = await StaffingFileWithSubject(session, "MAT");
        var target = await StaffingFileWithSubject(session, "MAT");
        var sourceClass = Assert.Single(await As(session, () => Staffing.Class_List(source.Id)));
        // The new constraint is edited as JSON: Type is set by its name string and Classes by
        // objects that carry only ClassID, and the object is then converted back to ST_Constraint
        // for the add.
        var group = JObject.FromObject(await As(session, () => Staffing.Constraint_New("Maths group")));
        group["Type"] = "ClassGroupComposite";
        group["Classes"] = JArray.FromObject(new[] { new { ClassID = sourceClass.ID } });
        await As(session, () => Staffing.Constraint_Add([group.ToObject<ST_Constraint>()], source.Id));

        // With ImportCCGs set, composite class groups are copied from the source file into the
        // target. The log reports per-kind insert and update counts by name.
        var log = await As(session, () => Staffing.File_ImportST(target.Id, new ST_ImportOptions { FileId = source.Id, ImportCCGs = true }));
        var imported = Assert.Single(await As(session, () => Staffing.Constraint_ListForType(target.Id, ConstriantType.ClassGroupComposite)));

        Assert.Equal(1, log.UpsertCounts.Single(c => c.Name == "Composite Class Groups").InsertCount);
        Assert.Equal("Maths group", imported.Name);
        // The imported group must point to the target file's own class, not to the source file's
        // class ID.
        Assert.Equal(Assert.Single(await As(session, () => Staffing.Class_List(target.Id))).ID, Assert.Single(imported.Classes).ClassID);
    }

    [Fact]
    public async Task StaffingConstraints_TwoAlikeGroups_ImportedIntoAFileWithOne()
    {
        var session = await Server.SignIn();
        var source = await StaffingFileWithSubject(session, "MAT");
        var target = await StaffingFileWithSubject(session, "MAT");
        // Both files get one generated MAT class. The source gets two groups and the target gets
        // one, and each group holds its file's single class.
        foreach (var (file, name) in new[] { (source, "Group A"), (source, "Group B"), (target, "Target group") })
        {
            var group = JObject.FromObject(await As(session, () => Staffing.Constraint_New(name)));
            int classId = Assert.Single(await As(session, () => Staffing.Class_List(file.Id))).ID;
            group["Type"] = "ClassGroupComposite";
            group["Classes"] = JArray.FromObject(new[] { new { ClassID = classId } });
            await As(session, () => Staffing.Constraint_Add([group.ToObject<ST_Constraint>()], file.Id));
        }

        var log = await As(session, () => Staffing.File_ImportST(target.Id, new ST_ImportOptions { FileId = source.Id, ImportCCGs = true }));
        var counts = log.UpsertCounts.Single(c => c.Name == "Composite Class Groups");
        var imported = await As(session, () => Staffing.Constraint_ListForType(target.Id, ConstriantType.ClassGroupComposite));

        // The target's group takes one of them and the other is added: neither is lost.
        Assert.Equal((1, 1), (counts.InsertCount, counts.UpdateCount));
        // One group is inserted and one updated, which leaves two groups in the target.
        Assert.Equal(2, imported.Count());
        Assert.All(imported, c => Assert.Single(c.Classes));
    }

    [Fact]
    public async Task StaffingFile_ExportedToStudentOptionsFile_GivesItsClassTheTeacher()
    {
        var session = await Server.SignIn();
        var file = await StaffingFileWithSubject(session, "ENG");
        var cls = Assert.Single(await As(session, () => Staffing.Class_List(file.Id)));
        await TeacherAllocatedTo(session, file.Id, "EEE", cls.ID);
        // The seeded options file holds one class with the staffing class's code and an empty
        // TeacherCode. The class ID keeps the file name unique, so the teacher code that appears
        // in the export comes from the staffing file.
        int sofId = SeedStudentOptionsFile("staffing" + cls.ID, Sof9WithClass(cls.Code));

        // The export returns the options file's bytes, and the check searches its XML text for the
        // teacher code.
        byte[] exported = await As(session, () => Staffing.File_ExportSO(file.Id, sofId));

        Assert.Contains("<TeacherCode>EEE</TeacherCode>", System.Text.Encoding.UTF8.GetString(exported));
    }

    [Fact]
    public async Task StaffingFile_OfAnotherSchool_IsRefused()
    {
        var session = await Server.SignIn();
        int otherFile;
        // The file row is written directly under another school's ID, without going through the
        // API, so that the session's school does not own it.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            var now = DateTime.UtcNow;
            var file = new Primary.ST_File { SchoolID = Server.OtherSchoolId, Name = "Theirs", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
            db.ST_Files.Add(file);
            db.SaveChanges();
            otherFile = file.ID;
        }

        // The refusal arrives as an ApiException, and the server's message is in its Response
        // text.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => Staffing.File_Get(otherFile)));

        Assert.Contains("You do not have access to the ST File", refused.Response);
    }

    [Fact]
    public async Task CourseManager_ImportTimetableAndStudentFiles_ThenExportAndShareTheStudentFile()
    {
        var session = await Server.SignIn();
        // The timetable is seeded under the default name "timetable" with the blank TDF9, and the
        // listing check below looks for that name.
        int tdfId = SeedTimetableFile();
        // Eight hex characters of a Guid keep the subject code and the file name unique across
        // runs.
        string sofName = "options" + Guid.NewGuid().ToString("N")[..8];
        // The options file holds one of the school's subjects.
        await As(session, () => BrataZo.Client.Subjects.Add([new Primary.Subject { Code = sofName, Name = "Options" }]));
        // The subject is inserted right after the blank's "<Subjects>" tag, so the options file
        // refers to the school subject just added.
        int sofId = SeedStudentOptionsFile(sofName, Sof9Filled(("<Subjects>", $"<SO_Subject><Code>{sofName}</Code></SO_Subject>")));

        // The timetable import runs before the options file import.
        await As(session, () => CourseManager.File_ImportTD(tdfId));
        await As(session, () => CourseManager.File_Import(sofId));
        // The imported file is looked up by the bare name, while the seeded row's name ends in
        // ".sof9".
        var studentFile = (await As(session, () => CourseManager.File_List())).Single(f => f.Name == sofName);
        await As(session, () => CourseManager.SetFileUsers(studentFile.Id, [Server.UserId]));
        // File_Export is given the seeded options file's ID, not the course manager file's ID.
        byte[] exported = await As(session, () => CourseManager.File_Export(sofId));

        Assert.Contains(await As(session, () => CourseManager.File_ListTD()), f => f.Name == "timetable");
        Assert.Equal([Server.UserId], await As(session, () => CourseManager.GetFileUsers(studentFile.Id)));
        Assert.Contains("StudentOptionsData", System.Text.Encoding.UTF8.GetString(exported));
        Assert.Equal(sofName, Assert.Single(await As(session, () => CourseManager.Subject_List(studentFile.Id))).Code);
    }

    [Fact]
    public async Task CourseManager_TimetableImport_EnrolsInItsNewClasses_AndKeepsItsDaysWhenImportedAgain()
    {
        var session = await Server.SignIn();
        string name = "enrolments" + Guid.NewGuid().ToString("N")[..8];
        Guid day = Guid.NewGuid();
        // The writer callback writes one day, one period on that day, class 7MA and one student
        // lesson in 7MA, so exactly one enrolment is expected.
        int tdfId = SeedTimetableFile(name, await Tdf9Written(w =>
        {
            w.WriteDays([new IOMapping.Day { MyGuid = day, DayCode = "MON", DayName = "Monday", DayNo = 1 }]);
            w.WritePeriods([new IOMapping.Period { MyGuid = Guid.NewGuid(), DayID = day, DayNo = 1, PeriodCode = "P1", PeriodName = "Period 1", PeriodNo = 1 }]);
            w.WriteClasses([new IOMapping.SchoolClass { MyGuid = Guid.NewGuid(), ClassCode = "7MA", ClassName = "Maths" }]);
            w.WriteStudentLessons([new IOMapping.StudentLesson { StudentID = Guid.NewGuid(), ClassCode = "7MA", LessonType = "C" }]);
        }));
        // The context stays open across both imports, and each LINQ query on it goes to the
        // database again.
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);

        await As(session, () => CourseManager.File_ImportTD(tdfId));
        int fileId = db.CM_Files.Single(f => f.Name == name).ID;
        // Enrolments are counted after the first import only, through each enrolment's class and
        // that class's file.
        int enrolments = db.CM_ClassStudents.Count(s => s.CM_Class.CM_FileID == fileId);
        // The second import of the same file must not add a second day or period, which the Single
        // calls below check.
        await As(session, () => CourseManager.File_ImportTD(tdfId));

        Assert.Equal(1, enrolments);
        // AsEnumerable moves the projection into memory, because a C# expression tree cannot
        // contain a tuple literal.
        Assert.Equal(("MON", 1), db.CM_Days.Where(d => d.CM_FileID == fileId).AsEnumerable().Select(d => (d.Code, d.Number)).Single());
        Assert.Equal("P1", db.CM_Periods.Single(p => p.CM_FileID == fileId).Code);
    }

    [Theory]
    [InlineData(FileVersion.V9, false)]
    [InlineData(FileVersion.V10, false)]
    [InlineData(FileVersion.V9, true)]
    public async Task PreferencesFile_StudentsChooseSubjects_ThenExport(FileVersion version, bool intoExisting)
    {
        var session = await Server.SignIn();
        int studentId = SeedStudent("S" + Guid.NewGuid().ToString("N")[..8]);
        var newFile = await NewPreferencesFile(session);
        // File_Add returns the stored file with its Id, and later calls use that ID.
        var file = (await As(session, () => PreferencesManager.File_Add([newFile]))).Single();
        // Appending the file ID keeps the subject code unique per file. The export's subject later
        // has to match this code in the seeded options file.
        var subject = await As(session, () => PreferencesManager.Subject_New(file.Id, "HIS" + file.Id));
        subject.Name = "History";
        // The subject is reassigned from the stored copy so that its ID can be used in the
        // preference below.
        subject = Assert.Single(await As(session, () => PreferencesManager.Subject_Add(file.Id, [subject])));
        // Importing a school student gives the file's student with a PersonID, which the contacts
        // below attach to.
        var student = Assert.Single(await As(session, () => PreferencesManager.Student_Import(file.Id, [studentId])));
        // The student's parent, whose e-mail the export carries, and a contact recycled (by an administrator: a contact's
        // person has no school link of its own), whose e-mail it leaves out.
        var contacts = await As(session, () => BrataZo.Client.Contacts.Add([new SelteRia.Model.Contact { OwnerID = student.PersonID, FirstName = "Pat", LastName = "Parent", Gender = "F", Emails = [new SelteRia.Model.EmailAddress { Address = "pat@home.example", Primary = true }], Addresses = [], Numbers = [] },
            new SelteRia.Model.Contact { OwnerID = student.PersonID, FirstName = "Ray", LastName = "Former", Gender = "M", Emails = [new SelteRia.Model.EmailAddress { Address = "ray@home.example", Primary = true }], Addresses = [], Numbers = [] }]));
        await As(await Server.SignIn(Server.AdminUsername, Server.AdminPassword), () => BrataZo.Client.Contacts.Recycle([contacts.Single(c => c.FirstName == "Ray").ID]));
        // The group allows one preference, and the receipt below fills it with the History subject
        // at order 1.
        var group = Assert.Single(await As(session, () => PreferencesManager.Group_Add([new WP_Group { Code = "G1", Name = "Group 1", PreferenceTotal = 1 }], file.Id)));
        var receipt = new WP_Receipt { FileID = file.Id, Type = SelteRia.Model.WebPreferences.WP_Receipt.ReceiptTypes.Preference, Preferences = [new WP_Preference { FileID = file.Id, GroupID = group.Id, SubjectID = subject.ID, Order = 1 }] };
        await As(session, () => PreferencesManager.AddReceipt(student.ID, receipt));

        // Into a new file of the version, or over a V9 options file whose option spare field is named and which holds the
        // round's subject with an option of its own and a class of it, and the round's student and a student not in the
        // round, each restricted to that class (the blank has no restrictions list: it follows the preferences).
        Guid oldKey = Guid.NewGuid(), optionId = Guid.NewGuid(), classId = Guid.NewGuid(), studentKey = Guid.NewGuid(), otherKey = Guid.NewGuid();
        // The "</Preferences>" marker appends the ClassRestrictions list after the preferences
        // list, as the Sof9Filled summary describes. When intoExisting is false, no options file
        // is seeded and SOFID stays null.
        int? sofId = intoExisting ? SeedStudentOptionsFile("into" + file.Id, Sof9Filled(("<OptionSpareFieldName>", "Rooms"),
            ("<Subjects>", $"<SO_Subject><Code>HIS{file.Id}</Code><Name>History</Name><NoOfSubgrids>1</NoOfSubgrids><Key>{oldKey}</Key></SO_Subject>"),
            ("<Options>", $"<Option><OptionID>{optionId}</OptionID><SubjectID>{oldKey}</SubjectID><OptionCode>HIS</OptionCode><SubgridNo>1</SubgridNo></Option>"),
            ("<Classes>", $"<SchoolClass><ClassCode>HIS1</ClassCode><OptionID>{optionId}</OptionID><MyGuid>{classId}</MyGuid></SchoolClass>"),
            ("<Students>", $"<Student><Code>{student.Code}</Code><Key>{studentKey}</Key></Student><Student><Code>OTHER</Code><Key>{otherKey}</Key></Student>"),
            ("</Preferences>", $"<ClassRestrictions><ClassRestriction><StudentID>{studentKey}</StudentID><ClassID>{classId}</ClassID></ClassRestriction><ClassRestriction><StudentID>{otherKey}</StudentID><ClassID>{classId}</ClassID></ClassRestriction></ClassRestrictions>"))) : null;
        // Overwrite follows intoExisting, so the V9 and V10 cases write a new file and the third
        // case writes over the seeded one.
        byte[] exported = await As(session, () => PreferencesManager.File_Export(file.Id, new WP_ExportOptions { Version = version, Overwrite = intoExisting, SOFID = sofId }));

        // The bytes are read back with the XML or JSON adapter that matches the version.
        var written = await Written(exported, version);
        var settings = Assert.Single(written.ReadSettings());
        // DefaultStudentUnits in the exported settings comes from the file's MaxUnitCutoff.
        Assert.Equal(file.MaxUnitCutoff, settings.DefaultStudentUnits);
        // The spare field name is kept only when the export writes over the seeded file. A new
        // file has it empty.
        Assert.Equal(intoExisting ? "Rooms" : "", settings.OptionSpareField1);
        var subjectKey = Assert.Single(written.ReadSubjects()).Key;
        // Whatever key the export gives the subject, at least one option refers to it, and each
        // option, including any kept from the seeded file, must do so.
        Assert.Contains(written.ReadOptions(), o => o.SubjectID == subjectKey);
        Assert.All(written.ReadOptions(), o => Assert.Equal(subjectKey, o.SubjectID));
        // Only the parent contact's e-mail lands in ParentEmail1 of the round's student.
        Assert.Equal("pat@home.example", Assert.Single(written.ReadStudents(), s => s.Code == student.Code).ParentEmail1);
        // The round's student is rebuilt without its restriction; the student not in the round stays, with its own.
        Assert.Equal(intoExisting, written.ReadStudents().Any(s => s.Key == otherKey));
        // When exporting over the seeded file, only the restriction of the student who is not in
        // the round survives. A new file has no restrictions.
        Assert.Equal(intoExisting ? [otherKey] : [], written.ReadClassRestrictions().Select(r => r.StudentID));
        // The recycled contact's e-mail must not appear anywhere in the raw exported bytes.
        Assert.DoesNotContain("ray@home.example", System.Text.Encoding.UTF8.GetString(exported));
        // The export does not add the seeded file's other student to the preferences file.
        Assert.Equal(1, await As(session, () => PreferencesManager.Student_Count(file.Id)));
    }

    [Fact]
    public async Task StudentOptionsFile_ImportSubjectsAndStudents_ThenUpdateAndDeleteAStudent()
    {
        var session = await Server.SignIn();
        // SeedSubject writes a school subject with NoOfSubgrids 1, unlike the Subjects.Add subject
        // below.
        int subjectId = SeedSubject("GEO" + Guid.NewGuid().ToString("N")[..4]);
        // A subject as Subjects.Add makes it, without a number of subgrids.
        int addedId = Assert.Single(await As(session, () => BrataZo.Client.Subjects.Add([new Primary.Subject { Code = "HIS" + Guid.NewGuid().ToString("N")[..4], Name = "History" }]))).ID;
        int studentId = SeedStudent("S" + Guid.NewGuid().ToString("N")[..8]);
        var file = Assert.Single(await As(session, () => StudentOptions.File_Add([new SO_File { Name = "Options " + Guid.NewGuid() }])));

        // Subjects are imported by school subject ID. Each returned row carries both its own ID
        // and the SubjectID it came from.
        var subjects = await As(session, () => StudentOptions.Subject_Import(file.ID, [subjectId, addedId]));
        var students = await As(session, () => StudentOptions.Student_Import(file.ID, [studentId]));
        var student = Assert.Single(students.Students);
        student.House = "Blue";
        await As(session, () => StudentOptions.Student_Update(file.ID, [student]));
        var listed = Assert.Single(await As(session, () => StudentOptions.Student_List(file.ID)));
        await As(session, () => StudentOptions.Student_Delete(file.ID, [student.ID]));

        // Order() makes the comparison independent of the order the import returns.
        Assert.Equal([subjectId, addedId], subjects.Subjects.Select(a => a.SubjectID).Order());
        // The two imported subjects give one option each.
        Assert.Equal(2, (await As(session, () => StudentOptions.Option_List(file.ID))).Count());
        Assert.Equal("Blue", listed.House);
        // After the delete the count is zero, while the list read before it still showed the
        // student.
        Assert.Equal(0, await As(session, () => StudentOptions.Student_Count(file.ID)));
        // Adding the file is in the change log.
        Assert.Contains(await As(session, () => BrataZo.Client.Logs.GetLogData(DataType.SOFile, 0, 50)), e => e.Message.StartsWith("SOFile Options ") && e.Message.EndsWith(" was added"));
        // A subgrid constraint new to an option, numbered below zero as a client numbers new rows, is kept.
        var option = (await As(session, () => StudentOptions.Option_List(file.ID))).First();
        // An ID of -1 marks the constraint as new, and the server must store it rather than look
        // for an existing row.
        option.SubgridConstraints = [new SO_SubgridConstraint { ID = -1, FileID = file.ID, Subgrid = 1, Minimum = 0, Maximum = 2 }];
        await As(session, () => StudentOptions.Option_Update(file.ID, [option]));
        // The constraint is found again on the same option, with the maximum of 2 that was sent.
        Assert.Equal(2, Assert.Single(Assert.Single(await As(session, () => StudentOptions.Option_List(file.ID)), o => o.ID == option.ID).SubgridConstraints).Maximum);
        // A subject deleted from the file goes with its option, and the change log names it.
        await As(session, () => StudentOptions.Subject_Delete(file.ID, [subjects.Subjects.Single(a => a.SubjectID == addedId).ID]));
        Assert.Equal([subjectId], (await As(session, () => StudentOptions.Subject_List(file.ID))).Select(a => a.SubjectID));
        Assert.Single(await As(session, () => StudentOptions.Option_List(file.ID)));
        // The log message names the subject by its name, "History", not by its code.
        Assert.Contains(await As(session, () => BrataZo.Client.Logs.GetLogData(DataType.SOSubject, 0, 50)), e => e.Message == "SOSubject History was deleted");
    }

    /// <summary>
    /// A subject capped at 1 and chosen by three students, exported into an options file, which is overwritten with
    /// that export as a client does, and exported into again.
    /// </summary>
    [Fact]
    public async Task PreferencesFile_CappedSubjectOverItsCap_ExportedTwiceIntoOneOptionsFile()
    {
        var session = await Server.SignIn();
        var newFile = await NewPreferencesFile(session);
        var file = (await As(session, () => PreferencesManager.File_Add([newFile]))).Single();
        var subject = await As(session, () => PreferencesManager.Subject_New(file.Id, "CAP" + file.Id));
        subject.Name = "Capped";
        subject = Assert.Single(await As(session, () => PreferencesManager.Subject_Add(file.Id, [subject])));
        (subject.CapType, subject.CapCount) = (1, 1);
        await As(session, () => PreferencesManager.Subject_Update([subject]));
        var group = Assert.Single(await As(session, () => PreferencesManager.Group_Add([new WP_Group { Code = "G1", Name = "Group 1", PreferenceTotal = 1 }], file.Id)));
        // Adding the group is in the change log.
        Assert.Contains(await As(session, () => BrataZo.Client.Logs.GetLogData(DataType.WPGroup, 0, 50)), e => e.Message.StartsWith($"WPGroup {group.Id} ") && e.Message.EndsWith(" was added"));
        // Three seeded students, each with a unique code, all choose the capped subject below.
        var studentIds = Enumerable.Range(0, 3).Select(_ => SeedStudent("S" + Guid.NewGuid().ToString("N")[..8])).ToArray();
        // Each student gets one receipt with the capped subject at subgrid 1 and order 1, which
        // puts three choices against a cap of 1.
        foreach (var student in await As(session, () => PreferencesManager.Student_Import(file.Id, studentIds)))
            await As(session, () => PreferencesManager.AddReceipt(student.ID, new WP_Receipt { FileID = file.Id, Type = SelteRia.Model.WebPreferences.WP_Receipt.ReceiptTypes.Preference, Preferences = [new WP_Preference { FileID = file.Id, GroupID = group.Id, SubjectID = subject.ID, Subgrid = 1, Order = 1 }] }));

        // The seeded options file starts from the blank SOF9, with no subjects or preferences.
        int sofId = SeedStudentOptionsFile("capped" + file.Id, SystemIO.GetBlankSOF9());
        var export = new WP_ExportOptions { Version = FileVersion.V9, SOFID = sofId };
        byte[] first = await As(session, () => PreferencesManager.File_Export(file.Id, export));
        // The stored options file is replaced with the first export under the same name the seed
        // gave it, so the second export writes into what the first produced.
        await As(session, () => BrataZo.Client.SystemIO.OverwriteSOF(Server.DailyOrganiserFolderId, first, "capped" + file.Id + ".sof9", FileVersion.V9));
        byte[] exported = await As(session, () => PreferencesManager.File_Export(file.Id, export));

        var written = await Written(exported, FileVersion.V9);
        var subjects = written.ReadSubjects().ToList();
        // Only one "-wl" subject must exist after both exports, so the second export reuses the
        // one the first export made.
        Assert.Single(subjects, s => s.Code == subject.Code + "-wl");
        var options = written.ReadOptions().ToList();
        // Each preference is traced from OptionID to its option, then to the option's SubjectID,
        // then to that subject's Code. Sorted, the plain code comes before the same code with
        // "-wl" appended, so the expected list is one plain code and two "-wl" codes.
        Assert.Equal([subject.Code, subject.Code + "-wl", subject.Code + "-wl"], written.ReadPreferences().Select(p => subjects.First(s => s.Key == options.Single(o => o.OptionID == p.OptionID).SubjectID).Code).Order());
    }

    /// <summary>
    /// A file of another mode saved twice, the second time as the first save returned it, as a client does.
    /// </summary>
    [Fact]
    public async Task PreferencesFile_OfAnotherMode_KeepsItsModeWhenSavedAsReturned()
    {
        var session = await Server.SignIn();
        var newFile = await NewPreferencesFile(session);
        // The mode is set before the first save, and the default mode is not used.
        newFile.Mode = SelteRia.Model.WebPreferences.WP_File.FileMode.CourseManager;
        var file = Assert.Single(await As(session, () => PreferencesManager.File_Add([newFile])));
        // The first update sends the object File_Add returned. The second sends what this update
        // returned, as a client would.
        var saved = Assert.Single(await As(session, () => PreferencesManager.File_Update([file])));
        await As(session, () => PreferencesManager.File_Update([saved]));

        Assert.Equal(SelteRia.Model.WebPreferences.WP_File.FileMode.CourseManager, saved.Mode);
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // The stored Mode column is checked after the second save, as the int value of
        // CourseManager.
        Assert.Equal((int)SelteRia.Model.WebPreferences.WP_File.FileMode.CourseManager, db.WP_Files.Single(f => f.ID == file.Id).Mode);
    }

    /// <summary>
    /// An options file whose student has a subject placed in a class, imported with its completed subjects asked for,
    /// or imported first and its completed subjects then imported on their own.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task PreferencesFile_ImportWithCompletedSubjects_RecordsThem(bool onTheirOwn)
    {
        var session = await Server.SignIn();
        // Random suffixes keep the subject and student codes unique, so the import matches the
        // seeded school rows.
        string subjectCode = "DONE" + Guid.NewGuid().ToString("N")[..4], studentCode = "S" + Guid.NewGuid().ToString("N")[..8];
        SeedSubject(subjectCode);
        SeedStudent(studentCode);
        var newFile = await NewPreferencesFile(session);
        var file = Assert.Single(await As(session, () => PreferencesManager.File_Add([newFile])));
        Guid subjectKey = Guid.NewGuid(), optionId = Guid.NewGuid(), studentKey = Guid.NewGuid();
        // The seeded options file's preference carries a ClassID, which places the student's
        // subject in a class. The class itself is not in the file.
        int sofId = SeedStudentOptionsFile("completed" + file.Id, Sof9Filled(
            ("<Subjects>", $"<SO_Subject><Code>{subjectCode}</Code><Name>Geography</Name><NoOfSubgrids>1</NoOfSubgrids><Key>{subjectKey}</Key></SO_Subject>"),
            ("<Options>", $"<Option><OptionID>{optionId}</OptionID><SubjectID>{subjectKey}</SubjectID><OptionCode>{subjectCode}</OptionCode><SubgridNo>1</SubgridNo></Option>"),
            ("<Students>", $"<Student><Code>{studentCode}</Code><Key>{studentKey}</Key></Student>"),
            ("<Preferences>", $"<Preference><StudentID>{studentKey}</StudentID><StudentCode>{studentCode}</StudentCode><OptionID>{optionId}</OptionID><ClassID>{Guid.NewGuid()}</ClassID></Preference>")));

        // With onTheirOwn false, the completed subjects come in with this import. Otherwise they
        // come from the separate call below.
        await As(session, () => PreferencesManager.File_Import(file.Id, sofId, new BrataZo.Services.WP_ImportOptions { Students = true, Subjects = true, ImportCompletedSubjects = !onTheirOwn }));
        if (onTheirOwn) await As(session, () => PreferencesManager.File_Import_CompletedSubjects(file.Id, sofId));

        var subject = Assert.Single(await As(session, () => PreferencesManager.Subject_List(file.Id)));
        var student = Assert.Single(await As(session, () => PreferencesManager.Student_List(file.Id)));
        // The student must end up with exactly one receipt of type Completed, holding the file's
        // subject.
        var completed = Assert.Single(student.Receipts, r => r.Type == SelteRia.Model.WebPreferences.WP_Receipt.ReceiptTypes.Completed);
        Assert.Equal(subject.ID, Assert.Single(completed.Preferences).SubjectID);
        // A subject someone has completed is inactive in the file.
        Assert.False(subject.Status);
    }

    [Fact]
    public async Task PreferencesFile_OfAnotherSchool_StudentImportIsRefused()
    {
        var session = await Server.SignIn();
        int studentId = SeedStudent("S" + Guid.NewGuid().ToString("N")[..8]);
        var newFile = await NewPreferencesFile(session);
        var file = Assert.Single(await As(session, () => PreferencesManager.File_Add([newFile])));
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // ExecuteUpdate moves the added file to another school directly in the database, without
        // change tracking, after the API created it for the session's school.
        db.WP_Files.Where(f => f.ID == file.Id).ExecuteUpdate(f => f.SetProperty(a => a.SchoolID, Server.OtherSchoolId));

        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => PreferencesManager.Student_Import(file.Id, [studentId])));

        Assert.Contains("You do not have access to WPFile", refused.Response);
        // The refusal leaves no student rows in the file.
        Assert.False(db.WP_Students.Any(s => s.WP_FileID == file.Id));
    }

    /// <summary>
    /// A share's record (its report file goes to the product's storage account, which Azure's management service
    /// names: not here).
    /// </summary>
    [Fact]
    public async Task SharedReport_ListUpdateAndDelete()
    {
        var session = await Server.SignIn();
        Guid id = Guid.NewGuid();
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            db.ReportShares.Add(new ReportShare { ID = id, SchoolID = Server.SchoolId, CreatedByID = Server.UserId, CreatedOnDate = DateTime.UtcNow, Name = "Tallies", Title = "Tallies", Mime = "application/pdf", ExpireAfter = 7 });
            db.SaveChanges();
        }

        // The list can hold other shares, so the seeded share is picked out by its ID.
        var share = Assert.Single(await As(session, () => Sharing.List()), s => s.ID == id);
        (share.Title, share.UserIDs) = ("Subject tallies", [Server.UserId]);
        await As(session, () => Sharing.Update(share));
        var read = await As(session, () => Sharing.Get(id));
        // The share is read before it is deleted, so the title check below uses the updated
        // record.
        await As(session, () => Sharing.Delete(id));

        Assert.Equal("Subject tallies", read.Title);
        // After the delete the share no longer appears in the list.
        Assert.DoesNotContain(await As(session, () => Sharing.List()), s => s.ID == id);
    }

    [Fact]
    public async Task Dashboard_AddAndUpdate_RemovingIsForSupport()
    {
        var session = await Server.SignIn();
        // The dashboard starts with a banner and one widget, and Add returns the stored copy with
        // IDs.
        var dashboard = new Primary.Dashboard { Banner = new Primary.DashboardBanner { Token = "Welcome", Style = "plain", Colour = "blue", Enabled = true } };
        dashboard.Widgets.Add(new Primary.Widget { Name = "Contacts", Enabled = true });

        var added = await As(session, () => BrataZo.Client.Dashboard.Add(dashboard));
        added.Banner.Token = "Hello";
        // The update sends the added dashboard back with the banner token and the widget name
        // changed in place.
        added.Widgets.Single().Name = "People";
        await As(session, () => BrataZo.Client.Dashboard.Update(added));
        var read = await As(session, () => BrataZo.Client.Dashboard.Get());

        Assert.Equal("Hello", read.Banner.Token);
        var widget = Assert.Single(read.Widgets);
        Assert.Equal("People", widget.Name);
        // The change log must hold an entry for the widget's ID that is neither new nor deleted,
        // which is the update.
        Assert.Contains(await As(session, () => BrataZo.Client.Logs.GetLogData(DataType.Dashboard, 0, 50)), e => e.DataID == widget.ID && !e.IsNew && !e.IsDeleted);
        // Removing the school's dashboard is for support users.
        await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Dashboard.Delete()));
    }

    [Fact]
    public async Task PreferencesFileDigest_ChangesWithTheFiles_AndRecommendationsAreListed()
    {
        var session = await Server.SignIn();

        var newFile = await NewPreferencesFile(session);
        // The digest is read before and after adding a file, and the two values must differ.
        string before = await As(session, () => UIDigests.PMFileDigest());
        await As(session, () => PreferencesManager.File_Add([newFile]));
        string after = await As(session, () => UIDigests.PMFileDigest());

        Assert.NotEqual(before, after);
        // A session timeout above 30 minutes is advised against; the school keeps its own blob storage (the fixture's).
        await As(session, () => BrataZo.Client.Settings.AddSetting("SessionTimeOut", "45"));
        // ToDictionary keys the recommendations by title, so two recommendations with one title
        // would throw.
        var recommended = (await As(session, () => BrataZo.Client.Recommendations.GetSchoolRecommendations())).ToDictionary(r => r.Title, r => r.IsRecommended);
        // With 45 minutes set just above, the timeout recommendation is flagged.
        Assert.True(recommended["Session Timeout Recommendation"]);
        Assert.False(recommended["Archiving Recommendation"]);
    }

    private static async Task<WP_File> NewPreferencesFile(Guid session)
    {
        // File_New returns an unsaved file with the given name, and the helper fills in the rest.
        var file = await As(session, () => PreferencesManager.File_New("Choices " + Guid.NewGuid()));
        // A fresh Guid string gives each file a unique Code before File_Add.
        file.Code = Guid.NewGuid().ToString();
        return file;
    }

    /// <summary>A new teacher of the file, given the class as the client sends a teacher's classes.</summary>
    private static async Task<ST_Teacher> TeacherAllocatedTo(Guid session, int fileId, string code, int classId)
    {
        // Teacher_New returns a teacher with the code, which gets a name and gender before it is
        // added.
        var teacher = await As(session, () => Staffing.Teacher_New(code));
        (teacher.Title, teacher.FirstName, teacher.LastName, teacher.Gender) = ("Ms", "Tess", "Teacher", "F");
        // The stored teacher is turned into JSON so its Classes can be set as objects with
        // ClassID, Load 1 and Current true.
        var allocated = JObject.FromObject(Assert.Single(await As(session, () => Staffing.Teacher_Add([teacher], fileId))));
        allocated["Classes"] = JArray.FromObject(new[] { new { ClassID = classId, Load = 1, Current = true } });
        // The update returns the teacher with the class allocated, which the callers use.
        return Assert.Single(await As(session, () => Staffing.Teacher_Update([allocated.ToObject<ST_Teacher>()])));
    }

    private static async Task<ST_File> StaffingFileWithSubject(Guid session, string subjectCode)
    {
        // A Guid in the name keeps each staffing file distinct, because tests make two files with
        // one subject code.
        var file = (await As(session, () => Staffing.File_Add([new ST_File { Name = "Staffing " + Guid.NewGuid() }]))).Single();
        // Instances = 1 gives the subject one generated class, and the tests read it back with
        // Assert.Single.
        await As(session, () => Staffing.Subject_Add([new ST_Subject { Code = subjectCode, Name = subjectCode + " subject", Instances = 1 }], file.Id));
        return file;
    }

    /// <summary>A version 9 student options file holding one class of that code.</summary>
    private static byte[] Sof9WithClass(string classCode) => Sof9Filled(("<Classes>", $"<SchoolClass><ClassCode>{classCode}</ClassCode><TeacherCode></TeacherCode></SchoolClass>"));

    /// <summary>The version 9 blank options file with its lists filled: each item put right after the text given, a
    /// list's (or value's) opening tag, or the closing tag of the list that a list the blank lacks follows.</summary>
    private static byte[] Sof9Filled(params (string list, string items)[] fill)
    {
        // The blank is decoded to text so the marker tags can be found with plain string
        // replacement.
        var text = System.Text.Encoding.UTF8.GetString(SystemIO.GetBlankSOF9());
        foreach (var (list, items) in fill)
            text = text.Replace(list, list + items);
        return System.Text.Encoding.UTF8.GetBytes(text);
    }

    /// <summary>The version 9 blank timetable file with the lists the product's writer puts in it.</summary>
    private static async Task<byte[]> Tdf9Written(Action<TDFFileReaderWriter> write)
    {
        // A Guid name in the temp folder keeps concurrent or repeated writes apart. The same
        // string is passed both as the name and as the path.
        string name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".tdf9");
        // The blank TDF9 is written first, so the reader/writer opens a complete file.
        await FileAdapter.WriteDataStream(Server.SchoolId, name, name, SystemIO.GetBlankTDF9());
        // The callback writes its lists, and the writer is disposed when the using block ends,
        // before the file is read back.
        using (var writer = new TDFFileReaderWriter(new XMLFileAdapter(Server.SchoolId, name, name, NullLogger.Instance), NullLogger.Instance))
            write(writer);
        using var data = new System.IO.MemoryStream();
        // The stored file is copied into memory and returned as a byte array.
        using (var stream = await FileAdapter.ReadDataStream(Server.SchoolId, name, name)) await stream.CopyToAsync(data);
        return data.ToArray();
    }

    /// <summary>An exported options file as its file manager reads it (V9: XML, V10: JSON).</summary>
    private static async Task<SOFFileReaderWriter> Written(byte[] exported, FileVersion version)
    {
        // V9 files get ".sof9" and XML. Any other version gets ".sfx" and JSON.
        string name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + (version == FileVersion.V9 ? ".sof9" : ".sfx"));
        await FileAdapter.WriteDataStream(Server.SchoolId, name, name, exported);
        // The returned reader/writer reads the stored exported bytes through the matching adapter.
        return new SOFFileReaderWriter(version == FileVersion.V9 ? new XMLFileAdapter(Server.SchoolId, name, name, NullLogger.Instance) : new JSONFileAdapter(Server.SchoolId, name, name, NullLogger.Instance), NullLogger.Instance);
    }

    private static int SeedStudentOptionsFile(string name, byte[] data)
    {
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var now = DateTime.UtcNow;
        // The row is placed in the daily organiser folder as a normal V9 file, with ".sof9" added
        // to both its name and its display name.
        var sof = new Primary.SOFX { Name = name + ".sof9", DisplayName = name + ".sof9", SchoolID = Server.SchoolId, FolderID = Server.DailyOrganiserFolderId, Status = (int)Stateful.CurrentStatus.Normal, Version = (int)FileVersion.V9, FileData = data, CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId, PublishedBy = Server.UserId };
        db.SOFXes.Add(sof);
        // SaveChanges fills in the generated ID that is returned.
        db.SaveChanges();
        return sof.ID;
    }

    private static int SeedTimetableFile(string name = "timetable", byte[]? data = null)
    {
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var now = DateTime.UtcNow;
        // When no data is given, the file holds the blank TDF9, and it is placed in the published
        // timetables folder.
        var tdf = new Primary.TDFX { Name = name + ".tdf9", DisplayName = name + ".tdf9", SchoolID = Server.SchoolId, FolderID = Server.PublishedTimetablesFolderId, Status = (int)Stateful.CurrentStatus.Normal, Version = (int)FileVersion.V9, FileData = data ?? SystemIO.GetBlankTDF9(), CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId, PublishedBy = Server.UserId };
        db.TDFXes.Add(tdf);
        db.SaveChanges();
        return tdf.ID;
    }

    private static int SeedStudent(string code)
    {
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var now = DateTime.UtcNow;
        var person = new Primary.Person { Title = "", FirstName = "Sam", LastName = "Student", Gender = "M", Status = true, CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        // The person and the student are each linked to the session's school, so school-scoped
        // imports can find the student.
        person.SchoolPeople.Add(new Primary.SchoolPerson { SchoolID = Server.SchoolId });
        var student = new Primary.Student { Code = code, BOSCode = "", YearLevel = "10", RollClass = "10A", HomeGroup = "", House = "Red", Key = Guid.NewGuid(), Person = person, CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        student.SchoolStudents.Add(new Primary.SchoolStudent { SchoolID = Server.SchoolId });
        db.Students.Add(student);
        db.SaveChanges();
        // The generated StudentID is returned. The student's Code is what options files match on.
        return student.StudentID;
    }

    private static int SeedSubject(string code)
    {
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var now = DateTime.UtcNow;
        // Each seeded subject is named "Geography" with one subgrid and a fresh Key. Callers
        // choose only the code.
        var subject = new Primary.Subject { SchoolID = Server.SchoolId, Code = code, Name = "Geography", NoOfSubgrids = 1, Key = Guid.NewGuid(), CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        // The SchoolSubject link ties the subject to the session's school.
        subject.SchoolSubjects = [new Primary.SchoolSubject { SchoolID = Server.SchoolId }];
        db.Subjects.Add(subject);
        db.SaveChanges();
        return subject.ID;
    }

    [Fact]
    public async Task StudentOptionsFile_NewInAPublishedFolder_ReadsBack()
    {
        var session = await Server.SignIn();

        // The new options file is added to the daily organiser folder through the API, not seeded.
        var sof = await As(session, () => BrataZo.Client.SystemIO.AddSOF(Server.DailyOrganiserFolderId, SystemIO.GetBlankSOF9(), "new-options.sof9", FileVersion.V9));

        // GetSOF returns the file's data as a base64 string, which must match the blank that was
        // added.
        Assert.Equal(Convert.ToBase64String(SystemIO.GetBlankSOF9()), await As(session, () => BrataZo.Client.SystemIO.GetSOF(sof!.ID)));
    }
}
