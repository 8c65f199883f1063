/*
 * Builds preference files on the fixture's school database and checks the data objects that
 * ReportData returns for several reports. Each test adds its own file through AddFile, inserts
 * subjects, students, receipts and preferences directly through TDSContext, and then calls one
 * ReportData method with the file's ID. The result is turned into JSON, and its model is read by
 * field name. So the assertions pin both the serialised shape and the values: column labels,
 * counts, ordering, and how subgrids, reserves, caps, questions and completed subjects are
 * treated.
 */
using Newtonsoft.Json.Linq;
using SelteRia.Business.WebPreferences;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ReceiptTypes = SelteRia.Model.WebPreferences.WP_Receipt.ReceiptTypes;

namespace SelteRia.Worker.Tests;

/// <summary>The data of the reports a scheduled Report task prints (Tallies, 13; Wait Listed Subjects, 14; Student Preferences by Subject, 15; Completed Subjects, 3; Completed Subjects and Preferences, 16; Text Entry And Preferences, 10), on the school's database.</summary>
public class TalliesReportDataTests(WorkerStandIns standIns) : IClassFixture<WorkerStandIns>
{
    /// <summary>A preferences file of the school's, its database the session's.</summary>
    private async Task<Model.WebPreferences.WP_File> AddFile(string code)
    {
        // FileData reads the session's database, so it is set first; every test gets a new file,
        // and the reports read only rows under that file's ID.
        ZenvaFen.Session.SessionAccess.Set("Database", standIns.SchoolDatabase);
        var file = FileData.GetNewWP_File($"{code} preferences", WorkerStandIns.AdminID);
        file.Code = code;
        return await FileData.AddWP_File(file, WorkerStandIns.SchoolID, null, null, WorkerStandIns.AdminID);
    }

    [Fact]
    public async Task EachSubjectsCountsReachEveryColumn()
    {
        var file = await AddFile("Y11");
        // by and on fill every audit column below.
        var (by, on) = (WorkerStandIns.AdminID, DateTime.UtcNow);
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            // Art is chosen with no subgrid, Biology in subgrid 1 and in later slots than any of Art's.
            var subjects = new[] { "ART", "BIO" }.Select(code => new WP_Subject { WP_FileID = file.ID, Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                Subject = new Subject { SchoolID = WorkerStandIns.SchoolID, Code = code, Name = code, Key = Guid.NewGuid(), CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } }).ToArray();
            db.WP_Subjects.AddRange(subjects);
            // Each choice is (subject index, order, reserve): ST1 puts ART at order 0 and BIO at
            // order 2, ST2 ART at order 0 and BIO at order 1 as a reserve.
            foreach (var (code, choices) in new[] { ("ST1", new[] { (0, 0, false), (1, 2, false) }), ("ST2", new[] { (0, 0, false), (1, 1, true) }) })
            {
                var student = new WP_Student { WP_FileID = file.ID, YearLevel = "11", Status = true, ConfirmationRequired = false, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                    Student = new Student { Code = code, YearLevel = "11", CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                        Person = new Person { Title = "", FirstName = code, LastName = code, Gender = "F", Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } } };
                // The receipt, student, student record and person are saved through navigation
                // properties in the one SaveChanges below.
                var receipt = new WP_Receipt { WP_FileID = file.ID, WP_Student = student, Type = (int)Model.WebPreferences.WP_Receipt.ReceiptTypes.Preference, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on };
                // Index 0 (ART) gets no subgrid and index 1 (BIO) subgrid 1, so the counts must
                // gather both kinds.
                foreach (var (subject, order, reserve) in choices)
                    db.WP_Preferences.Add(new WP_Preference { WP_FileID = file.ID, WP_Receipt = receipt, WP_Subject = subjects[subject], Subgrid = subject == 0 ? null : 1, Order = order, Reserve = reserve, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on });
            }
            db.SaveChanges();
        }

        // The asserts read the serialised field names under model, not the returned type's
        // members.
        var model = JObject.FromObject(await ReportData.TalliesReportData(file.ID, WorkerStandIns.AdminID))["model"]!;

