using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SalesforceStandIn;
using SelteRia.DBData.Primary;
using ZenvaFen.Settings;

namespace SelteRia.Worker.Tests;

/// <summary>The worker's daily Salesforce sync against the Salesforce stand-in, which hands out no licences.</summary>
public class SalesforceSyncTests(WorkerStandIns standIns) : IClassFixture<WorkerStandIns>
{
    [Fact]
    public async Task TheDailySyncUpdatesTheSchoolFromItsAccountAndGivesNoSubscription()
    {
        using var salesforce = new SalesforceServer("client", "secret", "sync@school.example", "password");
        var settings = Settings.GetSection("CALLANIX")!;
        settings["SFTokenRequestEndPointUrl"] = salesforce.TokenEndpointUrl;
        settings["SFClientId"] = "client";
        settings["SFClientSecret"] = "secret";
        settings["SFUserName"] = "sync@school.example";
        settings["SFPassword"] = "password";
        // The school's account (keyed by the school key), its maintenance running to today: no licence. The products
        // the sync matches subscriptions to, by name, and the places an address is given are the seed's.
        salesforce.Add("Account", new JsonObject { ["Id"] = "WORKER", ["Name"] = "Worker College, Sacramento", ["Actual_Suburb_Town__c"] = "Sacramento", ["Actual_Address_State__c"] = "California", ["Actual_Country__c"] = "USA", ["SMA_Expiry__c"] = DateTime.UtcNow.ToString("yyyy-MM-dd") });
        salesforce.Add("Contact", new JsonObject { ["AccountId"] = "WORKER", ["FirstName"] = "Ada", ["LastName"] = "Admin", ["Email_Invoice__c"] = true });

        // The worker's session carries no database.
        ZenvaFen.Session.SessionAccess.Clear();
        await new ScheduledJobs(NullLogger<ScheduledJobs>.Instance).SyncWithSalesforce();

        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            var school = await db.Schools.SingleAsync(a => a.ID == WorkerStandIns.SchoolID);
            Assert.Equal("Worker College", school.Name);
            Assert.True(school.Status);
            var address = await db.SchoolAddresses.Where(a => a.SchoolID == WorkerStandIns.SchoolID).Select(a => a.Address).SingleAsync();
            var california = await db.States.SingleAsync(a => a.Name == "California");
            Assert.Equal(("Sacramento", california.ID, california.CountryID), (address.City, address.State, address.Country));
            Assert.Equal("Synchronising user data...", (await db.NVPs.SingleAsync(a => a.SchoolID == WorkerStandIns.SchoolID && a.Name == "Salesforce_Sync_Status")).Value);
            Assert.Empty(await db.ProductSubscriptions.ToListAsync());
        }
    }
}
