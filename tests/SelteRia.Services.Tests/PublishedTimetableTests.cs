/*
 * Integration tests that drive archive groups, publishing, published timetable data and folders
 * through the client against a running server; each test signs in and wraps every client call in
 * that session's auth context with As. Several tests share one archive built once by
 * PublishWithData. That method publishes a blank timetable into a fresh group, links a calendar to
 * the group, and writes one row of each archive kind straight into the school database, and the
 * tests then read those rows back through the service. Tests that need a different set of archive
 * dates build their own group. Direct database contexts seed rows that no service call creates and
 * check the system log after a call.
 */
using Client = BrataZo.Client;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using Primary = SelteRia.DBData.Primary.Model;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Services.Tests;

/// <summary>
/// Archive groups, publishing, a published timetable's data by archive and by calendar, and folders, through 001's
/// TimetablesGroups, TimetablesPublished and Folders clients as BrataZo.Client calls them.
/// </summary>
[Collection("Server")]
public class PublishedTimetableTests
{
    /// <summary>
    /// Runs a client call inside CallContext.CallInAuthContext for the given session, so the
    /// request is made under that signed-in session; every client call in these tests goes through
    /// it.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);
    private static Task As(Guid session, Func<Task> call) => CallContext.CallInAuthContext(session, call);

    /// <summary>
    /// The third of February of the current UTC year, marked as UTC. It is the start date of most
    /// publishes and, through AddCalendar, fixes calendar ranges from Start-2 to Start+60.
    /// </summary>
    private static readonly DateTime Start = DateTime.SpecifyKind(new DateTime(DateTime.UtcNow.Year, 2, 3), DateTimeKind.Utc);
    /// <summary>
    /// Start+7, a date covered by an archive that starts at Start and by its calendar. It is before
    /// Start+30, so in the last test it still falls on the first archive.
    /// </summary>
    private static readonly DateTime During = Start.AddDays(7);

    /// <summary>A timetable published in its own group, the group's calendar, and one row of each kind in its archive.</summary>
    private sealed record Archive(int GroupId, int ArchiveId, int CalendarId, Primary.Archive_Teacher Teacher, Primary.Archive_Student Student,
        Primary.Archive_Class Class, Primary.Archive_ClassGroup ClassGroup, Primary.Archive_Course Course, Primary.Archive_Room Room,
        Primary.Archive_Period Period, Primary.Archive_Day Day, Primary.Archive_Timetable Lesson, Primary.Archive_StudentLesson StudentLesson,
        Primary.Archive_Allocation Allocation, Primary.Archive_YardDuty YardDuty, Primary.Archive_RollClass RollClass);

    /// <summary>
    /// The first test that awaits Value runs PublishWithData, and later tests await the same task,
    /// so the shared archive and its rows are created once per test run. If the setup throws, the
    /// faulted task is cached and every test that uses it fails the same way.
    /// </summary>
    private static readonly Lazy<Task<Archive>> Published = new(PublishWithData);

    /// <summary>
    /// Needs exactly one campus with exactly one term, because Single throws otherwise; the new
    /// group is tied to that campus and term.
    /// </summary>
    private static async Task<TDS_ArchiveGroup> AddGroup(Guid session, string name)
    {
        var campus = (await As(session, () => Client.Campuses.List())).Single();
        return await As(session, () => Client.TimetablesGroups.ArchiveGroup_Add(new TDS_ArchiveGroup { CampusID = campus.ID, TermDatesID = campus.Terms.Single().ID, Name = name }));
    }

    /// <summary>
    /// Reads the group back to take its campus and term IDs, which the ! operator requires to be
    /// set.
    /// </summary>
    private static async Task<int> AddCalendar(Guid session, int groupId, string name)
    {
        var group = await As(session, () => Client.TimetablesGroups.ArchiveGroup_Get(groupId));
        // Publishes a continuous calendar linked to the group that uses all seven weekdays, so any
        // date from Start-2 to Start+60 falls inside it.
        await As(session, () => Client.Organisers.Calendar_Add(new[] { new Calendar
        {
            CampusID = group.CampusID!.Value, TermDatesID = group.TermDatesID!.Value, ArchiveGroupID = groupId, Continuous = true, DOFID = Server.ProcessedOrganiserFileId,
            Initialised = true, IsPublished = true, Name = name, StartDate = Start.AddDays(-2), EndDate = Start.AddDays(60),
            UseMonday = true, UseTuesday = true, UseWednesday = true, UseThursday = true, UseFriday = true, UseSaturday = true, UseSunday = true
        } }));
        // The ID is found by listing calendars and taking the one linked to this group. Single
        // requires the group to have only one calendar, and each caller passes a group it has just
        // created.
        return (await As(session, () => Client.Organisers.Calendar_List())).Single(c => c.ArchiveGroupID == groupId).ID;
    }

