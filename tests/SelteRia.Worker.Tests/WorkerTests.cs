using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.Business.WebPreferences;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using SelteRia.Tests;
using SelteRia.Worker;
using SmtpStandIn;
using ZenvaFen.Settings;

namespace SelteRia.Worker.Tests;

/// <summary>
/// A school on the PostgreSQL stand-in: its database as Initialise makes it (the seed's admin as user 1, its system
/// school as the school, its client systems, generic email template and email server, that one pointing at the SMTP
/// stand-in), the sign-in database with the school and the admin, the messaging database, and the Service Bus
/// stand-in named by CALLANIX:ServiceBusConnection.
/// </summary>
public sealed class WorkerStandIns : IDisposable
{
    /// <summary>
    /// SchoolID and AdminID are the keys given to the rows added to the sign-in database below.
    /// ArchiveGroupID is the key given to the archive group added to the school database. Tests
    /// address these rows by the constants.
    /// </summary>
    public const int SchoolID = 1, AdminID = 1, ArchiveGroupID = 1;
    public readonly ServiceBusStandIn.ServiceBus Bus = new();
    public readonly SmtpServer Smtp = new();
    /// <summary>
    /// Sharing StandIn.Prefix with the messaging database name keeps this run's databases under one
    /// prefix.
    /// </summary>
    public readonly string SchoolDatabase = StandIn.Prefix + "_worker";

    public WorkerStandIns()
    {
        // The sign-in database first: Initialise's last step writes the authentication server's application there.
        using (var auth = StandIn.CreateAuthDatabase())
        {
            // "WORKER" as the school key is also the Id the Salesforce sync test gives the
            // school's account.
            auth.Users.Add(new User { UserID = AdminID, Username = "admin", EmailAddress = "admin@school.example", FirstName = "Ada", LastName = "Admin", Active = true });
            auth.AdminUsers.Add(new AdminUser { UserID = AdminID });
            auth.Schools.Add(new School { SchoolID = SchoolID, SchoolKey = "WORKER", Name = "Worker School", Database = SchoolDatabase, Timezone = "UTC" });
            auth.SaveChanges();
        }
        // The server's App.config, which Initialise reads through ConfigurationManager.
        AppContext.SetData("APP_CONFIG_FILE", System.IO.Path.Combine(AppContext.BaseDirectory, "initialise.config"));
        // Dropping first means every fixture run initialises a fresh database. Wait() blocks
        // because a constructor cannot await.
        StandIn.Drop(SchoolDatabase);
        Initialise.InitialisePrimaryDatabase(SchoolDatabase).Wait();
        // The procedures the publish's last step calls (PTD_BuildArchiveCache).
        InitialiseSPs.InitialiseSingleSeparatedDB(SchoolDatabase).Wait();
        // Business calls read the database name from the session, so it is set to the school's
        // before the rows below are changed.
        ZenvaFen.Session.SessionAccess.Set("Database", SchoolDatabase);
        using (var school = new TDSContext(SchoolDatabase, noRetry: true))
        {
            // The seeded school row is renamed and given the UTC timezone, matching the school row
            // added to the sign-in database.
            var row = school.Schools.Single(a => a.ID == SchoolID);
            (row.Name, row.DisplayName, row.Timezone) = ("Worker School", "Worker School", "UTC");
            // The published timetables folder and an archive group to publish into.
            school.Folders.Add(new DBData.Primary.Model.Folder { ID = 1, SchoolID = SchoolID, Name = "Published Timetables", Published = true, Archive = true, CreatedBy = AdminID, EditedBy = AdminID, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow });
            // The value "1" names the Published Timetables folder added just above with ID 1.
            school.NVPs.Add(new DBData.Primary.Model.NVP { SchoolID = SchoolID, Name = "publishedTimetablesFolder", Value = "1", CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow });
            // This group is given ID ArchiveGroupID explicitly, so the publishing test can archive
            // into it and list it by that key.
            school.ArchiveGroups.Add(new DBData.Primary.Model.ArchiveGroup { ID = ArchiveGroupID, SchoolID = SchoolID, Name = "Main_2026", CreatedBy = AdminID, EditedBy = AdminID, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow });
            var server = school.EmailServers.Single();
            (server.Address, server.Port, server.UseSSL) = ("127.0.0.1", Smtp.Port, false);
            // This send-from address is what AMessageSentByAUserIsDeliveredAsEmail expects as the
            // mail's From.
            var from = school.SendFromAddresses.Single();
            (from.Name, from.Address) = ("Worker School", "office@school.example");
            school.SaveChanges();
        }
        // The messaging database is dropped and then created from the context's model by
        // EnsureCreated, not by Initialise.
        StandIn.Drop(StandIn.Prefix + "_messaging");
        using (var messaging = new TDSContext(StandIn.Prefix + "_messaging", noRetry: true))
            messaging.Database.EnsureCreated();
        // The queue names and the bus connection string here are the ones QueueConsumer and
        // Message.Store find through the CALLANIX section.
        var settings = Settings.GetSection("CALLANIX")!;
        settings["ServiceBusConnection"] = Bus.ConnectionString;
        settings["ServiceBusQueue_Messaging"] = "messaging";
        settings["ServiceBusQueue_Publishing"] = "publishing";
        // WorkerUserID is set to the admin's ID.
        settings["WorkerUserID"] = AdminID.ToString();
    }

