/*
 * Renders each report class to a PDF through a running renderer service and checks the text read
 * back from that PDF. RendererFixture starts the service once for the whole class and hands its
 * address and key to the settings provider under the CALLANIX section. Each entry in Cases pairs a
 * factory for one report with a model shaped like the data its template reads, and with strings
 * the PDF must contain. Reports turns the keys of Cases into theory data, so one test runs per
 * entry. Expected ISO times go through Local, so the expectations follow the time zone of the
 * machine running the tests.
 */
using System.Dynamic;
using System.Globalization;
using Microsoft.Extensions.Configuration;
using PdfRenderer;
using UglyToad.PdfPig;

namespace TordaLio.Tests;

/// <summary>Starts the renderer stand-in on 127.0.0.1 and points the CALLANIX renderer settings at it.</summary>
public sealed class RendererFixture : IDisposable
{
    /// <summary>
    /// Property initializers run before the constructor body, so Renderer.Url is already set when
    /// the constructor reads it. The service is built with the same key string that the constructor
    /// then stores as Report_RendererKey.
    /// </summary>
    public RendererService Renderer { get; } = new("report-key");

    /// <summary>
    /// xUnit creates this fixture once, before the first test of ReportTests, and shares it, so the
    /// configuration is set once for every case. The Settings object is not kept. The in-memory
    /// collection maps the renderer path to the service's URL and the key to the string Renderer
    /// was built with.
    /// </summary>
    public RendererFixture()
        => new ZenvaFen.Settings.Settings().ConfigureProvider(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["CALLANIX:Report_RendererPath"] = Renderer.Url,
                ["CALLANIX:Report_RendererKey"] = "report-key"
            }).Build());

    /// <summary>
    /// xUnit calls this after the last test of the class has run, releasing the renderer service.
    /// </summary>
    public void Dispose() => Renderer.Dispose();
}

/// <summary>
/// Declaring the fixture is enough for xUnit to create it, even though this class has no
/// constructor that takes it.
/// </summary>
public class ReportTests : IClassFixture<RendererFixture>
{
    /// <summary>
    /// Collects items into a List&lt;object&gt;, so anonymous objects of any shape can share one
    /// list. Called with no items, it gives the empty list that the PreferenceGroups case expects
    /// to print as no subjects assigned.
    /// </summary>
    private static List<object> L(params object[] items) => items.ToList();

    /// <summary>
    /// Builds a row whose member names are strings chosen by the data, such as the q1 and
    /// prefIndexes0 fields that a cols entry names by fieldName. It also lets a value be an untyped
    /// null.
    /// </summary>
    private static ExpandoObject Row(params (string Key, object Value)[] fields)
    {
        // ExpandoObject implements IDictionary<string, object>, so each key set through the
        // indexer becomes a dynamic member of the row.
        IDictionary<string, object> row = new ExpandoObject();
        // The indexer sets rather than adds, so a repeated key keeps its last value instead of
        // throwing.
        foreach (var (key, value) in fields)
            row[key] = value;
        return (ExpandoObject)row;
    }

