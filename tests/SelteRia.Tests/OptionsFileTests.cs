using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.FileIO.ReaderWriters;

namespace SelteRia.Tests;

public class OptionsFileTests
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
}
