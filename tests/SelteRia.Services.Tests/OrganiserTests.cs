/*
 * Integration tests that drive the daily organiser's client calls against a running server. Each
 * test signs in and runs every client call through As, so the call carries that session's auth
 * context. Most tests build their calendar with NewCalendar, which can first publish a timetable
 * of a chosen number of days into the calendar's archive group. Where the client cannot set up the
 * needed state, a test writes straight to the school database through TDSContext. Examples are a
 * processed timetable's days, archived rooms and lessons, or another school's calendar and rows
 * seeded by SeedAnotherSchoolsCalendar. Refusal tests expect an ApiException whose response names
 * the kind of record the server refused.
 */
using BrataZo.Services;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.Daily;
using ZenvaFen;
using Primary = SelteRia.DBData.Primary.Model;

namespace SelteRia.Services.Tests;

/// <summary>
/// The daily organiser's jobs through 001's Organisers and OrganiserExt client methods, each on a calendar of its own
/// over the fixture's processed organiser file.
/// </summary>
[Collection("Server")]
public class OrganiserTests
{
    /// <summary>
    /// Midnight on 3 February of the current year, which falls inside every calendar NewCalendar
    /// makes (1 February to 10 April of that year). Dates derived from it, such as Day.AddDays(11)
    /// on 14 February, therefore stay in range. Assertions compare it with the .Date of returned
    /// values, so any time part the server adds to a date does not matter.
    /// </summary>
    private static readonly DateTime Day = new(DateTime.UtcNow.Year, 2, 3);

    /// <summary>
    /// Runs a client call as the given session. The client methods here take no session argument,
    /// so the caller's identity reaches the server only through this auth context.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);
    /// <summary>
    /// Overload for calls with no result. It wraps the call in a lambda that awaits it and returns
    /// 0, so it goes through the same generic CallInAuthContext as As&lt;T&gt;, and the 0 is
    /// discarded. An exception thrown by the call surfaces from the await, which is what the
    /// Assert.ThrowsAsync refusal tests below rely on.
    /// </summary>
    private static Task As(Guid session, Func<Task> call) => CallContext.CallInAuthContext(session, async () => { await call(); return 0; });

    /// <summary>
    /// Signs in and makes an archive group on campus 1 with term dates 1. It then optionally
    /// publishes a timetable of timetableDays days into that group, and last adds a calendar over
    /// the fixture's processed organiser file. The timetable goes in before the calendar, so the
    /// group already holds it when the calendar is created. With the default 0, no timetable is
    /// linked at all.
    /// </summary>
    private static async Task<(Guid session, Calendar calendar)> NewCalendar(string name, int timetableDays = 0)
    {
        var session = await Server.SignIn();
        var group = await As(session, () => BrataZo.Client.TimetablesGroups.ArchiveGroup_Add(new TDS_ArchiveGroup { CampusID = 1, TermDatesID = 1, Name = name }));
        if (timetableDays > 0) await LinkTimetable(session, group.ID, timetableDays);
        var added = await As(session, () => BrataZo.Client.Organisers.Calendar_Add(new[] { new Calendar
        {
            // Weekdays only, from 1 February to 10 April of Day's year, flagged continuous,
            // initialised and published from the start.
            CampusID = 1, TermDatesID = 1, ArchiveGroupID = group.ID, Continuous = true, DOFID = Server.ProcessedOrganiserFileId, Initialised = true,
            IsPublished = true, Name = name, StartDate = new DateTime(Day.Year, 2, 1), EndDate = new DateTime(Day.Year, 4, 10),
            UseMonday = true, UseTuesday = true, UseWednesday = true, UseThursday = true, UseFriday = true
        } }));
        // Single also checks that the add returned exactly one calendar. Its ID is the key every
        // later call of the test uses.
        return (session, added.Single());
    }

