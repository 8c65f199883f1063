using Newtonsoft.Json.Linq;
using SelteRia.Business.WebPreferences;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Worker.Tests;

/// <summary>The data of the Tallies report (report 13) that a scheduled Report task prints, on the school's database.</summary>
public class TalliesReportDataTests(WorkerStandIns standIns) : IClassFixture<WorkerStandIns>
{
    [Fact]
    public async Task EachSubjectsCountsReachEveryColumn()
    {
        ZenvaFen.Session.SessionAccess.Set("Database", standIns.SchoolDatabase);
        var file = FileData.GetNewWP_File("Year 11 preferences", WorkerStandIns.AdminID);
        file.Code = "Y11";
        file = await FileData.AddWP_File(file, WorkerStandIns.SchoolID, null, null, WorkerStandIns.AdminID);
        var (by, on) = (WorkerStandIns.AdminID, DateTime.UtcNow);
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            // Art is chosen with no subgrid, Biology in subgrid 1 and in later slots than any of Art's.
            var subjects = new[] { "ART", "BIO" }.Select(code => new WP_Subject { WP_FileID = file.ID, Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                Subject = new Subject { SchoolID = WorkerStandIns.SchoolID, Code = code, Name = code, Key = Guid.NewGuid(), CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } }).ToArray();
            db.WP_Subjects.AddRange(subjects);
            foreach (var (code, choices) in new[] { ("ST1", new[] { (0, 0, false), (1, 2, false) }), ("ST2", new[] { (0, 0, false), (1, 1, true) }) })
            {
                var student = new WP_Student { WP_FileID = file.ID, YearLevel = "11", Status = true, ConfirmationRequired = false, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                    Student = new Student { Code = code, YearLevel = "11", CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on,
                        Person = new Person { Title = "", FirstName = code, LastName = code, Gender = "F", Status = true, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on } } };
                var receipt = new WP_Receipt { WP_FileID = file.ID, WP_Student = student, Type = (int)Model.WebPreferences.WP_Receipt.ReceiptTypes.Preference, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on };
                foreach (var (subject, order, reserve) in choices)
                    db.WP_Preferences.Add(new WP_Preference { WP_FileID = file.ID, WP_Receipt = receipt, WP_Subject = subjects[subject], Subgrid = subject == 0 ? null : 1, Order = order, Reserve = reserve, CreatedBy = by, EditedBy = by, CreatedOn = on, EditedOn = on });
            }
            db.SaveChanges();
        }

        var model = JObject.FromObject(await ReportData.TalliesReportData(file.ID, WorkerStandIns.AdminID))["model"]!;

        Assert.Equal(["P1", "P2", "P3", "R1", "R2"], model["cols"]!.Select(a => (string)a["label"]!));
        var rows = model["data"]!.ToDictionary(a => (string)a["Code"]!, a => (
            (int)a["preferences"]!, (int)a["reserves"]!, string.Join(",", model["cols"]!.Select(c => (string)a[(string)c["fieldName"]!] ?? "undefined"))));
        Assert.Equal((2, 0, "2,0,0,0,0"), rows["ART"]);
        Assert.Equal((1, 1, "0,0,1,0,1"), rows["BIO"]);
    }
}
