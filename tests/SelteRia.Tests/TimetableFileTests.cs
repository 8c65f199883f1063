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
    public async Task RepublishedTimetableKeepsOneRowPerFaculty()
    {
        // Faculties with no group (the V9 blank has no faculty-group list), republished as RepublishTDF flags the file:
        // the second publish finds the faculties' rows.
        Faculty[] faculties = [new() { MyGuid = Guid.NewGuid(), FacultyCode = "SCI", FacultyName = "Science" }, new() { MyGuid = Guid.NewGuid(), FacultyCode = "HUM", FacultyName = "Humanities" }];
        var fileId = await Publish(TDS_SystemFileDetails.FileVersion.V9, writer => writer.WriteFaculties(faculties));
        using (var manager = FileManager.GetTDF(fileId, 1, NullLogger.Instance))
            await manager.Republish();
        await Publish(fileId);

        using var db = new TDSContext(school.Name, noRetry: true);
        Assert.Equal(["Humanities", "Science"], await db.TT_Faculties.Where(a => a.TT_File.TDFID == fileId).Select(a => a.Faculty.Name).OrderBy(a => a).ToListAsync());
    }

    [Fact]
    public async Task LinkedClassGroupsKeepOneRowPerGroupAndPeriod()
    {
        // Two class groups in one multi roll class group, both allocated to two periods and unavailable in the first:
        // each group keeps one row per period, neither a row per row of its partner nor only its last period.
        Guid year = Guid.NewGuid(), roll = Guid.NewGuid(), day = Guid.NewGuid(), mrcg = Guid.NewGuid();
        Guid[] groups = [Guid.NewGuid(), Guid.NewGuid()], periods = [Guid.NewGuid(), Guid.NewGuid()];
        var fileId = await Publish(TDS_SystemFileDetails.FileVersion.V9, writer =>
        {
            writer.WriteYearLevels([new YearLevel { YearLevelID = year, Code = "7" }]);
            writer.WriteRollClasses([new RollClass { RollClassID = roll, YearLevelID = year, Code = "7A", Name = "7A" }]);
            writer.WriteDays([new Day { DayCode = "MON", DayName = "Monday", DayNo = 1, MyGuid = day }]);
            writer.WritePeriods(periods.Select((p, i) => new Period { PeriodCode = $"P{i + 1}", PeriodName = $"Period {i + 1}", DayNo = 1, DayID = day, PeriodNo = i + 1, MyGuid = p }));
            writer.WriteClassGroups(groups.Select((g, i) => new RollClassGroup { ClassGroupID = g, RollClassID = roll, RollClassBlock = $"{i + 1}" }));
            writer.WriteMRCGClassGroups(groups.Select(g => new MRCGClassGroup { Key = Guid.NewGuid(), MRCGID = mrcg, ClassGroupID = g }));
            writer.WriteAllocations(periods.SelectMany(p => groups.Select(g => new Allocation { AllocationID = Guid.NewGuid(), ClassGroupID = g, PeriodID = p })));
            writer.WriteData(groups.Select(g => new GroupPeriodUnavailable { ClassGroupID = g, PeriodID = periods[0], Reason = "Assembly" }));
        });

        using var db = new TDSContext(school.Name, noRetry: true);
        var rows = await db.TT_RollClassGroupAllocations.Where(a => a.TT_File.TDFID == fileId)
            .Select(a => new { a.TT_RollClassGroupID, a.TT_PeriodID }).ToListAsync();
        Assert.Equal(4, rows.Count);
        Assert.Equal(4, rows.Distinct().Count());
        // Both groups unavailable in the first period: one row each.
        Assert.Equal(2, await db.TT_RollClassGroupUnavailables.CountAsync(a => a.TT_File.TDFID == fileId));
    }

    [Fact]
    public async Task PublishedSubjectWithNoKeyKeepsTheKeyItsExportWrites()
    {
        // A subject stored with no key gets one as the published file is exported; that key is saved, so the next
        // export and import find the same subject.
        var fileId = await Publish(TDS_SystemFileDetails.FileVersion.V9, writer => writer.WriteSubjects([new TDS_Subject { Code = "MA", Name = "Maths" }]));
        using (var db = new TDSContext(school.Name, noRetry: true))
        {
            var subject = (await db.TT_Subjects.Include(a => a.Subject).SingleAsync(a => a.TT_File.TDFID == fileId)).Subject;
            subject.Key = Guid.Empty;
            await db.SaveChangesAsync();
        }

        var name = "exported.tdf9";
        var token = Guid.NewGuid().ToString();
        await FileAdapter.WriteDataStream(1, name, token, await Export(fileId, TDS_SystemFileDetails.FileVersion.V9));
        var written = Assert.Single(new TDFFileReaderWriter(new XMLFileAdapter(1, name, token, NullLogger.Instance), NullLogger.Instance).ReadSubjects()).SubjectKey;

        using var check = new TDSContext(school.Name, noRetry: true);
        Assert.NotEqual(Guid.Empty, written);
        Assert.Equal(written, (await check.TT_Subjects.Include(a => a.Subject).SingleAsync(a => a.TT_File.TDFID == fileId)).Subject.Key);
    }

    [Fact]
    public async Task RepublishedTimetableKeepsItsSubjectsClassCount()
    {
        // Republished, the subject's classes are found stored and still count.
        var fileId = await Publish(TDS_SystemFileDetails.FileVersion.V9, writer =>
        {
            writer.WriteSubjects([new TDS_Subject { Code = "EN", Name = "English" }]);
            writer.WriteClasses([new SchoolClass { ClassCode = "7EN1", OptionCode = "EN", MyGuid = Guid.NewGuid() }, new SchoolClass { ClassCode = "7EN2", OptionCode = "EN", MyGuid = Guid.NewGuid() }]);
        });
        using (var manager = FileManager.GetTDF(fileId, 1, NullLogger.Instance))
            await manager.Republish();
        await Publish(fileId);

        using var db = new TDSContext(school.Name, noRetry: true);
        Assert.Equal(2, (await db.TT_Subjects.SingleAsync(a => a.TT_File.TDFID == fileId)).Instances);
    }

    [Fact]
    public async Task IntensiveLockIsHeldUntilItIsUnlocked()
    {
        // With intensive locking on, a second taker waits for the first to unlock, and each unlock frees one hold.
        FileManager.IntensiveLockingEnabled = true;
        try
        {
            await FileManager.LockIntensiveProcessing();
            var second = FileManager.LockIntensiveProcessing();
            await Task.Delay(200);
            Assert.False(second.IsCompleted);
            await FileManager.UnlockIntensiveProcessing();
            await second;
            await FileManager.UnlockIntensiveProcessing();
        }
        finally
        {
            FileManager.IntensiveLockingEnabled = false;
        }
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

    [Fact]
    public async Task TimetableFileIsMadeV8AndReadBackAsV9()
    {
        // A project folder's files are converted from their own data (TDFFileManager.ExportArchive).
        int folderId;
        using (var db = new TDSContext(school.Name, noRetry: true))
        {
            var folder = new DBData.Primary.Model.Folder { SchoolID = 1, Name = "Timetables", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 };
            db.Folders.Add(folder);
            await db.SaveChangesAsync();
            folderId = folder.ID;
        }
        var teacher = new TDS_Teacher { TeacherKey = Guid.NewGuid(), Code = "ABC", FullName = "Ay Bee", PeriodsOff = true, ProposedLoad = 12.5m };
        var start = new DateTime(2025, 2, 3);
        var v9 = await Store(await Write(TDS_SystemFileDetails.FileVersion.V9, writer =>
        {
            writer.WriteTeachers([teacher, new TDS_Teacher { TeacherKey = Guid.NewGuid(), Code = "DEF", FullName = "Dee Eff" }]);
            writer.WriteRooms([new Room { RoomCode = "R1", RoomName = "Room one", MyGuid = Guid.NewGuid() }, new Room { RoomCode = "R2", RoomName = "Room two", MyGuid = Guid.NewGuid() }]);
            writer.WriteClasses([new SchoolClass { ClassCode = "7A", MyGuid = Guid.NewGuid(), LockUnlock = true, StartDate = start }, new SchoolClass { ClassCode = "7B", MyGuid = Guid.NewGuid() }]);
        }), TDS_SystemFileDetails.FileVersion.V9, folderId);

        var v8 = await Store(await Export(v9, TDS_SystemFileDetails.FileVersion.V8), TDS_SystemFileDetails.FileVersion.V8, folderId);
        var name = "back.tdf9";
        var token = Guid.NewGuid().ToString();
        await FileAdapter.WriteDataStream(1, name, token, await Export(v8, TDS_SystemFileDetails.FileVersion.V9));
        var back = new TDFFileReaderWriter(new XMLFileAdapter(1, name, token, NullLogger.Instance), NullLogger.Instance);

        var teachers = back.ReadTeachers().OrderBy(a => a.Code).ToArray();
        Assert.Equal(["ABC", "DEF"], teachers.Select(a => a.Code));
        Assert.Equal((teacher.TeacherKey, teacher.FullName, true, 12.5m), (teachers[0].TeacherKey, teachers[0].FullName, teachers[0].PeriodsOff, teachers[0].ProposedLoad));
        Assert.Equal(["R1", "R2"], back.ReadRooms().Select(a => a.RoomCode).Order());
        var classes = back.ReadClasses().OrderBy(a => a.ClassCode).ToArray();
        Assert.Equal(["7A", "7B"], classes.Select(a => a.ClassCode));
        Assert.Equal((true, start), (classes[0].LockUnlock, classes[0].StartDate));
    }

    [Fact]
    public async Task CopyUnderANewNameKeepsTheSourceName()
    {
        // A file whose data is in its row is moved to storage as it is copied; the copy's new name stays the copy's.
        int[] folders;
        using (var db = new TDSContext(school.Name, noRetry: true))
        {
            var made = Enumerable.Range(0, 2).Select(i => new DBData.Primary.Model.Folder { SchoolID = 1, Name = $"Copies {i}", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 }).ToArray();
            db.Folders.AddRange(made);
            await db.SaveChangesAsync();
            folders = made.Select(a => a.ID).ToArray();
        }
        var fileId = await Store(await Write(TDS_SystemFileDetails.FileVersion.V9, writer => writer.WriteRooms([new Room { RoomCode = "R1", RoomName = "Room one", MyGuid = Guid.NewGuid() }])), TDS_SystemFileDetails.FileVersion.V9, folders[0]);

        using (var manager = new TDFFileManager(fileId, true, 1, null, NullLogger.Instance))
            await manager.Copy(folders[1], "copy.tdf9", null);

        using var check = new TDSContext(school.Name, noRetry: true);
        Assert.Equal("test.tdf9", (await check.TDFXes.SingleAsync(a => a.ID == fileId)).Name);
        Assert.Equal("copy.tdf9", (await check.TDFXes.SingleAsync(a => a.FolderID == folders[1])).Name);
    }

    [Fact]
    public async Task FileMadeFromTheBlankReadsItsLists()
    {
        // Files made as the desktop programs make them: the blank with its lists filled under the names it gives them.
        var tdf9 = new TDFFileReaderWriter(await Made("made.tdf9", SystemIO.GetBlankTDF9(), ("<Faculties>", "<Faculty><FacultyCode>MA</FacultyCode></Faculty>"),
            ("<RollClasses>", "<RollClass><Code>7A</Code></RollClass>"), ("<YardDuties>", "<YardDuty><TeacherCode>ABC</TeacherCode></YardDuty>"),
            ("<UnscheduledDuties>", "<UnscheduledDuty><Code>LIB</Code></UnscheduledDuty>"), ("<ClassGroups>", "<RollClassGroup></RollClassGroup>"),
            ("<StudentFiles>", "<TDFLinkedFile><FileName>options.sof9</FileName></TDFLinkedFile>")), NullLogger.Instance);
        Assert.Equal(["MA"], tdf9.ReadFaculties().Select(a => a.FacultyCode));
        Assert.Equal(["7A"], tdf9.ReadRollClasses().Select(a => a.Code));
        Assert.Equal(["ABC"], tdf9.ReadYardDuties().Select(a => a.TeacherCode));
        Assert.Equal(["LIB"], tdf9.ReadUnscheduledDuties().Select(a => a.Code));
        Assert.Single(tdf9.ReadClassGroups());
        Assert.Equal(["options.sof9"], tdf9.ReadLinkedFiles().Select(a => a.FileName));
        var dof9 = new DOFFileReaderWriter(await Made("made.dof9", SystemIO.GetBlankDOF9(), ("<CalendarActivities>", "<CalendarActivity><Code>EXC</Code></CalendarActivity>")), NullLogger.Instance);
        Assert.Equal(["EXC"], dof9.ReadActivities().Select(a => a.Code));
        var tfx = new TDFFileReaderWriter(await Made("made.tfx", SystemIO.GetBlankTFX(), ("\"Rooms\": [", "{\"RoomCode\": \"R1\"}"), ("\"Days\": [", "{\"DayCode\": \"MON\"}"),
            ("\"ClassNames\": [", "{\"ClassCode\": \"7MA\"}"), ("\"StudentFiles\": [", "{\"FileName\": \"options.sfx\"}")), NullLogger.Instance);
        Assert.Equal(["R1"], tfx.ReadRooms().Select(a => a.RoomCode));
        Assert.Equal(["MON"], tfx.ReadDays().Select(a => a.DayCode));
        Assert.Equal(["7MA"], tfx.ReadClasses().Select(a => a.ClassCode));
        Assert.Equal(["options.sfx"], tfx.ReadLinkedFiles().Select(a => a.FileName));
    }

    [Fact]
    public async Task JsonFieldWithANullValueReadsAsMissing()
    {
        // A room whose name is null in the JSON file is still read, with no name.
        var tfx = new TDFFileReaderWriter(await Made("null.tfx", SystemIO.GetBlankTFX(), ("\"Rooms\": [", "{\"RoomCode\": \"R1\", \"RoomName\": null}")), NullLogger.Instance);
        var room = Assert.Single(tfx.ReadRooms());
        Assert.Equal(("R1", null), (room.RoomCode, room.RoomName));
    }

    /// <summary>A blank file whose lists are filled: each item is put at the start of the list the blank opens with its text.</summary>
    internal static byte[] Filled(byte[] blank, params (string list, string items)[] fill)
    {
        var text = System.Text.Encoding.UTF8.GetString(blank);
        foreach (var (list, items) in fill)
            text = text.Replace(list, list + items);
        return System.Text.Encoding.UTF8.GetBytes(text);
    }

    /// <summary>
    /// The adapter its file manager reads a file with (V9: XML, V10: JSON), over a blank file filled as
    /// <see cref="Filled"/> fills it.
    /// </summary>
    internal static async Task<IFileAdapter> Made(string name, byte[] blank, params (string list, string items)[] fill)
    {
        var token = Guid.NewGuid().ToString();
        await FileAdapter.WriteDataStream(1, name, token, Filled(blank, fill));
        return name.EndsWith(".tfx") || name.EndsWith(".sfx") ? new JSONFileAdapter(1, name, token, NullLogger.Instance) : new XMLFileAdapter(1, name, token, NullLogger.Instance);
    }

    /// <summary>
    /// The bytes of a timetable file written through its version's adapter (V9: XML, V10: JSON) over the version's
    /// blank template.
    /// </summary>
    static async Task<byte[]> Write(TDS_SystemFileDetails.FileVersion version, Action<TDFFileReaderWriter> write)
    {
        var logger = NullLogger.Instance;
        var token = Guid.NewGuid().ToString();
        var name = version == TDS_SystemFileDetails.FileVersion.V9 ? "test.tdf9" : "test.tfx";
        await FileAdapter.WriteDataStream(1, name, token, version == TDS_SystemFileDetails.FileVersion.V9 ? SystemIO.GetBlankTDF9() : SystemIO.GetBlankTFX());
        using (var writer = new TDFFileReaderWriter(version == TDS_SystemFileDetails.FileVersion.V9 ? new XMLFileAdapter(1, name, token, logger) : new JSONFileAdapter(1, name, token, logger), logger))
            write(writer);
        using var stream = await FileAdapter.ReadDataStream(1, name, token);
        using var copy = new MemoryStream();
        await stream.CopyToAsync(copy);
        return copy.ToArray();
    }

    /// <summary>
    /// Stores a timetable file in a folder, its data in the row (no storage token, Azure Blob has no stand-in here).
    /// </summary>
    async Task<int> Store(byte[] data, TDS_SystemFileDetails.FileVersion version, int folderId)
    {
        ZenvaFen.Session.SessionAccess.Set("Database", school.Name);
        using var db = new TDSContext(school.Name, noRetry: true);
        var row = new DBData.Primary.Model.TDFX { SchoolID = 1, FolderID = folderId, Name = version switch { TDS_SystemFileDetails.FileVersion.V8 => "test.tdfx", TDS_SystemFileDetails.FileVersion.V9 => "test.tdf9", _ => "test.tfx" }, DisplayName = "test", FileData = data, Version = (int)version, NeedsPublish = true, PublishedBy = 1, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 };
        db.TDFXes.Add(row);
        await db.SaveChangesAsync();
        return row.ID;
    }

    /// <summary>The file made in another version by its file manager.</summary>
    static async Task<byte[]> Export(int fileId, TDS_SystemFileDetails.FileVersion version)
    {
        using var manager = new TDFFileManager(fileId, true, 1, null, NullLogger.Instance) { MaskVersion = version };
        return await manager.Get();
    }

    /// <summary>
    /// Stores a written timetable file in the published folder and publishes it step by step as the worker does on
    /// each queued message.
    /// </summary>
    async Task<int> Publish(TDS_SystemFileDetails.FileVersion version, Action<TDFFileReaderWriter> write) =>
        await Publish(await Store(await Write(version, write), version, school.FolderID));

    /// <summary>Publishes a stored timetable file step by step as the worker does on each queued message.</summary>
    async Task<int> Publish(int fileId)
    {
        int? stage;
        var steps = 0;
        do
        {
            await new TDFFileManager(fileId, true, 1, null, NullLogger.Instance).Publish();
            using var db = new TDSContext(school.Name, noRetry: true);
            stage = (await db.TDFXes.SingleAsync(a => a.ID == fileId)).PublishStatus;
        }
        while (stage != null && ++steps < 50);
        return fileId;
    }
}