        // Preference order n fills column P(n+1), and reserve order n fills R(n+1): here BIO's
        // order 2 gives P3 and its reserve at order 1 gives R2.
        Assert.Equal(["P1", "P2", "P3", "R1", "R2"], model["cols"]!.Select(a => (string)a["label"]!));
        var rows = model["data"]!.ToDictionary(a => (string)a["Code"]!, a => (
            (int)a["preferences"]!, (int)a["reserves"]!, string.Join(",", model["cols"]!.Select(c => (string)a[(string)c["fieldName"]!] ?? "undefined"))));
        // ART: both students chose it at order 0, so 2 preferences, no reserve, both in P1.
        Assert.Equal((2, 0, "2,0,0,0,0"), rows["ART"]);
        // BIO: ST1's order 2 counts once in P3 and ST2's reserve at order 1 once in R2.
        Assert.Equal((1, 1, "0,0,1,0,1"), rows["BIO"]);
    }

    [Fact]
    public async Task EachGroupListsItsOwnAnswersUnderTheirQuestions()
    {
        var file = await AddFile("Y10");
        var (by, on) = (WorkerStandIns.AdminID, DateTime.UtcNow);
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            // Sciences holds a subject and no question; About you a free-text question and a yes/no question after it.
            var physics = new WP_Subject { WP_FileID = file.ID, Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                Subject = new Subject { SchoolID = WorkerStandIns.SchoolID, Code = "PHY", Name = "Physics", Key = Guid.NewGuid(), CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } };
            // An entry with a subject and no prompt is a choice, and one with a prompt is a
            // question; the asserts below count them apart per group.
            var (sciences, about) = (NewGroup(file.ID, "SCI", "Sciences"), NewGroup(file.ID, "ABT", "About you"));
            var choice = NewEntry(sciences, null, false, physics);
            var (career, licence) = (NewEntry(about, "Career goal", false), NewEntry(about, "Driving licence?", true));
            db.WP_GroupSubjects.AddRange(choice, career, licence);
            var receipt = new WP_Receipt { WP_FileID = file.ID, Type = (int)Model.WebPreferences.WP_Receipt.ReceiptTypes.Preference, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                WP_Student = new WP_Student { WP_FileID = file.ID, YearLevel = "10", Status = true, ConfirmationRequired = false, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                    Student = new Student { Code = "ST5", YearLevel = "10", CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                        Person = new Person { Title = "", FirstName = "Ned", LastName = "Quinn", Gender = "M", Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } } } };
            // Each preference copies its entry's group and subject; the free-text answer goes in
            // Response, while the yes/no answer has a null Response and YesNo set.
            foreach (var (entry, order, response, yesNo) in new[] { (choice, 0, (string)null, false), (career, 1, "Engineer", false), (licence, 2, null, true) })
                db.WP_Preferences.Add(new WP_Preference { WP_FileID = file.ID, WP_Receipt = receipt, WP_Group = entry.WP_Group, WP_GroupSubject = entry, WP_Subject = entry.WP_Subject, Order = order, Response = response, YesNo = yesNo, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on });
            db.SaveChanges();
        }

        // There is one data entry for the single student; its groups are keyed by name, holding
        // the count of chosen subjects and each question as "prompt: answer".
        var groups = JObject.FromObject(await ReportData.TextEntryAndPreferencesReportData(file.ID, WorkerStandIns.AdminID))["model"]!["data"]!.Single()["DisplayGroups"]!
            .ToDictionary(a => (string)a["Group"]!["Name"]!, a => (a["DisplayPreferences"]!.Count(), a["DisplayQuestions"]!.Select(q => $"{q["Question"]}: {q["Response"]}")));
        Assert.Equal(1, groups["Sciences"].Item1);
        Assert.Empty(groups["Sciences"].Item2);
        // A YesNo of true is shown as Yes, and the questions keep their order, 1 then 2.
        Assert.Equal(["Career goal: Engineer", "Driving licence?: Yes"], groups["About you"].Item2);
    }

    /// <summary>
    /// Every group made here allows a total of one preference and is owned by the fixture's admin.
    /// </summary>
    private static WP_Group NewGroup(int fileId, string code, string name) => new() { WP_FileID = fileId, Code = code, Name = name, PreferenceTotal = 1, Status = true,
        CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow };

    /// <summary>
    /// The entry takes its file ID from its group; the subject is null for questions.
    /// </summary>
    private static WP_GroupSubject NewEntry(WP_Group group, string prompt, bool yesNo, WP_Subject subject = null) => new() { WP_FileID = group.WP_FileID, WP_Group = group, WP_Subject = subject, Prompt = prompt, YesNo = yesNo,
        CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow };

    [Fact]
    public async Task ACappedSubjectsWaitListHoldsTheStudentsPastItsCap()
    {
        var file = await AddFile("Y9");
        var (by, on) = (WorkerStandIns.AdminID, DateTime.UtcNow);
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            // Drama takes one student; three choose it in subgrid 1, one after another.
            var drama = new WP_Subject { WP_FileID = file.ID, Status = true, CapType = 1, CapCount = 1, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                Subject = new Subject { SchoolID = WorkerStandIns.SchoolID, Code = "DRA", Name = "Drama", Key = Guid.NewGuid(), CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } };
            // second offsets each receipt's CreatedOn by 0, 1 and 2 seconds, which orders the
            // three students for the one place.
            foreach (var (code, second) in new[] { ("ST6", 0), ("ST7", 1), ("ST8", 2) })
                db.WP_Preferences.Add(new WP_Preference { WP_FileID = file.ID, WP_Subject = drama, Subgrid = 1, Order = 0, Reserve = false, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                    WP_Receipt = new WP_Receipt { WP_FileID = file.ID, Type = (int)Model.WebPreferences.WP_Receipt.ReceiptTypes.Preference, CreatedBy = by, EditedBy = by, CreatedOn = on.AddSeconds(second), EditedOn = on,
                        WP_Student = new WP_Student { WP_FileID = file.ID, YearLevel = "10", Status = true, ConfirmationRequired = false, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                            Student = new Student { Code = code, YearLevel = "10", CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                                Person = new Person { Title = "", FirstName = code, LastName = code, Gender = "F", Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } } } } });
            db.SaveChanges();
        }

        var waiting = JObject.FromObject(await ReportData.WaitListedSubjectsReportData(file.ID, WorkerStandIns.AdminID))["model"]!["data"]!.Single()["preferences"]!;

        // ST6, the earliest receipt, takes the single place; ST7 and ST8 are listed numbered 1 and
        // 2, each with its order-0 choice shown as P1.
        Assert.Equal([(1, "ST7", "P1"), (2, "ST8", "P1")], waiting.Select(a => ((int)a["Order"]!, (string)a["Student"]!, (string)a["PrefNo"]!)));
    }

    [Fact]
    public async Task StudentsAreListedByTheirPreferencesAndCompletedSubjects()
    {
        var file = await AddFile("Y12");
        var (by, on) = (WorkerStandIns.AdminID, DateTime.UtcNow);
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            // Chemistry is chosen with no subgrid by one student and in subgrid 1 by the others; only ST5 has a Completed
            // receipt, Biology in subgrid 1.
            WP_Subject Subject(string code, string name) => new() { WP_FileID = file.ID, Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                Subject = new Subject { SchoolID = WorkerStandIns.SchoolID, Code = code, Name = name, Key = Guid.NewGuid(), CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } };
            var (chemistry, biology) = (Subject("CHE", "Chemistry"), Subject("BIO", "Biology"));
            // ST3's subgrid is null and the others' is 1, so a subject's students must be gathered
            // across subgrids.
            foreach (var (code, subgrid) in new[] { ("ST3", (int?)null), ("ST4", 1), ("ST5", 1) })
            {
                var student = new WP_Student { WP_FileID = file.ID, YearLevel = "12", Status = true, ConfirmationRequired = false, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                    Student = new Student { Code = code, YearLevel = "12", CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                        Person = new Person { Title = "", FirstName = code, LastName = code, Gender = "M", Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } } };
                // Every preference gets its own receipt; ST5's second, of type Completed, records
                // Biology as done rather than chosen.
                var receipts = code == "ST5" ? new[] { (chemistry, ReceiptTypes.Preference), (biology, ReceiptTypes.Completed) } : [(chemistry, ReceiptTypes.Preference)];
                foreach (var (subject, type) in receipts)
                    db.WP_Preferences.Add(new WP_Preference { WP_FileID = file.ID, WP_Subject = subject, Subgrid = subgrid, Order = 0, Reserve = false, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                        WP_Receipt = new WP_Receipt { WP_FileID = file.ID, WP_Student = student, Type = (int)type, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } });
            }
            db.SaveChanges();
        }

        var bySubject = JObject.FromObject(await ReportData.StudentPreferencesbySubjectReportData(file.ID, WorkerStandIns.AdminID))["model"]!["data"]!;
        // Subjects are shown as "Code / Name"; all three students list under Chemistry whatever
        // their subgrid.
        Assert.Equal(["ST3", "ST4", "ST5"], bySubject.Single(a => (string)a["Display"]! == "CHE / Chemistry")["preferences"]!.Select(a => (string)a["Student"]!["Code"]!));
        var completed = JObject.FromObject(await ReportData.CompletedSubjectsReportData(file.ID, WorkerStandIns.AdminID))["model"]!["data"]!;
        // Students with no Completed receipt still appear, with an empty list.
        Assert.Equal([("ST3", ""), ("ST4", ""), ("ST5", "BIO / Biology")], completed.Select(a => ((string)a["Code"]!, string.Join(",", a["CompletedSubjects"]!.Select(c => (string)c["Display"]!)))));
        var both = JObject.FromObject(await ReportData.CompletedSubjectandPreferencesReportData(file.ID, WorkerStandIns.AdminID, null))["model"]!["data"]!;
        // ReportDisplay is first name, last name and code in brackets; Biology appears only among
        // ST5's completed subjects, never among its preferences.
        Assert.Equal([("ST3 ST3 (ST3)", "", "CHE / Chemistry"), ("ST4 ST4 (ST4)", "", "CHE / Chemistry"), ("ST5 ST5 (ST5)", "BIO / Biology", "CHE / Chemistry")],
            both.Select(a => ((string)a["ReportDisplay"]!, string.Join(",", a["Completed"]!.Select(c => (string)c["Display"]!)), string.Join(",", a["Preferences"]!.Select(c => (string)c["Display"]!)))));
    }
}
