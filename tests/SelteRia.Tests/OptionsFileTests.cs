using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;

namespace SelteRia.Tests;

public class OptionsFileTests
{
    [Fact]
    public async Task FileMadeFromTheBlankReadsItsSettingsStudentsAndSubjects()
    {
        // Options files made as the timetabling programs make them, from the blank with its lists filled under the names
        // it gives them, read as their file manager reads them to publish (V9: XML, V10: JSON).
        StandIn.Start();
        var sof9 = await Made("made.sof9", Encoding.UTF8.GetString(SystemIO.GetBlankSOF9()));
        var sfx = await Made("made.sfx", Encoding.UTF8.GetString(SystemIO.GetBlankSFX())
            .Replace("\"Students\": [", "\"Students\": [{\"Code\": \"S1\"}, {\"Code\": \"S2\"}")
            .Replace("\"Subjects\": [", "\"Subjects\": [{\"Code\": \"MA\", \"Name\": \"Maths\"}, {\"Code\": \"EN\", \"Name\": \"English\"}"));
        foreach (var file in new[] { sof9, sfx })
        {
            var settings = file.ReadSettings().Single();
            Assert.Equal((8, 8, 1), (settings.DefaultStudentUnits, settings.LinesProposed, settings.Subgrids));
        }
        Assert.Equal(["S1", "S2"], sfx.ReadStudents().Select(a => a.Code));
        Assert.Equal(["MA Maths", "EN English"], sfx.ReadSubjects().Select(a => a.Code + " " + a.Name));
    }

    static async Task<SOFFileReaderWriter> Made(string name, string text)
    {
        var token = Guid.NewGuid().ToString();
        await FileAdapter.WriteDataStream(1, name, token, Encoding.UTF8.GetBytes(text));
        return new SOFFileReaderWriter(name.EndsWith(".sfx") ? new JSONFileAdapter(1, name, token, NullLogger.Instance) : new XMLFileAdapter(1, name, token, NullLogger.Instance), NullLogger.Instance);
    }
}
