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
/// Server (.ci/start-postgres) with databases named by TDS_TEST_DB_PREFIX, and 001's service clients pointed at it
/// (AddTDSAdapter with CALLANIX:TDS_ServicesPath). The sign-in database and one school database are made from the
/// models with their stand-in procedures. They hold the least that sign-in needs (one school, one user with its password
/// hashed as sign-in checks it, the user's school link, its person, the client systems) and what the publishing jobs
/// read (the school's folders and the settings naming them, its blob storage on the Azure Blob stand-in, a campus with
/// this year's term, one processed daily organiser file). No product subscription.
/// </summary>
public sealed class Server : IDisposable
{
    public const string Username = "teacher";
    public const string Password = "Timetable-1";
    public const int SchoolId = 1;
    public const int UserId = 1;
    /// <summary>The desktop app's client system (its SystemToken setting): a client system with no product subscription.</summary>
    public const int DesktopSystemId = 2;
    public const int PublishedTimetablesFolderId = 1;
    public const int DailyOrganiserFolderId = 2;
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
            ["CALLANIX:MessagingDatabaseName"] = Prefix + "_services_messaging",
            ["CALLANIX:AuthenticationDatabaseName"] = AuthDatabase,
            ["CALLANIX:TDS_ServicesPath"] = address,
            ["CALLANIX:SystemToken"] = SystemToken.ToString(),
            // The desktop app's side, in the same process: its token before sign-in and a client for AddTDSAdapter.
            ["UnityCore:Entries:2:Name"] = "services",
            ["UnityCore:Entries:2:Source"] = typeof(IClientBase).AssemblyQualifiedName,
            ["UnityCore:Entries:2:Target"] = typeof(BrataZo.Services.SettingsClient).FullName,
            ["UnityCore:Entries:2:Assembly"] = "BrataZo",
        };
        if (Directory.Exists(BlobFolder)) Directory.Delete(BlobFolder, true);
        _blobs = new AzureBlob.BlobService(BlobFolder);
        CreateDatabases(settings, _blobs.ConnectionString);

        _factory = new Host(settings);
        _factory.UseKestrel(port);
        _factory.StartServer();

        // 001's clients take their base path as the desktop app gives it: AddTDSAdapter over the configured clients.
        new ServiceCollection().AddTDSAdapter(_factory.Services.GetRequiredService<IConfiguration>());
    }

    /// <summary>
    /// The databases are made before the host starts: its rate-limit timer reads the primary database at once. The
    /// contexts are set up here as the host sets them up from the same settings.
    /// </summary>
    private static void CreateDatabases(Dictionary<string, string?> settings, string blobConnection)
    {
        new ZenvaFen.Settings.Settings().ConfigureProvider(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
        TDSContext.ConfigureContext(PostgreSQL + ";Database=[DBNAME]");
        AuthContext.ConfigureContext(PostgreSQL + ";Database=" + AuthDatabase);
        Drop(AuthDatabase);
        Drop(SchoolDatabase);
        using (var auth = AuthContext.GetContext(noRetry: true).Result)
        {
            auth.Database.EnsureCreated();
            SelteRia.DBData.Authentication.Initialise.InitialiseProcedures(auth).Wait();
        }
        using (var school = new TDSContext(SchoolDatabase, noRetry: true))
            school.Database.EnsureCreated();
        InitialiseSPs.InitialiseSingleSeparatedDB(SchoolDatabase).Wait();
        Seed(blobConnection);
    }

    /// <summary>Signs in through 001's client as the desktop app's system; the session token its later calls carry.</summary>
    public static async Task<Guid> SignIn()
    {
        var response = await BrataZo.Client.Authentication.AuthenticateUser(Username, Password);
        Assert.Equal(BrataZo.Services.ResponseType.Success, response.Response);
        return response.SessionIdentifier;
    }

    private static void Seed(string blobConnection)
    {
        string salt = ZenvaFen.Security.Security.GetNewUserSalt();
        using (var auth = AuthContext.GetContext(noRetry: true).Result)
        {
            var school = new Auth.School { SchoolID = SchoolId, SchoolKey = "test", Name = "Test School", Database = SchoolDatabase };
            var user = new Auth.User { UserID = UserId, Username = Username, FirstName = "Tess", LastName = "Teacher", PasswordSalt = salt, Password = AuthenticationData.GetEncryptedPassword(Password, salt), Active = true };
            auth.Schools.Add(school);
            auth.Users.Add(user);
            user.Schools.Add(new Auth.UserSchoolLink { User = user, School = school });
            auth.SaveChanges();
        }

        using var db = new TDSContext(SchoolDatabase, noRetry: true);
        // The audit columns make a cycle (the user's person was created by the user): the keys are checked off while seeding.
        db.Database.OpenConnection();
        db.Database.ExecuteSqlRaw("SET session_replication_role = replica");
        var now = DateTime.UtcNow;
        db.Schools.Add(new Primary.School { ID = SchoolId, Name = "Test School", DisplayName = "Test School", Key = "test", Timezone = "AUS Eastern Standard Time", Status = true });
        db.Users.Add(new Primary.User { UserID = UserId, PersonID = 1, Username = Username, PasswordSalt = salt, Password = AuthenticationData.GetEncryptedPassword(Password, salt), WorkTitle = "Teacher", CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId });
        db.SaveChanges();
        db.People.Add(new Primary.Person { ID = 1, Title = "Ms", FirstName = "Tess", LastName = "Teacher", Gender = "F", Status = true, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId });
        db.SchoolPeople.Add(new Primary.SchoolPerson { SchoolID = SchoolId, PersonID = 1 });
        db.ClientSystems.Add(new Primary.ClientSystem { ID = 1, Name = "Administration Console", Description = "Administration Console", IdentificationToken = Guid.NewGuid(), AuthenticationToken = Guid.NewGuid(), Live = true, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId });
        db.ClientSystems.Add(new Primary.ClientSystem { ID = DesktopSystemId, Name = "Desktop Client V10", Description = "Desktop Client V10", IdentificationToken = SystemToken, AuthenticationToken = Guid.NewGuid(), Live = true, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId });
        db.SaveChanges();

        // What the publishing jobs read: the school's published timetables and daily organiser folders (its settings
        // name them) and a campus with this year's term.
        db.Folders.Add(new Primary.Folder { ID = PublishedTimetablesFolderId, SchoolID = SchoolId, Name = "Published Timetables", Published = true, Archive = true, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId });
        db.Folders.Add(new Primary.Folder { ID = DailyOrganiserFolderId, SchoolID = SchoolId, Name = "Daily Organiser", Published = true, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId });
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "publishedTimetablesFolder", Value = PublishedTimetablesFolderId.ToString(), CreatedOn = now, EditedOn = now });
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "dailyOrganiserFolder", Value = DailyOrganiserFolderId.ToString(), CreatedOn = now, EditedOn = now });
        // The school's own blob storage (the Azure Blob stand-in), as its settings name it.
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "EnableCustomAzureStorage", Value = "true", CreatedOn = now, EditedOn = now });
        db.NVPs.Add(new Primary.NVP { SchoolID = SchoolId, Name = "CustomAzureStorageConStr", Value = ZenvaFen.Security.Security.EncryptData(blobConnection, Encoding.ASCII.GetBytes(SelteRia.Base.Utils.VECTORSTRINGCONST), false).Result, CreatedOn = now, EditedOn = now });
        db.Addresses.Add(new Primary.Address { ID = 1, Line1 = "1 School Road", City = "Sydney", Postcode = "2000", CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId });
        var term = new Primary.TermDates { ID = 1, Year = now.Year, CampusID = 1, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId };
        term.Ranges.Add(new Primary.TermDateRange { Name = "Term 1", StartDate = new DateTime(now.Year, 2, 1), EndDate = new DateTime(now.Year, 4, 10) });
        db.Campuses.Add(new Primary.Campus { ID = 1, Name = "Main", AddressID = 1, SchoolID = SchoolId, CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId, Terms = { term } });
        // A daily organiser file the background worker has already processed (a calendar lists only over such files).
        var processed = new Primary.DOF { Name = "processed.dof9", DisplayName = "processed.dof9", SchoolID = SchoolId, FolderID = DailyOrganiserFolderId, Status = (int)SelteRia.Model.Stateful.CurrentStatus.Normal, Version = (int)SelteRia.Model.TDS_SystemFileDetails.FileVersion.V9, FileData = SystemIO.GetBlankDOF9(), CreatedOn = now, CreatedBy = UserId, EditedOn = now, EditedBy = UserId, PublishedBy = UserId };
        db.DOFs.Add(processed);
        db.SaveChanges();
        ProcessedOrganiserFileId = processed.ID;
        // The seed gives its own keys, which leave PostgreSQL's identity sequences behind (SQL Server moves on): move them past.
        db.Database.ExecuteSqlRaw("DO $$ DECLARE c record; BEGIN FOR c IN SELECT table_name t, column_name k FROM information_schema.columns WHERE is_identity = 'YES' AND table_schema = 'public' LOOP " +
            "EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), COALESCE(MAX(%I), 0) + 1, false) FROM %I', quote_ident(c.t), c.k, c.k, c.t); END LOOP; END $$");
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
