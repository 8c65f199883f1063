/*
 * Runs the worker's daily log jobs (archiving, cleanup and notification) through
 * ScheduledJobs.InEachSchoolDatabase for the WorkerStandIns school. That school's settings point
 * its archives at a folder-backed BlobService. The session is cleared first, so each job runs in
 * whatever database InEachSchoolDatabase selects. The second test checks that a school whose
 * database does not exist is skipped without stopping the run for the others.
 */
using AzureBlob;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Tests;

namespace SelteRia.Worker.Tests;

/// <summary>The worker's daily log jobs for a school whose archives go to its own storage (the Azure Blob stand-in).</summary>
public class LogArchivingTests(WorkerStandIns standIns) : IClassFixture<WorkerStandIns>
{
    [Fact]
    public async Task TheDailyLogJobsArchiveTheSchoolsOldLogsToItsStorage()
    {
        var folder = Directory.CreateTempSubdirectory("blobs").FullName;
        using var blobs = new BlobService(folder);
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            // A log from 120 days ago and one from yesterday; DataID holds each entry's age in
            // days, so the remaining entry can be identified afterwards.
            foreach (var days in new[] { 120, 1 })
                db.SystemLogs.Add(new DBData.Primary.Model.SystemLog { SchoolID = WorkerStandIns.SchoolID, FieldName = "Name", StartValue = "Room 12", EndValue = "Room 14", DataID = days, ActionUser = WorkerStandIns.AdminID, ActionDate = DateTime.UtcNow.AddDays(-days) });
            db.SaveChanges();
        }
        await SettingsData.AddSetting(WorkerStandIns.SchoolID, "EnableCustomAzureStorage", "true", WorkerStandIns.AdminID);
        // The connection string is stored through AddSettingWithEncrypt, pointing the school's
        // custom storage at the BlobService folder.
        await SettingsData.AddSettingWithEncrypt(WorkerStandIns.SchoolID, "CustomAzureStorageConStr", blobs.ConnectionString, WorkerStandIns.AdminID);

        // The worker's session carries no database: each job runs in the school's.
        ZenvaFen.Session.SessionAccess.Clear();
        var jobs = new ScheduledJobs(NullLogger<ScheduledJobs>.Instance);
        await jobs.InEachSchoolDatabase(() => LogArchiving.ProcessLogArchivingTask(ScheduledJobs.UserID));
        await jobs.InEachSchoolDatabase(() => LogArchiving.ProcessLogArchiveCleanupTask(ScheduledJobs.UserID));
        await jobs.InEachSchoolDatabase(() => LogArchiving.ProcessLogArchiveNotificationTask(ScheduledJobs.UserID));

        // Exactly one archive is written; its name carries the school ID, today as ddMMyyyy and
        // index 0.
        var archive = Assert.Single(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
        Assert.EndsWith($"School{WorkerStandIns.SchoolID}-LogArchive-{DateTime.UtcNow:ddMMyyyy}_0.zip", archive);
        using (var db = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            // Only yesterday's entry (DataID 1) is left; the 120-day-old one has been archived and
            // removed.
            Assert.Equal(1, Assert.Single(await db.SystemLogs.ToListAsync()).DataID);
            // The archiving and cleanup jobs each record a last-run date in NVPs; ordinal order
            // puts Cleanup before LastRun.
            Assert.Equal(["logArchiveCleanupLastRunDate", "logArchiveLastRunDate"], await db.NVPs.Where(a => a.Name.StartsWith("logArchive")).Select(a => a.Name).OrderBy(a => a).ToListAsync());
        }
    }

    [Fact]
    public async Task OneSchoolsFailureLeavesTheJobToTheOtherSchools()
    {
        // A school whose database is gone, beside the worker's school.
        using (var auth = await AuthContext.GetContext())
        {
            // School 2 names a database that is never created.
            auth.Schools.Add(new DBData.Authentication.Model.School { SchoolID = 2, SchoolKey = "GONE", Name = "Gone School", Database = StandIn.Prefix + "_gone", Timezone = "UTC" });
            await auth.SaveChangesAsync();
        }
        ZenvaFen.Session.SessionAccess.Clear();
        var reached = new List<string>();

        await new ScheduledJobs(NullLogger<ScheduledJobs>.Instance).InEachSchoolDatabase(async () =>
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary);
            // Each school's context holds one School row, so its name shows which databases were
            // reached.
            reached.Add((await db.Schools.SingleAsync()).Name);
        });

        // Only the worker's school is listed: the missing database did not stop the run for it.
        Assert.Equal(["Worker School"], reached);
    }
}