    /// <summary>Another school's calendar and the rows <paramref name="add"/> hangs on it, the keys checked off while seeding, as the fixture seeds.</summary>
    private static Primary.DO_Calendar SeedAnotherSchoolsCalendar(Action<TDSContext, Primary.DO_Calendar>? add = null)
    {
        // Writes straight to the school's database rather than through the client, since the
        // client calls refuse another school's rows, as the refusal tests below expect.
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // Opened explicitly so that EF Core keeps this one connection open for the life of the
        // context. The session setting on the next line holds per connection, and both SaveChanges
        // calls must run under it.
        db.Database.OpenConnection();
        // PostgreSQL's replica role stops ordinary triggers, including those that enforce foreign
        // keys, from firing on this connection.
        db.Database.ExecuteSqlRaw("SET session_replication_role = replica");
        var now = DateTime.UtcNow;
        // Dated Day to a week later, with the fixture's other school as owner and the fixture user
        // in the audit fields.
        var other = new Primary.DO_Calendar { SchoolID = Server.OtherSchoolId, Name = "theirs", StartDate = Day, EndDate = Day.AddDays(7), CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        db.DO_Calendars.Add(other);
        // The first save gives the calendar its generated Id before the callback runs, so add can
        // set foreign keys from other.Id, as the reason relocation test does.
        db.SaveChanges();
        add?.Invoke(db, other);
        // The second save writes whatever the callback attached, and with no callback there is
        // nothing left to save. The returned entity keeps its Id readable after the context is
        // disposed.
        db.SaveChanges();
        return other;
    }

    /// <summary>
    /// One calendar through its whole life: listed, renamed, copied, published, and its copy
    /// deleted. The list entry is captured before the rename. The first assertion only checks that
    /// the listing reports the same published flag as the added calendar. Calendar_Published is
    /// expected to return the ID of the calendar just published.
    /// </summary>
    [Fact]
    public async Task Calendar_AddUpdateCopyPublishDelete()
    {
        var (session, calendar) = await NewCalendar("calendars");

        // The calendar is found by ID in the full list, as calendars made by other tests may be
        // listed too.
        var listed = (await As(session, () => BrataZo.Client.Organisers.Calendar_List())).Single(c => c.ID == calendar.ID);
        calendar.Name = "calendars renamed";
        await As(session, () => BrataZo.Client.Organisers.Calendar_Update(new[] { calendar }));
        var copy = await As(session, () => BrataZo.Client.Organisers.Calendar_Copy(calendar.ID, "calendars copy"));
        Assert.True(await As(session, () => BrataZo.Client.Organisers.Calendar_Publish(calendar.ID)));
        int published = await As(session, () => BrataZo.Client.Organisers.Calendar_Published());
        await As(session, () => BrataZo.Client.Organisers.Calendar_Delete(copy.ID));

        Assert.Equal(listed.IsPublished, calendar.IsPublished);
        Assert.Equal("calendars renamed", (await As(session, () => BrataZo.Client.Organisers.Calendar_Get(calendar.ID))).Name);
        Assert.NotEqual(calendar.ID, copy.ID);
        Assert.Equal(calendar.ID, published);
        // Deleting the copy leaves the original in place, and Calendar_Get of the deleted copy's
        // ID returns null rather than throwing.
        Assert.Null(await As(session, () => BrataZo.Client.Organisers.Calendar_Get(copy.ID)));
    }

    /// <summary>
    /// A term five years before Day's year is created with no date ranges, so the group's term has
    /// none. DOCalendarArchiveList must still return the calendar with its group's name filled in.
    /// </summary>
    [Fact]
    public async Task ArchiveList_OfAGroupWhoseTermHasNoRangesYet_NamesTheGroup()
    {
        var session = await Server.SignIn();
        // Assert.Single both checks that the add returned one term and unwraps it for its ID.
        var term = Assert.Single(await As(session, () => BrataZo.Client.TermDates.Add([new Primary.TermDates { CampusID = Server.CampusId, Year = Day.Year - 5 }])));
        var group = await As(session, () => BrataZo.Client.TimetablesGroups.ArchiveGroup_Add(new TDS_ArchiveGroup { CampusID = Server.CampusId, TermDatesID = term.ID, Name = "term without ranges" }));
        var calendar = (await As(session, () => BrataZo.Client.Organisers.Calendar_Add(new[] { new Calendar
        {
            CampusID = Server.CampusId, TermDatesID = term.ID, ArchiveGroupID = group.ID, DOFID = Server.ProcessedOrganiserFileId, Name = "term without ranges",
            StartDate = new DateTime(Day.Year, 2, 1), EndDate = new DateTime(Day.Year, 4, 10), UseMonday = true
        } }))).Single();

        var listed = await As(session, () => BrataZo.Client.Organisers.DOCalendarArchiveList());

        Assert.Equal("term without ranges", Assert.Single(listed, c => c.ID == calendar.ID).GroupName);
    }

    /// <summary>
    /// A timetable published into the archive group, as the background worker leaves it once processed (its file's
    /// status normal, nothing left to publish), with days of order 1 to dayCount.
    /// </summary>
    private static async Task LinkTimetable(Guid session, int archiveGroupId, int dayCount)
    {
        // Named after the group ID, so each group's file has its own name; for group 42 it is
        // timetable42.tdf9.
        string name = $"timetable{archiveGroupId}.tdf9";
        // A blank V9 timetable compressed under that name is uploaded. The days the tests rely on
        // are added to the archive directly below, not read from the file.
        byte[] data = UtilityMethods.CompressByteStream(name, SelteRia.Business.SystemIO.GetBlankTDF9());
        // Publishes into the group dated 1 February of Day's year, the calendars' start date. The
        // returned value is used as the new archive's ID.
        int archiveId = await As(session, () => BrataZo.Client.TimetablesPublished.TD_Publish(archiveGroupId, data, name, TDS_SystemFileDetails.FileVersion.V9, new DateTime(Day.Year, 2, 1), ""));
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // Finds the stored timetable file through the archive row's TDFID. Both Single calls throw
        // unless the publish left exactly one matching row.
        var file = db.TDFXes.Single(f => f.ID == db.Archive_TDs.Single(a => a.ID == archiveId).TDFID);
        (file.Status, file.NeedsPublish) = ((int)Stateful.CurrentStatus.Normal, false);
        // One Archive_Day per day order. For dayCount 2 the archive gets D1 "Day 1" with order 1
        // and D2 "Day 2" with order 2. The room change test's lesson digests refer to those codes.
        for (int order = 1; order <= dayCount; order++)
            db.Archive_Days.Add(new Primary.Archive_Day { Archive_TDID = archiveId, Code = "D" + order, Name = "Day " + order, Order = order });
        // One save writes the file's status change and all the days together.
        db.SaveChanges();
    }

    /// <summary>
    /// A day edit of type 4 sets Day to day order 2, which the two-day timetable linked by
    /// NewCalendar provides. GetCalendarDays must then report order 2 for Day.
    /// </summary>
    [Fact]
    public async Task DayEdits_AndTheCalendarsDays()
    {
        var (session, calendar) = await NewCalendar("day edits", timetableDays: 2);

        await As(session, () => BrataZo.Client.Organisers.CalendarDayEdit_Add(calendar.ID, new[] { new CalendarDayEdit { CalendarID = calendar.ID, Date = Day, DayOrderNo = 2, Type = 4 } }));
        var edits = await As(session, () => BrataZo.Client.Organisers.CalendarDayEdit_ListForCalendar(calendar.ID));
        var days = await As(session, () => BrataZo.Client.Organisers.GetCalendarDays(calendar.ID));

        var edit = Assert.Single(edits);
        Assert.Equal((Day, 2), (edit.Date.Date, edit.DayOrderNo));
        Assert.Equal(2, days.Single(d => d.Date.Date == Day).DayOrderNo);
    }

    /// <summary>
    /// Adds, updates and deletes two day edits through the batch OrganiserExt calls, then checks
    /// the log. The count must rise by exactly 2 on adding. Each edit must then have one entry
    /// containing "changed from" and one ending "was deleted", so neither the batch update nor the
    /// batch delete logs an edit twice.
    /// </summary>
    [Fact]
    public async Task DayEdits_AddedUpdatedAndDeletedTogether_AreEachLoggedOnce()
    {
        var (session, calendar) = await NewCalendar("logged day edits");
        // Counted before adding because the day edit log also holds other tests' entries, so only
        // the difference is asserted.
        int before = await As(session, () => BrataZo.Client.Logs.CountLogData(BrataZo.Services.DataType.CalendarDayEdit));

        // Edits on Day + 10 and Day + 11, that is 13 and 14 February, both with day order 1.
        var added = await As(session, () => BrataZo.Client.OrganiserExt.CalendarDayEdits_Add(calendar.ID, new[] { 10, 11 }.Select(d => new CalendarDayEdit { CalendarID = calendar.ID, Date = Day.AddDays(d), DayOrderNo = 1, Type = 4 }).ToArray()));
        int afterAdding = await As(session, () => BrataZo.Client.Logs.CountLogData(BrataZo.Services.DataType.CalendarDayEdit));
        // Moving each returned edit to order 2 gives the update a real change for the log to
        // record.
        foreach (var edit in added)
            edit.DayOrderNo = 2;
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarDayEdits_Update(calendar.ID, added));
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarDayEdits_Delete(calendar.ID, added.Select(e => e.ID)));
        // The assertions match entries by each edit's DataID, so other tests' day edit entries in
        // the same log do not affect them.
        var log = await As(session, () => BrataZo.Client.Logs.GetLogData(BrataZo.Services.DataType.CalendarDayEdit, 0, 50));

