using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using ZenvaFen.Dependency;
using ZenvaFen.Session;
using ZenvaFen.Settings;

// Settings, the contexts' connection strings and the transient session are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelteRia.Tests;

/// <summary>
/// The PostgreSQL stand-in for SQL Server (.ci/start-postgres, 127.0.0.1:5432): settings and contexts configured as the
/// server's start configures them, and databases created from the model.
/// </summary>
public static class StandIn
{
    public const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Include Error Detail=true";
    /// <summary>
    /// Every database a test makes is named with this prefix (TDS_TEST_DB_PREFIX) and its test assembly, so test runs and
    /// test projects side by side keep apart.
    /// </summary>
    public static readonly string Prefix = (Environment.GetEnvironmentVariable("TDS_TEST_DB_PREFIX") ?? "tds_test") + "_"
        + typeof(StandIn).Assembly.GetName().Name!.Replace("SelteRia.", "").Replace(".Tests", "").ToLowerInvariant();
    public static readonly string AuthDatabase = Prefix + "_users";

    private static readonly Lazy<bool> Started = new(() =>
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:TDS"] = Server + ";Database=[DBNAME]",
            ["CALLANIX:DatabaseProvider"] = "PostgreSQL",
            ["CALLANIX:SystemSalt"] = "$2b$11$9TGeqik3Pk2LQWcjUlHLQO",
            ["CALLANIX:PrimaryDatabaseName"] = Prefix + "_primary",
            ["CALLANIX:MessagingDatabaseName"] = Prefix + "_messaging",
            ["CALLANIX:AuthenticationDatabaseName"] = AuthDatabase,
            ["CALLANIX:StorageMode"] = "FileSystem",
            ["CALLANIX:MDBConnstring"] = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}",
            ["UnityCore:Entries:0:Name"] = "Settings",
            ["UnityCore:Entries:0:Source"] = typeof(ISettingsProvider).AssemblyQualifiedName,
            ["UnityCore:Entries:0:Target"] = typeof(ZenvaFen.Settings.Settings).FullName,
            ["UnityCore:Entries:0:Assembly"] = "ZenvaFen",
        }).Build();
        var services = new ServiceCollection();
        services.AddCALLANIXDependency(configuration);
        services.AddCALLANIXSettings(configuration);
        TDSContext.ConfigureContext(configuration.GetConnectionString("TDS")!);
        AuthContext.ConfigureContext(Server + ";Database=" + AuthDatabase);
        SessionAccess.Transient = true;
        return true;
    });

    public static void Start() => _ = Started.Value;

    /// <summary>A fresh school database from the model (named Prefix_name), made the session's database.</summary>
    public static TDSContext CreateSchoolDatabase(string name)
    {
        Start();
        name = Prefix + "_" + name;
        Drop(name);
        var db = new TDSContext(name, noRetry: true);
        db.Database.EnsureCreated();
        SessionAccess.Set("Database", name);
        return db;
    }

    /// <summary>A fresh authentication database from the model.</summary>
    public static AuthContext CreateAuthDatabase()
    {
        Start();
        Drop(AuthDatabase);
        var db = AuthContext.GetContext(noRetry: true).Result;
        db.Database.EnsureCreated();
        return db;
    }

    public static void Drop(string name)
    {
        using var connection = new NpgsqlConnection(Server + ";Database=postgres");
        connection.Open();
        using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", connection);
        command.ExecuteNonQuery();
    }
}
