using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.FileIO.ReaderWriters;

namespace SelteRia.Tests;

public class OptionsFileTests(TimetableSchool school) : IClassFixture<TimetableSchool>
{
    [Fact]
    public async Task FileMadeFromTheBlankReadsItsSettingsStudentsAndSubjects()
    {
        // Options files made as the timetabling programs make them, from the blank with its lists filled under the names
        // it gives them, read as their file manager reads them to publish (V9: XML, V10: JSON). Units and lines are
        // made 68 and 18 (a digit put before the blank's 8) so a swapped pair would show.
        StandIn.Start();
        var sof9 = new SOFFileReaderWriter(await TimetableFileTests.Made("made.sof9", SystemIO.GetBlankSOF9(),
            ("<DefaultUnits>", "6"), ("<GridLines>", "1")), NullLogger.Instance);
        var sfx = new SOFFileReaderWriter(await TimetableFileTests.Made("made.sfx", SystemIO.GetBlankSFX(),
            ("\"DefaultStudentUnits\": ", "6"), ("\"LinesProposed\": ", "1"),
            ("\"Students\": [", "{\"Code\": \"S1\"}, {\"Code\": \"S2\"}"),
            ("\"Subjects\": [", "{\"Code\": \"MA\", \"Name\": \"Maths\"}, {\"Code\": \"EN\", \"Name\": \"English\"}")), NullLogger.Instance);
        foreach (var file in new[] { sof9, sfx })
        {
            var settings = file.ReadSettings().Single();
            Assert.Equal((68, 18, 1), (settings.DefaultStudentUnits, settings.LinesProposed, settings.Subgrids));
        }
        Assert.Equal(["S1", "S2"], sfx.ReadStudents().Select(a => a.Code));
        Assert.Equal(["MA Maths", "EN English"], sfx.ReadSubjects().Select(a => a.Code + " " + a.Name));
    }

    [Fact]
    public async Task RepublishedFileWhoseOptionsHaveNoCodeKeepsOneOptionPerSubgrid()
    {
        // A subject with two subgrids and an option with no code in each, as a preferences export writes them, a class
        // of the subgrid 2 option on a line, and a student's choice of subgrid 2 and restriction from that class (under
        // Preference and ClassRestriction, the lists' own names: the blank has neither, so they are put after Students),
        // in a V10 file stored in the published folder (its data kept in the school's own storage, the Azure Blob
        // stand-in): published as the worker publishes it (all its steps in the one call), republished as
        // SystemIO.RepublishSOF does, and published again.
        var (subject, option2, student, line, schoolClass) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        var data = TimetableFileTests.Filled(SystemIO.GetBlankSFX(), ("\"Subjects\": [", $"{{\"Code\": \"MA\", \"Name\": \"Maths\", \"NoOfSubgrids\": 2, \"Key\": \"{subject}\"}}"),
            ("\"Options\": [", $"{{\"OptionID\": \"{Guid.NewGuid()}\", \"SubjectID\": \"{subject}\", \"OptionCode\": \"\", \"SubgridNo\": 1}}, {{\"OptionID\": \"{option2}\", \"SubjectID\": \"{subject}\", \"OptionCode\": \"\", \"SubgridNo\": 2}}"),
            ("\"Lines\": [", $"{{\"LineID\": \"{line}\", \"LineNo\": 1, \"LineCode\": \"L1\", \"LineName\": \"Line 1\", \"SubgridNo\": 2}}"),
            ("\"Classes\": [", $"{{\"MyGuid\": \"{schoolClass}\", \"OptionID\": \"{option2}\", \"LineID\": \"{line}\", \"ClassCode\": \"MA2a\", \"ClassName\": \"Maths 2a\"}}"),
            ("\"Students\": [", $"{{\"Code\": \"S1\", \"Key\": \"{student}\"}}], \"Preference\": [{{\"MyGuid\": \"{Guid.NewGuid()}\", \"StudentID\": \"{student}\", \"OptionID\": \"{option2}\", \"PreferenceNo\": 1}}], \"ClassRestriction\": [{{\"StudentID\": \"{student}\", \"ClassID\": \"{schoolClass}\"}}"));
        ZenvaFen.Session.SessionAccess.Set("Database", school.Name);
        using var blobs = new AzureBlob.BlobService(Directory.CreateTempSubdirectory("blobs").FullName);
        await SettingsData.AddSetting(1, "EnableCustomAzureStorage", "true", 1);
        await SettingsData.AddSettingWithEncrypt(1, "CustomAzureStorageConStr", blobs.ConnectionString, 1);
        using var db = new TDSContext(school.Name, noRetry: true);
        var row = new DBData.Primary.Model.SOFX { SchoolID = 1, FolderID = school.FolderID, Name = "nocode.sfx", DisplayName = "nocode", FileData = data, Version = (int)Model.TDS_SystemFileDetails.FileVersion.V10, NeedsPublish = true, PublishedBy = 1, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 };
        db.SOFXes.Add(row);
        await db.SaveChangesAsync();

        await new SOFFileManager(row.ID, true, 1, null, NullLogger.Instance).Publish();
        using (var manager = FileManager.GetSOF(row.ID, 1, NullLogger.Instance))
            await manager.Republish();
        await new SOFFileManager(row.ID, true, 1, null, NullLogger.Instance).Publish();

        Assert.Equal((int)Model.Stateful.CurrentStatus.Normal, (await db.SOFXes.AsNoTracking().SingleAsync(a => a.ID == row.ID)).Status);
        Assert.Equal([("MA", 1, 0), ("MA", 2, 1)], (await db.SO_Options.Where(a => a.SO_File.SOFID == row.ID).OrderBy(a => a.Subgrid)
            .Select(a => new { a.Code, a.Subgrid, a.Preferences.Count }).ToListAsync()).Select(a => (a.Code, a.Subgrid, a.Count)));
        Assert.Equal(1, await db.Set<DBData.Primary.Model.SO_DoNotAssign>().CountAsync(a => a.SO_File.SOFID == row.ID));
    }
}
