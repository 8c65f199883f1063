using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.Business.WebPreferences;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using Settings = ZenvaFen.Settings.Settings;

namespace SelteRia.Worker;

/// <summary>
/// Runs the scheduled jobs, each through the 005 method that does it: every minute the scheduled tasks due in each
/// school's database, the distribution of messages not yet sent and the publishing of the files flagged for it; every
/// day log archiving in each school's database (which keeps its own last run date per school), the Salesforce sync and
/// the removal of expired push targets.
/// </summary>
public class ScheduledJobs(ILogger<ScheduledJobs> logger) : BackgroundService
{
    /// <summary>The admin user the jobs run as (setting WorkerUserID).</summary>
    public static int UserID => Settings.GetSetting("WorkerUserID", 0);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        DateTime nextDaily = DateTime.UtcNow;
        using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
        do
        {
            await Run("scheduled tasks", RunDueTasks);
            await Run("message distribution", () => DistributionFactory.DistributeMessages(logger));
            await Run("export queue", () => InEachSchoolDatabase(() => ExportQueue.ExportQueuedFiles(UserID, logger)));
            await Run("publishing", PublishFlaggedFiles);
            if (DateTime.UtcNow >= nextDaily)
            {
                nextDaily = DateTime.UtcNow.AddDays(1);
                await Run("log archiving", () => InEachSchoolDatabase(() => LogArchiving.ProcessLogArchivingTask(UserID)));
                await Run("log archive cleanup", () => InEachSchoolDatabase(() => LogArchiving.ProcessLogArchiveCleanupTask(UserID)));
                await Run("log archive notification", () => InEachSchoolDatabase(() => LogArchiving.ProcessLogArchiveNotificationTask(UserID)));
                await Run("Salesforce sync", SyncWithSalesforce);
                await Run("push target cleanup", Messaging.WebPush.CleanupExpiredPushTargets);
            }
        }
        while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    private async Task Run(string job, Func<Task> operation)
    {
        try
        {
            await operation();
        }
        catch (Exception e)
        {
            logger.LogError(e, "The {Job} job failed", job);
        }
    }

    /// <summary>Syncs each school from its Salesforce account (the account Id is the school key), in the school's database.</summary>
    public async Task SyncWithSalesforce()
    {
        var schools = new List<(string Key, string Database)>();
        using (AuthContext ctx = await AuthContext.GetContext())
            foreach (var school in await ctx.Schools.Where(a => a.Database != null && a.SchoolKey != null && a.SchoolKey != "").ToArrayAsync())
                schools.Add((school.SchoolKey, school.Database));

        foreach (var (key, database) in schools)
            await Run($"Salesforce sync of {key}", () => TDSContext.SingleDatabaseContext(database, () => Salesforce.SyncWithSalesforce(UserID, key), logger));
    }

    /// <summary>
    /// Runs the operation in each school's database in turn, as a request of that school runs: its contexts read the
    /// school's rows (the log archiving jobs its logs, users and settings there). A school's failure is logged, and the
    /// next school goes on.
    /// </summary>
    public async Task InEachSchoolDatabase(Func<Task> operation)
    {
        string[] databases;
        using (AuthContext ctx = await AuthContext.GetContext())
            databases = await ctx.Schools.Where(a => a.Database != null).Select(a => a.Database).Distinct().ToArrayAsync();

        foreach (string database in databases)
            await Run($"school database {database}", () => TDSContext.SingleDatabaseContext(database, operation, logger));
    }

    /// <summary>Publishes, in each school's database, every file flagged for publishing (SystemIO.UnifiedPublishing).</summary>
    public Task PublishFlaggedFiles() => InEachSchoolDatabase(() => { SystemIO.UnifiedPublishing(0, UserID, Guid.Empty, logger); return Task.CompletedTask; });

    /// <summary>Runs, in each school's database, every task execution whose time has come, then schedules the next.</summary>
    public Task RunDueTasks() => InEachSchoolDatabase(async () =>
    {
        var execution = await TasksData.GetNextExecution();
        while (execution != null && execution.Date <= DateTime.UtcNow)
        {
            var task = await TasksData.Get(execution.TaskID, UserID);
            try
            {
                await new TaskProcessing(logger).ProcessScheduleTask(task, UserID);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Scheduled task {Task} failed", task.ID);
                execution.Error = true;
            }
            execution.Complete = true;
            await TasksData.UpdateExecution(execution, UserID);
            await TasksData.CalculateNextExecution(task.ID, UserID);
            execution = await TasksData.GetNextExecution();
        }
    });
}
