using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Tests;

public class InitialiseTests
{
    [Fact]
    public async Task SchoolDatabaseIsCreatedAndSeeded()
    {
        UseAppSettings();
        using var auth = StandIn.CreateAuthDatabase();
        var name = StandIn.Prefix + "_initialise";
        StandIn.Drop(name);

        await Initialise.InitialisePrimaryDatabase(name);
        await InitialiseSPs.InitialiseSingleSeparatedDB(name);

        using var db = new TDSContext(name, noRetry: true);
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
        AppContext.SetData("APP_CONFIG_FILE", path);
    }
}