    public void Dispose()
    {
        Bus.Dispose();
        Smtp.Dispose();
    }
}

public class WorkerTests(WorkerStandIns standIns) : IClassFixture<WorkerStandIns>
{
    /// <summary>
    /// Calls found every 200 ms for up to 240 seconds and returns its first non-null result. If
    /// nothing turns up in time it returns null, which the callers' Assert.NotNull or null checks
    /// then fail on. A predicate can signal "done" by returning any non-null object, such as "".
    /// </summary>
    private static async Task<T> WaitFor<T>(Func<T> found) where T : class
    {
        for (var until = DateTime.UtcNow.AddSeconds(240); DateTime.UtcNow < until; await Task.Delay(200))
            if (found() is T result)
                return result;
        return null;
    }

    [Fact]
    public async Task AMessageSentByAUserIsDeliveredAsEmail()
    {
        // The consumer must be running before the message is stored, so that it takes the message
        // off the messaging queue and sends it.
        var consumer = new QueueConsumer(NullLogger<QueueConsumer>.Instance);
        await consumer.StartAsync(CancellationToken.None);
        try
        {
            await new Message
            {
                SchoolID = WorkerStandIns.SchoolID,
                ClientSystemID = 1,
                Sender = WorkerStandIns.AdminID,
                Title = "Timetable changes",
                Content = "<p>Room 12 is closed tomorrow.</p>",
                Distribution = [Types.DistributionType.Email],
                Recipients = [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = 2, CustomTarget = "parent@school.example" }],
                Attachments = []
            }.Store();

            // The recipient's CustomTarget supplies the address the mail is sent to, so the wait
            // matches on that address.
            Mail mail = await WaitFor(() => standIns.Smtp.Mails.FirstOrDefault(a => a.To.Contains("parent@school.example")));
            Assert.NotNull(mail);
            Assert.Equal("office@school.example", mail.From);
            Assert.Contains("Timetable changes", mail.Data);
        }
        finally
        {
            // Stopping in finally keeps the consumer from reading queue messages meant for later
            // tests, even when an assertion fails.
            await consumer.StopAsync(CancellationToken.None);
        }
    }

    [Fact]
    public async Task AMessageToAUserWithNoEmailAddressIsNotDistributedAgain()
    {
        // No consumer runs here. DistributeMessages is called directly with the stored message's
        // id, so the session must name the school database.
        SessionAccessDatabase(standIns.SchoolDatabase);
        // The admin has no email address of its own.
        var id = await new Message { SchoolID = WorkerStandIns.SchoolID, ClientSystemID = 1, Sender = WorkerStandIns.AdminID, Title = "No address", Content = "<p>Nobody to mail.</p>", Distribution = [Types.DistributionType.Email], Recipients = [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = WorkerStandIns.AdminID }], Attachments = [] }.Store();

        await DistributionFactory.DistributeMessages(NullLogger.Instance, id);

        using var db = new TDSContext(StandIn.Prefix + "_messaging", noRetry: true);
        // A non-null Sent marks the distribution as done even though there was nobody to mail, so
        // it is not picked up again. AsNoTracking reads the row as it is now in the database.
        Assert.NotNull(db.Messaging_Message_Distributions.AsNoTracking().Single(a => a.MessageId == id).Sent);
    }

    [Fact]
    public async Task ASchoolsOwnMailServer_TestedAsARequestEnds_CarriesTheSchoolsMail()
    {
        using var own = new SmtpServer();
        SessionAccessDatabase(standIns.SchoolDatabase);
        await EmailServerData.AddEmailServer(new Model.Email.TDS_EmailServer { Address = "127.0.0.1", Port = own.Port, UseSSL = false, UserName = "", Password = "", SendFromAddresses = [new Model.Email.TDS_SendFromAddress { Name = "Worker School", Address = "mail@school.example", Default = true }] }, WorkerStandIns.SchoolID, WorkerStandIns.AdminID);
        var consumer = new QueueConsumer(NullLogger<QueueConsumer>.Instance);
        try
        {
            // As the server runs the test: the request's claims are gone once it has answered, while the tests it started
            // run on; here they go as the server's own test mail comes in, before the address's test starts.
            bool ended = false;
            // The first mail the own server receives clears the session's database. The ended flag
            // makes this happen once, so later mails leave the session as the test restores it.
            own.Received += _ => { if (!ended) { ended = true; SessionAccessDatabase(null); } };
            await EmailServerData.TestConnection(WorkerStandIns.SchoolID, WorkerStandIns.AdminID);
            // The address's test runs after the session is cleared, so the poll opens its context
            // by the database name instead of through the session.
            var tested = await WaitFor(() =>
            {
                using var db = new TDSContext(standIns.SchoolDatabase, noRetry: true);
                return db.SendFromAddresses.AsNoTracking().FirstOrDefault(a => a.Address == "mail@school.example" && a.Tested != null);
            });
            // The session is restored before any further business calls, since the handler above
            // emptied it.
            SessionAccessDatabase(standIns.SchoolDatabase);
            Assert.True(tested?.Tested);

            // The consumer starts only after the test has passed. The queued message is then sent
            // through the newly added school server rather than the fixture's.
            await consumer.StartAsync(CancellationToken.None);
            await new Message { SchoolID = WorkerStandIns.SchoolID, ClientSystemID = 1, Sender = WorkerStandIns.AdminID, Title = "From the school", Content = "<p>Sent through its own server.</p>", Distribution = [Types.DistributionType.Email], Recipients = [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = 2, CustomTarget = "family@school.example" }], Attachments = [] }.Store();

            Mail mail = await WaitFor(() => own.Mails.FirstOrDefault(a => a.To.Contains("family@school.example")));
            Assert.Equal("mail@school.example", mail?.From);
        }
        finally
        {
            // Stop the consumer and restore the session first, then recycle the added server so
            // later tests mail through the fixture's Smtp again.
            await consumer.StopAsync(CancellationToken.None);
            SessionAccessDatabase(standIns.SchoolDatabase);
            await EmailServerData.RecycleEmailServerBySchool(WorkerStandIns.SchoolID, WorkerStandIns.AdminID);
        }
    }

    [Fact]
    public async Task ATimetableFileIsPublishedThroughAllItsSteps()
    {
        var consumer = new QueueConsumer(NullLogger<QueueConsumer>.Instance);
        await consumer.StartAsync(CancellationToken.None);
        try
        {
            SessionAccessDatabase(standIns.SchoolDatabase);
            // A timetable file stored in the published timetables folder (its data in the row: the school has no blob
            // storage here), then archived in the group, which sends it to the publishing queue.
            int tdfId;
            using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
            {
                // The row carries the blank TDF9 as its data, is marked Processing and flagged
                // NeedsPublish, as a file waiting to publish.
                var tdf = new DBData.Primary.Model.TDFX { SchoolID = WorkerStandIns.SchoolID, FolderID = 1, Name = "timetable.tdf9", DisplayName = "timetable.tdf9", FileData = SystemIO.GetBlankTDF9(), Version = (int)Model.TDS_SystemFileDetails.FileVersion.V9, Status = (int)Model.Stateful.CurrentStatus.Processing, NeedsPublish = true, PublishedBy = WorkerStandIns.AdminID, CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow };
                db.TDFXes.Add(tdf);
                db.SaveChanges();
                tdfId = tdf.ID;
            }
            var archive = (await TDArchiveData.TD_Add(WorkerStandIns.SchoolID, [new Model.TDArchive.TDArchive { TDFID = tdfId, ArchiveGroupID = WorkerStandIns.ArchiveGroupID, StartDate = new DateTime(DateTime.UtcNow.Year, 2, 3), Comments = "", StudentSparefield1 = "", StudentSparefield2 = "", StudentSparefield3 = "", TeacherSparefield1 = "", TeacherSparefield2 = "", TeacherSparefield3 = "" }], WorkerStandIns.AdminID)).Single();

            // The flag is cleared as the publish starts, while the file is still processing: wait until it ends.
            Func<Model.TDArchive.TDArchive> publishedFile = () =>
            {
                SessionAccessDatabase(standIns.SchoolDatabase);
                // The file counts as published only when all three hold: it is no longer flagged,
                // has no publish step pending and is out of Processing. The flag alone clears too
                // early.
                return TDArchiveData.TD_ListForGroup(WorkerStandIns.ArchiveGroupID, 0, 100, WorkerStandIns.AdminID).Result.FirstOrDefault(a => a.TDFID == archive.TDFID && !a.NeedsPublish && a.PublishStatus == null && a.Status != Model.Stateful.CurrentStatus.Processing);
            };
            var published = await WaitFor(publishedFile);
            Assert.NotNull(published);
            Assert.Equal(Model.Stateful.CurrentStatus.Normal, published.Status);

            // Republished once the publish's block is gone (it goes just after the status), it is flagged for publishing
            // (its own block does not refuse it), and the worker's minute run publishes it again (all its steps in the one
            // run, as the desktop service publishes, where the queue takes a step every ten seconds).
            await WaitFor(() => SettingsData.GetSetting(WorkerStandIns.SchoolID, $"TDFBlocking-{tdfId}", WorkerStandIns.AdminID).Result == "true" ? null : "");
            using (var manager = DataManagers.FileManager.GetTDF(tdfId, WorkerStandIns.AdminID, NullLogger.Instance))
                await manager.Republish();
            // Republish flags the file again, so the published predicate no longer matches it.
            Assert.Null(publishedFile());
            // With this setting on, PublishFlaggedFiles runs every publish step in one call. That
            // is why the status can be asserted as soon as it returns.
            Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = "true";
            await new ScheduledJobs(NullLogger<ScheduledJobs>.Instance).PublishFlaggedFiles();
            // The run waits for the file's publish: it is published as the run returns.
            Assert.Equal(Model.Stateful.CurrentStatus.Normal, publishedFile()?.Status);
            Assert.Equal(Model.Stateful.CurrentStatus.Normal, (await WaitFor(publishedFile))?.Status);
        }
        finally
        {
            // Resetting to null restores the queue's step-at-a-time publishing for the other
            // tests.
            Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = null;
            await consumer.StopAsync(CancellationToken.None);
        }
    }

    [Fact]
    public async Task AScheduledTaskRunsAtItsTime()
    {
        SessionAccessDatabase(standIns.SchoolDatabase);
        var file = FileData.GetNewWP_File("Year 11 preferences", WorkerStandIns.AdminID);
        file.Code = "Y11";
        file = await FileData.AddWP_File(file, WorkerStandIns.SchoolID, null, null, WorkerStandIns.AdminID);
        var task = await TasksData.AddTask("Open preferences", WorkerStandIns.SchoolID, WorkerStandIns.AdminID);
        task.LinkID = file.ID;
        task = await TasksData.UpdateTask(task, WorkerStandIns.AdminID);
        // The one action sets the linked file's Status to the opposite of its current value, so
        // the flip shows whether the task ran.
        await TasksData.ApplyActions(task.ID, [new Model.ScheduledTasks.Action { TaskID = task.ID, Type = "Status", Status = !file.Status, Filter = "" }], WorkerStandIns.AdminID);
        var occurrence = TasksData.GetNewOccurrence(task.ID, WorkerStandIns.AdminID);
        // The occurrence is due 3 seconds from now. The first run below comes before that, and the
        // run after the 4-second delay comes after it.
        occurrence.Date = DateTime.UtcNow.AddSeconds(3);
        await TasksData.AddOccurrence(occurrence, WorkerStandIns.AdminID);
        await TasksData.CalculateNextExecution(task.ID, WorkerStandIns.AdminID);

        var jobs = new ScheduledJobs(NullLogger<ScheduledJobs>.Instance);
        await jobs.RunDueTasks();
        // This first run happens before the occurrence is due, so the file keeps its status.
        Assert.Equal(file.Status, (await FileData.GetWP_File(file.ID, WorkerStandIns.AdminID))!.Status);

        await Task.Delay(TimeSpan.FromSeconds(4));
        await jobs.RunDueTasks();
        // The second run falls after the occurrence's time, so the action has flipped the status
        // and the execution is recorded as complete.
        Assert.Equal(!file.Status, (await FileData.GetWP_File(file.ID, WorkerStandIns.AdminID))!.Status);
        Assert.True((await TasksData.GetLastExecutions(task.ID, 1)).Single().Complete);
    }

    [Fact]
    public async Task AnOrganiserFileFromTheBlankTemplateIsPublishedAndItsCalendarListed()
    {
        SessionAccessDatabase(standIns.SchoolDatabase);
        // A campus with this year's term, a group over them holding a processed timetable of one day, and the published daily
        // organiser folder the file is added to (the fixture's folder and group are seeded as key 1), in the school's own
        // storage (the Azure Blob stand-in).
        int folderId, groupId, campusId, termId;
        var now = DateTime.UtcNow;
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            var term = new DBData.Primary.Model.TermDates { Year = now.Year, CreatedOn = now, CreatedBy = WorkerStandIns.AdminID, EditedOn = now, EditedBy = WorkerStandIns.AdminID };
            term.Ranges.Add(new DBData.Primary.Model.TermDateRange { Name = "Term 1", StartDate = new DateTime(now.Year, 2, 1), EndDate = new DateTime(now.Year, 4, 10) });
            var campus = new DBData.Primary.Model.Campus { Name = "Main", Address = new DBData.Primary.Model.Address { Line1 = "1 Road", City = "Town", Postcode = "2000", CreatedOn = now, CreatedBy = WorkerStandIns.AdminID, EditedOn = now, EditedBy = WorkerStandIns.AdminID }, SchoolID = WorkerStandIns.SchoolID, CreatedOn = now, CreatedBy = WorkerStandIns.AdminID, EditedOn = now, EditedBy = WorkerStandIns.AdminID, Terms = { term } };
            var group = new DBData.Primary.Model.ArchiveGroup { ID = 2, SchoolID = WorkerStandIns.SchoolID, Name = "Organiser_2026", Campus = campus, TermDates = term, CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = now, EditedOn = now };
            var tdf = new DBData.Primary.Model.TDFX { SchoolID = WorkerStandIns.SchoolID, FolderID = 1, Name = "organiser.tdf9", DisplayName = "organiser.tdf9", FileData = SystemIO.GetBlankTDF9(), Version = (int)Model.TDS_SystemFileDetails.FileVersion.V9, Status = (int)Model.Stateful.CurrentStatus.Normal, PublishedBy = WorkerStandIns.AdminID, CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = now, EditedOn = now };
            var folder = new DBData.Primary.Model.Folder { ID = 2, SchoolID = WorkerStandIns.SchoolID, Name = "Daily Organiser", Published = true, CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = now, EditedOn = now };
            var archive = new DBData.Primary.Model.Archive_TD { SchoolID = WorkerStandIns.SchoolID, TDF = tdf, ArchiveGroup = group, StartDate = new DateTime(now.Year, 2, 1), Comments = "", StudentSparefield1 = "", StudentSparefield2 = "", StudentSparefield3 = "", TeacherSparefield1 = "", TeacherSparefield2 = "", TeacherSparefield3 = "" };
            // Only the folder and the day are added directly. The day's Archive_TD brings in the
            // archive, file, group, campus, address and term through its navigations, and
            // SaveChanges inserts the whole graph.
            db.AddRange(folder, new DBData.Primary.Model.Archive_Day { Archive_TD = archive, Code = "D1", Name = "Day 1", Order = 1 });
            db.SaveChanges();
            (folderId, groupId, campusId, termId) = (folder.ID, group.ID, campus.ID, term.ID);
        }
        using var blobs = new AzureBlob.BlobService(Directory.CreateTempSubdirectory("blobs").FullName);
        await SettingsData.AddSetting(WorkerStandIns.SchoolID, "EnableCustomAzureStorage", "true", WorkerStandIns.AdminID);
        await SettingsData.AddSettingWithEncrypt(WorkerStandIns.SchoolID, "CustomAzureStorageConStr", blobs.ConnectionString, WorkerStandIns.AdminID);
        var dof = await SystemIO.AddDOF(WorkerStandIns.SchoolID, folderId, Model.TDS_SystemFileDetails.FileVersion.V9, new Model.DataPackage { Name = "day.dof9", Data = SystemIO.GetBlankDOF9() }, WorkerStandIns.AdminID, Guid.NewGuid(), NullLogger.Instance);
        // noPublish: true stops the calendar from being published while it is added. The explicit
        // Handle call below does that instead.
        var calendar = (await Business.DailyOrganiser.CalendarData.AddCalendars([new Model.Daily.Calendar { CampusID = campusId, TermDatesID = termId, ArchiveGroupID = groupId, DOFID = dof.ID, Name = "day", StartDate = new DateTime(now.Year, 2, 1), EndDate = new DateTime(now.Year, 4, 10), UseMonday = true }], WorkerStandIns.SchoolID, null, null, WorkerStandIns.AdminID, NullLogger.Instance, noPublish: true)).Single();

        // The publish runs through all its steps in the one call (the desktop service's setting), not a step every 10 s.
        Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = "true";
        try
        {
            // Handle is given the queue message text directly, in the form
            // "Publish:database:DOF:id", without starting the consumer's queue loop.
            await new QueueConsumer(NullLogger<QueueConsumer>.Instance).Handle($"Publish:{standIns.SchoolDatabase}:DOF:{dof.ID}");
        }
        finally
        {
            Settings.GetSection("CALLANIX")!["DesktopServicePublishing"] = null;
        }

        SessionAccessDatabase(standIns.SchoolDatabase);
        // The calendar being listed after the publish is the outcome under test.
        Assert.Contains(await Business.DailyOrganiser.CalendarData.GetCalendar_List(WorkerStandIns.SchoolID, true, WorkerStandIns.AdminID), c => c.ID == calendar.ID);
    }

    /// <summary>
    /// Sets the session's "Database" value that the business calls read. null clears it.
    /// </summary>
    private static void SessionAccessDatabase(string database) => ZenvaFen.Session.SessionAccess.Set("Database", database);
}
