using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using static SelteRia.Model.Stateful;

namespace SelteRia.Tests;

/// <summary>
/// A school database seeded as Initialise seeds it (school 1, user 1), known to the sign-in database with user 1 its
/// administrator as in the school database, with a published folder.
/// </summary>
public sealed class TimetableSchool
{
    public readonly string Name = StandIn.Prefix + "_tdf";
    public readonly int FolderID;

    public TimetableSchool()
    {
        InitialiseTests.UseAppSettings();
        using (StandIn.CreateSchoolDatabase("messaging")) { }   // where the import's completion message is stored
        using var auth = StandIn.CreateAuthDatabase();
        StandIn.Drop(Name);
        Initialise.InitialisePrimaryDatabase(Name).GetAwaiter().GetResult();
        auth.Schools.Add(new DBData.Authentication.Model.School { SchoolID = 1, SchoolKey = "admin", Name = "TDS Server", Database = Name, Timezone = "AUS Eastern Standard Time" });
        auth.Users.Add(new DBData.Authentication.Model.User { UserID = 1, Username = "admin", Password = "", PasswordSalt = "", Active = true, AdminUser = [new DBData.Authentication.Model.AdminUser()] });
        auth.SaveChanges();

        using var db = new TDSContext(Name, noRetry: true);
        var folder = new DBData.Primary.Model.Folder { SchoolID = 1, Name = "Published Timetables", Published = true, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 };
        db.Folders.Add(folder);
        db.SaveChanges();
        FolderID = folder.ID;
    }
}

public class TimetableFileTests(TimetableSchool school) : IClassFixture<TimetableSchool>
{
    [Theory]
    [InlineData(TDS_SystemFileDetails.FileVersion.V9)]
    [InlineData(TDS_SystemFileDetails.FileVersion.V10)]
    public async Task TimetableFileIsImported(TDS_SystemFileDetails.FileVersion version)
    {
        var day = Guid.NewGuid();
        var fileId = await Publish(version, writer =>
        {
            writer.WriteTeachers([new TDS_Teacher { TeacherKey = Guid.NewGuid(), Code = "ABC", FullName = "Alex Brown" }]);
            writer.WriteRooms([new Room { RoomCode = "R1", RoomName = "Room one", MyGuid = Guid.NewGuid() }]);
            writer.WriteDays([new Day { DayCode = "MON", DayName = "Monday", DayNo = 1, MyGuid = day }]);
            writer.WritePeriods([new Period { PeriodCode = "P1", PeriodName = "Period 1", DayNo = 1, DayID = day, PeriodNo = 1, MyGuid = Guid.NewGuid() }]);
        });

        using var db = new TDSContext(school.Name, noRetry: true);
        var file = await db.TT_Files.SingleAsync(a => a.TDFID == fileId);
        Assert.Equal("ABC", (await db.TT_Teachers.Include(a => a.Teacher).SingleAsync(a => a.TT_FileID == file.ID)).Teacher.Code);
        Assert.Equal("R1", (await db.TT_Rooms.Include(a => a.Room).SingleAsync(a => a.TT_FileID == file.ID)).Room.Code);
        Assert.Equal("MON", (await db.TT_Days.SingleAsync(a => a.TT_FileID == file.ID)).Code);
        Assert.Equal("P1", (await db.TT_Periods.SingleAsync(a => a.TT_FileID == file.ID)).Code);
    }

    [Fact]
    public async Task RefusedStepLeavesTheFileInError()
    {
        // A room code longer than the 40 characters a room's code holds: the room step's rows are refused.
        var fileId = await Publish(TDS_SystemFileDetails.FileVersion.V10, writer => writer.WriteRooms([new Room { RoomCode = new string('R', 41), RoomName = "Room one", MyGuid = Guid.NewGuid() }]));

        using var db = new TDSContext(school.Name, noRetry: true);
        var row = await db.TDFXes.SingleAsync(a => a.ID == fileId);
        Assert.Equal((int)CurrentStatus.Error, row.Status);
        Assert.StartsWith("Error publishing", row.StatusMessage);
        Assert.False(await db.TT_Rooms.AnyAsync(a => a.TT_File.TDFID == fileId));
    }

    /// <summary>
    /// Writes a timetable file through its version's adapter (V9: XML, V10: JSON) over the version's blank template,
    /// stores it as a file of the published folder (its data in the row: no storage token, Azure Blob has no stand-in
    /// here) and publishes it step by step as the worker does on each queued message.
    /// </summary>
    async Task<int> Publish(TDS_SystemFileDetails.FileVersion version, Action<TDFFileReaderWriter> write)
    {
        var logger = NullLogger.Instance;
        var token = Guid.NewGuid().ToString();
        var name = version == TDS_SystemFileDetails.FileVersion.V9 ? "test.tdf9" : "test.tfx";
        await FileAdapter.WriteDataStream(1, name, token, version == TDS_SystemFileDetails.FileVersion.V9 ? SystemIO.GetBlankTDF9() : SystemIO.GetBlankTFX());
        using (var writer = new TDFFileReaderWriter(version == TDS_SystemFileDetails.FileVersion.V9 ? new XMLFileAdapter(1, name, token, logger) : new JSONFileAdapter(1, name, token, logger), logger))
            write(writer);
        byte[] data;
        using (var stream = await FileAdapter.ReadDataStream(1, name, token))
        using (var copy = new MemoryStream())
        {
            await stream.CopyToAsync(copy);
            data = copy.ToArray();
        }

        ZenvaFen.Session.SessionAccess.Set("Database", school.Name);
        int fileId;
        using (var db = new TDSContext(school.Name, noRetry: true))
        {
            var row = new DBData.Primary.Model.TDFX { SchoolID = 1, FolderID = school.FolderID, Name = name, DisplayName = "test", FileData = data, Version = (int)version, NeedsPublish = true, PublishedBy = 1, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 };
            db.TDFXes.Add(row);
            await db.SaveChangesAsync();
            fileId = row.ID;
        }

        int? stage;
        var steps = 0;
        do
        {
            await new TDFFileManager(fileId, true, 1, null, logger).Publish();
            using var db = new TDSContext(school.Name, noRetry: true);
            stage = (await db.TDFXes.SingleAsync(a => a.ID == fileId)).PublishStatus;
        }
        while (stage != null && ++steps < 50);
        return fileId;
    }
}
