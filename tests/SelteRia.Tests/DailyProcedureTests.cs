/*
 * Runs the daily organiser's bundle readers in BundleData against a seeded school database that
 * has the stored procedures installed. The DailyProcedureDatabase fixture is built once for the
 * class, and every test's constructor points the session's "Database" value at it. Each test adds
 * rows through DailyProcedureDatabase.Seed and then checks the bundle returned for those IDs. Rows
 * stay in the shared database between tests, and the hall room is filed under archive 20, the ID
 * the first test gives its archive.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Tests;

/// <summary>A seeded school (SeededSchool) with the stored procedures installed as InitialiseSPs installs them.</summary>
public class DailyProcedureDatabase : SeededSchool
{
    /// <summary>
    /// Blocks on the install because a constructor cannot await; it runs once, before any test in
    /// the class.
    /// </summary>
    public DailyProcedureDatabase() : base("daily") =>
        InitialiseSPs.InitialiseSingleSeparatedDB(Database).GetAwaiter().GetResult();
}

public class DailyProcedureTests : IClassFixture<DailyProcedureDatabase>
{
    private readonly DailyProcedureDatabase database;

    public DailyProcedureTests(DailyProcedureDatabase database)
    {
        this.database = database;
        // Set in every constructor because xUnit makes a new test class instance for each test;
        // the bundle calls take no database argument, so the tests rely on this value.
        ZenvaFen.Session.SessionAccess.Set("Database", database.Database);
    }

    [Fact]
    public async Task TimetableBundleBuildsTheLessonDigestOfThePublishedTimetable()
    {
        // Adds one of each row a lesson needs, all with ID 20: person and teacher, archive, day,
        // period, class, archived teacher, room, and a single timetable row that ties them
        // together.
        using (var db = new TDSContext(database.Database))
            DailyProcedureDatabase.Seed(db, d =>
            {
                var now = DateTime.UtcNow;
                d.People.Add(new Person { ID = 20, Title = "Mr", FirstName = "Alan", LastName = "Teacher", Gender = "M", Status = true, CreatedBy = 1, EditedBy = 1, CreatedOn = now, EditedOn = now });
                d.Teachers.Add(new Teacher { TeacherID = 20, PersonID = 20, Code = "ALT", CreatedBy = 1, EditedBy = 1, CreatedOn = now, EditedOn = now });
                d.Archive_TDs.Add(new Archive_TD { ID = 20, SchoolID = DailyProcedureDatabase.SchoolID, StartDate = new DateTime(2026, 1, 27), Comments = "Semester 1", StudentSparefield1 = "", StudentSparefield2 = "", StudentSparefield3 = "", TeacherSparefield1 = "", TeacherSparefield2 = "", TeacherSparefield3 = "" });
                d.Archive_Days.Add(new Archive_Day { ID = 20, Archive_TDID = 20, Code = "MonA", Name = "Monday A", Order = 1 });
                // The period's Order of 3 is what the bundle reports as the lesson's
                // TimeframeOrderNo, as the last assertion checks.
                d.Archive_Periods.Add(new Archive_Period { ID = 20, Archive_TDID = 20, DayID = 20, Code = "1", Name = "Period 1", Order = 3 });
                d.Archive_Classes.Add(new Archive_Class { ID = 20, Archive_TDID = 20, Code = "7MAT1", Name = "Year 7 Maths", SubjectCode = "7MAT", SubjectName = "Maths", Order = 1 });
                d.Archive_Teachers.Add(new Archive_Teacher { ID = 20, Archive_TDID = 20, TeacherID = 20 });
                d.Archive_Rooms.Add(new Archive_Room { ID = 20, Archive_TDID = 20, Code = "R1", Name = "Room 1", Notes = "" });
                d.Archive_Timetables.Add(new Archive_Timetable { ID = 20, Archive_TDID = 20, ClassID = 20, PeriodID = 20, TeacherID = 20, RoomID = 20, GroupRowID = "7MAT1-1" });
            });

        // The bundle is asked for by archive ID 20, for the seeded user.
        var bundle = await BundleData.GetTimetableBundle(20, DailyProcedureDatabase.UserID);

        Assert.Equal("Semester 1", Assert.Single(bundle.Settings).Comments);
        Assert.Equal("MonA", Assert.Single(bundle.Days).Code);
        Assert.Equal("ALT", Assert.Single(bundle.Teachers).Code);
        var lesson = Assert.Single(bundle.Timetable);
        // The lesson comes back with the codes of its day, class, teacher and room in place of the
        // timetable row's IDs.
        Assert.Equal(("MonA", 3, "7MAT1", "ALT", "R1"), (lesson.DayCode, lesson.TimeframeOrderNo, lesson.ClassCode, lesson.TeacherCode, lesson.RoomCode));
    }

    [Fact]
    public async Task RoomBundleHoldsTheCalendarsRoomExtensions()
    {
        using (var db = new TDSContext(database.Database))
            DailyProcedureDatabase.Seed(db, d =>
            {
                var now = DateTime.UtcNow;
                d.DO_Calendars.Add(new DO_Calendar { Id = 50, SchoolID = DailyProcedureDatabase.SchoolID, Name = "Term 3", StartDate = new DateTime(2026, 7, 13), EndDate = new DateTime(2026, 9, 18), CreatedBy = 1, EditedBy = 1, CreatedOn = now, EditedOn = now });
                d.Archive_Rooms.Add(new Archive_Room { ID = 50, Archive_TDID = 20, Code = "HALL", Name = "Hall", Notes = "" });
                // Ties calendar 50 to room 50 with an exam capacity of 120.
                d.DO_RoomExtensions.Add(new DO_RoomExtension { Id = 50, CalendarID = 50, RoomID = 50, ExamCapacity = 120, CreatedBy = 1, EditedBy = 1, CreatedOn = now, EditedOn = now });
            });

        // Asked for by calendar ID 50; the result should hold only this extension, with its room
        // ID and capacity.
        var data = await BundleData.GetBaseRoomDOData(50, DailyProcedureDatabase.UserID);

        var extension = Assert.Single(data.RoomExtensions);
        Assert.Equal((50, 120), (extension.RoomID, extension.ExamCapacity));
    }
}
