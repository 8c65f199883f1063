/*
 * Builds one school database the way the server does: Initialise.InitialisePrimaryDatabase, then
 * InitialiseSPs.InitialiseSingleSeparatedDB. The class fixture does this once per test class, and
 * the test checks that the seeded admin user and client system are there. UseAppSettings runs
 * first because the seed reads its appSettings through ConfigurationManager.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Tests;

/// <summary>A school's database created on the stand-in and seeded as SchoolData.AddSchools has Initialise seed it.</summary>
public sealed class InitialisedSchool
{
    public readonly string Name = StandIn.Prefix + "_initialise";

    public InitialisedSchool()
    {
        InitialiseTests.UseAppSettings();
        using var auth = StandIn.CreateAuthDatabase();
        // Dropping the database first means a rerun starts from nothing rather than from a
        // database left by an earlier run.
        StandIn.Drop(Name);
        Initialise.InitialisePrimaryDatabase(Name).GetAwaiter().GetResult();
        InitialiseSPs.InitialiseSingleSeparatedDB(Name).GetAwaiter().GetResult();
    }
}

public class InitialiseTests(InitialisedSchool school) : IClassFixture<InitialisedSchool>
{
    [Fact]
    public async Task SchoolDatabaseIsCreatedAndSeeded()
    {
        using var db = new TDSContext(school.Name, noRetry: true);
        Assert.Equal("admin", (await db.Users.SingleAsync(u => u.AdminSystemUser != null)).Username);
        Assert.Contains(await db.ClientSystems.Select(c => c.Name).ToListAsync(), n => n == "Timetabling Solutions Authentication");
    }

    /// <summary>The appSettings the seed reads through ConfigurationManager (the server's .config file).</summary>
    internal static void UseAppSettings()
    {
        var path = System.IO.Path.Combine(AppContext.BaseDirectory, "initialise.config");
        File.WriteAllText(path, $"""
            <configuration><appSettings>
              <add key="SamlClientKeySecret" value="{Guid.NewGuid()}|{Guid.NewGuid()}" />
              <add key="SelteRiaInitialisesBuild" value="{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}" />
            </appSettings></configuration>
            """);
        // The file is written before APP_CONFIG_FILE points at it, so ConfigurationManager finds
        // both keys.
        AppContext.SetData("APP_CONFIG_FILE", path);
    }
}
