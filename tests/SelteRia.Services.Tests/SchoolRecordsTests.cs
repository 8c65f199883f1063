/*
 * Seeds extra data once for the school-record tests and then drives the school-record services
 * through BrataZo.Client, each call made under a signed-in session. SchoolRecordsSeed is an xUnit
 * class fixture: its property initializer and constructor write rows straight into the fixture's
 * school database, and the tests read its IDs through the injected seed. Each test signs in with
 * Server.SignIn, passes the session to As, and checks the result through the same client's list,
 * get, count or log calls. Several tests plant rows under Server.OtherSchoolId directly with
 * TDSContext, then expect the client call to throw ApiException or return nothing, and check that
 * the planted rows are unchanged.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.DataManagers;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using SelteRia.Model;
using SelteRia.Model.Email;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using Contact = SelteRia.Model.Contact;
using EmailAddress = SelteRia.Model.EmailAddress;
using Student = SelteRia.Model.Student;
using Teacher = SelteRia.Model.Teacher;

namespace SelteRia.Services.Tests;

/// <summary>
/// What the school-record jobs read beyond the fixture: the user's right to send messages (a group with the messaging
/// permission at admin scope) and a colleague to send them to, the system's generic e-mail template, a country and a query field (reference data),
/// and another school's room.
/// </summary>
public sealed class SchoolRecordsSeed
{
    /// <summary>
    /// The ID the database gave the room saved under Server.OtherSchoolId in the constructor.
    /// AnotherSchoolsRoom_IsRefused sends an update for it.
    /// </summary>
    public int OtherSchoolRoomId { get; }
    /// <summary>
    /// The ID of the "Teacher code" query field. SavedQueryAndFilter_AddGetList points a filter at
    /// it and reads the field back by this ID.
    /// </summary>
    public int QueryFieldId { get; }
    /// <summary>A colleague of the teacher's school, whom the teacher may message (not the teacher: no one is their own contact).</summary>
    public int ColleagueId { get; } = Server.SeedUser("colleague@school.test").Result;

    /// <summary>
    /// The ColleagueId initializer runs before this body, so the colleague already exists when the
    /// group is made. xUnit builds the fixture once for the class, so these rows are added once per
    /// test run, not once per test.
    /// </summary>
    public SchoolRecordsSeed()
    {
        // Disposed when the constructor returns; nothing here is kept open for the tests.
        using var school = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var now = DateTime.UtcNow;
        // Each mask has only the Messaging bit set: 1L shifted left by the enum's value. For
        // example, a value of 3 would give 8. Read and write get the same mask.
        var group = new UserGroup { GroupName = "Messaging", SchoolID = Server.SchoolId, ReadAdminPermissions = 1L << (int)ZenvaFen.Security.Security.Permission.Messaging, WriteAdminPermissions = 1L << (int)ZenvaFen.Security.Security.Permission.Messaging };
        // This first save gives group.ID its database value, which the membership on the next line
        // needs.
        school.UserGroups.Add(group);
        school.SaveChanges();
        // Puts Server.UserId into the group, so that user gets the messaging permission through
        // it.
        school.UserGroupMemberships.Add(new UserGroupMembership { UserID = Server.UserId, GroupID = group.ID });
        // The lookups a new address points at, and a field a query filter is on (reference data the fixture lacks).
        if (!school.Countries.Any())
            school.Countries.Add(new Country { Name = "Australia", Code = 61, States = { new State { Name = "NSW" } } });
        // Has no SQLFragment, unlike the alert test's field. Filters and gets only read it by ID
        // and name.
        var field = new QueryField { Name = "Teacher code", Table = "Teacher", Field = "Code", DataType = 0 };
        school.QueryFields.Add(field);
        // Added straight to the context, so the audit columns (created and edited on and by) are
        // filled here rather than by a service.
        var room = new Room { SchoolID = Server.OtherSchoolId, Code = "O1", Name = "Other room", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        school.Rooms.Add(room);
        // The second save writes the membership, any new country, the field and the room together.
        // The IDs read below are only set after it.
        school.SaveChanges();
        OtherSchoolRoomId = room.ID;
        QueryFieldId = field.ID;
    }
}

/// <summary>
/// The school-record jobs through 001's wrappers as a client calls them: school data, people and their contact
/// details, messages and their logs, templates and mail servers, scheduled tasks, change logs, LISS and SIF, queries.
/// </summary>
[Collection("Server")]
public class SchoolRecordsTests(SchoolRecordsSeed seed) : IClassFixture<SchoolRecordsSeed>
{
    /// <summary>
    /// Runs a client call as the given session through CallContext.CallInAuthContext. Lambdas that
    /// return a Task&lt;T&gt; bind to this overload, and the result is passed back.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);
    /// <summary>
    /// The overload for calls that return only a Task, such as Update, Archive and Delete.
    /// </summary>
    private static Task As(Guid session, Func<Task> call) => CallContext.CallInAuthContext(session, call);

    /// <summary>
    /// The room is added, updated, archived and deleted in that order. Delete is only called once
    /// the room is in the archive list.
    /// </summary>
    [Fact]
    public async Task Rooms_AddCheckCodeUpdateArchiveDelete()
    {
        var session = await Server.SignIn();

        var room = (await As(session, () => BrataZo.Client.Rooms.Add([new Room { Code = "LAB1", Name = "Lab" }]))).Single();
        // "lab1" is found as in use although the room was saved as "LAB1", so the code check does
        // not depend on case. Passing 0 as the second argument excludes no room.
        Assert.True(await As(session, () => BrataZo.Client.Rooms.RoomCodeInUse("lab1", 0)));
        // Passing the room's own ID leaves that room out of the check, so a room's own code does
        // not count against it when it is edited.
        Assert.False(await As(session, () => BrataZo.Client.Rooms.RoomCodeInUse("LAB1", room.ID)));
        room.Name = "Science lab";
        await As(session, () => BrataZo.Client.Rooms.Update([room]));
        Assert.Contains(await As(session, () => BrataZo.Client.Rooms.List()), r => r.ID == room.ID && r.Name == "Science lab");

        // Archiving takes the room out of List and puts it in Archives. The next two asserts check
        // both sides.
        await As(session, () => BrataZo.Client.Rooms.Archive([room.ID]));
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.Rooms.List()), r => r.ID == room.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.Rooms.Archives()), r => r.ID == room.ID);
        // Delete is applied to an archived room, and afterwards the room is gone from the archive
        // list too.
        await As(session, () => BrataZo.Client.Rooms.Delete([room.ID]));
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.Rooms.Archives()), r => r.ID == room.ID);
    }

    [Fact]
    public async Task Subjects_AddCheckCodeUpdateArchive()
    {
        var session = await Server.SignIn();

        var subject = (await As(session, () => BrataZo.Client.Subjects.Add([new Subject { Code = "MAT", Name = "Maths" }]))).Single();
        // Passing 0 as the ID to exclude means any subject with "MAT" counts, including the one
        // just added.
        Assert.True(await As(session, () => BrataZo.Client.Subjects.SubjectCodeInUse("MAT", 0)));
        subject.Name = "Mathematics";
        await As(session, () => BrataZo.Client.Subjects.Update([subject]));
        await As(session, () => BrataZo.Client.Subjects.Archive([subject.ID]));

        // Checks that the renamed subject is still found in the archive after archiving, with its
        // new name.
        Assert.Contains(await As(session, () => BrataZo.Client.Subjects.Archives()), s => s.ID == subject.ID && s.Name == "Mathematics");
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.Subjects.List()), s => s.ID == subject.ID);
    }

    [Fact]
    public async Task Teachers_AddCheckCodeRecycleRestoreArchive()
    {
        // The teacher is recycled and restored before being archived. The log checks sit between
        // those steps because GetLogData reads both the recycle and the restore entries.
        var session = await Server.SignIn();

        var teacher = (await As(session, () => BrataZo.Client.Teachers.Add([new Teacher { Code = "ABR", Title = "Ms", FirstName = "Ann", LastName = "Brown", Gender = "F", Emails = [], Addresses = [], Numbers = [] }]))).Single();
        Assert.True(await As(session, () => BrataZo.Client.Teachers.TeacherCodeInUse("ABR", 0)));
        // Excludes the teacher by teacher.PersonID, not teacher.ID, so the teacher code check
        // takes the person's ID.
        Assert.False(await As(session, () => BrataZo.Client.Teachers.TeacherCodeInUse("ABR", teacher.PersonID)));
        // Recycle and Restore take teacher IDs. While the teacher is recycled it is left out of
        // List.
        await As(session, () => BrataZo.Client.Teachers.Recycle([teacher.ID]));
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.Teachers.List()), t => t.ID == teacher.ID);
        await As(session, () => BrataZo.Client.Teachers.Restore([teacher.ID]));
        Assert.Contains(await As(session, () => BrataZo.Client.Teachers.List()), t => t.ID == teacher.ID && t.LastName == "Brown");
        // Log messages are matched only by their start and end, so nothing between the first name
        // and " Brown (ABR)" is checked.
        var log = await As(session, () => BrataZo.Client.Logs.GetLogData(BrataZo.Services.DataType.Teacher, 0, 50));
        Assert.Contains(log, e => e.Message.StartsWith("Teacher Ann ") && e.Message.EndsWith(" Brown (ABR) was recycled"));
        Assert.Contains(log, e => e.Message.StartsWith("Teacher Ann ") && e.Message.EndsWith(" Brown (ABR) was restored"));

        // Archiving after the restore shows that a restored teacher can still be archived and is
        // then listed by Archives.
        await As(session, () => BrataZo.Client.Teachers.Archive([teacher.ID]));
        Assert.Contains(await As(session, () => BrataZo.Client.Teachers.Archives()), t => t.ID == teacher.ID);
    }

    [Fact]
    public async Task PersonsUpdatedInABatch_EachChangeLoggedOnce()
    {
        var session = await Server.SignIn();
        var teachers = await As(session, () => BrataZo.Client.Teachers.Add([new Teacher { Code = "PB1", Title = "Ms", FirstName = "Bea", LastName = "Batch", Gender = "F", Emails = [], Addresses = [], Numbers = [] }, new Teacher { Code = "PB2", Title = "Mr", FirstName = "Ben", LastName = "Batch", Gender = "M", Emails = [], Addresses = [], Numbers = [] }]));
        // New Person rows keyed by each added teacher's PersonID, each with FirstName changed to
        // "Batched". Both go to PersonData.UpdatePersons in one call.
        var persons = teachers.Select(t => new SelteRia.DBData.Primary.Model.Person { ID = t.PersonID, Title = t.Title, FirstName = "Batched", LastName = "Batch", Gender = t.Gender, Status = true }).ToArray();

        // Calls the data layer directly inside SingleDatabaseContext on the fixture's school
        // database, skipping the client wrappers, with the session user as the acting user.
        await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, () => PersonData.UpdatePersons(persons, null, null, Server.UserId));

        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // For each person there must be exactly one FirstName entry ending in "Batched". A count
        // of two would mean the batch logged the change twice.
        Assert.All(persons, p => Assert.Equal(1, db.SystemLogs.Count(l => l.DataID == p.ID && l.FieldName == "FirstName" && l.EndValue == "Batched")));
    }

    [Fact]
    public async Task Students_AddUpdateCount()
    {
        var session = await Server.SignIn();
        // The count is taken before the add. Tests in one xUnit class run one at a time, so before
        // + 1 holds unless something outside the class adds a student.
        int before = await As(session, () => BrataZo.Client.Students.Count());

        var student = (await As(session, () => BrataZo.Client.Students.Add([new Student { Code = "S100", FirstName = "Sam", LastName = "Stone", Gender = "M", YearLevel = "7", Emails = [], Addresses = [], Numbers = [] }]))).Single();
        student.LastName = "Stoner";
        await As(session, () => BrataZo.Client.Students.Update([student]));

        // As with teachers, the code check excludes by PersonID: with 0 the code is in use, and
        // with the student's own PersonID it is not.
        Assert.True(await As(session, () => BrataZo.Client.Students.StudentCodeInUse("S100", 0)));
        Assert.False(await As(session, () => BrataZo.Client.Students.StudentCodeInUse("S100", student.PersonID)));
        // Exactly one more student than before. The update does not add a second one.
        Assert.Equal(before + 1, await As(session, () => BrataZo.Client.Students.Count()));
        Assert.Contains(await As(session, () => BrataZo.Client.Students.List()), s => s.ID == student.ID && s.LastName == "Stoner");
    }

    [Fact]
    public async Task Students_AddedWithEmails_KeepThePrimaryOne_AndTwoAccountsOnOneEmailAreRefused()
    {
        var session = await Server.SignIn();
        // A local factory for students that differ only in code, account flag and e-mails. All of
        // them are "Uma User" in year 9 with no addresses or numbers.
        Student New(string code, bool isUser, params EmailAddress[] emails) => new() { Code = code, FirstName = "Uma", LastName = "User", Gender = "F", YearLevel = "9", IsUser = isUser, Emails = emails, Addresses = [], Numbers = [] };

        // The primary address is the second e-mail, so the check below shows Primary is kept from
        // the flag and not from the order.
        var student = (await As(session, () => BrataZo.Client.Students.Add([New("S300", false, new EmailAddress { Address = "home@uma.test" }, new EmailAddress { Address = "uma@school.test", Primary = true })]))).Single();
        // Two students whose accounts would take one address are refused, and no account is left behind.
        await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Students.Add([New("S301", true, new EmailAddress { Address = "twin@school.test" }), New("S302", true, new EmailAddress { Address = "twin@school.test" })])));

        Assert.Equal("uma@school.test", Assert.Single(Assert.Single(await As(session, () => BrataZo.Client.Students.List()), s => s.ID == student.ID).Emails, e => e.Primary).Address);
        // Reads the sign-in database directly. The failed batch of two accounts on one address
        // must leave no user behind.
        using var auth = await AuthContext.GetContext(noRetry: true);
        Assert.False(await auth.Users.AnyAsync(u => u.Username == "twin@school.test"));
    }

    [Fact]
    public async Task AreasFacultiesYearLevels_AddUpdateList()
    {
        var session = await Server.SignIn();

        // Areas, faculties and year levels each go through add, then rename, then update. All the
        // checks are gathered at the end.
        var area = (await As(session, () => BrataZo.Client.Areas.Add([new Area { Code = "OVAL", Name = "Oval" }]))).Single();
        area.Name = "Top oval";
        await As(session, () => BrataZo.Client.Areas.Update([area]));
        var faculty = (await As(session, () => BrataZo.Client.Faculties.Add([new Faculty { Code = "SCI", Name = "Science" }]))).Single();
        faculty.Name = "Sciences";
        await As(session, () => BrataZo.Client.Faculties.Update([faculty]));
        var year = (await As(session, () => BrataZo.Client.YearLevels.Add([new YearLevel { Code = "Y7", Name = "Year 7" }]))).Single();
        year.Name = "Year Seven";
        await As(session, () => BrataZo.Client.YearLevels.Update([year]));

        // Only areas get a code check here. Passing 0 means the area just added counts.
        Assert.True(await As(session, () => BrataZo.Client.Areas.AreaCodeInUse("OVAL", 0)));
        Assert.Contains(await As(session, () => BrataZo.Client.Areas.List()), a => a.ID == area.ID && a.Name == "Top oval");
        Assert.Contains(await As(session, () => BrataZo.Client.Faculties.List()), f => f.ID == faculty.ID && f.Name == "Sciences");
        Assert.Contains(await As(session, () => BrataZo.Client.YearLevels.List()), y => y.ID == year.ID && y.Name == "Year Seven");
    }

    [Fact]
    public async Task ArchiveFacultyAndGroup_AreNotAddedToAnotherSchoolsArchive()
    {
        var session = await Server.SignIn();
        // The archive group puts the published timetable on the fixture's campus and term dates.
        var group = await As(session, () => BrataZo.Client.TimetablesGroups.ArchiveGroup_Add(new TDS_ArchiveGroup { CampusID = Server.CampusId, TermDatesID = Server.TermDatesId, Name = "Main_faculties" }));
        // The start date is 10 February of the current year, marked as UTC.
        var startDate = DateTime.SpecifyKind(new DateTime(DateTime.UtcNow.Year, 2, 10), DateTimeKind.Utc);
        // Publishes a blank version 9 timetable file, compressed as a client sends it. The
        // returned archive ID is what the direct calls below target.
        int archiveId = await As(session, () => BrataZo.Client.TimetablesPublished.TD_Publish(group.ID, UtilityMethods.CompressByteStream("faculties.tdf9", SystemIO.GetBlankTDF9()), "faculties.tdf9", TDS_SystemFileDetails.FileVersion.V9, startDate, ""));
        // The published archive as another school's.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
            await db.Archive_TDs.Where(a => a.ID == archiveId).ExecuteUpdateAsync(a => a.SetProperty(p => p.SchoolID, Server.OtherSchoolId));

        // The data-layer calls run inside SingleDatabaseContext on the school database, with
        // Server.SchoolId as the caller's school. The archive now belongs to Server.OtherSchoolId,
        // so each call must throw UnauthorizedAccessException.
        await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, async () =>
        {
            // The final 1 is passed to both calls unchanged. Only the exception type is checked,
            // not its message.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => TimetableData.AddArchiveFacultyGroup(new SelteRia.Model.IOMapping.FacultyGroup { FacultyGroupCode = "ARTS", FacultyGroupName = "Arts" }, Server.SchoolId, Server.UserId, archiveId, 1));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => TimetableData.AddArchiveFaculty(new SelteRia.Model.IOMapping.Faculty { FacultyCode = "MUS", FacultyName = "Music" }, Server.SchoolId, Server.UserId, archiveId, null, 1));
        });

        // A fresh context reads what was stored. The archive must have no faculty group and no
        // faculty, so the refusal happened before any write.
        using var check = new TDSContext(Server.SchoolDatabase, noRetry: true);
        Assert.False(check.Archive_FacultyGroups.Any(g => g.Archive_TDID == archiveId) || check.Archive_Faculties.Any(f => f.Archive_TDID == archiveId));
    }

    [Fact]
    public async Task TermDatesList_AndACampusPastTheLimitIsRefused()
    {
        var session = await Server.SignIn();

        // Depends on the fixture giving the campus a term for the current UTC year with at least
        // one range.
        Assert.Contains(await As(session, () => BrataZo.Client.TermDates.List()), t => t.Year == DateTime.UtcNow.Year && t.Ranges.Any());

        // The school's campus limit (one, unless its settings say otherwise) stays in force.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Campuses.Add([new Campus { Name = "North" }])));
        // ApiException.Response holds the server's error text, so the refusal is told apart from
        // other failures by this message.
        Assert.Contains("exceed your configured limit", refused.Response);
    }

    [Fact]
    public async Task OrganisationUnits_AddList_AndEditingIsForAdministrators()
    {
        var session = await Server.SignIn();
        // Types returns names as strings. The first one is parsed into OrganisationUnitType for
        // the new unit.
        string type = (await As(session, () => BrataZo.Client.OrganisationUnits.Types())).First();

        // Adding works for this session, unlike updating. The unit is listed under its new name.
        var unit = (await As(session, () => BrataZo.Client.OrganisationUnits.Add([new OrganisationUnit { Name = "Junior school", Type = Enum.Parse<OrganisationUnitType>(type) }]))).Single();
        Assert.Contains(await As(session, () => BrataZo.Client.OrganisationUnits.List()), u => u.ID == unit.ID && u.Name == "Junior school");

        unit.Name = "Junior campus";
        // The rename is refused with ApiException for this session, even though the same session
        // added the unit.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.OrganisationUnits.Update([unit])));
        Assert.Contains("You do not have access to OrganisationUnit", refused.Response);
    }

    [Fact]
    public async Task PersonContactDetails_AddUpdateList()
    {
        var session = await Server.SignIn();
        // Server.PersonId is the fixture's person that owns every contact detail added in this
        // test.
        int person = Server.PersonId;

        // AddPersonNew creates and returns an address for the person. It is then edited and saved
        // with Update.
        var address = await As(session, () => BrataZo.Client.Addresses.AddPersonNew(person));
        address.Line1 = "2 Home Street";
        await As(session, () => BrataZo.Client.Addresses.Update([address]));
        var email = await As(session, () => BrataZo.Client.EmailAddresses.AddPersonNew(person, "tess@school.example"));
        // Phone numbers take the person through AddNew; addresses and e-mails use AddPersonNew.
        var number = await As(session, () => BrataZo.Client.PhoneNumbers.AddNew(person));
        // The contact is owned by the person through OwnerID and has one primary e-mail. It is
        // listed under the owner.
        var contact = (await As(session, () => BrataZo.Client.Contacts.Add([new Contact { OwnerID = person, FirstName = "Pat", LastName = "Parent", Gender = "F", Emails = [new EmailAddress { Address = "pat@home.example", Primary = true }], Addresses = [], Numbers = [] }]))).Single();

        Assert.Contains(await As(session, () => BrataZo.Client.Addresses.List(person)), a => a.ID == address.ID && a.Line1 == "2 Home Street");
        Assert.Contains(await As(session, () => BrataZo.Client.EmailAddresses.ListPerson(person)), e => e.ID == email.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.PhoneNumbers.List(person)), n => n.ID == number.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.Contacts.List(person)), c => c.ID == contact.ID && c.LastName == "Parent");
    }

    [Fact]
    public async Task SchoolResources_AddFindRecycleRestore()
    {
        var session = await Server.SignIn();

        // The resource belongs to Server.SchoolId, and its base64 data is passed as a string.
        var resource = (await As(session, () => BrataZo.Client.SchoolResources.Add([new TDS_SchoolResource { SchoolID = Server.SchoolId, Name = "logo", Filename = "logo.png", ResourceData = "iVBORw0KGgo=" }]))).Single();
        // Find looks the resource up by name and returns the one just added.
        Assert.Equal(resource.ID, (await As(session, () => BrataZo.Client.SchoolResources.Find("logo"))).ID);
        // Recycle and Restore take a single ID here, not a list. While recycled, the resource is
        // in ListRecycled.
        await As(session, () => BrataZo.Client.SchoolResources.Recycle(resource.ID));
        Assert.Contains(await As(session, () => BrataZo.Client.SchoolResources.ListRecycled()), r => r.ID == resource.ID);
        await As(session, () => BrataZo.Client.SchoolResources.Restore(resource.ID));

        Assert.Contains(await As(session, () => BrataZo.Client.SchoolResources.List()), r => r.ID == resource.ID);
    }

    [Fact]
    public async Task Message_SentInApp_IsStoredInTheThread_AndDeletedForTheUser()
    {
        var session = await Server.SignIn();
        // Uses a new user on each run: eight hex characters from a GUID written without dashes, so
        // reruns don't collide on the username.
        int other = await Server.SeedUser("thread" + Guid.NewGuid().ToString("N")[..8] + "@school.test");
        // A local builder for an in-app (TDS distribution) message to one user recipient. Title
        // and content are the only things that change.
        Message To(int user, string content) => new() { Title = "Timetable", Content = content, Distribution = [Types.DistributionType.TDS], Recipients = [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = user }] };

        await As(session, () => BrataZo.Client.Messaging.Send(To(seed.ColleagueId, "The new timetable is out")));
        await As(session, () => BrataZo.Client.Messaging.Send(To(other, "For another user")));
        // GetThread reads the thread with the colleague only. The message to the other user is
        // sent on purpose so the next assert can show it is left out.
        var thread = await As(session, () => BrataZo.Client.Messaging.GetThread([seed.ColleagueId], 0));
        var sent = Assert.Single(thread, m => m.Message == "The new timetable is out");
        Assert.DoesNotContain(thread, m => m.Message == "For another user");
        // The in-app message log lists the sent message under the same Id as the thread entry.
        Assert.Contains(await As(session, () => BrataZo.Client.MessagingLogs.GetInternalLogList(0, 20)), m => m.Id == sent.Id);

        // The message Id is nullable, so .Value assumes the thread gave it one. After Delete the
        // message is gone from the user's thread.
        await As(session, () => BrataZo.Client.Messaging.Delete([sent.Id!.Value]));
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.Messaging.GetThread([seed.ColleagueId], 0)), m => m.Id == sent.Id);
    }

    [Fact]
    public async Task GenericEmail_IsStoredInTheEmailLog()
    {
        var session = await Server.SignIn();
        // The e-mail log count is taken first, so the check below needs exactly one new entry.
        int before = await As(session, () => BrataZo.Client.MessagingLogs.GetEmailLogCount());

        // Subject and title "Results", body "Your results are ready", one user recipient (the
        // seeded colleague), and an empty final list.
        await As(session, () => BrataZo.Client.EmailTemplates.SendGenericEmail("Results", "Results", "Your results are ready", [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = seed.ColleagueId }], []));

        Assert.Equal(before + 1, await As(session, () => BrataZo.Client.MessagingLogs.GetEmailLogCount()));
        // Picks the newest matching entry by subject from the first 20. The full body is only read
        // through GetEmailLog by that entry's Id.
        var logged = (await As(session, () => BrataZo.Client.MessagingLogs.GetEmailLogList(0, 20))).First(m => m.Subject == "Results");
        Assert.Contains("Your results are ready", (await As(session, () => BrataZo.Client.MessagingLogs.GetEmailLog(logged.Id))).Body);
    }

    [Fact]
    public async Task EmailTemplatesAndServer_AddUpdate()
    {
        var session = await Server.SignIn();

        var template = (await As(session, () => BrataZo.Client.EmailTemplates.TemplateAdd([new MessageTemplate { Name = "Welcome", Subject = "Welcome", Body = "<p>Hello</p>", Attachments = [] }]))).Single();
        template.Subject = "Welcome aboard";
        await As(session, () => BrataZo.Client.EmailTemplates.TemplateUpdate([template]));
        // A mail server on the loopback address at port 2525 with no send-from addresses. Add
        // returns the saved server, which is changed and updated below.
        var server = await As(session, () => BrataZo.Client.EmailServers.Add(new TDS_EmailServer { Address = "127.0.0.1", Port = 2525, SendFromAddresses = [] }));
        (server.Port, server.Password) = (2526, "smtp-secret");
        // Both the port and the password are changed in one update.
        await As(session, () => BrataZo.Client.EmailServers.Update(server));

        Assert.Contains(await As(session, () => BrataZo.Client.EmailTemplates.TemplateList()), t => t.ID == template.ID && t.Subject == "Welcome aboard");
        var saved = await As(session, () => BrataZo.Client.EmailServers.Get());
        Assert.Equal(2526, saved.Port);
        // The password comes back from Get exactly as it was set.
        Assert.Equal("smtp-secret", saved.Password);
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // No change-log entry holds the password as its end value, so the update's log does not
        // record it.
        Assert.DoesNotContain(db.SystemLogs, l => l.EndValue == "smtp-secret");
    }

    [Fact]
    public async Task EmailTemplateUpdate_LeavesAnotherSchoolsTemplateAttachmentAlone()
    {
        var session = await Server.SignIn();
        var now = DateTime.UtcNow;
        // Written directly as another school's template, under the desktop client system, with the
        // audit columns filled here.
        var theirs = new EmailTemplate { SchoolId = Server.OtherSchoolId, ClientSystemID = Server.DesktopSystemId, Name = "Their letter", Subject = "Theirs", Body = "", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        // The attachment is saved along with the template, so its Id is known after SaveChanges.
        theirs.EmailTemplateAttachments.Add(new EmailTemplateAttachment { Name = "theirs.pdf", Mime = "application/pdf", Data = [1] });
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            db.EmailTemplates.Add(theirs);
            db.SaveChanges();
        }
        var template = (await As(session, () => BrataZo.Client.EmailTemplates.TemplateAdd([new MessageTemplate { Name = "Letter", Subject = "Letter", Body = "<p>Hi</p>", Attachments = [] }]))).Single();
        // The attachment is built from JSON so that it carries the other school's attachment ID,
        // with a new name and new data, on this school's template.
        template.Attachments = [Newtonsoft.Json.JsonConvert.DeserializeObject<MessageTemplateAttachment>($"{{\"ID\":{theirs.EmailTemplateAttachments.Single().Id},\"Name\":\"mine.pdf\",\"Mime\":\"application/pdf\",\"Data\":\"Ag==\"}}")!];

        // Updating this school's template with that attachment is refused with ApiException.
        await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.EmailTemplates.TemplateUpdate([template])));

        using var check = new TDSContext(Server.SchoolDatabase, noRetry: true);
        // The other school's attachment still has its original name, so nothing was overwritten
        // before the refusal.
        Assert.Equal("theirs.pdf", check.EmailTemplateAttachments.Single(a => a.EmailTemplateId == theirs.Id).Name);
    }

    [Fact]
    public async Task ScheduledTask_WithOccurrenceAndPublishAction_RecycleRestore()
    {
        var session = await Server.SignIn();

        // New returns a task that is not yet saved; Add saves it and returns it with its ID.
        // Occurrences and publish actions follow the same New-then-Add pattern and take the task
        // ID.
        var task = await As(session, () => BrataZo.Client.Tasks.New("Nightly publish"));
        task = (await As(session, () => BrataZo.Client.Tasks.Add([task]))).Single();
        var occurrence = await As(session, () => BrataZo.Client.TaskOccurrences.New(task.ID));
        occurrence = (await As(session, () => BrataZo.Client.TaskOccurrences.Add([occurrence]))).Single();
        var action = await As(session, () => BrataZo.Client.TaskActions.NewPublishAction(task.ID));
        action = (await As(session, () => BrataZo.Client.TaskActions.AddPublishAction([action]))).Single();
        // The task is recycled with its occurrence and action attached. After the restore, the
        // lookups below find all three.
        await As(session, () => BrataZo.Client.Tasks.Recycle(task.ID));
        Assert.Contains(await As(session, () => BrataZo.Client.Tasks.ListRecycled()), t => t.ID == task.ID);
        await As(session, () => BrataZo.Client.Tasks.Restore(task.ID));

        // Find looks the task up by name and returns the restored task.
        Assert.Equal(task.ID, (await As(session, () => BrataZo.Client.Tasks.Find("Nightly publish"))).ID);
        Assert.Contains(await As(session, () => BrataZo.Client.TaskOccurrences.ListForTask(task.ID)), o => o.ID == occurrence.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.TaskActions.ListPublishActionForTask(task.ID)), a => a.ID == action.ID);
    }

    [Fact]
    public async Task ScheduledTask_OfAnotherSchool_TakesNoPublishActionOrOccurrence()
    {
        var session = await Server.SignIn();
        // Inserted directly under Server.OtherSchoolId, with the audit columns filled here.
        // SaveChanges gives it the ID used below.
        var theirs = new Tasks_Task { SchoolID = Server.OtherSchoolId, Name = "Their task", Description = "", CreatedOn = DateTime.UtcNow, CreatedBy = Server.UserId, EditedOn = DateTime.UtcNow, EditedBy = Server.UserId };
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            db.Tasks_Tasks.Add(theirs);
            db.SaveChanges();
        }
        // New is not refused for the other school's task. The refusal checked below only comes on
        // Add.
        var action = await As(session, () => BrataZo.Client.TaskActions.NewPublishAction(theirs.ID));
        var occurrence = await As(session, () => BrataZo.Client.TaskOccurrences.New(theirs.ID));

        // Adding the publish action is refused with the message about access to the tasks.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.TaskActions.AddPublishAction([action])));
        Assert.Contains("You do not have access to the tasks", refused.Response);
        // Adding the occurrence is refused with the same message about access to the tasks.
        refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.TaskOccurrences.Add([occurrence])));
        Assert.Contains("You do not have access to the tasks", refused.Response);
        // A direct read checks that no occurrence was stored for their task.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
            Assert.False(db.Tasks_Occurrences.Any(o => o.TaskID == theirs.ID));
    }

    [Fact]
    public async Task ScheduledTask_OfAnotherSchool_IsNotReadByItsOccurrenceOrLink()
    {
        var session = await Server.SignIn();
        var now = DateTime.UtcNow;
        // The LinkID is set so that ListForLink below has a link to look up. Its value is used
        // only to find this task.
        var theirs = new Tasks_Task { SchoolID = Server.OtherSchoolId, LinkID = 7031, Name = "Their linked task", Description = "", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId };
        // The occurrence is added through the task's collection, so one SaveChanges stores both
        // and sets their IDs.
        theirs.Tasks_Occurrences.Add(new Tasks_Occurrence { Date = now, TimeZone = "UTC", CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId });
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            db.Tasks_Tasks.Add(theirs);
            db.SaveChanges();
        }
        var mine = await As(session, () => BrataZo.Client.Tasks.New("My occurrence"));
        mine = (await As(session, () => BrataZo.Client.Tasks.Add([mine]))).Single();
        var occurrence = await As(session, () => BrataZo.Client.TaskOccurrences.New(mine.ID));
        occurrence = (await As(session, () => BrataZo.Client.TaskOccurrences.Add([occurrence]))).Single();

        // The session can read its own occurrence, which shows the refusal below is not a general
        // failure.
        Assert.Equal(occurrence.ID, (await As(session, () => BrataZo.Client.TaskOccurrences.Get(occurrence.ID))).ID);
        // Reading the other school's occurrence by its ID is refused with a message about
        // occurrences.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.TaskOccurrences.Get(theirs.Tasks_Occurrences.Single().ID)));
        Assert.Contains("You do not have access to the occurrences", refused.Response);
        // Listing tasks for their link is refused with a message about tasks, not by returning an
        // empty list.
        refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Tasks.ListForLink(SelteRia.Model.ScheduledTasks.Task.LinkTypes.AdminConsole, theirs.LinkID)));
        Assert.Contains("You do not have access to the tasks", refused.Response);
    }

    [Fact]
    public async Task ChangeLog_RecordsAnAddedRoom_AndAnArchivedLogIsListedAndRead()
    {
        var session = await Server.SignIn();
        // An archive as the log archiving job leaves it in the school's archive storage.
        string archive = $"School{Server.SchoolId}-LogArchive-01012030";
        // Writes the archive blob into the school's archive storage, using the connection string
        // AzureStorage returns for the school. This runs inside SingleDatabaseContext on the
        // school database.
        await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, async () =>
            await ZenvaFen.Azure.StorageManagement.SetSchoolArchiveBlob(Server.SchoolId, archive, Encoding.UTF8.GetBytes("archived log"), await AzureStorage.GetConnString(Server.SchoolId)));

        // Adding a room writes the room change-log entry that the count and the multi-type read
        // below look for.
        await As(session, () => BrataZo.Client.Rooms.Add([new Room { Code = "LOG1", Name = "Logged room" }]));

        // Greater than zero is enough: earlier room tests may already have added room entries.
        Assert.True(await As(session, () => BrataZo.Client.Logs.CountLogData(BrataZo.Services.DataType.Room)) > 0);
        // One call reads room and subject entries together. The "LOG1" room's entry must be among
        // the first 50.
        Assert.Contains(await As(session, () => BrataZo.Client.Logs.GetMutliLogData([BrataZo.Services.DataType.Room, BrataZo.Services.DataType.Subject], 0, 50)), e => e.Message.Contains("LOG1"));
        // The archive written above appears in the archive list by its name.
        Assert.Contains(await As(session, () => BrataZo.Client.LogArchives.GetArchiveLogList()), a => a.Name == archive);
        // GetArchiveFile returns the content as base64. Decoded as UTF-8, it must equal the bytes
        // written.
        Assert.Equal("archived log", Encoding.UTF8.GetString(Convert.FromBase64String(await As(session, () => BrataZo.Client.LogArchives.GetArchiveFile(archive, fromLink: true)))));
    }

    [Fact]
    public async Task SystemLogSummary_OfAnotherSchoolsFile_IsNotCountedOrListed()
    {
        var session = await Server.SignIn();
        // An arbitrary file ID, used only to tie the planted log entry to the summary calls below.
        const int theirFileId = 9074;
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // A change-log entry for another school's file of type DOF, written straight into the
            // school database.
            db.SystemLogs.Add(new SelteRia.DBData.Primary.Model.SystemLog { Operation = (int)SelteRia.Logging.Log.Operation.Add, DataType = (int)SelteRia.Logging.Log.DataType.Calendar, SchoolID = Server.OtherSchoolId, FileType = (int)ImportExport.FileType.DOF, FileID = theirFileId, DataID = 1, DataName = "Their calendar", FieldName = "Name", EndValue = "Their calendar", ActionUser = Server.UserId, ActionDate = DateTime.UtcNow });
            db.SaveChanges();
        }

        // Both the count and the page read for that file show nothing. The other school's entry is
        // not counted or listed for this session.
        Assert.Equal(0, await As(session, () => BrataZo.Client.Logs.CountSystemLogSummaryData(theirFileId)));
        Assert.Empty(await As(session, () => BrataZo.Client.Logs.GetSystemLogSummaryData(theirFileId, 0, 10)));
    }

    [Fact]
    public async Task LissConsumption_AddUpdateResolutionRulesDelete()
    {
        var session = await Server.SignIn();
        // New returns an unsaved consumption. Only the school name and provider URL are set before
        // it is added.
        var consumption = await As(session, () => BrataZo.Client.LISS.LISSConsumptionNew());
        consumption.SchoolName = "Test School";
        // The provider is on the loopback address at port 1. Add, update, get and delete are
        // checked here, none of which contact the provider.
        consumption.ProviderUrl = "http://127.0.0.1:1/liss";

        consumption = (await As(session, () => BrataZo.Client.LISS.LISSConsumptionAdd([consumption]))).Single();
        consumption.SchoolName = "Test School North";
        await As(session, () => BrataZo.Client.LISS.LISSConsumptionUpdate([consumption]));
        Assert.Equal("Test School North", (await As(session, () => BrataZo.Client.LISS.LISSConsumptionGet(consumption.Id))).SchoolName);
        // A newly added consumption has no resolution rules.
        Assert.Empty(await As(session, () => BrataZo.Client.LISSResolutions.LISSResolutionRuleList(consumption.Id)));

        // After the delete the consumption is gone from the list.
        await As(session, () => BrataZo.Client.LISS.LISSConsumptionDelete(consumption.Id));
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.LISS.LISSConsumptionList()), c => c.Id == consumption.Id);
    }

    [Fact]
    public async Task SifApplicationAndConsumption_AddListDelete()
    {
        var session = await Server.SignIn();
        var application = await As(session, () => BrataZo.Client.SIF.SIFNew());
        var consumption = await As(session, () => BrataZo.Client.SIF.SIFConsumptionNew());
        consumption.Name = "Student records";
        // The consumption uses the first campus the client lists.
        consumption.CampusID = (await As(session, () => BrataZo.Client.Campuses.List())).First().ID;
        consumption.ProviderURL = "http://127.0.0.1:1/sif";

        application = (await As(session, () => BrataZo.Client.SIF.SIFAdd([application]))).Single();
        consumption = (await As(session, () => BrataZo.Client.SIF.SIFConsumptionAdd([consumption]))).Single();
        Assert.Contains(await As(session, () => BrataZo.Client.SIF.SIFList()), a => a.ID == application.ID);
        // A new application has no sessions under its key.
        Assert.Empty(await As(session, () => BrataZo.Client.SIF.SIFSessionList(application.ApplicationKey)));
        Assert.Equal("Student records", (await As(session, () => BrataZo.Client.SIF.SIFConsumptionGet(consumption.ID))).Name);

        await As(session, () => BrataZo.Client.SIF.SIFDelete([application.ID]));
        await As(session, () => BrataZo.Client.SIF.SIFConsumptionDelete([consumption.ID]));
        // The count is zero after both deletes, so the test expects no other SIF application in
        // the database.
        Assert.Equal(0, await As(session, () => BrataZo.Client.SIF.SIFCount()));
    }

    [Fact]
    public async Task SavedQueryAndFilter_AddGetList()
    {
        var session = await Server.SignIn();
        // Task.Run gives As the Task-returning function it takes. Every query, filter and field
        // call in this test is wrapped the same way.
        var query = await As(session, () => Task.Run(() => BrataZo.Client.Queries.GetNew()));
        query.Name = "Teachers without e-mail";
        var filter = await As(session, () => Task.Run(() => BrataZo.Client.QueryFilters.GetNew()));
        filter.Name = "Absent today";
        filter.QueryFieldID = seed.QueryFieldId;
        // One item with OR logic and Equals "T1". Its logic value is read back after saving.
        filter.Items = [new BrataZo.Services.TDS_QueryFilterItem { Logic = TDS_QueryFilterItem.LogicType.OR, Operation = BrataZo.Services.OperationType.Equals, Value = "T1" }];

        // Add returns the saved query and filter. Their Ids are what the reads below look up.
        query = await As(session, () => Task.Run(() => BrataZo.Client.Queries.Add(query)));
        filter = await As(session, () => Task.Run(() => BrataZo.Client.QueryFilters.Add(filter)));

        Assert.Equal("Teachers without e-mail", (await As(session, () => Task.Run(() => BrataZo.Client.Queries.Get(query.Id)))).Name);
        Assert.Contains(await As(session, () => Task.Run(() => BrataZo.Client.QueryFilters.List())), f => f.Id == filter.Id);
        // The saved filter has exactly one item, and that item's logic is still OR.
        Assert.Equal(TDS_QueryFilterItem.LogicType.OR, Assert.Single((await As(session, () => Task.Run(() => BrataZo.Client.QueryFilters.Get(filter.Id)))).Items).Logic);
        // The field from the seed is read back by ID under its seeded name.
        Assert.Equal("Teacher code", (await As(session, () => Task.Run(() => BrataZo.Client.QueryFields.Get(seed.QueryFieldId)))).Name);
    }

    [Fact]
    public async Task RoomsAndSubjects_ImportFromTDF()
    {
        var session = await Server.SignIn();
        // Adds one room inside the blank version 9 file's Rooms element. RoomSeats 30 is later
        // checked as the imported room's Capacity.
        string xml = Encoding.UTF8.GetString(SystemIO.GetBlankTDF9()).Replace("<Rooms>",
            $"<Rooms><Room><RoomCode>IMP</RoomCode><RoomName>Imported</RoomName><RoomSeats>30</RoomSeats><SiteNo>0</SiteNo><RoomNotes></RoomNotes><RoomNo>0</RoomNo><MyGuid>{Guid.NewGuid()}</MyGuid></Room>");
        // The subjects written through the V9 adapter, as the product writes a timetable file's subjects.
        var (name, token) = (System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".tdf9"), Guid.NewGuid().ToString());
        // Stores the changed file for the school under the temp path and token. The reader-writer
        // and ReadDataStream reach the same file by the same pair.
        await FileAdapter.WriteDataStream(Server.SchoolId, name, token, Encoding.UTF8.GetBytes(xml));
        // The writer adds two subjects to that stored file. It is disposed before the file is read
        // back below.
        using (var writer = new TDFFileReaderWriter(new XMLFileAdapter(Server.SchoolId, name, token, NullLogger.Instance), NullLogger.Instance))
            writer.WriteSubjects([new TDS_Subject { SubjectKey = Guid.NewGuid(), Code = "IMA", Name = "Imported maths" }, new TDS_Subject { SubjectKey = Guid.NewGuid(), Code = "IEN", Name = "Imported English" }]);
        // The whole stored file is copied into memory, so TDFFileManager.Add gets the room and
        // both subjects as one byte array.
        using var data = new MemoryStream();
        using (var stream = await FileAdapter.ReadDataStream(Server.SchoolId, name, token)) await stream.CopyToAsync(data);
        // The null-forgiving start value is replaced inside the lambda below before it is read.
        TDF tdf = null!;
        // Adds the file to the published timetables folder as a version 9 file, directly through
        // the manager inside SingleDatabaseContext. Its ID is what both imports read.
        await TDSContext.SingleDatabaseContext(Server.SchoolDatabase, async () => tdf = await TDFFileManager.Add(Server.SchoolId, Server.PublishedTimetablesFolderId,
            data.ToArray(), null, null, "rooms.tdf9", "rooms.tdf9", TDS_SystemFileDetails.FileVersion.V9, Server.UserId, session, NullLogger.Instance));

        // Rooms and subjects are imported separately from the same file.
        await As(session, () => BrataZo.Client.Rooms.ImportFromTDF(tdf.ID));
        await As(session, () => BrataZo.Client.Subjects.ImportFromTDF(tdf.ID));

        // The room's name and seat count come through the import, with seats turned into Capacity.
        Assert.Contains(await As(session, () => BrataZo.Client.Rooms.List()), r => r.Code == "IMP" && r.Name == "Imported" && r.Capacity == 30);
        var subjects = await As(session, () => BrataZo.Client.Subjects.List());
        Assert.Contains(subjects, s => s.Code == "IMA" && s.Name == "Imported maths");
        Assert.Contains(subjects, s => s.Code == "IEN" && s.Name == "Imported English");
    }

    [Fact]
    public async Task AnotherSchoolsRoom_IsRefused()
    {
        var session = await Server.SignIn();

        // Sends an update for the room seeded under the other school, as if it were this school's,
        // and expects ApiException.
        var refused = await Assert.ThrowsAsync<ApiException>(() => As(session, () => BrataZo.Client.Rooms.Update([new Room { ID = seed.OtherSchoolRoomId, Code = "O1", Name = "Mine now" }])));

        Assert.Contains("You do not have access to the rooms", refused.Response);
    }

    [Fact]
    public async Task QueryFilterAlert_RunsItsQuery_AndSendsItsMessage()
    {
        // An administrator of the school: the alert's address is no user, so only an administrator's message skips the contact check.
        await Server.SeedUser("alerts@school.test", admin: true);
        // Signs in as the administrator just seeded, with the fixture's shared password.
        var session = await Server.SignIn("alerts@school.test", Server.Password);
        int fieldId;
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            // The school's rooms counted as an alert reads its rows (Value, Owner, SchoolID), in the stand-in's SQL.
            var field = new QueryField { Name = "Rooms", Table = "Room", Field = "ID", DataType = 0, SQLFragment = $"SELECT CAST(COUNT(*) AS int) AS \"Value\", 'rooms' AS \"Owner\", \"SchoolID\" FROM \"Room\" WHERE \"SchoolID\" = {Server.SchoolId} GROUP BY \"SchoolID\"" };
            // The field is saved directly so it can carry the SQL fragment. Its ID is kept for the
            // filter below.
            db.QueryFields.Add(field);
            db.SaveChanges();
            fieldId = field.ID;
        }
        // Makes sure the school has at least one room, so the count the SQL returns is at least 1.
        await As(session, () => BrataZo.Client.Rooms.Add([new Room { Code = "ALR", Name = "Alert room" }]));
        var filter = await As(session, () => Task.Run(() => BrataZo.Client.QueryFilters.GetNew()));
        (filter.Name, filter.QueryFieldID, filter.LastXDays) = ("Rooms in use", fieldId, 7);
        // An item of GreaterThanEqual "1" passes when the counted rooms are 1 or more. For
        // example, three rooms give Value 3, which passes.
        filter.Items = [new BrataZo.Services.TDS_QueryFilterItem { Operation = BrataZo.Services.OperationType.GreaterThanEqual, Value = "1" }];
        filter = await As(session, () => Task.Run(() => BrataZo.Client.QueryFilters.Add(filter)));
        var task = await As(session, () => BrataZo.Client.Tasks.New("Room alert"));
        task = (await As(session, () => BrataZo.Client.Tasks.Add([task]))).Single();
        // NewAlertAction ties the action to the task and the filter. The e-mail address and the
        // message template are set on the next line.
        var action = await As(session, () => BrataZo.Client.TaskActions.NewAlertAction(task.ID, filter.Id));
        (action.Email, action.Message) = ("office@school.example", "[Value] rooms at [School]");
        // AddAlertAction returns the saved action. Its ID is what ProcessAlertAction runs.
        action = (await As(session, () => BrataZo.Client.TaskActions.AddAlertAction([action]))).Single();

        // Runs the alert right away instead of waiting for the task's schedule.
        await As(session, () => Task.Run(() => BrataZo.Client.QueryFilters.ProcessAlertAction(action.ID)));

        // The alert's e-mail has the filter's name as its subject, so it is found by "Rooms in
        // use".
        var sent = (await As(session, () => BrataZo.Client.MessagingLogs.GetEmailLogList(0, 50))).First(m => m.Subject == "Rooms in use");
        // [Value] and [School] in the message are replaced: three rooms would read "3 rooms at
        // Test School". The pattern asks for a count of at least 1.
        Assert.Matches("[1-9][0-9]* rooms at Test School", (await As(session, () => BrataZo.Client.MessagingLogs.GetEmailLog(sent.Id))).Body);
    }

    [Fact]
    public async Task Student_RecycledThenRestored()
    {
        var session = await Server.SignIn();
        var student = (await As(session, () => BrataZo.Client.Students.Add([new Student { Code = "S200", FirstName = "Rae", LastName = "Recycled", Gender = "F", YearLevel = "8", Emails = [], Addresses = [], Numbers = [] }]))).Single();

        // Recycle and Restore take int IDs, so student.ID is cast.
        await As(session, () => BrataZo.Client.Students.Recycle([(int)student.ID]));
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.Students.List()), s => s.ID == student.ID);
        await As(session, () => BrataZo.Client.Students.Restore([(int)student.ID]));

        Assert.Contains(await As(session, () => BrataZo.Client.Students.List()), s => s.ID == student.ID);
        var log = await As(session, () => BrataZo.Client.Logs.GetLogData(BrataZo.Services.DataType.Student, 0, 50));
        // Matched only on start and end, as with teachers. The last name "Recycled" comes before
        // the code in the message.
        Assert.Contains(log, e => e.Message.StartsWith("Student Rae ") && e.Message.EndsWith(" Recycled (S200) was recycled"));
        Assert.Contains(log, e => e.Message.StartsWith("Student Rae ") && e.Message.EndsWith(" Recycled (S200) was restored"));
    }

    [Fact]
    public async Task TermDates_AddedForTheCampus_AndTwoNewYearsOfACampusKeepTheirOwnRanges()
    {
        var session = await Server.SignIn();
        // The current UTC year. The term dates added below are for the next three years.
        int year = DateTime.UtcNow.Year;
        // Each term has one range, 1 February to 10 April of the given year, named after that
        // year, so every year's range can be told apart.
        TermDates Term(int y) => new() { CampusID = Server.CampusId, Year = y, Ranges = { new TermDateRange { Name = "Term 1 of " + y, StartDate = new DateTime(y, 2, 1), EndDate = new DateTime(y, 4, 10) } } };

        // Adding one term returns exactly one saved term. Its range end is then moved to 12 April
        // and saved through TermDates.Update.
        var added = Assert.Single(await As(session, () => BrataZo.Client.TermDates.Add([Term(year + 1)])));
        added.Ranges.Single().EndDate = new DateTime(year + 1, 4, 12);
        await As(session, () => BrataZo.Client.TermDates.Update([added]));
        // The campus is read back with its terms. Two more years are added to its Terms and saved
        // through Campuses.Update.
        var campus = (await As(session, () => BrataZo.Client.Campuses.List())).Single(c => c.ID == Server.CampusId);
        campus.Terms.Add(Term(year + 2));
        campus.Terms.Add(Term(year + 3));
        await As(session, () => BrataZo.Client.Campuses.Update([campus]));
        // The campus is read again, so the terms checked are the ones stored.
        var terms = (await As(session, () => BrataZo.Client.Campuses.List())).Single(c => c.ID == Server.CampusId).Terms;

        // Only the date part is compared. The range keeps 12 April after the update.
        Assert.Equal(new DateTime(year + 1, 4, 12), (await As(session, () => BrataZo.Client.TermDates.List())).Single(t => t.ID == added.ID && t.Year == year + 1).Ranges.Single().EndDate.Date);
        // Each of the two years added through the campus has exactly one range, named for its own
        // year.
        foreach (int y in new[] { year + 2, year + 3 })
            Assert.Equal("Term 1 of " + y, Assert.Single(Assert.Single(terms, t => t.Year == y).Ranges).Name);
        // The fixture's campus keeps its one term, which the publishing tests read.
        foreach (var term in terms.Where(t => t.Year > year))
            await As(session, () => BrataZo.Client.TermDates.Delete(term.ID));
    }

    [Fact]
    public async Task PersonAndSchoolContactDetails_RecycledThenRestored()
    {
        var session = await Server.SignIn();
        // School addresses are added, recycled, restored and listed with the admin session. Person
        // details use the signed-in user's session.
        var admin = await Server.SignIn(Server.AdminUsername, Server.AdminPassword);
        int person = Server.PersonId;
        // Each call creates and returns a new detail. The address and phone number only need the
        // person, and the e-mail also needs an address string.
        var address = await As(session, () => BrataZo.Client.Addresses.AddPersonNew(person));
        var email = await As(session, () => BrataZo.Client.EmailAddresses.AddPersonNew(person, "old@school.example"));
        var number = await As(session, () => BrataZo.Client.PhoneNumbers.AddNew(person));
        var schoolAddress = await As(admin, () => BrataZo.Client.Addresses.AddSchoolNew(Server.SchoolId));

        await As(session, () => BrataZo.Client.Addresses.Recycle(address.ID));
        // The e-mail's ID is cast to int for Recycle and Restore, as with students.
        await As(session, () => BrataZo.Client.EmailAddresses.Recycle((int)email.ID));
        await As(session, () => BrataZo.Client.PhoneNumbers.Recycle(number.ID));
        await As(admin, () => BrataZo.Client.Addresses.Recycle(schoolAddress.ID));
        // While recycled, each detail is missing from its live list and present in its recycled
        // list.
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.Addresses.List(person)), a => a.ID == address.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.Addresses.ListRecycled(person)), a => a.ID == address.ID);
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.EmailAddresses.ListPerson(person)), e => e.ID == email.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.EmailAddresses.ListPersonRecycled(person)), e => e.ID == email.ID);
        Assert.DoesNotContain(await As(session, () => BrataZo.Client.PhoneNumbers.List(person)), n => n.ID == number.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.PhoneNumbers.ListRecycled(person)), n => n.ID == number.ID);
        Assert.DoesNotContain(await As(admin, () => BrataZo.Client.Addresses.SchoolList(Server.SchoolId)), a => a.ID == schoolAddress.ID);
        Assert.Contains(await As(admin, () => BrataZo.Client.Addresses.ListSchoolRecycled(Server.SchoolId)), a => a.ID == schoolAddress.ID);
        // Restores each detail with the same session that recycled it.
        await As(session, () => BrataZo.Client.Addresses.Restore(address.ID));
        await As(session, () => BrataZo.Client.EmailAddresses.Restore((int)email.ID));
        await As(session, () => BrataZo.Client.PhoneNumbers.Restore(number.ID));
        await As(admin, () => BrataZo.Client.Addresses.Restore(schoolAddress.ID));

        // Every restored detail is back in its live list.
        Assert.Contains(await As(session, () => BrataZo.Client.Addresses.List(person)), a => a.ID == address.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.EmailAddresses.ListPerson(person)), e => e.ID == email.ID);
        Assert.Contains(await As(session, () => BrataZo.Client.PhoneNumbers.List(person)), n => n.ID == number.ID);
        Assert.Contains(await As(admin, () => BrataZo.Client.Addresses.SchoolList(Server.SchoolId)), a => a.ID == schoolAddress.ID);
    }

    [Fact]
    public async Task SchoolContact_AddedNew_ComesBackWithItsSavedID()
    {
        var admin = await Server.SignIn(Server.AdminUsername, Server.AdminPassword);

        // AddSchoolNew takes no arguments and returns the new school contact.
        var contact = await As(admin, () => BrataZo.Client.Contacts.AddSchoolNew());

        // A nonzero ContactID shows that the returned contact carries the ID it was saved under.
        Assert.NotEqual(0, contact.ContactID);
        Assert.Contains(await As(admin, () => BrataZo.Client.Contacts.ListSchool()), c => c.ContactID == contact.ContactID);
    }

    [Fact]
    public async Task Contact_RecycledRestoredDeleted_IsInTheChangeLogByItsPersonsName()
    {
        // An administrator: a contact's person has no school link of its own, which the teacher's access check asks for.
        var session = await Server.SignIn(Server.AdminUsername, Server.AdminPassword);
        // The contact is owned by the fixture's person and has one primary e-mail.
        var contact = (await As(session, () => BrataZo.Client.Contacts.Add([new Contact { OwnerID = Server.PersonId, FirstName = "Cal", LastName = "Carer", Gender = "M", Emails = [new EmailAddress { Address = "cal@home.example", Primary = true }], Addresses = [], Numbers = [] }]))).Single();

        // Recycled, restored, then deleted, in that order. Each step must leave its own log entry.
        await As(session, () => BrataZo.Client.Contacts.Recycle([contact.ID]));
        await As(session, () => BrataZo.Client.Contacts.Restore([contact.ID]));
        await As(session, () => BrataZo.Client.Contacts.Delete([contact.ID]));

        var log = await As(session, () => BrataZo.Client.Logs.GetLogData(BrataZo.Services.DataType.Contact, 0, 50));
        // Each action's message ends with the contact's ID in brackets, not a code.
        foreach (var done in new[] { "recycled", "restored", "deleted" })
            Assert.Contains(log, e => e.Message.StartsWith("Contact Cal ") && e.Message.EndsWith($" Carer ({contact.ID}) was {done}"));
    }

    [Fact]
    public async Task SchoolResourceFind_ReadsTheSchoolsOwnLiveResource()
    {
        var session = await Server.SignIn();
        // A resource named "crest" for the other school is written directly, so a name-only lookup
        // could find it.
        using (var db = new TDSContext(Server.SchoolDatabase, noRetry: true))
        {
            var now = DateTime.UtcNow;
            db.SchoolResources.Add(new SchoolResource { SchoolId = Server.OtherSchoolId, Name = "crest", Filename = "theirs.png", ResourceData = [1], CreatedOn = now, CreatedBy = Server.UserId, EditedOn = now, EditedBy = Server.UserId });
            db.SaveChanges();
        }
        // This school's first "crest" is recycled right away. Only the second one stays live.
        var recycled = (await As(session, () => BrataZo.Client.SchoolResources.Add([new TDS_SchoolResource { SchoolID = Server.SchoolId, Name = "crest", Filename = "old.png", ResourceData = "iVBORw0KGgo=" }]))).Single();
        await As(session, () => BrataZo.Client.SchoolResources.Recycle(recycled.ID));
        var live = (await As(session, () => BrataZo.Client.SchoolResources.Add([new TDS_SchoolResource { SchoolID = Server.SchoolId, Name = "crest", Filename = "crest.png", ResourceData = "iVBORw0KGgo=" }]))).Single();

        // Find returns the live one, not the other school's crest and not the recycled one.
        Assert.Equal(live.ID, (await As(session, () => BrataZo.Client.SchoolResources.Find("crest"))).ID);
        // FindDetails picks the same live resource.
        Assert.Equal(live.ID, (await As(session, () => BrataZo.Client.SchoolResources.FindDetails("crest"))).ID);
    }
}
