using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.Tests;

public class TimetableFileTests
{
    [Fact]
    public async Task TimetableFileIsImported()
    {
        var name = await SeedSchool();
        var folderId = await AddFolder(name);

        // A V10 timetable file written through the JSON adapter over the blank template.
        var logger = NullLogger.Instance;
        var token = Guid.NewGuid().ToString();
        await FileAdapter.WriteDataStream(1, "test.tfx", token, SystemIO.GetBlankTFX());
        var day = Guid.NewGuid();
        using (var writer = new TDFFileReaderWriter(new JSONFileAdapter(1, "test.tfx", token, logger), logger))
        {
            writer.WriteTeachers([new TDS_Teacher { TeacherKey = Guid.NewGuid(), Code = "ABC", FullName = "Alex Brown" }]);
            writer.WriteRooms([new Room { RoomCode = "R1", RoomName = "Room one", MyGuid = Guid.NewGuid() }]);
            writer.WriteDays([new Day { DayCode = "MON", DayName = "Monday", DayNo = 1, MyGuid = day }]);
            writer.WritePeriods([new Period { PeriodCode = "P1", PeriodName = "Period 1", DayNo = 1, DayID = day, PeriodNo = 1, MyGuid = Guid.NewGuid() }]);
        }
        byte[] data;
        using (var stream = await FileAdapter.ReadDataStream(1, "test.tfx", token))
        using (var copy = new MemoryStream())
        {
            await stream.CopyToAsync(copy);
            data = copy.ToArray();
        }

        // The file's row in a published folder, its data in the row (no storage token: Azure Blob has no stand-in
        // here), published step by step as the worker does on each queued message.
        int fileId;
        using (var files = new TDSContext(name, noRetry: true))
        {
            var row = new DBData.Primary.Model.TDFX { SchoolID = 1, FolderID = folderId, Name = "test.tfx", DisplayName = "test", FileData = data, Version = (int)TDS_SystemFileDetails.FileVersion.V10, NeedsPublish = true, PublishedBy = 1, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 };
            files.TDFXes.Add(row);
            await files.SaveChangesAsync();
            fileId = row.ID;
        }
        do await new TDFFileManager(fileId, true, 1, null, logger).Publish();
        while (await PublishStatus(name, fileId) != null);

        using var db = new TDSContext(name, noRetry: true);
        var file = await db.TT_Files.SingleAsync(a => a.TDFID == fileId);
        Assert.Equal("ABC", (await db.TT_Teachers.Include(a => a.Teacher).SingleAsync(a => a.TT_FileID == file.ID)).Teacher.Code);
        Assert.Equal("R1", (await db.TT_Rooms.Include(a => a.Room).SingleAsync(a => a.TT_FileID == file.ID)).Room.Code);
        Assert.Equal("MON", (await db.TT_Days.SingleAsync(a => a.TT_FileID == file.ID)).Code);
        Assert.Equal("P1", (await db.TT_Periods.SingleAsync(a => a.TT_FileID == file.ID)).Code);
    }

    /// <summary>A school database seeded as Initialise seeds it (school 1, user 1), known to the sign-in database with user 1 its administrator, as in the school database.</summary>
    static async Task<string> SeedSchool()
    {
        InitialiseTests.UseAppSettings();
        using (StandIn.CreateSchoolDatabase("messaging")) { }   // where the import's completion message is stored
        using var auth = StandIn.CreateAuthDatabase();
        var name = StandIn.Prefix + "_tdf";
        StandIn.Drop(name);
        await Initialise.InitialisePrimaryDatabase(name);
        var school = new DBData.Authentication.Model.School { SchoolID = 1, SchoolKey = "admin", Name = "TDS Server", Database = name, Timezone = "AUS Eastern Standard Time" };
        auth.Schools.Add(school);
        auth.Users.Add(new DBData.Authentication.Model.User { UserID = 1, Username = "admin", Password = "", PasswordSalt = "", Active = true, AdminUser = [new DBData.Authentication.Model.AdminUser()] });
        await auth.SaveChangesAsync();
        ZenvaFen.Session.SessionAccess.Set("Database", name);
        return name;
    }

    static async Task<int?> PublishStatus(string name, int fileId)
    {
        using var db = new TDSContext(name, noRetry: true);
        return (await db.TDFXes.SingleAsync(a => a.ID == fileId)).PublishStatus;
    }

    static async Task<int> AddFolder(string name)
    {
        using var db = new TDSContext(name, noRetry: true);
        // The system template the import's completion message is sent in (no seed ships it).
        db.EmailTemplates.Add(new DBData.Primary.Model.EmailTemplate { ClientSystemID = 1, Name = "GenericEmailTemplate", Subject = "", Body = "[EmailTitle] [EmailContent]", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 });
        var folder = new DBData.Primary.Model.Folder { SchoolID = 1, Name = "Published Timetables", Published = true, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 };
        db.Folders.Add(folder);
        await db.SaveChangesAsync();
        return folder.ID;
    }
}