    /// <summary>The school's project folder (its projectFolder setting), made when the school has none.</summary>
    private static async Task<int> RootFolderId()
    {
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // The setting value holds the folder ID as text, so int.Parse turns it back into an ID; a
        // non-numeric value would throw.
        var setting = await db.NVPs.FirstOrDefaultAsync(n => n.SchoolID == Server.SchoolId && n.Name == "projectFolder");
        if (setting != null) return int.Parse(setting.Value);
        var now = DateTime.UtcNow;
        var root = new Primary.Folder { SchoolID = Server.SchoolId, Name = "Root", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        // The folder is saved first so the database assigns root.ID before the setting stores it
        // as text; a single save would write the setting with ID 0.
        db.Folders.Add(root);
        await db.SaveChangesAsync();
        db.NVPs.Add(new Primary.NVP { SchoolID = Server.SchoolId, Name = "projectFolder", Value = root.ID.ToString(), CreatedOn = now, EditedOn = now });
        await db.SaveChangesAsync();
        return root.ID;
    }

    /// <summary>
    /// Every publish in these tests sends this compressed blank version 9 timetable. Where an
    /// archive needs content, its rows are added afterwards in the database.
    /// </summary>
    private static byte[] Timetable(string name) => UtilityMethods.CompressByteStream(name, SystemIO.GetBlankTDF9());

    /// <summary>
    /// Publishes first because every archive row needs the archive ID. The calendar is added after
    /// the publish so that it links to a group which already holds the archive.
    /// </summary>
    private static async Task<Archive> PublishWithData()
    {
        var session = await Server.SignIn();
        var group = await AddGroup(session, "Data_group");
        // Publishes at Start with an empty comment; the returned value is the archive ID that
        // every row below refers to.
        int archiveId = await As(session, () => Client.TimetablesPublished.TD_Publish(group.ID, Timetable("data.tdf9"), "data.tdf9", FileVersion.V9, Start, ""));
        int calendarId = await AddCalendar(session, group.ID, "data.dof9");

        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var now = DateTime.UtcNow;
        var person = new Primary.Person { Title = "Mr", FirstName = "Tom", LastName = "Teacher", Gender = "M", Status = true, CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        // A fresh Guid key each run keeps the teacher distinct from those of earlier runs against
        // the same database.
        var teacher = new Primary.Archive_Teacher { Archive_TDID = archiveId, Teacher = new Primary.Teacher { Person = person, Code = "TT", Key = Guid.NewGuid(), CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId } };
        var day = new Primary.Archive_Day { Archive_TDID = archiveId, Code = "Mon", Name = "Monday" };
        var period = new Primary.Archive_Period { Archive_TDID = archiveId, Day = day, Code = "1", Name = "Period 1", StartTime = new TimeSpan(9, 0, 0), EndTime = new TimeSpan(10, 0, 0), Number = 1 };
        var rollClass = new Primary.Archive_RollClass { Archive_TDID = archiveId, Code = "7A", Name = "Year 7 A" };
        var classGroup = new Primary.Archive_ClassGroup { Archive_TDID = archiveId, RollClass = rollClass, RollClassBlock = "A", Periods = 4 };
        var @class = new Primary.Archive_Class { Archive_TDID = archiveId, Code = "7ENG", Name = "English" };
        var room = new Primary.Archive_Room { Archive_TDID = archiveId, Code = "R1", Name = "Room 1", Notes = "" };
        // The course ties together the teacher, room, class and class group, so adding the course
        // also brings those entities into the context.
        var course = new Primary.Archive_Course { Archive_TDID = archiveId, Teacher = teacher, Room = room, Class = @class, ClassGroup = classGroup, GroupRowID = "" };
        var student = new Primary.Archive_Student
        {
            Archive_TDID = archiveId, FamilyName = "Student", FirstName = "Sam", PreferredName = "Sam", MiddleName = "", Code = "S1", BOSCode = "", Gender = "F", RollClass = "7A",
            YearLevel = "7", House = "", HomeGroup = "", WCSet = "", Email = "", StudentID = "S1", Sparefield1 = "", Sparefield2 = "", Sparefield3 = ""
        };
        var studentLesson = new Primary.Archive_StudentLesson { Archive_TDID = archiveId, Student = student, Class = @class, ClassCode = "7ENG", RollClassCode = "7A", LessonType = "" };
        var lesson = new Primary.Archive_Timetable { Archive_TDID = archiveId, RollClass = rollClass, Period = period, Class = @class, Room = room, Teacher = teacher };
        var allocation = new Primary.Archive_Allocation { Archive_TDID = archiveId, Period = period, ClassGroup = classGroup };
        var yardDuty = new Primary.Archive_YardDuty
        {
            Archive_TDID = archiveId, Teacher = teacher, YardDutyArea = new Primary.Archive_YardDutyArea { Archive_TDID = archiveId, Code = "Y1", Name = "Yard" },
            YardDutySession = new Primary.Archive_YardDutySession { Archive_TDID = archiveId, Period = period, Code = "R", Name = "Recess" }
        };
        // Only the root rows are added. EF Core also inserts every new entity reachable through
        // their navigations, such as person, day, period, room, class, class group, roll class,
        // student and the yard duty area and session.
        db.AddRange(course, studentLesson, lesson, allocation, yardDuty);
        db.Add(new Primary.Archive_TeacherUnavailable { Teacher = teacher, Period = period, Reason = "Leave", Unavailable = true });
        // One save assigns database IDs to every new row. The returned record carries these
        // tracked entities, so tests compare the service's results against the stored IDs.
        await db.SaveChangesAsync();
        return new Archive(group.ID, archiveId, calendarId, teacher, student, @class, classGroup, course, room, period, day, lesson, studentLesson, allocation, yardDuty, rollClass);
    }

    // Archive groups

    [Fact]
    public async Task NewArchiveGroup_AddGetAndUpdate()
    {
        var session = await Server.SignIn();
        var campus = (await As(session, () => Client.Campuses.List())).Single();

        // The server supplies a blank group; its name and campus are filled in before adding it.
        // Add returns the stored group with its ID, which Update and Get then use.
        var group = await As(session, () => Client.TimetablesGroups.ArchiveGroup_New());
        group.Name = "Groups_new";
        group.CampusID = campus.ID;
        var added = await As(session, () => Client.TimetablesGroups.ArchiveGroup_Add(group));
        added.Name = "Groups_renamed";
        await As(session, () => Client.TimetablesGroups.ArchiveGroup_Update(added));
        var read = await As(session, () => Client.TimetablesGroups.ArchiveGroup_Get(added.ID));

        Assert.Equal("Groups_renamed", read.Name);
        Assert.Equal(campus.ID, read.CampusID);
    }

    [Fact]
    public async Task RecycleArchiveGroup_TakesItOffTheList_ButNotWhileItHoldsATimetable()
    {
        var session = await Server.SignIn();
        var empty = await AddGroup(session, "Groups_recycle");
        var holding = await AddGroup(session, "Groups_holding");
        // Publishing into this group leaves one timetable linked to it, which is what blocks its
        // recycling below.
        await As(session, () => Client.TimetablesPublished.TD_Publish(holding.ID, Timetable("held.tdf9"), "held.tdf9", FileVersion.V9, Start, ""));

        await As(session, () => Client.TimetablesGroups.ArchiveGroup_Recycle(empty.ID));
        // The refusal comes back as an ApiException whose Response text is checked below.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => Client.TimetablesGroups.ArchiveGroup_Recycle(holding.ID)));
        var groups = await As(session, () => Client.TimetablesGroups.ArchiveGroup_List());

        // The linked-file count confirms that the refused group holds exactly one timetable.
        Assert.Equal(1, await As(session, () => Client.TimetablesGroups.ArchiveGroup_LinkedTdfFileCounts(holding.ID)));
        Assert.Contains("associated with at least one published timetable", refused.Response);
        Assert.DoesNotContain(groups, g => g.ID == empty.ID);
        Assert.Contains(groups, g => g.ID == holding.ID);
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // A successful recycle is logged as a Delete of archive group data that carries the
        // recycled group's ID.
        Assert.True(await db.SystemLogs.AnyAsync(l => l.DataType == (int)SelteRia.Logging.Log.DataType.ArchiveGroup && l.Operation == (int)SelteRia.Logging.Log.Operation.Delete && l.DataID == empty.ID));
    }

    // Publishing

    [Fact]
    public async Task PublishExistingFile_ArchivesACopyInThePublishedFolder()
    {
        var session = await Server.SignIn();
        var group = await AddGroup(session, "Publish_existing");
        int rootId = await RootFolderId();
        var folder = (await As(session, () => Client.Folders.Add(new[] { new NORLAVEX_Folder { Name = "Existing", ParentID = rootId } }))).Single();
        int fileId;
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // The file row is inserted directly with uncompressed blank bytes and placed in a new
            // folder under the root. The publish below identifies it by ID alone.
            var file = new Primary.TDFX { Name = "existing.tdf9", DisplayName = "existing.tdf9", SchoolID = Server.SchoolId, FolderID = folder.ID, Version = (int)FileVersion.V9, FileData = SystemIO.GetBlankTDF9(), CreatedOn = DateTime.UtcNow, CreatedBy = Server.UserId, EditedOn = DateTime.UtcNow, EditedBy = Server.UserId, PublishedBy = Server.UserId };
            db.TDFXes.Add(file);
            await db.SaveChangesAsync();
            fileId = file.ID;
        }

        int id = await As(session, () => Client.TimetablesPublished.TD_PublishExisting(group.ID, new TDS_SystemFileDetails { ID = fileId }, Start, "existing"));
        var archive = await As(session, () => Client.TimetablesPublished.TD_Get(id));

        // The archive points at a different file ID than the source, so publishing an existing
        // file produces a new file record.
        Assert.NotEqual(fileId, archive.TDFID);
        Assert.Equal("existing", archive.Comments);
        Assert.Contains(await As(session, () => Client.TimetablesPublished.TD_ListAll()), f => f.ID == archive.TDFID && f.Comments == "existing");
    }

    [Fact]
    public async Task CurrentArchive_ByGroupAndByCalendar()
    {
        // The shared archive starts at Start and its group has no other archive. During therefore
        // falls on it both by group and by the group's calendar.
        var data = await Published.Value;
        var session = await Server.SignIn();

        var byGroup = await As(session, () => Client.TimetablesPublished.TD_Current(data.GroupId, During));
        var byCalendar = await As(session, () => Client.TimetablesPublished.CurrentArchiveTD(data.CalendarId, During));

        Assert.Equal(data.ArchiveId, byGroup.ID);
        Assert.Equal(data.ArchiveId, byCalendar.ID);
    }

    [Fact]
    public async Task PublishOverwrite_WithANewBuild_IsReadBackAndPublished()
    {
        var session = await Server.SignIn();
        var group = await AddGroup(session, "Publish_new_build");
        // The blank timetable text with one room inserted right after the opening Rooms tag. The
        // room has a fresh MyGuid, so the build differs from the first publish only in that room.
        byte[] build = System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(SystemIO.GetBlankTDF9()).Replace("<Rooms>",
            $"<Rooms><Room><RoomCode>NEW</RoomCode><RoomName>New room</RoomName><RoomSeats>30</RoomSeats><SiteNo>0</SiteNo><RoomNotes></RoomNotes><RoomNo>0</RoomNo><MyGuid>{Guid.NewGuid()}</MyGuid></Room>"));
        int first = await As(session, () => Client.TimetablesPublished.TD_Publish(group.ID, Timetable("build.tdf9"), "build.tdf9", FileVersion.V9, Start, ""));
        // The file ID of the first publish. The overwrite later replaces the content stored under
        // this same ID, as the final checks show.
        int tdfId = (await As(session, () => Client.TimetablesPublished.TD_Get(first))).TDFID;
        // The worker's publish of the file (QueueConsumer), all its steps in the one call, in the school's database.
        Task Publish() => TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => new SelteRia.DataManagers.TDFFileManager(tdfId, true, Server.UserId, null, Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance).Publish());
        int archiveId;
        string stored;
        // This is a process-wide setting. The finally block clears it even when a step throws, so
        // later tests in the collection don't run with it set.
        ZenvaFen.Settings.Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = "true";
        try
        {
            // The file overwritten as the worker leaves it once published.
            await Publish();
            // A worker's manager loaded before the overwrite publishes (and saves itself) after it.
            var loadedBefore = await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => Task.FromResult(new SelteRia.DataManagers.TDFFileManager(tdfId, true, Server.UserId, null, Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance)));
            // Overwrites the file named build.tdf9 in this group with the new build at the same
            // start date, and returns the archive ID whose rooms are checked below.
            archiveId = await As(session, () => Client.TimetablesPublished.TD_PublishOverwrite(group.ID, "build.tdf9", UtilityMethods.CompressByteStream("build.tdf9", build), "build.tdf9", FileVersion.V9, Start, ""));
            // The manager created before the overwrite publishes only now, after the new content
            // has been stored.
            await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, loadedBefore.Publish);
            // GetTDF returns the stored bytes as base64. They are read after the stale publish, so
            // the check below shows whether that publish changed them.
            stored = (await As(session, () => Client.SystemIO.GetTDF(tdfId)))!;
            await Publish();
        }
        finally
        {
            ZenvaFen.Settings.Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = null;
        }

        // The stored content must still equal the new build, so the stale publish did not restore
        // the content it had loaded.
        Assert.Equal(Convert.ToBase64String(build), stored);
        // The archive's only room is NEW, the room in the build, so the archive was rebuilt from
        // the overwritten file.
        Assert.Equal("NEW", Assert.Single(await As(session, () => Client.TimetablesPublished.Rooms_List(archiveId, 0, 10))).Code);
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // The overwrite must have logged an Edit of the file under its ID.
        Assert.True(await db.SystemLogs.AnyAsync(l => l.DataType == (int)SelteRia.Logging.Log.DataType.TDF && l.Operation == (int)SelteRia.Logging.Log.Operation.Edit && l.DataID == tdfId));
    }

    // A published timetable's data, by archive and by calendar

    /// <summary>The archive's one row of a kind: listed by the archive, by the calendar on a date the archive covers, and read by its key.</summary>
    private static async Task Listed<T>(Guid session, Archive data, Func<Archive, Task<ICollection<T>>> byArchive, Func<Archive, Task<ICollection<T>>> byCalendar, Func<Archive, Task<T>>? get, Func<T, int> key, Func<Archive, int> expected)
    {
        // Assert.Single requires the archive to hold exactly one row of this kind within the first
        // page of 10. The key function picks the ID that is compared, and a null get skips the
        // by-key read.
        Assert.Equal(expected(data), key(Assert.Single(await As(session, () => byArchive(data)))));
        Assert.Equal(expected(data), key(Assert.Single(await As(session, () => byCalendar(data)))));
        if (get != null) Assert.Equal(expected(data), key(await As(session, () => get(data))));
    }

    [Fact]
    public async Task PublishedData_EachKindByArchiveByCalendarAndByKey()
    {
        var data = await Published.Value;
        var session = await Server.SignIn();

        // Each kind is listed by archive ID, page 0 of size 10, and by calendar on During.
        // Teachers are compared by the underlying teacher's ID rather than by the archive row's
        // ID.
        await Listed(session, data, d => Client.TimetablesPublished.Teachers_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Teachers_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Teachers_Get(d.Teacher.ID), t => t.TeacherID, d => d.Teacher.TeacherID);
        await Listed(session, data, d => Client.TimetablesPublished.Students_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Students_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Students_Get(d.Student.ID), s => s.ID, d => d.Student.ID);
        await Listed(session, data, d => Client.TimetablesPublished.Classes_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Classes_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Classes_Get(d.Class.ID), c => c.ID, d => d.Class.ID);
        await Listed(session, data, d => Client.TimetablesPublished.ClassGroups_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.ClassGroups_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.ClassGroups_Get(d.ClassGroup.ID), c => c.ID, d => d.ClassGroup.ID);
        await Listed(session, data, d => Client.TimetablesPublished.Courses_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Courses_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Courses_Get(d.Course.ID), c => c.ID, d => d.Course.ID);
        // Rooms are read by code through the calendar instead of by key; R1 is the code
        // PublishWithData gave the room.
        await Listed(session, data, d => Client.TimetablesPublished.Rooms_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Rooms_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Rooms_FromCode_FromCalendar(d.CalendarId, During, "R1"), r => r.ID, d => d.Room.ID);
        await Listed(session, data, d => Client.TimetablesPublished.Periods_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Periods_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Periods_Get(d.Period.ID), p => p.Id, d => d.Period.ID);
        await Listed(session, data, d => Client.TimetablesPublished.Days_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Days_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Days_Get(d.Day.ID), p => p.ID, d => d.Day.ID);
        await Listed(session, data, d => Client.TimetablesPublished.Timetables_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Timetables_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Timetables_Get(d.Lesson.ID), l => l.Id, d => d.Lesson.ID);
        await Listed(session, data, d => Client.TimetablesPublished.StudentLessons_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.StudentLessons_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.StudentLessons_Get(d.StudentLesson.ID), l => l.ID, d => d.StudentLesson.ID);
        await Listed(session, data, d => Client.TimetablesPublished.Allocations_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.Allocations_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.Allocations_Get(d.Allocation.ID), a => a.ID, d => d.Allocation.ID);
        await Listed(session, data, d => Client.TimetablesPublished.YardDuties_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.YardDuties_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.YardDuties_Get(d.YardDuty.ID), y => y.Id, d => d.YardDuty.ID);
        // There is no by-key read here. The shared archive's one unavailability is on the shared
        // period, so its period ID identifies it.
        await Listed(session, data, d => Client.TimetablesPublished.TeacherUnavailables_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.TeacherUnavailables_ListForCalendar(d.CalendarId, During, 0, 10),
            null, u => u.PeriodID, d => d.Period.ID);
        await Listed(session, data, d => Client.TimetablesPublished.RollClasses_List(d.ArchiveId, 0, 10), d => Client.TimetablesPublished.RollClasses_ListForCalendar(d.CalendarId, During, 0, 10),
            d => Client.TimetablesPublished.RollClasses_Get(d.RollClass.ID), r => r.Id, d => d.RollClass.ID);
    }

    [Fact]
    public async Task BaseArchiveData_SpansFromTheLatestArchiveStartedToTheDayBeforeTheNearestLaterOne()
    {
        var session = await Server.SignIn();
        var group = await AddGroup(session, "Span_group");
        // The later of two coming archives is published first.
        foreach (int days in new[] { 0, 10, 40, 30 })
            await As(session, () => Client.TimetablesPublished.TD_Publish(group.ID, Timetable($"span{days}.tdf9"), $"span{days}.tdf9", FileVersion.V9, Start.AddDays(days), ""));
        int calendarId = await AddCalendar(session, group.ID, "span.dof9");

        // For Start+12 the latest archive started on or before it is Start+10. The nearest later
        // start is Start+30, not Start+40, even though the +40 archive was stored first. The span
        // is therefore Start+10 to Start+29.
        var data = await As(session, () => Client.TimetablesPublished.GetBaseArchiveData(calendarId, Start.AddDays(12)));

        Assert.Equal(Start.AddDays(10).Date, data.StartDate!.Value.Date);
        Assert.Equal(Start.AddDays(29).Date, data.EndDate!.Value.Date);
    }

    [Fact]
    public async Task LessonsForADay_AreThatDaysPage()
    {
        var data = await Published.Value;
        var session = await Server.SignIn();
        // The lesson-timetable lookup, which no service operation calls, in the school's database as the server calls it.
        Task<IEnumerable<SelteRia.Model.TDArchive.TDS_TimetablesArchive>> InArchive(string dayCode, int page) =>
            TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => TDArchiveData.GetLessonTimetablesInArchive(data.ArchiveId, dayCode, page, 10, Server.UserId));

        // The archive has one lesson, on its one period, which falls on day Mon. Page 0 of size 10
        // holds that lesson and page 1 is empty.
        Assert.Equal(data.Lesson.ID, Assert.Single(await As(session, () => Client.TimetablesPublished.Timetables_List_ForDay(data.ArchiveId, "Mon", 0, 10))).Id);
        Assert.Empty(await As(session, () => Client.TimetablesPublished.Timetables_List_ForDay(data.ArchiveId, "Mon", 1, 10)));
        Assert.Equal(data.Lesson.ID, Assert.Single(await InArchive("Mon", 0)).ID);
        Assert.Empty(await InArchive("Mon", 1));
        // No lesson falls on Tue, because the archive's only day has code Mon.
        Assert.Empty(await InArchive("Tue", 0));
    }

    [Fact]
    public async Task StudentOrderChange_IsLogged()
    {
        var data = await Published.Value;
        var session = await Server.SignIn();

        // Moving the shared student one place on. The other tests compare only IDs, so the changed
        // Order does not affect them.
        await As(session, () => Client.TimetablesPublished.Students_UpdateOrders(new[] { new SelteRia.Model.TDArchive.TDS_StudentsArchiveOrder { ID = data.Student.ID, Order = data.Student.Order + 1 } }));

        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // The log entry has to name the Order field and the student's archive row ID.
        Assert.True(await db.SystemLogs.AnyAsync(l => l.DataType == (int)SelteRia.Logging.Log.DataType.StudentsArchive && l.Operation == (int)SelteRia.Logging.Log.Operation.Edit
            && l.DataID == data.Student.ID && l.FieldName == "Order"));
    }

    [Fact]
    public async Task TeacherUnavailables_ArePagedInPeriodOrder()
    {
        var session = await Server.SignIn();
        var group = await AddGroup(session, "Unavailables_group");
        int archiveId = await As(session, () => Client.TimetablesPublished.TD_Publish(group.ID, Timetable("unavailables.tdf9"), "unavailables.tdf9", FileVersion.V9, Start, ""));
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var now = DateTime.UtcNow;
        var person = new Primary.Person { Title = "Ms", FirstName = "Una", LastName = "Teacher", Gender = "F", Status = true, CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        var teacher = new Primary.Archive_Teacher { Archive_TDID = archiveId, Teacher = new Primary.Teacher { Person = person, Code = "UT", Key = Guid.NewGuid(), CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId } };
        var day = new Primary.Archive_Day { Archive_TDID = archiveId, Code = "Mon", Name = "Monday" };
        // Two periods on the same day, numbered 1 and 2, running 9:00 to 10:00 and 10:00 to 11:00.
        var periods = new[] { 1, 2 }.Select(n => new Primary.Archive_Period { Archive_TDID = archiveId, Day = day, Code = $"{n}", Name = $"Period {n}", StartTime = new TimeSpan(8 + n, 0, 0), EndTime = new TimeSpan(9 + n, 0, 0), Number = n }).ToArray();
        db.Add(teacher);
        db.AddRange(periods);
        // The periods are saved first so that they have IDs for the descending order below.
        await db.SaveChangesAsync();
        // The later period's row is stored first.
        foreach (var period in periods.OrderByDescending(p => p.ID))
        {
            db.Add(new Primary.Archive_TeacherUnavailable { Teacher = teacher, Period = period, Reason = "Leave", Unavailable = true });
            // A save per row inserts the later period's unavailability before the earlier one's.
            await db.SaveChangesAsync();
        }

        // Pages of size 1. Because the rows were inserted in the opposite order, page 0 holding
        // the lower period shows the list is ordered by period, not by insertion.
        var first = Assert.Single(await As(session, () => Client.TimetablesPublished.TeacherUnavailables_List(archiveId, 0, 1)));
        var second = Assert.Single(await As(session, () => Client.TimetablesPublished.TeacherUnavailables_List(archiveId, 1, 1)));

        Assert.Equal(periods.Min(p => p.ID), first.PeriodID);
        Assert.Equal(periods.Max(p => p.ID), second.PeriodID);
    }

    // Folders

    [Fact]
    public async Task SchoolFolders_RootArchiveRootAndPublished()
    {
        int rootId = await RootFolderId();
        var session = await Server.SignIn();

        // GetRoot has to return the folder that the projectFolder setting points to.
        Assert.Equal(rootId, (await As(session, () => Client.Folders.GetRoot())).ID);
        // The archive root and the published folders each come back as a single-item list,
        // compared with the server's known folder IDs.
        Assert.Equal(Server.PublishedTimetablesFolderId, Assert.Single(await As(session, () => Client.Folders.GetArchiveRoot())).ID);
        Assert.Equal(Server.DailyOrganiserFolderId, Assert.Single(await As(session, () => Client.Folders.GetPublished())).ID);
    }

    [Fact]
    public async Task AddFolder_ThenFindListAndPath()
    {
        int rootId = await RootFolderId();
        var session = await Server.SignIn();
        // The server supplies a blank folder; its name and its parent, the root, are filled in
        // before adding it.
        var folder = await As(session, () => Client.Folders.New());
        folder.Name = "Folders_add";
        folder.ParentID = rootId;

        var added = (await As(session, () => Client.Folders.Add(new[] { folder }))).Single();
        var found = await As(session, () => Client.Folders.Find(rootId, "Folders_add"));
        var listed = await As(session, () => Client.Folders.List(rootId));
        // The folder sits directly under the root, so its path is exactly root then folder.
        var path = await As(session, () => Client.Folders.Path(added.ID));

        Assert.Equal(added.ID, found.ID);
        Assert.Contains(listed, f => f.ID == added.ID);
        Assert.Equal(new[] { rootId, added.ID }, path.Select(f => f.ID));
    }

    [Fact]
    public async Task UpdateFolder_RenamesIt()
    {
        int rootId = await RootFolderId();
        var session = await Server.SignIn();
        var folder = (await As(session, () => Client.Folders.Add(new[] { new NORLAVEX_Folder { Name = "Folders_update", ParentID = rootId } }))).Single();

        folder.Name = "Folders_updated";
        await As(session, () => Client.Folders.Update(new[] { folder }));

        Assert.Equal("Folders_updated", (await As(session, () => Client.Folders.Get(folder.ID))).Name);
    }

    [Fact]
    public async Task RecycleFolder_MovesItIntoTheRecycledFolder()
    {
        int rootId = await RootFolderId();
        // A top-level recycled folder for the school must exist before recycling. It is added only
        // when missing, and the save is then a no-op when nothing was added.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // The school's recycled folder, which recycling moves folders into.
            if (!await db.Folders.AnyAsync(f => f.SchoolID == Server.SchoolId && f.ParentID == null && f.Recycled))
                db.Folders.Add(new Primary.Folder { SchoolID = Server.SchoolId, Name = "Recycled", Recycled = true, CreatedOn = DateTime.UtcNow, CreatedBy = Server.UserId, EditedOn = DateTime.UtcNow, EditedBy = Server.UserId });
            await db.SaveChangesAsync();
        }
        var session = await Server.SignIn();
        var folder = (await As(session, () => Client.Folders.Add(new[] { new NORLAVEX_Folder { Name = "Folders_recycle", ParentID = rootId } }))).Single();

        await As(session, () => Client.Folders.Recycle(folder.ID));
        var recycled = await As(session, () => Client.Folders.Get(folder.ID));

        // Recycling stamps RecycledOn and moves the folder away from the root, so it no longer
        // appears in the root's listing.
        Assert.NotNull(recycled.RecycledOn);
        Assert.NotEqual(rootId, recycled.ParentID);
        Assert.DoesNotContain(await As(session, () => Client.Folders.List(rootId)), f => f.ID == folder.ID);
    }

    [Fact]
    public async Task AnotherSchoolsFolder_IsRefused()
    {
        int folderId;
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            var now = DateTime.UtcNow;
            // The folder is written into this school's database but carries the other school's ID,
            // so only its school ID separates it from this school's folders.
            var folder = new Primary.Folder { SchoolID = Server.OtherSchoolId, Name = "Theirs", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
            db.Folders.Add(folder);
            await db.SaveChangesAsync();
            folderId = folder.ID;
        }
        var session = await Server.SignIn();

        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => Client.Folders.Get(folderId)));

        // The signed-in school's Get is refused with the access message.
        Assert.Contains("You do not have access to the folder", refused.Response);
    }

    [Fact]
    public async Task Publishing_ARefusedDateLeavesNoFile_AnOverwriteReplacesTheArchive_TheCoveringTimetableIsCurrent()
    {
        var session = await Server.SignIn();
        var group = await AddGroup(session, "Publish_current");
        // The first archive starts at Start and the second at Start+30, so the group's dates from
        // Start onwards are split between them.
        await As(session, () => Client.TimetablesPublished.TD_Publish(group.ID, Timetable("term.tdf9"), "term.tdf9", FileVersion.V9, Start, ""));
        int second = await As(session, () => Client.TimetablesPublished.TD_Publish(group.ID, Timetable("later.tdf9"), "later.tdf9", FileVersion.V9, Start.AddDays(30), ""));

        // A second publish at the same start date in the same group is refused.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => Client.TimetablesPublished.TD_Publish(group.ID, Timetable("refused.tdf9"), "refused.tdf9", FileVersion.V9, Start, "")));
        // An empty overwrite name is no overwrite.
        var emptyName = await Assert.ThrowsAsync<ApiException>(() => As(session, () => Client.TimetablesPublished.TD_PublishOverwrite(group.ID, "", Timetable("refused.tdf9"), "refused.tdf9", FileVersion.V9, Start, "")));
        // Overwriting by the existing name at Start replaces the first archive, with the comment
        // again.
        int overwritten = await As(session, () => Client.TimetablesPublished.TD_PublishOverwrite(group.ID, "term.tdf9", Timetable("term.tdf9"), "term.tdf9", FileVersion.V9, Start, "again"));

        Assert.Contains("There is already a published timetable", refused.Response);
        Assert.Contains("There is already a published timetable", emptyName.Response);
        // The refused publish leaves no file behind in the published list.
        Assert.DoesNotContain(await As(session, () => Client.TimetablesPublished.TD_ListAll()), f => f.Name == "refused.tdf9");
        // Still two archives, so the overwrite replaced the first one rather than adding a third.
        Assert.Equal(2, (await As(session, () => Client.TimetablesPublished.TD_ListForGroup(group.ID, 0, 10))).Count);
        // During (Start+7) falls on the overwritten archive. Start+35 falls on the one that
        // started at Start+30.
        Assert.Equal(overwritten, (await As(session, () => Client.TimetablesPublished.TD_Current(group.ID, During))).ID);
        Assert.Equal(second, (await As(session, () => Client.TimetablesPublished.TD_Current(group.ID, Start.AddDays(35)))).ID);
    }
}
