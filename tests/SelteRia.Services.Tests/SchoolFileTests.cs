/*
 * Checks timetable development data, the school's stored files, recycling, export bundles and file
 * locks against the in-process server. Every test signs in and builds its own rows under names
 * used by no other test, because all tests share one school database. Folders are written straight
 * into that database with Seed, while development files are made with TimetableFile. Every client
 * call then runs through As, so it carries the session's auth context. Tests that recycle need the
 * bin to exist first, and RecycleBin finds or creates it. A few tests reach into the database or
 * blob storage directly to set up states the client calls cannot produce, such as another school's
 * rows or a deleted blob.
 */
using System.IO.Compression;
using BrataZo.Services;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using static SelteRia.Model.TDS_SystemFileDetails;
using IO = BrataZo.Client.SystemIO;
using Locks = BrataZo.Client.FileLocking;
using Primary = SelteRia.DBData.Primary.Model;
using TD = BrataZo.Client.TimetablesDevelopment;
using TT_Meeting = BrataZo.Services.TT_Meeting;
using TT_MultiRollClassGroup = BrataZo.Services.TT_MultiRollClassGroup;
using TT_Period = BrataZo.Services.TT_Period;
using TT_RollClass = BrataZo.Services.TT_RollClass;
using TT_RollClassGroup = BrataZo.Services.TT_RollClassGroup;
using TT_Setting = BrataZo.Services.TT_Setting;

namespace SelteRia.Services.Tests;

/// <summary>
/// The timetable development file and its parts, the school's files (timetable, daily organiser, student options,
/// ZIP) and their locks, each through 001's client methods against the in-process server.
/// </summary>
[Collection("Server")]
public class SchoolFileTests
{
    /// <summary>
    /// Returns the client call's result, run under the session's auth context.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);
    /// <summary>
    /// For calls with no result, the call is wrapped in a lambda that returns 0, so the same
    /// generic CallInAuthContext can run it. The 0 is thrown away.
    /// </summary>
    private static Task As(Guid session, Func<Task> call) => CallContext.CallInAuthContext(session, async () => { await call(); return 0; });

    /// <summary>
    /// Writes a row straight into the school database through a new context with retry turned off.
    /// It returns the same instance, so the caller can read the key that SaveChanges filled in.
    /// </summary>
    private static T Seed<T>(T row) where T : class
    {
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        db.Add(row);
        db.SaveChanges();
        return row;
    }

    /// <summary>A folder of the school, or of another school.</summary>
    private static int Folder(string name, int? schoolId = null, bool published = false, bool recycled = false) =>
        Seed(new Primary.Folder { SchoolID = schoolId ?? Server.SchoolId, Name = name, Published = published, Recycled = recycled, CreatedOn = DateTime.UtcNow, CreatedBy = Server.UserId, EditedOn = DateTime.UtcNow, EditedBy = Server.UserId }).ID;

    /// <summary>
    /// File_New only builds the file object, and the ID is read from what File_Add returns.
    /// File_Add takes and returns a collection, so Single picks out the one stored file.
    /// </summary>
    private static async Task<int> TimetableFile(Guid session, string name)
    {
        var file = await As(session, () => TD.File_New(name));
        return (await As(session, () => TD.File_Add(new[] { file }))).Single().ID;
    }

    // Timetable development

    [Fact]
    public async Task TimetableFile_AddRecycleRestore()
    {
        // Recycling takes the file out of File_List and restoring puts it back. Both checks go by
        // ID, because other tests' files are in the same list.
        var session = await Server.SignIn();
        int id = await TimetableFile(session, "dev_recycle");

        Assert.Equal("dev_recycle", (await As(session, () => TD.File_Get(id))).Name);
        await As(session, () => TD.File_Recycle(id));
        Assert.DoesNotContain(await As(session, () => TD.File_List()), f => f.ID == id);
        await As(session, () => TD.File_Restore(id));
        Assert.Contains(await As(session, () => TD.File_List()), f => f.ID == id);
    }

    [Fact]
    public async Task DaysAndPeriods_AddThenList()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_days");
        // Day_New gives an unsaved day, and its Code is set before it is added. The ID that
        // Day_Add returns is what links the period below to this day.
        var day = await As(session, () => TD.Day_New("Monday"));
        day.Code = "MON";
        long dayId = (await As(session, () => TD.Day_Add(new[] { day }, file))).Single().ID;

        // The period belongs to the day only through DayID, and it is added to the same
        // development file.
        await As(session, () => TD.Period_Add(new[] { new TT_Period { DayID = dayId, Code = "P1", Name = "Period 1", Number = 1 } }, file));