    // The templates read ISO times as UTC and print them in local time.
    private static string Local(string iso) => DateTime.SpecifyKind(DateTime.Parse(iso, CultureInfo.InvariantCulture), DateTimeKind.Utc)
        .ToLocalTime().ToString("dd/MM/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a preference entry that is not overridden and has an empty EditedOn, so only the
    /// subject's display text is expected for it. The one overridden entry, in
    /// StudentsAndPreferences, is written out in full because it needs an edit time.
    /// </summary>
    private static object Subject(string display) => new { Subject = new { Display = display }, IsManagerOverride = false, EditedOn = "" };

    // Report, data of the shape its template reads, and text that must reach the PDF.
    private static readonly Dictionary<string, (Func<ReportBase> Report, object Data, string[] Expected)> Cases = new()
    {
        ["PreferenceGroups"] = (() => new PreferenceGroupsReport(), new { model = new { data = L(
                new { Name = "Languages", MinPreferences = 2, PreferenceTotal = 4, ReserveTotal = 1, Subjects = L(new { Display = "FRE French" }) },
                new { Name = "Arts", MinPreferences = 0, PreferenceTotal = 1, ReserveTotal = 0, Subjects = L() }) } },
            new[] { "Preference Group 1", "Languages", "Minimum Preference Cutoff: 2", "FRE French", "Preference Group 2", "[No subjects assigned]" }),
        ["SubjectRules"] = (() => new SubjectRulesReport(), new { model = new { data = L(new
            {
                Code = "MTH3", Name = "Maths Methods", Prerequisites = L(new { Display = "MTH2 General Maths" }),
                Corequisites = L(new { Display = "PHY3 Physics" }), Restrictions = L(new { Display = "MTF3 Foundation Maths" }),
                SubjectAreas = L(new { Name = "Mathematics" })
            }) } },
            new[] { "Subject Code: MTH3", "Subject Name: Maths Methods", "MTH2 General Maths", "PHY3 Physics", "MTF3 Foundation Maths", "Mathematics" }),
        ["CompletedSubjects"] = (() => new CompletedSubjectsReport(), new { model = new { data = L(
                new { Code = "ST1001", Display = "Ava Brown", CompletedSubjects = L(new { Display = "ENG2 English" }) }) } },
            new[] { "ST1001", "Ava Brown", "ENG2 English" }),
        ["SubjectDescriptions"] = (() => new SubjectDescriptionsReport(), new { model = new { data = L(
                new { Display = "BIO3 Biology", Description = "<p>The study of <b>living cells</b>.</p>" }) } },
            new[] { "BIO3 Biology", "The study of living cells." }),
        ["StudentInstructions"] = (() => new StudentInstructionsReport(), new { model = new { data = L(
                new { Display = "Ben Carter", House = "Banksia", Code = "ST1002", YearLevel = "10", HomeGroup = "10B", RollClass = "R10B" }) } },
            new[] { "Student: Ben Carter", "House: Banksia", "Student Code: ST1002", "Year Level: 10", "Home Group: 10B", "Roll Class: R10B", "Internet" }),
        ["StudentDetails"] = (() => new StudentDetailsReport(), new { model = new { data = L(Row(
                ("FullName", "Cara Diaz"), ("Code", "ST1003"), ("ReceiptCount", 2), ("PreferenceCount", 6), ("HomeGroup", "11A"),
                ("YearLevel", "11"), ("House", "Acacia"), ("RollClass", "R11A"), ("Status", true), ("ContactEmail0", "parent@example.org"),
                ("ContactEmail1", ""), ("ContactEmail2", ""), ("ContactEmail3", ""))) } },
            new[] { "Cara Diaz ST1003 2 6 11A 11 Acacia R11A Yes parent@example.org" }),
        ["StudentStatus"] = (() => new StudentStatusReport(), new { model = new
            {
                unpreferenced = L(new { FullName = "Dan Evans", House = "Wattle", HomeGroup = "10C", RollClass = "R10C" }),
                preferenced = L(new { Display = "Eve Fox", Code = "ST1005", ReceiptDate = "12/05/2026 09:30:00 am" },
                    new { Display = "Gus Hale", Code = "ST1006", ReceiptDate = "13/05/2026 10:00:00 am" }),
                unconfirmed = L(new { Display = "Ida Jones", Code = "ST1007", ReceiptDate = "14/05/2026 11:15:00 am" }),
                parentConfirmRequired = true
            } },
            new[] { "Number of students without preferences: 1", "Number of students with preferences: 2", "Dan Evans Wattle 10C R10C",
                "Students With Preferences and Parent/Caregiver Confirmation", "Eve Fox ST1005 12/05/2026 09:30:00 AM",
                "Confirmation pending", "Ida Jones ST1007" }),
        ["StudentsAndPreferences"] = (() => new StudentsAndPreferencesReport(), new { model = new { data = L(new
            {
                Code = "ST1008", ReceiptDate = "15/05/2026 02:00:00 pm", Display = "Kai Lee", ReceiptCount = 3, HomeGroup = "10A",
                PrimaryReceipt = new
                {
                    DisplayPreferences = L(Subject("CHE3 Chemistry"),
                        new { Subject = new { Display = "ART3 Art" }, IsManagerOverride = true, EditedOn = "2026-05-16T08:00:00" }),
                    DisplayReserves = L(Subject("MUS3 Music"))
                }
            }) } },
            new[] { "Student Code: ST1008", "Receipt Date: 15/05/2026 02:00:00 PM", "Student Name: Kai Lee", "Receipts: 3", "Home Group: 10A",
                "Preference 1: CHE3 Chemistry", "Preference 2: ART3 Art (Manager Overridden [" + Local("2026-05-16T08:00:00"), "Reserve 1: MUS3 Music" }),
        ["AllReceiptsByStudent"] = (() => new AllReceiptsByStudentReport(), new { model = new { data = L(new
            {
                Code = "ST1009", FullName = "Mia Ng",
                DisplayReceipts = L(new
                {
                    SubmissionNo = 2, CreatedOn = "2026-05-17T10:20:30", DisplayPreferences = L(Subject("HIS3 History")),
                    DisplayReserves = L(Subject("GEO3 Geography")), Author = new { FirstName = "Ola", LastName = "Park", Username = "opark" }
                })
            }) } },
            new[] { "ST1009 Mia Ng", "Submission No: 2 " + Local("2026-05-17T10:20:30"), "Preference 1: HIS3 History", "Reserve 1: GEO3 Geography",
                "Submitted By: Ola Park (opark)" }),
        ["TextEntryAndPreferences"] = (() => new TextEntryAndPreferencesReport(), new { model = new { data = L(new
            {
                FullName = "Ned Quinn", House = "Banksia", Code = "ST1010", YearLevel = "12", HomeGroup = "12A", RollClass = "R12A",
                PrimaryReceipt = new { SubmissionNo = 1, CreatedOn = "2026-05-18T13:05:00" },
                DisplayGroups = L(new
                {
                    Group = new { Name = "Sciences" }, DisplayPreferences = L(Subject("PHY3 Physics")), DisplayReserves = L(Subject("PSY3 Psychology")),
                    DisplayQuestions = L(new { Question = "Career goal", Response = "Engineer" })
                })
            }) } },
            new[] { "Student: Ned Quinn", "Student Code: ST1010", "Preference Receipt Submission: 1 - " + Local("2026-05-18T13:05:00"),
                "Preference Group: Sciences", "Preference 1: PHY3 Physics", "Reserve 1: PSY3 Psychology", "Career goal: Engineer" }),
        ["TextEntryListing"] = (() => new TextEntryListingReport(), new { model = new
            {
                cols = L(new { label = "Career goal", fieldName = "q1" }),
                data = L(Row(("LastName", "Ross"), ("FirstName", "Pia"), ("Code", "ST1011"), ("RollClass", "R11B"), ("HomeGroup", "11B"),
                    ("House", "Acacia"), ("YearLevel", "11"), ("Gender", "F"), ("q1", "Vet")))
            } },
            new[] { "Career goal", "Ross Pia ST1011 R11B 11B Acacia 11 F Vet" }),
        ["SubmittedStudentReceipts"] = (() => new SubmittedStudentReceiptsReport(), new
            {
                actions = new { name = "receipts" },
                model = new
                {
                    data = L(new
                    {
                        PreferredName = "Sam", FirstName = "Samuel", MiddleName = "T", LastName = "Tran", HomeGroup = "10D",
                        PrimaryReceipt = new
                        {
                            Key = "rcpt-2026-7k2q", CreatedOn = "2026-05-19T09:00:00", SubmissionNo = 4,
                            Stream = new { Name = "VCE" }, Author = new { FirstName = "Sam", LastName = "Tran", Username = "stran" },
                            Preferences = L(
                                new { SubjectID = 11, Reserve = false, GroupSubjectID = 0, IsManagerOverride = false, EditedOn = "",
                                    Subject = new { Name = "Drama", CapType = 1, CapCount = 20, AppendCap = true, UnitValue = 2, SubjectValue = "$120" } },
                                // A subject with no unit value, which ReportData passes as it is: it adds nothing to the total.
                                new { SubjectID = 13, Reserve = false, GroupSubjectID = 0, IsManagerOverride = false, EditedOn = "",
                                    Subject = new { Name = "Study", CapType = 0, CapCount = 0, AppendCap = false, UnitValue = (int?)null, SubjectValue = "$0" } },
                                new { SubjectID = 12, Reserve = true, GroupSubjectID = 0, IsManagerOverride = false, EditedOn = "",
                                    Subject = new { Name = "Dance", CapType = 0, CapCount = 0, AppendCap = false, UnitValue = 1, SubjectValue = "$80" } },
                                new { GroupSubjectID = 7, Response = "Architect", YesNo = false })
                        }
                    }),
                    questionSet = L(new { ID = 7, Text = "Career goal" }),
                    studentGroup = new { ReceiptInstructions = "<p>Sign and return by Friday.</p>" }
                }
            },
            new[] { "Student Name: Sam T Tran", "Receipt Code: 7K2Q", "Subject Value Total: 200", "Number of Subjects/Units Selected: 3",
                "Submission No: 4", "Study Stream: VCE", "Preference 1: Drama (Places Limited) (2 Units) $120", "Reserve 1: Dance (1 Unit) $80",
                "Career goal Architect", "Sign and return by Friday." }),
        ["Tallies"] = (() => new TalliesReport(), new { model = new
            {
                cols = L(new { label = "P1", fieldName = "prefIndexes0" }),
                data = L(Row(("Name", "Physics"), ("Code", "PHY3"), ("UnitValue", 2), ("SubjectValue", "$90"), ("Gender", "Any"),
                    ("Status", false), ("preferences", 14), ("reserves", 3), ("prefIndexes0", 9)),
                    // A subject with no unit value: ReportData passes the null as it is.
                    Row(("Name", "Drama"), ("Code", "DRA3"), ("UnitValue", null), ("SubjectValue", ""), ("Gender", ""),
                    ("Status", true), ("preferences", 4), ("reserves", 1), ("prefIndexes0", 4)))
            } },
            new[] { "P1", "Physics PHY3 2 $90 Any No 14 3 9", "Drama DRA3 Yes 4 1 4" }),
        ["WaitListedSubjects"] = (() => new WaitListedSubjectsReport(), new { model = new
            {
                date = "2026-05-20T16:45:00",
                data = L(new
                {
                    Display = "ROB3 Robotics", UnitValue = 2, SubjectValue = "$150", Gender = "Any", Status = true,
                    preferences = L(new { Order = 1, Student = "Uma Vega", PrefNo = 3, Date = "2026-05-10T08:15:00" })
                })
            } },
            new[] { "ROB3 Robotics - wait list/2/$150/Any/Enabled", "1 Uma Vega 3 " + Local("2026-05-10T08:15:00"), "Wait List as at " + Local("2026-05-20T16:45:00") }),
        ["StudentPreferencesbySubject"] = (() => new StudentPreferencesbySubjectReport(), new { model = new { data = L(new
            {
                Display = "LAT3 Latin", UnitValue = 2, SubjectValue = "$60", Gender = "Any", Status = false,
                preferences = L(new
                {
                    Student = new { FullName = "Val White", Code = "ST1012" }, Receipt = new { Key = "rcpt-2026-a1b2" }, PrefNo = 1,
                    Date = "2026-05-11T12:00:00"
                })
            }) } },
            new[] { "LAT3 Latin/2/$60/Any/Disabled", "Val White ST1012 (A1B2) 1 " + Local("2026-05-11T12:00:00") }),
        ["CompletedSubjectandPreferences"] = (() => new CompletedSubjectandPreferencesReport(), new { model = new { data = L(new
            {
                ReportDisplay = "Wes Young (ST1013)", ReceiptKey = "rcpt-2026-z9y8", ReceiptDate = "2026-05-21T11:30:00",
                Completed = L(new { Display = "ENG2 English", UnitValue = 1, SubjectValue = "$0", Gender = "Any", Status = true }),
                Preferences = L(new { Type = "Preference", Display = "ECO3 Economics", UnitValue = 2, SubjectValue = "$40", Gender = "Any", Status = true })
            }) } },
            new[] { "Wes Young (ST1013)", "rcpt-2026-z9y8", Local("2026-05-21T11:30:00"),
                "ENG2 English/1/$0/Any/Enabled", "Preference ECO3 Economics/2/$40/Any/Enabled" }),
    };

    /// <summary>
    /// Gives one theory row per key of Cases, so adding an entry adds a test run. Cases is a static
    /// field, so it is initialised before this property can read it.
    /// </summary>
    public static TheoryData<string> Reports => new(Cases.Keys);

    [Theory]
    [MemberData(nameof(Reports))]
    public async Task GenerateReport_RendersTheDataThroughTheRenderer(string name)
    {
        // Report is a factory, so each run builds a fresh report instance rather than sharing one
        // across cases.
        var (report, data, expected) = Cases[name];

        // The school name and the case name plus " Report" are the two heading strings checked
        // below. The file name is built from the case key.
        var pdf = await report().GenerateReport(data, name + ".pdf", "Hilltop College", name + " Report");

        // PdfPig opens the rendered output, and the using declaration disposes the document when
        // the test method ends.
        using var document = PdfDocument.Open(pdf);
        // Page texts are joined with newlines, so an expected string must lie within a single
        // page's text to match.
        var text = string.Join("\n", document.GetPages().Select(p => p.Text));
        Assert.Contains("Hilltop College", text);
        Assert.Contains(name + " Report", text);
        // Each expected string is checked as a substring, so the order in which they appear in the
        // PDF is not tested. The expectations show how values print. True prints as Yes or Enabled
        // and false as No or Disabled. A lower-case am becomes AM. A receipt code is the last
        // dash-separated part of the key in capitals, and $120, $0 and $80 sum to the Subject
        // Value Total of 200.
        foreach (var item in expected)
            Assert.Contains(item, text);
    }
}
