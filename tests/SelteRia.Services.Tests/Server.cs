using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using ZenvaFen.Communication;
using ZenvaFen.Dependency;
using Auth = SelteRia.DBData.Authentication.Model;
using Primary = SelteRia.DBData.Primary.Model;

// Settings, the contexts' connection strings and the clients' base path are process-wide: one host, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelteRia.Services.Tests;

[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<Server> { }

/// <summary>
/// The server's start (Program) on Kestrel in this process, its settings pointed at the PostgreSQL stand-in for SQL
/// Server (.ci/start-postgres) with fresh databases named by TDS_TEST_DB_PREFIX, and 001's service clients pointed at it
/// (AddTDSAdapter with CALLANIX:TDS_ServicesPath). The start makes the primary database and the sign-in database as 005's
/// Initialise makes them (the admin account, the system groups and client systems). On top of them the fixture seeds
/// the least that a teacher's sign-in needs (a school, the teacher with its password hashed as sign-in checks it, its
/// person and school link, the desktop app's token on the "Desktop Client V10" client system) and what the publishing
/// jobs read (the school's folders and the settings naming them, its blob storage on the Azure Blob stand-in, a campus
/// with this year's term, one processed daily organiser file). No product subscription.
/// </summary>
public sealed class Server : IDisposable
{
    public const string Username = "teacher";
    public const string Password = "Timetable-1";
    /// <summary>The account 005's Initialise seeds, a system administrator.</summary>
    public const string AdminUsername = "admin";
    public const string AdminPassword = "admin";
    private const int Admin = 1;
    public static int SchoolId { get; private set; }
    /// <summary>Another school than the teacher's: the system school 005's Initialise seeds ("TDS Server", key 1).</summary>
    public const int OtherSchoolId = 1;
    public static int UserId { get; private set; }
    /// <summary>The teacher's person.</summary>
    public static int PersonId { get; private set; }
    /// <summary>The desktop app's client system (its SystemToken setting): a client system with no product subscription.</summary>
    public static int DesktopSystemId { get; private set; }
    public static int PublishedTimetablesFolderId { get; private set; }
    public static int DailyOrganiserFolderId { get; private set; }
    public static int CampusId { get; private set; }
    public static int TermDatesId { get; private set; }
    public static int ProcessedOrganiserFileId { get; private set; }
    public static readonly Guid SystemToken = Guid.Parse("6f1f8c1e-7f0e-4b4a-9d3c-2a1b0c9d8e7f");

    private const string PostgreSQL = "Host=127.0.0.1;Port=5432;Username=postgres;Include Error Detail=true";
    private static readonly string Prefix = Environment.GetEnvironmentVariable("TDS_TEST_DB_PREFIX") ?? "tds_test";
    public static readonly string AuthDatabase = Prefix + "_services_users";
    public static readonly string SchoolDatabase = Prefix + "_services_school";

    private readonly WebApplicationFactory<Program> _factory;
    private static readonly string BlobFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Prefix + "_services_blobs");
    private readonly AzureBlob.BlobService _blobs;

    private class Host(Dictionary<string, string?> settings) : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            foreach (var setting in settings)
                builder.UseSetting(setting.Key, setting.Value);
        }
    }

    public Server()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string address = $"http://127.0.0.1:{port}";

        var settings = new Dictionary<string, string?>
        {
            ["ConnectionStrings:TDS"] = PostgreSQL + ";Database=[DBNAME]",
            ["CALLANIX:DatabaseProvider"] = "PostgreSQL",
            ["CALLANIX:SystemSalt"] = "$2b$11$9TGeqik3Pk2LQWcjUlHLQO",
            // No queue here: the worker's steps are tested beside it (SelteRia.Worker.Tests).
            ["CALLANIX:ServiceBusConnection"] = "",
            ["CALLANIX:PrimaryDatabaseName"] = SchoolDatabase,
            // Messages are kept in the primary database, as the server's appsettings.json keeps them.
            ["CALLANIX:MessagingDatabaseName"] = SchoolDatabase,
            ["CALLANIX:AuthenticationDatabaseName"] = AuthDatabase,
            ["CALLANIX:TDS_ServicesPath"] = address,
            ["CALLANIX:SystemToken"] = SystemToken.ToString(),
            // The desktop app's side, in the same process: its token before sign-in and a client for AddTDSAdapter.
            ["UnityCore:Entries:2:Name"] = "services",
            ["UnityCore:Entries:2:Source"] = typeof(IClientBase).AssemblyQualifiedName,
            ["UnityCore:Entries:2:Target"] = typeof(BrataZo.Services.SettingsClient).FullName,
            ["UnityCore:Entries:2:Assembly"] = "BrataZo",
        };
        // The server's App.config, which ConfigurationManager reads in its own process (here the test host's).
        AppContext.SetData("APP_CONFIG_FILE", System.IO.Path.Combine(AppContext.BaseDirectory, "SelteRia.Services.dll.config"));
        if (Directory.Exists(BlobFolder)) Directory.Delete(BlobFolder, true);
        _blobs = new AzureBlob.BlobService(BlobFolder);
        // TDSContext's static constructor sets the timestamp mode Npgsql reads once, at its first use (Drop).
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TDSContext).TypeHandle);
        Drop(AuthDatabase);
        Drop(SchoolDatabase);

        _factory = new Host(settings);
        _factory.UseKestrel(port);
        _factory.StartServer();
        Seed(_blobs.ConnectionString);

        // 001's clients take their base path as the desktop app gives it: AddTDSAdapter over the configured clients.
        new ServiceCollection().AddTDSAdapter(_factory.Services.GetRequiredService<IConfiguration>());
    }

    /// <summary>Signs in through 001's client as the desktop app's system; the session token its later calls carry.</summary>
    public static Task<Guid> SignIn() => SignIn(Username, Password);

    public static async Task<Guid> SignIn(string username, string password)
    {
        var response = await BrataZo.Client.Authentication.AuthenticateUser(username, password);
        Assert.Equal(BrataZo.Services.ResponseType.Success, response.Response);
        return response.SessionIdentifier;
    }

    /// <summary>
    /// A user of the fixture's school who signs in with the fixture's Password (a system admin when asked), added by the
    /// seeded admin, the keys given by the databases; the user's id.
    /// </summary>
    public static async Task<int> SeedUser(string username, bool admin = false)
    {
        string salt = ZenvaFen.Security.Security.GetNewUserSalt();
        var user = new Auth.User { Username = username, EmailAddress = username, FirstName = "Sam", LastName = "Seeded", PasswordSalt = salt, Password = AuthenticationData.GetEncryptedPassword(Password, salt), Active = true };
        using (var auth = await AuthContext.GetContext(noRetry: true))
        {
            user.Schools.Add(new Auth.UserSchoolLink { User = user, SchoolID = Server.SchoolId });
            auth.Users.Add(user);
            if (admin) auth.AdminUsers.Add(new Auth.AdminUser { User = user });
            await auth.SaveChangesAsync();
        }
        var now = DateTime.UtcNow;
        using var db = new TDSContext(Server.SchoolDatabase, noRetry: true);
        var person = new Primary.Person { Title = "Mx", FirstName = "Sam", LastName = "Seeded", Gender = "X", Status = true, CreatedOn = now, CreatedBy = Admin, EditedOn = now, EditedBy = Admin };
        person.SchoolPeople.Add(new Primary.SchoolPerson { SchoolID = Server.SchoolId });
        db.Users.Add(new Primary.User { UserID = (int)user.UserID, Person = person, Username = username, PasswordSalt = salt, Password = user.Password, WorkTitle = "Teacher", CreatedOn = now, CreatedBy = Admin, EditedOn = now, EditedBy = Admin });
        await db.SaveChangesAsync();
        return (int)user.UserID;
    }

    /// <summary>The fixture's rows on top of what the start made; keys come from the databases (a school's and a user's
    /// from the sign-in database, which the school database's rows take, as 005 keeps them).</summary>
    private static void Seed(string blobConnection)
    {
        var now = DateTime.UtcNow;
        using (var auth = AuthContext.GetContext(noRetry: true).Result)
        {
            var authSchool = new Auth.School { SchoolKey = "test", Name = "Test School", Database = SchoolDatabase };
            auth.Schools.Add(authSchool);
            // The desktop app's system is the seeded "Desktop Client V10"; its token is the one the app is configured with.
            var desktopApplication = auth.Applications.Single(a => a.Name == "Desktop Client V10");
            desktopApplication.ApplicationToken = SystemToken;
            auth.SaveChanges();
            (SchoolId, DesktopSystemId) = ((int)authSchool.SchoolID, (int)desktopApplication.ApplicationID);
        }

        using var db = new TDSContext(SchoolDatabase, noRetry: true);
        db.Schools.Add(new Primary.School { ID = SchoolId, Name = "Test School", DisplayName = "Test School", Key = "test", Timezone = "AUS Eastern Standard Time", Status = true });
        db.ClientSystems.Single(c => c.ID == DesktopSystemId).IdentificationToken = SystemToken;
        db.SaveChanges();
        UserId = SeedUser(Username).Result;
        PersonId = db.Users.Single(u => u.UserID == UserId).PersonID;

        // What the publishing jobs read: the school's published timetables and daily organiser folders (its settings
        // name them) and a campus with this year's term.
        var published = new Primary.Folder { SchoolID = SchoolId, Name = "Published Timetables", Published = true, Archive = true, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId };
        var daily = new Primary.Folder { SchoolID = SchoolId, Name = "Daily Organiser", Published = true, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId };
        db.Folders.AddRange(published, daily);
        db.SaveChanges();
        (PublishedTimetablesFolderId, DailyOrganiserFolderId) = (published.ID, daily.ID);
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "publishedTimetablesFolder", Value = PublishedTimetablesFolderId.ToString(), CreatedOn = now, EditedOn = now });
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "dailyOrganiserFolder", Value = DailyOrganiserFolderId.ToString(), CreatedOn = now, EditedOn = now });
        // The school's own blob storage (the Azure Blob stand-in), as its settings name it.
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "EnableCustomAzureStorage", Value = "true", CreatedOn = now, EditedOn = now });
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "CustomAzureStorageConStr", Value = ZenvaFen.Security.Security.EncryptData(blobConnection, Encoding.ASCII.GetBytes(SelteRia.Base.Utils.VECTORSTRINGCONST), false).Result, CreatedOn = now, EditedOn = now });
        var address = new Primary.Address { Line1 = "1 School Road", City = "Sydney", Postcode = "2000", CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId };
        var term = new Primary.TermDates { Year = now.Year, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId };
        term.Ranges.Add(new Primary.TermDateRange { Name = "Term 1", StartDate = new DateTime(now.Year, 2, 1), EndDate = new DateTime(now.Year, 4, 10) });
        var campus = new Primary.Campus { Name = "Main", Address = address, SchoolID = SchoolId, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId, Terms = { term } };
        db.Campuses.Add(campus);
        // A daily organiser file the background worker has already processed (a calendar lists only over such files).
        var processed = new Primary.DOF { Name = "processed.dof9", DisplayName = "processed.dof9", SchoolID = SchoolId, FolderID = DailyOrganiserFolderId, Status = (int)SelteRia.Model.Stateful.CurrentStatus.Normal, Version = (int)SelteRia.Model.TDS_SystemFileDetails.FileVersion.V9, FileData = SystemIO.GetBlankDOF9(), CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId, PublishedBy = UserId };
        db.DOFs.Add(processed);
        db.SaveChanges();
        (CampusId, TermDatesId, ProcessedOrganiserFileId) = (campus.ID, term.ID, processed.ID);
    }

    public static void Drop(string name)
    {
        using var connection = new NpgsqlConnection(PostgreSQL + ";Database=postgres");
        connection.Open();
        using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", connection);
        command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        _factory.Dispose();
        _blobs.Dispose();
    }
}
