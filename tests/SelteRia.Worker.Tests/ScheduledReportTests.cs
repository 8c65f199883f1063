/*
 * Runs the worker's scheduled-report and message-distribution paths against freshly initialised
 * databases, then checks the mail that reaches the SmtpServer. InitialisedDatabases builds the
 * databases once for the class and writes the CALLANIX settings the worker reads, so messages are
 * stored in, and distributed from, the primary database itself. Each test first sets the session's
 * database for the Business calls that build its data. It then calls the worker's entry points
 * directly rather than through the queue.
 */
using Microsoft.Extensions.Logging.Abstractions;
using PdfRenderer;
using SelteRia.Business;
using SelteRia.Business.WebPreferences;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using SelteRia.Tests;
using SmtpStandIn;
using ZenvaFen.Settings;

namespace SelteRia.Worker.Tests;

/// <summary>
/// The primary and sign-in databases as the server's first start makes them, by Initialise alone (the seed's system
/// school 1 and its admin, user 1, messages kept in the primary database), the seed's email server pointed at the SMTP
/// stand-in, and the Service Bus and PDF renderer stand-ins named by settings.
/// </summary>
public sealed class InitialisedDatabases : IDisposable
{
    /// <summary>
    /// The name is shared with other runs through StandIn.Prefix, and the constructor drops the
    /// database before seeding.
    /// </summary>
    public readonly string Database = StandIn.Prefix + "_initialised";
    public readonly ServiceBusStandIn.ServiceBus Bus = new();
    public readonly SmtpServer Smtp = new();
    public readonly RendererService Renderer = new("report-key");

    public InitialisedDatabases()
    {
        StandIn.Start();
        // The server's App.config, which the seed reads through ConfigurationManager.
        AppContext.SetData("APP_CONFIG_FILE", System.IO.Path.Combine(AppContext.BaseDirectory, "initialise.config"));
        StandIn.Drop(StandIn.AuthDatabase);
        StandIn.Drop(Database);
        // Wait blocks until seeding ends, since a constructor cannot await; the stored procedures
        // are added to the database the seed has just made.
        Initialise.InitialisePrimaryDatabase(Database).Wait();
        InitialiseSPs.InitialiseSingleSeparatedDB(Database).Wait();
        using (var db = new TDSContext(Database, noRetry: true))
        {
            // Single throws unless the seed made exactly one email server row; that row is pointed
            // at the local SmtpServer's port with SSL off.
            var server = db.EmailServers.Single();
            (server.Address, server.Port, server.UseSSL) = ("127.0.0.1", Smtp.Port, false);
            db.SaveChanges();
        }
        var settings = Settings.GetSection("CALLANIX")!;
        // Pointing the messaging database at the primary one keeps stored messages beside the
        // tasks and files that produce them.
        settings["MessagingDatabaseName"] = Database;
        settings["ServiceBusConnection"] = Bus.ConnectionString;
        settings["ServiceBusQueue_Messaging"] = "messaging";
        settings["WorkerUserID"] = "1";
        settings["Report_RendererPath"] = Renderer.Url;
        settings["Report_RendererKey"] = "report-key";
    }

    public void Dispose()
    {
        // Settings are process-wide, so the messaging database name is put back to the one
        // WorkerStandIns creates for the other fixtures' tests.
        Settings.GetSection("CALLANIX")!["MessagingDatabaseName"] = StandIn.Prefix + "_messaging";
        Bus.Dispose();
        Smtp.Dispose();
        Renderer.Dispose();
    }
}

public class ScheduledReportTests(InitialisedDatabases databases) : IClassFixture<InitialisedDatabases>
{
    [Fact]
    public async Task AScheduledReportTaskMailsItsPdf()
    {
        ZenvaFen.Session.SessionAccess.Set("Database", databases.Database);
        var file = FileData.GetNewWP_File("Year 11 preferences", 1);
        file.Code = "Y11";
        file = await FileData.AddWP_File(file, 1, null, null, 1);
        var task = await TasksData.AddTask("Mail the subject descriptions", 1, 1);
        task.LinkID = file.ID;
        task = await TasksData.UpdateTask(task, 1);
        await TasksData.ApplyActions(task.ID, [new Model.ScheduledTasks.Action { TaskID = task.ID, Type = "Report", TemplateID = 4, Recipient = "office@school.example", Filter = "" }], 1);
        var occurrence = TasksData.GetNewOccurrence(task.ID, 1);
        // One second ahead, so CalculateNextExecution sees a future occurrence; the two-second
        // delay below makes it due by the time RunDueTasks looks.
        occurrence.Date = DateTime.UtcNow.AddSeconds(1);
        await TasksData.AddOccurrence(occurrence, 1);
        await TasksData.CalculateNextExecution(task.ID, 1);
        await Task.Delay(TimeSpan.FromSeconds(2));

        // Cleared so RunDueTasks runs with no session database, as in the worker.
        ZenvaFen.Session.SessionAccess.Clear();
        // The report mail is asserted only after both calls, so the task run stores the message
        // and DistributeMessages sends it, in that order.
        await new ScheduledJobs(NullLogger<ScheduledJobs>.Instance).RunDueTasks();
        await DistributionFactory.DistributeMessages(NullLogger.Instance);

        // Assert.Single with a predicate fails on zero or several matches; the subject joins the
        // file's name to the report's name.
        var mail = Assert.Single(databases.Smtp.Mails, a => a.To.Contains("office@school.example"));
        Assert.Contains("Year 11 preferences - Subject Descriptions", mail.Data);
        Assert.Contains("Subject_Descriptions.pdf", mail.Data);
        Assert.Contains("JVBERi", mail.Data); // the base64 of "%PDF"
    }

    [Fact]
    public async Task AMessageOnTwoChannelsIsMailedOnce()
    {
        ZenvaFen.Session.SessionAccess.Set("Database", databases.Database);
        await new Message
        {
            SchoolID = 1,
            ClientSystemID = 1,
            Sender = 1,
            Title = "Two channels",
            Content = "<p>Sent by mail and SMS.</p>",
            Distribution = [Types.DistributionType.Email, Types.DistributionType.SMS],
            Recipients = [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = 1, CustomTarget = "twice@school.example" }],
            Attachments = []
        }.Store();

        await DistributionFactory.DistributeMessages(NullLogger.Instance);

        // One recipient on both Email and SMS must still get exactly one mail: the SMS channel may
        // not add an email of its own.
        Assert.Single(databases.Smtp.Mails, a => a.To.Contains("twice@school.example"));
    }
}
