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
        // The products the sync matches subscriptions to, by name, as the seed makes them beside the fixture's
        // Administration Console (1), and the places an address is given.
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            db.Countries.Add(new DBData.Primary.Model.Country { ID = 1, Name = "Australia", Code = 36 });
            db.States.AddRange(new DBData.Primary.Model.State { ID = 1, CountryID = 1, Name = "ACT" }, new DBData.Primary.Model.State { ID = 2, CountryID = 1, Name = "NSW" });
            foreach (var (id, name) in new[] { (2, "Daily Organiser"), (3, "Course Manager"), (4, "Preferences Manager"), (5, "Staffing"), (6, "Desktop Client V9"), (7, "Desktop Client V10") })
                db.ClientSystems.Add(new DBData.Primary.Model.ClientSystem { ID = id, SchoolID = 0, Name = name, Description = name, IdentificationToken = Guid.NewGuid(), AuthenticationToken = Guid.NewGuid(), Live = true, CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow });
            db.SaveChanges();
        }
        // The school's account (keyed by the school key), its maintenance running to today: no licence.
        salesforce.Add("Account", new JsonObject { ["Id"] = "WORKER", ["Name"] = "Worker College, Sydney", ["Actual_Suburb_Town__c"] = "Parramatta", ["Actual_Address_State__c"] = "NSW", ["Actual_Country__c"] = "Australia", ["SMA_Expiry__c"] = DateTime.UtcNow.ToString("yyyy-MM-dd") });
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
            Assert.Equal(("Parramatta", 2, 1), (address.City, address.State, address.Country));
            Assert.Equal("Synchronising user data...", (await db.NVPs.SingleAsync(a => a.SchoolID == WorkerStandIns.SchoolID && a.Name == "Salesforce_Sync_Status")).Value);
            Assert.Empty(await db.ProductSubscriptions.ToListAsync());
        }
    }
}