        Assert.Equal(2, afterAdding - before);
        Assert.All(added, edit => Assert.Single(log, e => e.DataID == edit.ID && e.Message.Contains("changed from")));
        Assert.All(added, edit => Assert.Single(log, e => e.DataID == edit.ID && e.Message.EndsWith("was deleted")));
    }

    /// <summary>
    /// Publishes an organiser file for the calendar the way the desktop service does, then checks
    /// the result. The calendar's first day must be its start date, its cycle must start there, and
    /// the publish must leave exactly one day edit on that date, with type 1 and day order 1.
    /// </summary>
    [Fact]
    public async Task DefaultCycleStart_OfAPublishedOrganiser_StartsTheCalendarOnItsFirstDay()
    {
        var (session, calendar) = await NewCalendar("first day", timetableDays: 2);
        // The calendar's organiser file, uploaded to the daily organiser folder as the desktop app publishes it; every day
        // of the week in use in its settings, so that the calendar's start date is one of its days.
        byte[] data = System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(SelteRia.Business.SystemIO.GetBlankDOF9())
            .Replace("<UseSunday>false", "<UseSunday>true").Replace("<UseSaturday>false", "<UseSaturday>true"));
        // AddDOF returns the stored file's details. Its Id becomes the calendar's DOFID, and the
        // update reaches the server before publishing, so the calendar is tied to the file being
        // published.
        var file = await As(session, () => BrataZo.Client.SystemIO.AddDOF(Server.DailyOrganiserFolderId, data, "first day.dof9", TDS_SystemFileDetails.FileVersion.V9));
        // The ! asserts that AddDOF returned a file; a null would fail here at .Id.
        calendar.DOFID = file!.Id;
        await As(session, () => BrataZo.Client.Organisers.Calendar_Update(new[] { calendar }));

        // The worker's publish of the file (QueueConsumer), all its steps in the one call, in the school's database.
        ZenvaFen.Settings.Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = "true";
        // The publishing flag set just above is a process-wide setting. The finally below clears
        // it even when Publish throws, so later tests never run with desktop publishing switched
        // on.
        try
        {
            // Runs the file manager's publish directly, inside a context bound to the school's
            // database, as the fixture user. A null logger discards its log output.
            await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => new SelteRia.DataManagers.DOFFileManager(file.Id, true, Server.UserId, null, Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance).Publish());
        }
        finally
        {
            ZenvaFen.Settings.Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = null;
        }
        // Sorted by date, so First is the earliest calendar day returned.
        var first = (await As(session, () => BrataZo.Client.Organisers.GetCalendarDays(calendar.ID))).OrderBy(d => d.Date).First();

        Assert.Equal(calendar.StartDate.Date, first.Date.Date);
        Assert.Equal(calendar.StartDate.Date, first.CycleStart.Date);
        // Single also proves the publish added one day edit and no more.
        var cycleStart = Assert.Single(await As(session, () => BrataZo.Client.Organisers.CalendarDayEdit_ListForCalendar(calendar.ID)));
        Assert.Equal((calendar.StartDate.Date, 1, 1), (cycleStart.Date.Date, cycleStart.Type, cycleStart.DayOrderNo));
    }

    /// <summary>
    /// Builds an activity with one day and one teacher, room, roll class and timeframe, then reads
    /// them back as one bundle. It then exercises teacher-room links: three are added for the day,
    /// each is recycled, and all are deleted. The log must show one deletion per link.
    /// </summary>
    [Fact]
    public async Task Activity_WithItsDayTeacherRoomRollClassAndTimeframe()
    {
        var (session, calendar) = await NewCalendar("activities");

        var activity = (await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivity_Add(new[] { new CalendarActivity { CalendarID = calendar.ID, Code = "EXC", Name = "Excursion" } }))).Single();
        var day = (await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityDay_Add(new[] { new CalendarActivityDay { CalendarActivityID = activity.ID, Date = Day } }))).Single();
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityTeacher_Add(new[] { new CalendarActivityTeacher { CalendarActivityDayID = day.ID, TeacherCode = "TT" } }));
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityRoom_Add(new[] { new CalendarActivityRoom { CalendarActivityDayID = day.ID, RoomCode = "R1" } }));
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityRollClass_Add(new[] { new CalendarActivityRollClass { CalendarActivityID = activity.ID, RollClassCode = "7A" } }));
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityTimeframe_Add(new[] { new CalendarActivityTimeframe { CalendarActivityDayID = day.ID, TimeframeOrderNo = 3 } }));
        // Read before any links are added, so each list in the bundle holds exactly the one row
        // made above.
        var bundle = await As(session, () => BrataZo.Client.Organisers.GetCalendarActivityData(calendar.ID));
        // Teacher-room links of the day, recycled, then deleted: one through Organisers, two together through OrganiserExt.
        int[] links = (await As(session, () => BrataZo.Client.Organisers.CalendarActivityTeacherRoomLink_Add(new[] { "R1", "R2", "R3" }.Select(r => new CalendarActivityTeacherRoomLink { CalendarActivityDayID = day.ID, TeacherCode = "TT", RoomCode = r }).ToArray()))).Select(l => l.ID).ToArray();
        // Each link is recycled, one call at a time, before any of them is deleted.
        foreach (int link in links)
            await As(session, () => BrataZo.Client.Organisers.CalendarActivityTeacherRoomLink_Recycle(link));
        // links[0] goes through the single Organisers delete. links[1..] is the range holding
        // links[1] and links[2], which go together to the OrganiserExt batch delete, so both
        // delete paths are used.
        await As(session, () => BrataZo.Client.Organisers.CalendarActivityTeacherRoomLink_Delete(links[0]));
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityTeacherRoomLink_Delete(links[1..]));

        // With all three links deleted, listing the calendar's links returns none.
        Assert.Empty(await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityTeacherRoomLink_List(calendar.ID)));
        var log = await As(session, () => BrataZo.Client.Logs.GetLogData(BrataZo.Services.DataType.CalendarActivityTeacherRoomLink, 0, 50));
        // Each link must have exactly one log entry that is both for its DataID and marked
        // IsDeleted, whichever delete call removed it.
        Assert.All(links, link => Assert.Single(log, e => e.IsDeleted && e.DataID == link));
        Assert.Equal("EXC", Assert.Single(bundle.CalendarActivities).Code);
        Assert.Equal(day.ID, Assert.Single(bundle.CalendarActivityDays).ID);
        Assert.Equal("TT", Assert.Single(bundle.CalendarActivityTeachers).TeacherCode);
        Assert.Equal("R1", Assert.Single(bundle.CalendarActivityRooms).RoomCode);
        Assert.Equal("7A", Assert.Single(bundle.CalendarActivityRollClasses).RollClassCode);
        Assert.Equal(3, Assert.Single(bundle.CalendarActivityTimeframes).TimeframeOrderNo);
    }

    /// <summary>
    /// Two activity days, Day and the day after, each with its own teacher: T1 on Day and T2 on Day
    /// + 1.
    /// </summary>
    [Fact]
    public async Task ActivityTeachers_ForADateOrARange_AreThoseOfItsDaysOnly()
    {
        var (session, calendar) = await NewCalendar("teachers by date");
        var activity = (await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivity_Add(new[] { new CalendarActivity { CalendarID = calendar.ID, Code = "CMP", Name = "Camp" } }))).Single();
        var days = await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityDay_Add(new[] { 0, 1 }.Select(d => new CalendarActivityDay { CalendarActivityID = activity.ID, Date = Day.AddDays(d) }).ToArray()));
        // The teacher code is chosen by comparing each returned day's date with Day, so T1 lands
        // on Day's row whatever order the days come back in.
        await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityTeacher_Add(days.Select(d => new CalendarActivityTeacher { CalendarActivityDayID = d.ID, TeacherCode = d.Date.Date == Day ? "T1" : "T2" }).ToArray()));

        // Calls the business layer directly, inside a context bound to the school's database and
        // passing the fixture user, instead of going through the client. The single-date overload
        // for Day must return only T1.
        var onTheDay = await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => SelteRia.Business.DailyOrganiser.CalendarActivityTeacherData.GetCalendarActivityTeacher_ListForCalendar(calendar.ID, Day, Server.UserId));
        // The range from Day + 1 to Day + 5 covers only the second activity day, so only T2 is
        // expected, and Day itself, one day before the range, is left out.
        var inTheRange = await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => SelteRia.Business.DailyOrganiser.CalendarActivityTeacherData.GetCalendarActivityTeacher_ListForCalendar(calendar.ID, Day.AddDays(1), Day.AddDays(5), Server.UserId));

        Assert.Equal("T1", Assert.Single(onTheDay).TeacherCode);
        Assert.Equal("T2", Assert.Single(inTheRange).TeacherCode);
    }

    /// <summary>
    /// BulkSave of an activity with no days and no roll classes must still store it. Listing the
    /// calendar afterwards shows it as the only activity.
    /// </summary>
    [Fact]
    public async Task Activity_BulkSavedWithoutDaysOrRollClasses()
    {
        var (session, calendar) = await NewCalendar("bulk save");

        await As(session, () => BrataZo.Client.Organisers.CalendarActivity_BulkSave(new CalendarActivity { CalendarID = calendar.ID, Code = "BLK", Name = "Bulk" }));

        Assert.Equal("BLK", Assert.Single(await As(session, () => BrataZo.Client.Organisers.CalendarActivity_List(calendar.ID))).Code);
    }

    /// <summary>
    /// Shared setup for the absence, replacement and file data tests. It adds a SICK reason to the
    /// calendar and one absence under it for teacher AB on Day at timeframe 1, then returns the
    /// stored absence.
    /// </summary>
    private static async Task<TeacherAbsence> Absence(Guid session, Calendar calendar)
    {
        var reason = (await As(session, () => BrataZo.Client.Organisers.TeacherAbsenceReason_Add(new[] { new TeacherAbsenceReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "SICK", Name = "Sick" } }))).Single();
        return (await As(session, () => BrataZo.Client.Organisers.TeacherAbsence_Add(new[] { new TeacherAbsence { CalendarID = calendar.ID, Date = Day, TimeframeOrderNo = 1, TeacherCode = "AB", TeacherAbsenceReasonID = reason.ID } }))).Single();
    }

    [Fact]
    public async Task TeacherAbsence_AddThenList()
    {
        var (session, calendar) = await NewCalendar("absences");

        var absence = await Absence(session, calendar);
        var listed = await As(session, () => BrataZo.Client.Organisers.TeacherAbsence_List(calendar.ID, Day));

        // Single with a predicate needs exactly one AB absence on Day, and it must be the one just
        // added.
        Assert.Equal(absence.ID, Assert.Single(listed, a => a.TeacherCode == "AB").ID);
    }

    /// <summary>
    /// An absence flagged all day with TimeframeIndexes 6 must keep both values when listed back
    /// for Day.
    /// </summary>
    [Fact]
    public async Task TeacherAbsence_AllDay_IsListedAllDay()
    {
        var (session, calendar) = await NewCalendar("all-day absences");
        var reason = (await As(session, () => BrataZo.Client.Organisers.TeacherAbsenceReason_Add(new[] { new TeacherAbsenceReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "SICK", Name = "Sick" } }))).Single();

        await As(session, () => BrataZo.Client.Organisers.TeacherAbsence_Add(new[] { new TeacherAbsence { CalendarID = calendar.ID, Date = Day, TimeframeOrderNo = 1, TeacherCode = "AD", TeacherAbsenceReasonID = reason.ID, AllDay = true, TimeframeIndexes = 6 } }));
        var listed = Assert.Single(await As(session, () => BrataZo.Client.Organisers.TeacherAbsence_List(calendar.ID, Day)), a => a.TeacherCode == "AD");

        Assert.Equal((true, 6L), (listed.AllDay, listed.TimeframeIndexes));
    }

    /// <summary>
    /// Deleting reason OLD with NEW as its relocation target must repoint the activity that used
    /// OLD so that it uses NEW.
    /// </summary>
    [Fact]
    public async Task AbsenceReason_DeletedWithARelocation_MovesTheActivitiesUsingIt()
    {
        var (session, calendar) = await NewCalendar("absence reasons");
        var reasons = await As(session, () => BrataZo.Client.Organisers.TeacherAbsenceReason_Add(new[] { "OLD", "NEW" }.Select(c => new TeacherAbsenceReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = c, Name = c }).ToArray()));
        // Both IDs are found by code, so the test does not rely on the order in which the add
        // returns the reasons.
        var (old, relocated) = (reasons.Single(r => r.Code == "OLD").ID, reasons.Single(r => r.Code == "NEW").ID);
        var activity = (await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivity_Add(new[] { new CalendarActivity { CalendarID = calendar.ID, Code = "PD", Name = "Training", TeacherAbsenceReasonID = old } }))).Single();

        await As(session, () => BrataZo.Client.Organisers.TeacherAbsenceReason_Delete(old, relocated));

        Assert.Equal(relocated, (await As(session, () => BrataZo.Client.Organisers.CalendarActivity_Get(activity.ID))).TeacherAbsenceReasonID);
    }

    /// <summary>
    /// Relocating the calendar's own room availability and cancellation reasons onto another
    /// school's reasons is tried in five ways. This covers reallocate and delete-with-relocation
    /// for each kind of reason, plus the batch OrganiserExt delete. Every call must be refused with
    /// an access message.
    /// </summary>
    [Fact]
    public async Task ReasonRelocation_OntoAnotherSchoolsReason_IsRefused()
    {
        var (session, calendar) = await NewCalendar("foreign relocations");
        var room = (await As(session, () => BrataZo.Client.Organisers.RoomAvailabilityReason_Add(new[] { new RoomAvailabilityReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "OURS", Name = "Ours" } }))).Single();
        var cancellation = (await As(session, () => BrataZo.Client.Organisers.CancellationReason_Add(new[] { new CancellationReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "OURS", Name = "Ours" } }))).Single();
        var now = DateTime.UtcNow;
        // The other school's reasons are built here, but they are saved, and get their Ids, only
        // when the seeding callback's save runs.
        var theirRoom = new Primary.DO_RoomAvailabilityReason { SchoolID = Server.OtherSchoolId, Code = "THEIRS", Name = "Theirs", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        var theirCancellation = new Primary.DO_CancellationReason { SchoolID = Server.OtherSchoolId, Code = "THEIRS", Name = "Theirs", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        SeedAnotherSchoolsCalendar((db, other) =>
        {
            (theirRoom.CalendarID, theirCancellation.CalendarID) = (other.Id, other.Id);
            // The calendar IDs are set inside the callback, because the other school's calendar
            // has an Id only after the first save in SeedAnotherSchoolsCalendar.
            db.DO_RoomAvailabilityReasons.Add(theirRoom);
            db.DO_CancellationReasons.Add(theirCancellation);
        });

        // Each lambda is run in turn through As and must throw ApiException. The lambdas read
        // theirRoom.Id and theirCancellation.Id only when they run, after seeding has filled them
        // in.
        foreach (var relocation in new Func<Task>[]
        {
            () => BrataZo.Client.Organisers.RoomAvailabilityReason_Reallocate(room.ID, theirRoom.Id),
            () => BrataZo.Client.Organisers.RoomAvailabilityReason_Delete(room.ID, theirRoom.Id),
            () => BrataZo.Client.Organisers.CancellationReason_Reallocate(cancellation.ID, theirCancellation.Id),
            () => BrataZo.Client.Organisers.CancellationReason_Delete(cancellation.ID, theirCancellation.Id),
            () => BrataZo.Client.OrganiserExt.CancellationReason_Delete(new[] { cancellation.ID }, theirCancellation.Id),
        })
            Assert.Contains("You do not have access to the", (await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, relocation))).Response);
    }

    /// <summary>
    /// Adding an absence to another school's calendar, even with this school's own reason, must be
    /// refused with the calendars access message.
    /// </summary>
    [Fact]
    public async Task TeacherAbsence_OnAnotherSchoolsCalendar_IsRefused()
    {
        var (session, calendar) = await NewCalendar("foreign absences");
        var reason = (await As(session, () => BrataZo.Client.Organisers.TeacherAbsenceReason_Add(new[] { new TeacherAbsenceReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "SICK", Name = "Sick" } }))).Single();
        int calendarId = SeedAnotherSchoolsCalendar().Id;

        var refused = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.Organisers.TeacherAbsence_Add(new[] { new TeacherAbsence { CalendarID = calendarId, Date = Day, TimeframeOrderNo = 1, TeacherCode = "AB", TeacherAbsenceReasonID = reason.ID } })));

        Assert.Contains("You do not have access to the calendars", refused.Response);
    }

    /// <summary>
    /// A replacement for the shared absence starts with no teacher. The assign calls then set
    /// teacher RT, count 0.5 and note "cover", and a fresh Get of the replacement must carry all
    /// three.
    /// </summary>
    [Fact]
    public async Task Replacement_AssignedAndCounted()
    {
        var (session, calendar) = await NewCalendar("replacements");
        var absence = await Absence(session, calendar);
        var replacement = (await As(session, () => BrataZo.Client.Organisers.TeacherReplacement_Add(new[] { new TeacherReplacement { CalendarID = calendar.ID, Date = Day, TimeframeOrderNo = 1, TeacherAbsenceID = absence.ID, GroupRowID = "1", ReplacementTeacherCode = "", Notes = "", CreatedBy = Server.UserId, EditedBy = Server.UserId, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow } }))).Single();

        await As(session, () => BrataZo.Client.Organisers.AssignReplacementTeachers(calendar.ID, Day, new[] { new ReplacementTeacherAssignment { ReplacementID = replacement.ID, TeacherCode = "RT" } }));
        await As(session, () => BrataZo.Client.Organisers.AssignCount(replacement.ID, calendar.ID, Day, 0.5));
        string note = await As(session, () => BrataZo.Client.Organisers.AssignNote(replacement.ID, calendar.ID, Day, "cover"));
        var stored = await As(session, () => BrataZo.Client.Organisers.TeacherReplacement_Get(replacement.ID));

        // The count goes in as the double 0.5 and is compared as the decimal 0.5m held in the
        // stored Count.
        Assert.Equal(("RT", 0.5m, "cover"), (stored.ReplacementTeacherCode, stored.Count, stored.Notes));
        Assert.Equal("cover", note);
    }

    /// <summary>
    /// Room R1 is made unavailable at timeframe 1 on Day, and its lesson there is given room R2.
    /// The availability and replacement lists must show both. The day's room changes must report R1
    /// once, tied to the archived room's ID.
    /// </summary>
    [Fact]
    public async Task RoomAvailability_WithARoomReplacement_ShowsInTheDaysRoomChanges()
    {
        var (session, calendar) = await NewCalendar("rooms", timetableDays: 2);
        int roomId;
        // Seeds the published timetable directly. The context is disposed at the end of the block,
        // after roomId has been read from the saved room.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // The published timetable's room R1 and its lesson of period 1 on either day.
            int archiveId = db.Archive_TDs.Single(a => a.ArchiveGroupID == calendar.ArchiveGroupID).ID;
            // Room R1 of the archive that NewCalendar published into this calendar's group. Its
            // generated ID is what the room change must report.
            var room = new Primary.Archive_Room { Archive_TDID = archiveId, Code = "R1", Name = "Room 1", Notes = "" };
            db.Archive_Rooms.Add(room);
            // Lessons on both D1 and D2, the day codes LinkTimetable created, so Day has an R1
            // lesson at timeframe 1 whichever day order it falls on.
            foreach (string dayCode in new[] { "D1", "D2" })
                db.Archive_LessonDigests.Add(new Primary.Archive_LessonDigest { ID = Guid.NewGuid(), Archive_TDID = archiveId, DayCode = dayCode, TimeframeOrderNo = 1, GroupRowID = "1", ClassCode = "7MA", TeacherCode = "T1", RoomCode = "R1", RoomName = "Room 1" });
            db.SaveChanges();
            // Read after SaveChanges, once EF has filled in the generated key.
            roomId = room.ID;
        }
        var reason = (await As(session, () => BrataZo.Client.Organisers.RoomAvailabilityReason_Add(new[] { new RoomAvailabilityReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "PAINT", Name = "Painting" } }))).Single();

        var availability = (await As(session, () => BrataZo.Client.Organisers.RoomAvailability_Add(new[] { new RoomAvailability { CalendarID = calendar.ID, Date = Day, RoomCode = "R1", TimeframeOrderNo = 1, RoomAvailabilityReasonID = reason.ID } }))).Single();
        // Created with an empty ReplacementRoomCode and no duplicates; AssignReplacementRoom then
        // sets R2 on it.
        var replacement = (await As(session, () => BrataZo.Client.Organisers.RoomReplacement_Add(new[] { new RoomReplacement { CalendarID = calendar.ID, Date = Day, TimeframeOrderNo = 1, RoomAvailabilityID = availability.ID, GroupRowID = "1", ReplacementRoomCode = "", Notes = "", Duplicates = [], CreatedBy = Server.UserId, EditedBy = Server.UserId, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow } }))).Single();
        await As(session, () => BrataZo.Client.Organisers.AssignReplacementRoom(replacement.ID, "R2", false, calendar.ID, Day));
        var unavailable = await As(session, () => BrataZo.Client.Organisers.RoomAvailability_ListForCalendar(calendar.ID, Day));
        var replacements = await As(session, () => BrataZo.Client.Organisers.RoomReplacement_ListForCalendar(calendar.ID, Day));
        var changes = await As(session, () => BrataZo.Client.Organisers.GetRoomChangesForDate(calendar.ID, Day));

        Assert.Contains(unavailable, a => a.ID == availability.ID && a.RoomCode == "R1");
        Assert.Equal("R2", Assert.Single(replacements).ReplacementRoomCode);
        // One change entry for R1 with a total of one replacement, matching the single replacement
        // made above.
        var change = Assert.Single(changes);
        Assert.Equal((roomId, "R1", 1), (change.RoomID, change.Code, change.TotalReplacements));
    }

    /// <summary>
    /// A replacement for group row 1 carries a duplicate for group row 2 in its Duplicates list.
    /// After the add, the row for group 2 must be listed with DuplicateRoomReplacementID pointing
    /// at row 1's replacement.
    /// </summary>
    [Fact]
    public async Task RoomReplacement_WithADuplicate_StoresTheDuplicateUnderIt()
    {
        var (session, calendar) = await NewCalendar("room duplicates", timetableDays: 1);
        var reason = (await As(session, () => BrataZo.Client.Organisers.RoomAvailabilityReason_Add(new[] { new RoomAvailabilityReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "LEAK", Name = "Leak" } }))).Single();
        // A timeframe no other test's room availability takes (see RoomAvailabilities_AddedTogether_AreStoredOnce).
        var availability = (await As(session, () => BrataZo.Client.Organisers.RoomAvailability_Add(new[] { new RoomAvailability { CalendarID = calendar.ID, Date = Day, RoomCode = "R7", TimeframeOrderNo = 7, RoomAvailabilityReasonID = reason.ID } }))).Single();
        // Local factory for replacements of availability R7 at timeframe 7 on Day, in which only
        // the group row and the duplicates vary.
        RoomReplacement Replacement(string groupRowId, List<RoomReplacement> duplicates) => new() { CalendarID = calendar.ID, Date = Day, TimeframeOrderNo = 7, RoomAvailabilityID = availability.ID, GroupRowID = groupRowId, ReplacementRoomCode = "", Notes = "", Duplicates = duplicates, CreatedBy = Server.UserId, EditedBy = Server.UserId, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow };

        // The add is expected to return only the top-level replacement, with the duplicate stored
        // under it.
        var replacement = (await As(session, () => BrataZo.Client.Organisers.RoomReplacement_Add(new[] { Replacement("1", [Replacement("2", [])]) }))).Single();
        var listed = await As(session, () => BrataZo.Client.Organisers.RoomReplacement_ListForCalendar(calendar.ID, Day));

        Assert.Equal(replacement.ID, Assert.Single(listed, r => r.GroupRowID == "2").DuplicateRoomReplacementID);
    }

    /// <summary>
    /// A cancellation of group row 1 at timeframe 2 on Day with reason EXAM. Listing the calendar's
    /// cancellations must return it with that timeframe and reason.
    /// </summary>
    [Fact]
    public async Task LessonCancellation_AddThenList()
    {
        var (session, calendar) = await NewCalendar("cancellations");
        var reason = (await As(session, () => BrataZo.Client.Organisers.CancellationReason_Add(new[] { new CancellationReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "EXAM", Name = "Exams" } }))).Single();

        await As(session, () => BrataZo.Client.OrganiserExt.LessonCancellation_Add(new[] { new BrataZo.Services.LessonCancellation { CalendarID = calendar.ID, Date = Day, TimeframeOrderNo = 2, GroupRowID = "1", CancellationReasonID = reason.ID } }));
        var listed = await As(session, () => BrataZo.Client.Organisers.LessonCancellation_List(calendar.ID));

        var c = Assert.Single(listed);
        Assert.Equal((2, reason.ID), (c.TimeframeOrderNo, c.CancellationReasonID));
    }

    /// <summary>
    /// A yard duty cancellation for teacher YD in area Oval at timeframe 2. Listing by Day must
    /// return it as the only one.
    /// </summary>
    [Fact]
    public async Task YardDutyCancellation_AddThenListForTheDay()
    {
        var (session, calendar) = await NewCalendar("yard duties");
        var reason = (await As(session, () => BrataZo.Client.Organisers.CancellationReason_Add(new[] { new CancellationReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "RAIN", Name = "Rain" } }))).Single();

        await As(session, () => BrataZo.Client.Organisers.YardDutyCancellation_Add(calendar.ID, new[] { new YardDutyCancellation { CalendarID = calendar.ID, Date = Day, TimeframeOrderNo = 2, TeacherCode = "YD", AreaName = "Oval", CancellationReasonID = reason.ID } }));
        var listed = await As(session, () => BrataZo.Client.Organisers.YardDutyCancellation_ListByDate(calendar.ID, Day));

        var c = Assert.Single(listed);
        Assert.Equal(("YD", "Oval"), (c.TeacherCode, c.AreaName));
    }

    /// <summary>
    /// A bulletin message added as active with content Hall is updated to Gym. The list must hold
    /// one message with the new content and its heading unchanged.
    /// </summary>
    [Fact]
    public async Task BulletinMessage_AddUpdateList()
    {
        var (session, calendar) = await NewCalendar("bulletins");

        // The calendar ID is passed separately to BulletinMessage_Add, and the message itself sets
        // no CalendarID.
        var message = (await As(session, () => BrataZo.Client.Organisers.BulletinMessage_Add(calendar.ID, new[] { new BulletinMessage { Heading = "Assembly", Content = "Hall", Active = true } }))).Single();
        message.Content = "Gym";
        await As(session, () => BrataZo.Client.Organisers.BulletinMessage_Update(new[] { message }));
        var listed = await As(session, () => BrataZo.Client.Organisers.BulletinMessage_List(calendar.ID));

        var m = Assert.Single(listed);
        Assert.Equal(("Assembly", "Gym"), (m.Heading, m.Content));
    }

    /// <summary>
    /// A casual added through the batch call is returned, and then listed among the calendar's
    /// emergency teachers on Day.
    /// </summary>
    [Fact]
    public async Task Casual_AddedThenListedForTheDay()
    {
        var (session, calendar) = await NewCalendar("casuals");

        var added = await As(session, () => BrataZo.Client.OrganiserExt.Casuals_Add(calendar.ID, new[] { new EmergencyTeacher { Code = "CAS", Title = "Mr", FirstName = "Cas", LastName = "Ual", Address = "1 Road", Suburb = "Town", PostCode = "2000", Phone = "", Mobile = "", OtherPhone = "", Email = "" } }));
        var listed = await As(session, () => BrataZo.Client.Organisers.EmergencyTeacher_ListForCalendar(calendar.ID, Day));

        Assert.Equal("CAS", Assert.Single(added).Code);
        Assert.Equal("CAS", Assert.Single(listed).Code);
    }

    /// <summary>
    /// Duplicate casual codes are refused in two cases. One is a code the calendar already holds:
    /// CAS, added first, then sent again through the single Organisers add. The other is a code
    /// repeated within one batch: TWO twice through OrganiserExt. Each error must name the
    /// duplicate code.
    /// </summary>
    [Fact]
    public async Task Casual_WithACodeTheCalendarOrTheBatchHoldsAlready_IsRefused()
    {
        var (session, calendar) = await NewCalendar("casual codes");
        // Local factory in which only the code, and with it the last name, varies; Notes is set
        // here as well.
        EmergencyTeacher Casual(string code) => new() { Code = code, Title = "Ms", FirstName = "Cas", LastName = code, Address = "", Suburb = "", PostCode = "", Phone = "", Mobile = "", OtherPhone = "", Email = "", Notes = "" };
        await As(session, () => BrataZo.Client.OrganiserExt.Casuals_Add(calendar.ID, new[] { Casual("CAS") }));

        var inTheCalendar = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.Organisers.EmergencyTeacher_Add(calendar.ID, new[] { Casual("CAS") })));
        var inTheBatch = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.OrganiserExt.Casuals_Add(calendar.ID, new[] { Casual("TWO"), Casual("TWO") })));

        Assert.Contains("Duplicate code values are not allowed: CAS", inTheCalendar.Response);
        Assert.Contains("Duplicate code values are not allowed: TWO", inTheBatch.Response);
    }

    /// <summary>
    /// An availability for casual AV at timeframe 1 on Day is updated to all day with
    /// TimeframeIndexes 6. A fresh Get must return both values.
    /// </summary>
    [Fact]
    public async Task CasualAvailability_UpdatedToAllDay_IsKept()
    {
        var (session, calendar) = await NewCalendar("casual availability");
        var casual = (await As(session, () => BrataZo.Client.OrganiserExt.Casuals_Add(calendar.ID, new[] { new EmergencyTeacher { Code = "AV", Title = "Mr", FirstName = "Avail", LastName = "Able", Address = "", Suburb = "", PostCode = "", Phone = "", Mobile = "", OtherPhone = "", Email = "" } }))).Single();
        var availability = (await As(session, () => BrataZo.Client.Organisers.EmergencyTeacherAvailability_Add(calendar.ID, new[] { new EmergencyTeacherAvailability { CalendarID = calendar.ID, Date = Day, EmergencyTeacherID = casual.ID, TimeframeOrderNo = 1, IsAvailable = true } }))).Single();

        (availability.AllDay, availability.TimeframeIndexes) = (true, 6);
        // The update sends back the row the add returned, so its ID identifies the stored
        // availability.
        await As(session, () => BrataZo.Client.Organisers.EmergencyTeacherAvailability_Update(new[] { availability }));
        var stored = await As(session, () => BrataZo.Client.Organisers.EmergencyTeacherAvailability_Get(availability.ID));

        Assert.Equal((true, 6L), (stored.AllDay, stored.TimeframeIndexes));
    }

    /// <summary>
    /// A teacher detail added to a calendar with a one-day timetable is listed for Day and then
    /// converted to a casual. It must then be gone from the teacher details and appear among the
    /// emergency teachers.
    /// </summary>
    [Fact]
    public async Task TeacherDetail_AddedAsNew_ThenConvertedToACasual_MovesToTheCasuals()
    {
        var (session, calendar) = await NewCalendar("teacher details", timetableDays: 1);

        // A new item, its calendar left 0 as the new-item template leaves it.
        var added = (await As(session, () => BrataZo.Client.Organisers.TeacherDetail_Add(calendar.ID, new[] { new TeacherDetail { Code = "TD", Title = "Ms", FirstName = "Tea", LastName = "Cher", Email = "", Phone = "", Mobile = "", OtherPhone = "" } }))).Single();
        var listed = await As(session, () => BrataZo.Client.Organisers.TeacherDetail_List(calendar.ID, Day));
        // The conversion takes only the detail IDs, with no calendar argument.
        await As(session, () => BrataZo.Client.OrganiserExt.OtherTeacherDetail_ConvertToEmergency(new[] { added.ID }));

        Assert.Equal("TD", Assert.Single(listed).Code);
        Assert.Empty(await As(session, () => BrataZo.Client.Organisers.TeacherDetail_List(calendar.ID, Day)));
        Assert.Equal("TD", Assert.Single(await As(session, () => BrataZo.Client.Organisers.EmergencyTeacher_ListForCalendar(calendar.ID, Day))).Code);
    }

    /// <summary>
    /// A load adjustment of 1.5 for teacher LA on Day, listed back by teacher code.
    /// </summary>
    [Fact]
    public async Task LoadAdjustment_AddThenListForTheTeacher()
    {
        var (session, calendar) = await NewCalendar("loads");

        await As(session, () => BrataZo.Client.Organisers.LoadAdjustment_Add(new[] { new LoadAdjustment { CalendarID = calendar.ID, Date = Day, TeacherCode = "LA", Count = 1.5m, Notes = "" } }));
        var listed = await As(session, () => BrataZo.Client.Organisers.LoadAdjustment_ListForTeacher(calendar.ID, "LA"));

        Assert.Equal(1.5m, Assert.Single(listed).Count);
    }

    /// <summary>
    /// One unsupervised class is added, listed, then cleared with DeleteAll, after which the second
    /// list must be empty.
    /// </summary>
    [Fact]
    public async Task UnsupervisedClass_AddListAndDeleteAll()
    {
        var (session, calendar) = await NewCalendar("unsupervised");

        await As(session, () => BrataZo.Client.Organisers.UnsupervisedClass_Add(calendar.ID, new[] { new UnsupervisedClass { CalendarID = calendar.ID, ClassCode = "10MA", ClassName = "Maths", RollClassCode = "10A", RollClassName = "10A" } }));
        var listed = await As(session, () => BrataZo.Client.Organisers.UnsupervisedClass_List(calendar.ID));
        await As(session, () => BrataZo.Client.Organisers.UnsupervisedClass_DeleteAll(calendar.ID));

        Assert.Equal("10MA", Assert.Single(listed).ClassCode);
        Assert.Empty(await As(session, () => BrataZo.Client.Organisers.UnsupervisedClass_List(calendar.ID)));
    }

    /// <summary>
    /// Checks two aggregate reads. GetFileData must hold the calendar's bulletin message, and
    /// GetBaseTeacherDOData_ForDate for Day must hold its absence.
    /// </summary>
    [Fact]
    public async Task FileData_AndTheTeacherBundle_HoldTheCalendarsRows()
    {
        var (session, calendar) = await NewCalendar("bundles");
        await As(session, () => BrataZo.Client.Organisers.BulletinMessage_Add(calendar.ID, new[] { new BulletinMessage { Heading = "Sport", Content = "", Active = true } }));
        var absence = await Absence(session, calendar);

        var file = await As(session, () => BrataZo.Client.OrganiserExt.GetFileData(calendar.ID));
        var teachers = await As(session, () => BrataZo.Client.Organisers.GetBaseTeacherDOData_ForDate(calendar.ID, Day));

        Assert.Equal("Sport", Assert.Single(file.Messages).Heading);
        Assert.Equal(absence.ID, Assert.Single(teachers.TeacherAbsences).ID);
    }

    /// <summary>
    /// Signs in without making a calendar. The only calendar used belongs to the other school, so
    /// both the calendar read and the teacher archive read must be refused with the calendars
    /// message.
    /// </summary>
    [Fact]
    public async Task AnotherSchoolsCalendar_IsRefused()
    {
        var session = await Server.SignIn();
        // Another school's calendar, its archive group left out.
        int calendarId = SeedAnotherSchoolsCalendar().Id;

        var refused = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.Organisers.Calendar_Get(calendarId)));
        // Nor is its teachers' published timetable data given.
        var refusedTeachers = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.TimetablesPublished.GetBaseTeacherArchiveData(calendarId, Day)));

        Assert.Contains("You do not have access to the calendars", refused.Response);
        Assert.Contains("You do not have access to the calendars", refusedTeachers.Response);
    }

    /// <summary>
    /// An all-day availability for R9 at timeframe 9 must be listed with AllDay and
    /// TimeframeIndexes unchanged. Single needs it to be the calendar's only availability on Day.
    /// </summary>
    [Fact]
    public async Task RoomAvailability_AllDay_IsListedAllDay()
    {
        var (session, calendar) = await NewCalendar("all-day rooms");
        var reason = (await As(session, () => BrataZo.Client.Organisers.RoomAvailabilityReason_Add(new[] { new RoomAvailabilityReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "SHUT", Name = "Shut" } }))).Single();

        // A timeframe no other test's room availability takes (see RoomAvailabilities_AddedTogether_AreStoredOnce).
        await As(session, () => BrataZo.Client.Organisers.RoomAvailability_Add(new[] { new RoomAvailability { CalendarID = calendar.ID, Date = Day, RoomCode = "R9", TimeframeOrderNo = 9, RoomAvailabilityReasonID = reason.ID, AllDay = true, TimeframeIndexes = 6 } }));
        var listed = Assert.Single(await As(session, () => BrataZo.Client.Organisers.RoomAvailability_ListForCalendar(calendar.ID, Day)));

        Assert.Equal((true, 6L), (listed.AllDay, listed.TimeframeIndexes));
    }

    /// <summary>
    /// Two availabilities added in one call, R5 at timeframe 5 and R6 at timeframe 6, must each be
    /// stored once, so listing the day returns exactly those two codes.
    /// </summary>
    [Fact]
    public async Task RoomAvailabilities_AddedTogether_AreStoredOnce()
    {
        var (session, calendar) = await NewCalendar("rooms added together", timetableDays: 1);
        var reason = (await As(session, () => BrataZo.Client.Organisers.RoomAvailabilityReason_Add(new[] { new RoomAvailabilityReason { CalendarID = calendar.ID, SchoolID = Server.SchoolId, Code = "CLEAN", Name = "Cleaning" } }))).Single();

        // Timeframes no other test's room availability takes: an all-rooms add copies a new row over the school's
        // other calendars' rows at its timeframe.
        await As(session, () => BrataZo.Client.Organisers.RoomAvailability_Add(new[] { 5, 6 }.Select(tf => new RoomAvailability { CalendarID = calendar.ID, Date = Day, RoomCode = "R" + tf, TimeframeOrderNo = tf, RoomAvailabilityReasonID = reason.ID }).ToArray()));
        var listed = await As(session, () => BrataZo.Client.Organisers.RoomAvailability_ListForCalendar(calendar.ID, Day));

        // Sorted before comparing, so the assertion does not depend on the order the list comes
        // back in; a duplicated row would add a third element and fail.
        Assert.Equal(new[] { "R5", "R6" }, listed.Select(a => a.RoomCode).Order());
    }

    /// <summary>
    /// The calendar's own activity, day, teacher-room link and student are pointed at another
    /// school's day, link or calendar in five ways. Each attempt must be refused with an access
    /// message naming the kind of record refused.
    /// </summary>
    [Fact]
    public async Task AnotherSchoolsActivityDayLinkOrCalendar_AsTheTarget_IsRefused()
    {
        var (session, calendar) = await NewCalendar("their targets");
        var activity = (await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivity_Add(new[] { new CalendarActivity { CalendarID = calendar.ID, Code = "OWN", Name = "Own" } }))).Single();
        var day = (await As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityDay_Add(new[] { new CalendarActivityDay { CalendarActivityID = activity.ID, Date = Day } }))).Single();
        var link = (await As(session, () => BrataZo.Client.Organisers.CalendarActivityTeacherRoomLink_Add(new[] { new CalendarActivityTeacherRoomLink { CalendarActivityDayID = day.ID, TeacherCode = "TT", RoomCode = "R1" } }))).Single();
        var student = (await As(session, () => BrataZo.Client.Organisers.CalendarActivityStudent_Add(new[] { new CalendarActivityStudent { CalendarActivityDayID = day.ID, CalendarActivityTeacherRoomLinkID = link.ID, StudentCode = "S1" } }))).Single();
        // Another school's calendar with an activity day, a teacher-room link of it and an archived room.
        Primary.DO_CalendarActivityTeacherRoomLink theirLink = null!;
        // An archived room whose generated ID becomes the room of the extension attempted below.
        var theirRoom = new Primary.Archive_Room { Code = "R9", Name = "Room 9", Notes = "" };
        // The callback builds the other school's activity, day and link through navigation
        // properties, since none of them has an Id until saved. Adding the link also adds the day
        // and activity it reaches, under the already saved calendar.
        SeedAnotherSchoolsCalendar((db, other) =>
        {
            var now = DateTime.UtcNow;
            var theirActivity = new Primary.DO_CalendarActivity { Calendar = other, Code = "THEIRS", Name = "Theirs", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
            var theirDay = new Primary.DO_CalendarActivityDay { CalendarActivity = theirActivity, Date = Day, CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
            theirLink = new Primary.DO_CalendarActivityTeacherRoomLink { CalendarActivityDay = theirDay, TeacherCode = "TT", RoomCode = "R9", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
            db.AddRange(theirLink, theirRoom);
        });
        // The save inside SeedAnotherSchoolsCalendar has filled in theirLink's Id and
        // CalendarActivityDayID. The student is moved onto that link for the update attempt below.
        student.CalendarActivityTeacherRoomLinkID = theirLink.Id;

        // Students added onto their day or link, moved onto their link, and a room extension added to their calendar.
        var added = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.Organisers.CalendarActivityStudent_Add(new[] { new CalendarActivityStudent { CalendarActivityDayID = theirLink.CalendarActivityDayID, StudentCode = "S2" } })));
        // The day is the calendar's own but the link is theirs, so this refusal is expected to
        // name the link.
        var addedToTheLink = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.OrganiserExt.CalendarActivityStudent_Add(new[] { new CalendarActivityStudent { CalendarActivityDayID = day.ID, CalendarActivityTeacherRoomLinkID = theirLink.Id, StudentCode = "S3" } })));
        var updated = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.Organisers.CalendarActivityStudent_Update(new[] { student })));
        // Consolidating the calendar's own link into their link.
        var consolidated = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.Organisers.CalendarActivityStudent_Consolidate(new[] { link.ID }, theirLink.Id)));
        // Their calendar's ID is reached through the link's navigation chain. It is given both on
        // the extension and as the target argument.
        var extended = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.Organisers.RoomExtension_Update(new[] { new RoomExtension { CalendarID = theirLink.CalendarActivityDay.CalendarActivity.CalendarID, RoomID = theirRoom.ID, Code = "R9", Name = "Room 9", ExamCapacity = 30 } }, theirLink.CalendarActivityDay.CalendarActivity.CalendarID)));

        // Their day alone is refused as an activity day, the three calls that name their link are
        // refused on the link, and the room extension on their calendar is refused on calendars.
        Assert.Contains("You do not have access to the calendar activity days", added.Response);
        Assert.All(new[] { addedToTheLink, updated, consolidated }, e => Assert.Contains("You do not have access to the calendar activity teacher room link archive", e.Response));
        Assert.Contains("You do not have access to the calendars", extended.Response);
    }
}