        Assert.Equal("MON", Assert.Single(await As(session, () => TD.Day_List(file))).Code);
        Assert.Equal(dayId, Assert.Single(await As(session, () => TD.Period_List(file))).DayID);
    }

    [Fact]
    public async Task FacultiesAndSubjects_AddThenOrder()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_subjects");
        // The faculty's Name is set after Faculty_New and before the add. The listing at the end
        // checks that it was stored.
        var faculty = await As(session, () => TD.Faculty_New("SCI"));
        faculty.Name = "Science";
        await As(session, () => TD.Faculty_Add(new[] { faculty }, file));
        var first = await As(session, () => TD.Subject_New(file, "MAT"));
        var second = await As(session, () => TD.Subject_New(file, "ENG"));
        first.Name = "Maths";
        second.Name = "English";
        // Subject_Add returns the saved subjects, and the test takes index 0 as MAT and index 1 as
        // ENG, the order they were given in.
        var subjects = (await As(session, () => TD.Subject_Add(new[] { first, second }, file))).ToArray();

        // The orders are swapped so that MAT gets 2 and ENG gets 1. After SubjectOrder_Update the
        // listing reports them as OrderNo, and sorting by it gives ENG, MAT.
        subjects[0].Order = 2;
        subjects[1].Order = 1;
        await As(session, () => TD.SubjectOrder_Update(subjects));

        Assert.Equal("Science", Assert.Single(await As(session, () => TD.Faculty_List(file))).Name);
        Assert.Equal(new[] { "ENG", "MAT" }, (await As(session, () => TD.Subject_List(file))).OrderBy(s => s.OrderNo).Select(s => s.Code));
    }

    [Fact]
    public async Task SubjectsAddedTogether_AreNumberedInTurn()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_subjects_together");
        var first = await As(session, () => TD.Subject_New(file, "MAT"));
        var second = await As(session, () => TD.Subject_New(file, "ENG"));
        first.Name = "Maths";
        second.Name = "English";

        await As(session, () => TD.Subject_Add(new[] { first, second }, file));

        // Two subjects added in one call get the numbers 1 and 2. The numbers are sorted before
        // the comparison, so the test does not fix which subject gets which.
        Assert.Equal(new[] { 1, 2 }, (await As(session, () => TD.Subject_List(file))).Select(s => s.OrderNo).Order());
    }

    [Fact]
    public async Task TeachersAndRooms_AddThenOrder()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_teachers");
        var first = await As(session, () => TD.Teacher_New(file, "ABC"));
        var second = await As(session, () => TD.Teacher_New(file, "CDE"));
        var teachers = (await As(session, () => TD.Teacher_Add(new[] { first, second }, file))).ToArray();
        var room = await As(session, () => TD.Room_New("R1"));
        room.Name = "Room 1";

        // As with subjects, ABC gets 2 and CDE gets 1, so listing by Order gives CDE then ABC. The
        // room is added after the reorder and checked on its own.
        teachers[0].Order = 2;
        teachers[1].Order = 1;
        await As(session, () => TD.TeacherOrder_Update(teachers));
        await As(session, () => TD.Room_Add(new[] { room }, file));

        Assert.Equal(new[] { "CDE", "ABC" }, (await As(session, () => TD.Teacher_List(file))).OrderBy(t => t.Order).Select(t => t.Code));
        Assert.Equal("R1", Assert.Single(await As(session, () => TD.Room_List(file))).Code);
    }

    [Fact]
    public async Task RollClassesAndTheirGroups_AddThenList()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_rollclasses");
        var year = await As(session, () => TD.YearLevel_New("Y7"));
        year.Code = "Y7";
        // Each add returns the ID that the next one needs: year level, then roll class, then roll
        // class group, then the multi group that lists that group. Some of these return types
        // spell the key as ID and others as Id.
        long yearId = (await As(session, () => TD.YearLevel_Add(new[] { year }, file))).Single().ID;
        long rollClassId = (await As(session, () => TD.RollClass_Add(new[] { new TT_RollClass { YearLevelID = yearId, Code = "7A", Name = "7 A" } }, file))).Single().Id;
        long groupId = (await As(session, () => TD.RollClassGroup_Add(new[] { new TT_RollClassGroup { RollClassID = rollClassId, Block = "A" } }, file))).Single().Id;

        await As(session, () => TD.MultiRollClassGroup_Add(new[] { new TT_MultiRollClassGroup { Code = "AB", Name = "Block AB", RollClassGroupIDs = new[] { groupId } } }, file));

        Assert.Equal(yearId, Assert.Single(await As(session, () => TD.RollClass_List(file))).YearLevelID);
        Assert.Equal(rollClassId, Assert.Single(await As(session, () => TD.RollClassGroup_List(file))).RollClassID);
        Assert.Equal(new[] { groupId }, Assert.Single(await As(session, () => TD.MultiRollClassGroup_List(file))).RollClassGroupIDs);
    }

    [Fact]
    public async Task ClassesAndCourses_AddThenList()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_courses");
        var subject = await As(session, () => TD.Subject_New(file, "SCI"));
        subject.Name = "Science";
        long subjectId = (await As(session, () => TD.Subject_Add(new[] { subject }, file))).Single().ID;
        // YearLevelID starts at 0 and is set to the year level's saved ID before the roll class is
        // added.
        var rollClass = new TT_RollClass { YearLevelID = 0, Code = "8B", Name = "8 B" };
        var year = await As(session, () => TD.YearLevel_New("Y8"));
        year.Code = "Y8";
        rollClass.YearLevelID = (await As(session, () => TD.YearLevel_Add(new[] { year }, file))).Single().ID;
        long rollClassId = (await As(session, () => TD.RollClass_Add(new[] { rollClass }, file))).Single().Id;
        long groupId = (await As(session, () => TD.RollClassGroup_Add(new[] { new TT_RollClassGroup { RollClassID = rollClassId, Block = "B" } }, file))).Single().Id;
        // The class points at the saved subject, and the course below points at both the class and
        // the roll class group.
        var cls = await As(session, () => TD.Class_New("8SCI"));
        cls.Name = "Science 8";
        cls.SubjectID = subjectId;
        long classId = (await As(session, () => TD.Class_Add(new[] { cls }, file))).Single().ID;

        var course = await As(session, () => TD.Course_New("8SCI"));
        course.ClassID = classId;
        course.RollClassGroupID = groupId;
        await As(session, () => TD.Course_Add(new[] { course }, file));

        Assert.Equal(subjectId, Assert.Single(await As(session, () => TD.Class_List(file))).SubjectID);
        Assert.Equal(classId, Assert.Single(await As(session, () => TD.Course_List(file))).ClassID);
        // Course_ClashBaseData returns the courses together with the roll class groups and
        // subjects they use. Here each of those lists holds exactly the one row built above.
        var clash = await As(session, () => TD.Course_ClashBaseData(file));
        Assert.Equal(classId, Assert.Single(clash.Courses).ClassID);
        Assert.Equal(groupId, Assert.Single(clash.RollClassGroups).ID);
        Assert.Equal(subjectId, Assert.Single(clash.Subjects).ID);
    }

    [Fact]
    public async Task MeetingsAndYardDuties_AddThenList()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_meetings");
        var day = await As(session, () => TD.Day_New("Tuesday"));
        day.Code = "TUE";
        long dayId = (await As(session, () => TD.Day_Add(new[] { day }, file))).Single().ID;
        // The lunch period's ID is needed by the yard duty session, which names both a period and
        // the days it runs on.
        long periodId = (await As(session, () => TD.Period_Add(new[] { new TT_Period { DayID = dayId, Code = "L", Name = "Lunch", Number = 1 } }, file))).Single().Id;
        var area = await As(session, () => TD.YardDutyArea_New("OVAL"));
        area.Code = "OVAL";
        area.Name = "Oval";
        // This variable is called session1 because session already holds the sign-in Guid.
        var session1 = await As(session, () => TD.YardDutySession_New("LUN"));
        session1.Code = "LUN";
        session1.Name = "Lunch";
        session1.PeriodID = periodId;
        session1.DayIDs = new[] { dayId };

        // Meetings, yard duty areas and yard duty sessions are added in separate calls. The
        // session refers to the period and day only by ID.
        await As(session, () => TD.Meeting_Add(new[] { new TT_Meeting { Code = "STAFF", Name = "Staff meeting" } }, file));
        await As(session, () => TD.YardDutyArea_Add(new[] { area }, file));
        await As(session, () => TD.YardDutySession_Add(new[] { session1 }, file));

        Assert.Equal("STAFF", Assert.Single(await As(session, () => TD.Meeting_List(file))).Code);
        Assert.Equal("OVAL", Assert.Single(await As(session, () => TD.YardDutyArea_List(file))).Code);
        Assert.Equal(periodId, Assert.Single(await As(session, () => TD.YardDutySession_List(file))).PeriodID);
    }

    [Fact]
    public async Task PeriodsWithOneCodeInOneAdd_AreRefused()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_period_twice");
        var day = await As(session, () => TD.Day_New("Thursday"));
        day.Code = "THU";
        long dayId = (await As(session, () => TD.Day_Add(new[] { day }, file))).Single().ID;

        // Two periods with the code P1 in one add make the whole call throw. The empty list
        // afterwards shows that the first period was not stored either, so the add is all or
        // nothing.
        await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => TD.Period_Add(new[]
        {
            new TT_Period { DayID = dayId, Code = "P1", Name = "Period 1", Number = 1 },
            new TT_Period { DayID = dayId, Code = "P1", Name = "Period 1 again", Number = 2 }
        }, file)));
        Assert.Empty(await As(session, () => TD.Period_List(file)));
    }

    [Fact]
    public async Task RoomWithoutName_IsRefused()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_room_unnamed");
        var room = await As(session, () => TD.Room_New("R2"));
        // An empty name makes Room_Add throw, and no room is left in the file.
        room.Name = "";

        await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => TD.Room_Add(new[] { room }, file)));
        Assert.Empty(await As(session, () => TD.Room_List(file)));
    }

    [Fact]
    public async Task MeetingMovedToAnotherPeriod_KeepsItsInstanceAndUnavailable()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_meeting_move");
        var day = await As(session, () => TD.Day_New("Wednesday"));
        day.Code = "WED";
        long dayId = (await As(session, () => TD.Day_Add(new[] { day }, file))).Single().ID;
        // The two periods come back in the order given, so periods[0] is P1 and periods[1] is P2.
        long[] periods = (await As(session, () => TD.Period_Add(new[]
        {
            new TT_Period { DayID = dayId, Code = "P1", Name = "Period 1", Number = 1 },
            new TT_Period { DayID = dayId, Code = "P2", Name = "Period 2", Number = 2 }
        }, file))).Select(p => p.Id).ToArray();
        // The meeting starts with one instance and one unavailable, both at P1. Json builds them
        // because their setters are not public.
        await As(session, () => TD.Meeting_Add(new[] { new TT_Meeting
        {
            Code = "STAFF", Name = "Staff meeting",
            Instances = new[] { Json<MeetingInstance>(new { PeriodID = periods[0] }) },
            Unavailables = new[] { Json<MeetingUnavailable>(new { PeriodID = periods[0], Reason = "Assembly" }) }
        } }, file));
        var meeting = Assert.Single(await As(session, () => TD.Meeting_List(file)));

        // The update sends each link's LinkID, as read from the listing, with PeriodID changed to
        // P2. The listing afterwards must still hold exactly one instance and one unavailable, now
        // at P2.
        meeting.Instances = new[] { Json<MeetingInstance>(new { meeting.Instances.Single().LinkID, PeriodID = periods[1] }) };
        meeting.Unavailables = new[] { Json<MeetingUnavailable>(new { meeting.Unavailables.Single().LinkID, PeriodID = periods[1], Reason = "Assembly" }) };
        await As(session, () => TD.Meeting_Update(new[] { meeting }));

        meeting = Assert.Single(await As(session, () => TD.Meeting_List(file)));
        Assert.Equal(periods[1], Assert.Single(meeting.Instances).PeriodID);
        Assert.Equal(periods[1], Assert.Single(meeting.Unavailables).PeriodID);
    }

    /// <summary>A 005 link type whose setters are internal, built as the server reads it.</summary>
    private static T Json<T>(object value) => Newtonsoft.Json.Linq.JObject.FromObject(value).ToObject<T>()!;

    [Fact]
    public async Task SettingsAndAdditionalFields_AddThenList()
    {
        var session = await Server.SignIn();
        int file = await TimetableFile(session, "dev_settings");
        // The additional field is made with an empty name, and Name is set before it is added.
        var field = await As(session, () => TD.AdditionalField_New("", file));
        field.Name = "Notes";

        // NoOfSites is stored with the value 2, which the listing below reads back.
        await As(session, () => TD.Setting_Add(new[] { new TT_Setting { Type = BrataZo.Services.TT_SettingType.NoOfSites, Value = 2 } }, file));
        await As(session, () => TD.AdditionalField_Add(new[] { field }, file));

        Assert.Equal(2, Assert.Single(await As(session, () => TD.Setting_List(file))).Value);
        Assert.Equal("Notes", Assert.Single(await As(session, () => TD.AdditionalField_List(file))).Name);
        // Field_Count counts the one additional field added to this file.
        Assert.Equal(1, await As(session, () => TD.Field_Count(file)));
    }

    // School files

    [Fact]
    public async Task TimetableFile_AddGetAndDetails()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_add");
        // The same blank V9 timetable bytes are used for both the plain add and the compressed
        // add.
        byte[] data = SystemIO.GetBlankTDF9();

        // AddTDFCompressed takes the bytes packed by CompressByteStream under the file's name. The
        // reads below return the unpacked data, so a packed upload comes back the same as a plain
        // one.
        var tdf = await As(session, () => IO.AddTDF(folder, data, "plain.tdf9", FileVersion.V9));
        var compressed = await As(session, () => IO.AddTDFCompressed(folder, UtilityMethods.CompressByteStream("packed.tdf9", data), "packed.tdf9", FileVersion.V9));

        // GetTDF and GetTDFByName answer the file's data as a base64 string, which is why the
        // expected bytes are encoded first.
        Assert.Equal(Convert.ToBase64String(data), await As(session, () => IO.GetTDF(tdf!.ID)));
        Assert.Equal(Convert.ToBase64String(data), await As(session, () => IO.GetTDFByName("packed.tdf9", folder)));
        Assert.Equal(compressed!.ID, (await As(session, () => IO.GetTDFDetailsByName("packed.tdf9", folder)))!.ID);
    }

    [Fact]
    public async Task TimetableFile_CopyMoveRename()
    {
        var session = await Server.SignIn();
        int from = Folder("files_from"), to = Folder("files_to");
        var tdf = await As(session, () => IO.AddTDF(from, SystemIO.GetBlankTDF9(), "week.tdf9", FileVersion.V9));

        // The copy is made first, then the original is moved into the same folder and renamed. At
        // the end that folder holds copy.tdf9 and renamed.tdf9.
        var copy = await As(session, () => IO.CopyTDFNewName(tdf!.ID, to, "copy.tdf9"));
        await As(session, () => IO.MoveTDF(tdf!.ID, to));
        // RenameTDF returns the file's details, and their FolderID shows that the move was already
        // in place.
        var renamed = await As(session, () => IO.RenameTDF(tdf!.ID, "renamed.tdf9"));

        Assert.Equal("copy.tdf9", copy!.Name);
        Assert.Equal(to, renamed!.FolderID);
        // The names are sorted because GetFileList does not fix an order.
        Assert.Equal(new[] { "copy.tdf9", "renamed.tdf9" }, (await As(session, () => IO.GetFileList(to)))!.Select(f => f.Name).Order());
    }

    [Fact]
    public async Task TimetableFile_RecycleRestore()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_recycle");
        // Makes sure the bin exists and keeps its ID, so the test can check that a recycled file's
        // FolderID is the bin.
        int bin = RecycleBin();
        var tdf = await As(session, () => IO.AddTDF(folder, SystemIO.GetBlankTDF9(), "bin.tdf9", FileVersion.V9));

        await As(session, () => IO.RecycleTDF(tdf!.ID));
        var recycled = await As(session, () => IO.GetTDFDetails(tdf!.ID));
        // The rename happens while the file is in the bin. The recycled listing must show the new
        // name.
        await As(session, () => IO.RenameTDF(tdf!.ID, "binned.tdf9"));
        var live = await As(session, () => IO.GetTDFList());
        var listedRecycled = await As(session, () => IO.GetTDFListRecycled());
        await As(session, () => IO.RestoreTDF(tdf!.ID));

        Assert.Equal(bin, recycled!.FolderID);
        Assert.DoesNotContain(live!, f => f.ID == tdf!.ID);
        Assert.Contains(listedRecycled!, f => f.ID == tdf!.ID && f.Name == "binned.tdf9");
        // Restoring puts the file back in its own folder, not the bin, so the folder it came from
        // is kept while it is recycled.
        Assert.Equal(folder, (await As(session, () => IO.GetTDFDetails(tdf!.ID)))!.FolderID);
        Assert.Contains((await As(session, () => IO.GetTDFList()))!, f => f.ID == tdf!.ID);
        Assert.DoesNotContain((await As(session, () => IO.GetTDFListRecycled()))!, f => f.ID == tdf!.ID);
    }

    [Fact]
    public async Task OptionsFiles_MovedBesideAnother_RecycledTogether_AreListedAsRecycledUntilRestored()
    {
        var session = await Server.SignIn();
        int from = Folder("files_sof_from"), to = Folder("files_sof_to");
        // Called only so that the bin exists; the returned ID is not needed here.
        RecycleBin();
        var first = await As(session, () => IO.AddSOF(to, SystemIO.GetBlankSOF9(), "first.sof9", FileVersion.V9));
        var second = await As(session, () => IO.AddSOF(from, SystemIO.GetBlankSOF9(), "second.sof9", FileVersion.V9));

        // The second file is moved beside the first before both are recycled. Restoring it returns
        // it to the folder it was moved to, not the one it was added in.
        await As(session, () => IO.MoveSOF(second!.ID, to));
        await As(session, () => IO.RecycleSOF(first!.ID));
        await As(session, () => IO.RecycleSOF(second!.ID));
        var live = await As(session, () => IO.GetSOFList());
        var recycled = await As(session, () => IO.GetSOFListRecycled());
        await As(session, () => IO.RestoreSOF(second!.ID));

        Assert.DoesNotContain(live!, f => f.ID == first!.ID || f.ID == second!.ID);
        // The recycled list can hold other tests' files, so it is filtered to these two IDs and
        // sorted before the comparison.
        Assert.Equal(new[] { first!.ID, second!.ID }, recycled!.Where(f => f.ID == first!.ID || f.ID == second!.ID).Select(f => f.ID).Order());
        Assert.Equal(to, (await As(session, () => IO.GetSOFDetails(second!.ID)))!.FolderID);
        Assert.Contains((await As(session, () => IO.GetSOFList()))!, f => f.ID == second!.ID);
        Assert.DoesNotContain((await As(session, () => IO.GetSOFListRecycled()))!, f => f.ID == second!.ID);
    }

    /// <summary>The school's recycle bin: its one top recycled folder.</summary>
    private static int RecycleBin()
    {
        // The bin is the school's top-level folder (no parent) marked Recycled. One is created
        // only when none exists yet, so every test in the shared database uses the same bin.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
            if (db.Folders.FirstOrDefault(f => f.SchoolID == Server.SchoolId && f.ParentID == null && f.Recycled) is { } bin)
                return bin.ID;
        return Folder("Recycle Bin", recycled: true);
    }

    [Fact]
    public async Task OrganiserAndOptionsFiles_AddThenGet()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_dof_sof");

        // The organiser file is uploaded packed. Its details are then found by name and folder,
        // and the result exposes its key as Id rather than ID.
        var dof = await As(session, () => IO.AddDOFCompressed(folder, UtilityMethods.CompressByteStream("day.dof9", SystemIO.GetBlankDOF9()), "day.dof9", FileVersion.V9));
        var sof = await As(session, () => IO.AddSOF(folder, SystemIO.GetBlankSOF9(), "options.sof9", FileVersion.V9));

        Assert.Equal(dof!.Id, (await As(session, () => IO.GetDOFDetailsByName("day.dof9", folder)))!.Id);
        // The options file was added unpacked and reads back as base64 of the same blank bytes.
        Assert.Equal(Convert.ToBase64String(SystemIO.GetBlankSOF9()), await As(session, () => IO.GetSOF(sof!.ID)));
    }

    [Fact]
    public async Task OrganiserFile_Overwritten_AnswersItsNewData_AndWithItsBlobGoneTheBlankFile()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_dof_overwrite");
        // The new data is the blank organiser text with its Continuous value flipped, so the bytes
        // differ from the blank. That lets the two reads below be told apart.
        byte[] changed = System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(SystemIO.GetBlankDOF9()).Replace("<Continuous>false", "<Continuous>true"));
        var dof = await As(session, () => IO.AddDOF(folder, SystemIO.GetBlankDOF9(), "overwrite.dof9", FileVersion.V9));

        // The overwrite finds the file by folder and name and replaces its data. GetDOF by the
        // original Id then answers the new bytes.
        await As(session, () => IO.OverwriteDOF(folder, changed, "overwrite.dof9", FileVersion.V9));
        string overwritten = await As(session, () => IO.GetDOF(dof!.Id));
        // The file's blob deleted from the school's storage.
        Guid? token;
        // The storage token is read straight from the file's database row, because it is needed to
        // find the blob.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
            token = db.DOFs.Single(f => f.ID == dof!.Id).StorageToken;
        // The blob is deleted through the storage manager inside the school's database context,
        // with the school's connection string. With the blob gone, GetDOF answers the blank
        // organiser file.
        await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, async () =>
            await ZenvaFen.Azure.StorageManagement.DeleteSchoolPermenantBlob(Server.SchoolId, token.ToString(), await AzureStorage.GetConnString(Server.SchoolId)));

        Assert.Equal(Convert.ToBase64String(changed), overwritten);
        Assert.Equal(Convert.ToBase64String(SystemIO.GetBlankDOF9()), await As(session, () => IO.GetDOF(dof!.Id)));
    }

    [Fact]
    public async Task ZipOfFiles_AddsEachFile()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_zip");
        // The archive is opened with leaveOpen true and disposed in its own block before
        // zip.ToArray. Disposing it writes the ZIP's closing entries into the stream without
        // closing the stream.
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var (name, data) in new[] { ("zipped.tdf9", SystemIO.GetBlankTDF9()), ("zipped.dof9", SystemIO.GetBlankDOF9()) })
                using (var entry = archive.CreateEntry(name).Open())
                    entry.Write(data);

        // AddZIPCompressed answers the names of the files it added from the archive. Those names,
        // and the folder's listing, must both be the two entries.
        var names = await As(session, () => IO.AddZIPCompressed(folder, zip.ToArray(), "files.zip"));

        Assert.Equal(new[] { "zipped.dof9", "zipped.tdf9" }, names!.Order());
        Assert.Equal(new[] { "zipped.dof9", "zipped.tdf9" }, (await As(session, () => IO.GetFileList(folder)))!.Select(f => f.Name).Order());
    }

    [Fact]
    public async Task PublishedCopy_FindsItsSource()
    {
        var session = await Server.SignIn();
        // Only the second folder is marked Published; the copy made into it is the published copy.
        int source = Folder("files_source"), published = Folder("files_published", published: true);
        var tdf = await As(session, () => IO.AddTDF(source, SystemIO.GetBlankTDF9(), "live.tdf9", FileVersion.V9));

        // FindTDFPublishedSource maps the published copy back to the file it was copied from, by
        // ID.
        var copy = await As(session, () => IO.CopyTDF(tdf!.ID, published));

        Assert.Equal(tdf!.ID, (await As(session, () => IO.FindTDFPublishedSource(copy!.ID)))!.ID);
    }

    [Fact]
    public async Task ExportBundle_QueueListDelete()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_export");
        var tdf = await As(session, () => IO.AddTDF(folder, SystemIO.GetBlankTDF9(), "export.tdf9", FileVersion.V9));

        // Only one file is queued. The bundle is then picked out by that file, because other
        // tests' bundles are in the same list.
        await As(session, () => IO.ExportEnqueue(new[] { new SelteRia.Model.ExportQueue.QueuedExportFile { FileId = tdf!.ID, Type = ImportExport.FileType.TDF } }));
        var bundle = (await As(session, () => IO.GetBundles()))!.Single(b => b.EXPORT_Files.Any(f => f.FileId == tdf!.ID && f.Type == ImportExport.FileType.TDF));
        // No export job has run yet, so compiling the bundle throws an ApiException whose Response
        // says it is incomplete. DeleteBundle then removes it from GetBundles.
        var incomplete = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => IO.CompileExportBundle(bundle.Id)));
        await As(session, () => IO.DeleteBundle(bundle.Id));

        Assert.Contains("Bundle is incomplete", incomplete.Response);
        Assert.DoesNotContain((await As(session, () => IO.GetBundles()))!, b => b.Id == bundle.Id);
    }

    [Fact]
    public async Task AnotherSchoolsFiles_AreRefused()
    {
        var session = await Server.SignIn();
        int other = Server.OtherSchoolId;
        // Both rows are seeded straight into the database with SchoolID set to the other school.
        // Each client read of them must throw, and the message names the refused ID.
        var development = Seed(new Primary.TT_File { SchoolID = other, Name = "other", Key = Guid.NewGuid(), StartDate = DateTime.UtcNow, EndDate = DateTime.UtcNow, CreatedOn = DateTime.UtcNow, CreatedBy = Server.UserId, EditedOn = DateTime.UtcNow, EditedBy = Server.UserId });
        var tdf = Seed(new Primary.TDFX { SchoolID = other, FolderID = Folder("other_files", other), Name = "other.tdf9", DisplayName = "other.tdf9", Version = (int)FileVersion.V9, FileData = SystemIO.GetBlankTDF9(), CreatedOn = DateTime.UtcNow, CreatedBy = Server.UserId, EditedOn = DateTime.UtcNow, EditedBy = Server.UserId, PublishedBy = Server.UserId });

        var days = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => TD.Day_List(development.ID)));
        var file = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => IO.GetTDF(tdf.ID)));

        Assert.Contains($"You do not have access to the TT file {development.ID}", days.Response);
        Assert.Contains($"You do not have access to the tdfx {tdf.ID}", file.Response);
    }

    // File locks

    [Fact]
    public async Task LockTimetableFile_ListThenUnlock()
    {
        var session = await Server.SignIn();
        var tdf = await As(session, () => IO.AddTDF(Folder("locks_tdf"), SystemIO.GetBlankTDF9(), "locked.tdf9", FileVersion.V9));

        // After locking, the file's lock list holds this lock, its user list holds the signed-in
        // user, and the user's own lock list includes it. Unlocking empties the file's lock list.
        var fileLock = await As(session, () => Locks.LockTDF(tdf!.ID));
        var locks = await As(session, () => Locks.TDFList(tdf!.ID));
        var users = await As(session, () => Locks.TDFUserList(tdf!.ID));
        var mine = await As(session, () => Locks.UserList());
        await As(session, () => Locks.UnlockTDF(tdf!.ID));

        Assert.Equal(fileLock.ID, Assert.Single(locks).ID);
        Assert.Equal(Server.UserId, Assert.Single(users).ID);
        Assert.Contains(mine, l => l.ID == fileLock.ID);
        Assert.Empty(await As(session, () => Locks.TDFList(tdf!.ID)));
    }

    [Fact]
    public async Task LockingAnotherFile_KeepsTheFirstLock()
    {
        var session = await Server.SignIn();
        var tdf = await As(session, () => IO.AddTDF(Folder("locks_first"), SystemIO.GetBlankTDF9(), "first.tdf9", FileVersion.V9));
        var dof = await As(session, () => IO.AddDOF(Folder("locks_second"), SystemIO.GetBlankDOF9(), "second.dof9", FileVersion.V9));

        var fileLock = await As(session, () => Locks.LockTDF(tdf!.ID));
        // Locking a second file of another type leaves the first lock in place, so the timetable
        // file still has exactly its original lock.
        await As(session, () => Locks.LockDOF(dof!.Id));

        Assert.Equal(fileLock.ID, Assert.Single(await As(session, () => Locks.TDFList(tdf!.ID))).ID);
    }

    [Fact]
    public async Task AdminUnlock_RemovesTheLock()
    {
        var session = await Server.SignIn();
        var dof = await As(session, () => IO.AddDOF(Folder("locks_dof"), SystemIO.GetBlankDOF9(), "locked.dof9", FileVersion.V9));
        var fileLock = await As(session, () => Locks.LockDOF(dof!.Id));

        // AdminUnlock goes by the lock's ID, not the file's, and leaves the organiser file with no
        // locks.
        await As(session, () => Locks.AdminUnlock(fileLock.ID));

        Assert.Empty(await As(session, () => Locks.DOFList(dof!.Id)));
    }

    [Fact]
    public async Task OrganiserFile_RenameRecycleRestore_KeepItsData_AndRecycledFilesAreListed()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_dof_recycle");
        RecycleBin();
        var dof = await As(session, () => IO.AddDOF(folder, SystemIO.GetBlankDOF9(), "recycle.dof9", FileVersion.V9));
        var tdf = await As(session, () => IO.AddTDF(folder, SystemIO.GetBlankTDF9(), "recycle.tdf9", FileVersion.V9));

        // The rename happens before the recycle. One school-wide recycled list holds both file
        // types, told apart by FileType, because organiser and timetable IDs can be equal.
        var renamed = await As(session, () => IO.RenameDOF(dof!.Id, "renamed.dof9"));
        await As(session, () => IO.RecycleDOF(dof!.Id));
        await As(session, () => IO.RecycleTDF(tdf!.ID));
        var recycled = await As(session, () => IO.GetSchoolFileListRecycled());
        var recycledOrganisers = await As(session, () => IO.GetDOFListRecycled());
        var liveOrganisers = await As(session, () => IO.GetDOFList());
        // Only the organiser file is restored. Its data must still be the blank file it was added
        // with.
        await As(session, () => IO.RestoreDOF(dof!.Id));

        Assert.Equal("renamed.dof9", renamed!.Name);
        Assert.Contains(recycled!, f => f.FileType == SelteRia.Model.TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile && f.ID == dof!.Id);
        Assert.Contains(recycled!, f => f.FileType == SelteRia.Model.TDS_SystemFileDetails.SystemFileType.TimetableFile && f.ID == tdf!.ID);
        Assert.Contains(recycledOrganisers!, f => f.Id == dof!.Id);
        Assert.DoesNotContain(liveOrganisers!, f => f.Id == dof!.Id);
        Assert.Contains((await As(session, () => IO.GetDOFList()))!, f => f.Id == dof!.Id);
        Assert.DoesNotContain((await As(session, () => IO.GetSchoolFileListRecycled()))!, f => f.FileType == SelteRia.Model.TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile && f.ID == dof!.Id);
        Assert.Equal(Convert.ToBase64String(SystemIO.GetBlankDOF9()), await As(session, () => IO.GetDOF(dof!.Id)));
    }

    [Fact]
    public async Task ExportBundle_CompiledOnceTheWorkersExportJobHasMadeItsFiles()
    {
        var session = await Server.SignIn();
        int folder = Folder("files_exported");
        var tdf = await As(session, () => IO.AddTDF(folder, SystemIO.GetBlankTDF9(), "exported.tdf9", FileVersion.V9));
        // Queued before it, an export that fails: an organiser file's day outside its calendar.
        var organiser = await As(session, () => IO.AddDOF(folder, SystemIO.GetBlankDOF9(), "exported.dof9", FileVersion.V9));
        // Options files (V9) with students and subjects in their own data, queued as V8: one not yet given to student
        // options, one given to them (the options file's students and subjects are the ones it holds then).
        byte[] ownData = System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(SystemIO.GetBlankSOF9())
            .Replace("<Students>", $"<Students><Student><Code>EXOWN</Code><FirstName>Olive</FirstName><LastName>Own</LastName><Key>{Guid.NewGuid()}</Key></Student>")
            .Replace("<Subjects>", $"<Subjects><SO_Subject><Code>EXSOWN</Code><Name>Own subject</Name><Key>{Guid.NewGuid()}</Key></SO_Subject>"));
        // Both options files start from the same data, which holds its own student and subject.
        // Only exported-given is handed to student options below.
        var ownOptions = await As(session, () => IO.AddSOF(folder, ownData, "exported-own.sof9", FileVersion.V9));
        var givenOptions = await As(session, () => IO.AddSOF(folder, ownData, "exported-given.sof9", FileVersion.V9));
        // Two school students and one school subject are created so they can be imported into the
        // student options file made from exported-given.
        var students = (await As(session, () => BrataZo.Client.Students.Add(new[] { "EXGIVEN1", "EXGIVEN2" }.Select(code => new SelteRia.Model.Student { Code = code, FirstName = "Gil", LastName = "Given", Gender = "M", YearLevel = "7", Emails = [], Addresses = [], Numbers = [] })))).ToArray();
        var subject = (await As(session, () => BrataZo.Client.Subjects.Add([new Primary.Subject { Code = "EXSGIVEN", Name = "Given subject" }]))).Single();
        var studentOptions = (await As(session, () => BrataZo.Client.StudentOptions.File_Add([new SelteRia.Model.StudentOptions.SO_File { Name = "exported-given", SOFID = givenOptions!.ID }]))).Single();
        // The later student taken first, so that the options file's own numbering of its students is not the school's.
        foreach (var given in students.Reverse())
            await As(session, () => BrataZo.Client.StudentOptions.Student_Import(studentOptions.ID, [(int)given.ID]));
        // The subject is imported after the students. Both imports go into the student options
        // file that points at exported-given.
        await As(session, () => BrataZo.Client.StudentOptions.Subject_Import(studentOptions.ID, [subject.ID]));
        // The calendar ties the organiser file to the group from 1 February to 10 April this year.
        // The organiser's export date below is 1 February last year, outside that range, which
        // makes its export fail.
        var group = await As(session, () => BrataZo.Client.TimetablesGroups.ArchiveGroup_Add(new SelteRia.Model.TDS_ArchiveGroup { CampusID = Server.CampusId, TermDatesID = Server.TermDatesId, Name = "files_exported" }));
        await As(session, () => BrataZo.Client.Organisers.Calendar_Add(new[] { new SelteRia.Model.Daily.Calendar { CampusID = Server.CampusId, TermDatesID = Server.TermDatesId, ArchiveGroupID = group.ID, DOFID = organiser!.Id, Name = "files_exported", StartDate = new DateTime(DateTime.UtcNow.Year, 2, 1), EndDate = new DateTime(DateTime.UtcNow.Year, 4, 10), UseMonday = true } }));
        // The failing organiser export is queued first. The timetable goes as is, and both options
        // files are queued to be written as V8.
        await As(session, () => IO.ExportEnqueue(new[]
        {
            new SelteRia.Model.ExportQueue.QueuedExportFile { FileId = organiser!.Id, Type = ImportExport.FileType.DOF, SubType = SelteRia.Model.ExportQueue.QueuedExportSubType.TD_CSV, Date = new DateTime(DateTime.UtcNow.Year - 1, 2, 1) },
            new SelteRia.Model.ExportQueue.QueuedExportFile { FileId = tdf!.ID, Type = ImportExport.FileType.TDF, SubType = SelteRia.Model.ExportQueue.QueuedExportSubType.Undefined },
            new SelteRia.Model.ExportQueue.QueuedExportFile { FileId = ownOptions!.ID, Type = ImportExport.FileType.SOF, SubType = SelteRia.Model.ExportQueue.QueuedExportSubType.V8 },
            new SelteRia.Model.ExportQueue.QueuedExportFile { FileId = givenOptions!.ID, Type = ImportExport.FileType.SOF, SubType = SelteRia.Model.ExportQueue.QueuedExportSubType.V8 }
        }));

        // The worker's export job (ScheduledJobs), run in the school's database.
        await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => ExportQueue.ExportQueuedFiles(Server.UserId), Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance);
        // The bundle is found by its timetable file. This time it compiles, because the export job
        // has made its files.
        var bundle = (await As(session, () => IO.GetBundles()))!.Single(b => b.EXPORT_Files.Any(f => f.FileId == tdf!.ID && f.Type == ImportExport.FileType.TDF));
        // CompileExportBundle answers the bundle as ZIP bytes, which are read back in memory.
        using var zip = new ZipArchive(new MemoryStream(await As(session, () => IO.CompileExportBundle(bundle.Id))));

        // The options files come out with the sofx extension and the timetable keeps its name.
        // There is no organiser entry, since its export failed.
        Assert.Equal(new[] { "exported-given.sofx", "exported-own.sofx", "exported.tdf9" }, zip.Entries.Select(e => e.FullName).Order());
        using var exported = new MemoryStream();
        zip.GetEntry("exported.tdf9")!.Open().CopyTo(exported);
        // The exported timetable must be byte for byte the blank file it was added with.
        Assert.Equal(SystemIO.GetBlankTDF9(), exported.ToArray());
        var (ownStudents, ownSubjects) = ReadOptionsFile(zip, "exported-own.sofx");
        var (givenStudents, givenSubjects) = ReadOptionsFile(zip, "exported-given.sofx");
        Assert.Equal(new[] { "EXOWN" }, ownStudents);
        Assert.Equal(new[] { "EXSOWN" }, ownSubjects);
        // exported-own keeps its own student and subject. exported-given holds the imported ones,
        // sorted because they were imported in reverse.
        Assert.Equal(new[] { "EXGIVEN1", "EXGIVEN2" }, givenStudents.Order());
        Assert.Equal(new[] { "EXSGIVEN" }, givenSubjects);
    }

    /// <summary>The students' and subjects' codes of a V8 options file of the bundle, read with the SOF reader.</summary>
    private static (string[] Students, string[] Subjects) ReadOptionsFile(ZipArchive zip, string name)
    {
        // The reader works from a path, so the entry is copied to a temp file with a new Guid for
        // a name. The using closes the file before the adapter opens it.
        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".sofx");
        using (var file = System.IO.File.Create(path)) zip.GetEntry(name)!.Open().CopyTo(file);
        var reader = new SelteRia.FileIO.ReaderWriters.SOFFileReaderWriter(new SelteRia.FileIO.MDBFileAdapter(Server.SchoolId, path, "", Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance), Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance);
        // Only the codes are compared, so the order and keys the reader gives are not part of the
        // test.
        return (reader.ReadStudents().Select(s => s.Code).ToArray(), reader.ReadSubjects().Select(s => s.Code).ToArray());
    }
}
