/*
 * Builds each context's connection string from a static template by putting a database name in
 * place of the "[DBNAME]" placeholder. The name comes from the name constructor, the messaging
 * setting, an ambient "dbName" value set by SingleDatabaseContext, or the session's "Database"
 * claim. OnConfiguring then picks SQL Server or Npgsql from settings and applies the lazy-loading,
 * retry, tracking and logging choices made in the constructor. Each SaveChanges overload first
 * cleanses the string properties of tracked entities. ConfigureContext must run before any context
 * is constructed.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using ZenvaFen;
using ZenvaFen.Security;
using ZenvaFen.Session;
using ZenvaFen.Settings;

namespace SelteRia.DBData.Primary
{
    /// <summary>
    /// Represents the session with the database.
    /// </summary>
    public partial class TDSContext : DbContext
    {
        /// <summary>
        /// Template carrying the "[DBNAME]" placeholder; while it is null both constructors throw.
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Puts dbName in the ambient CallContext under "dbName", so that non-Messaging contexts
        /// created by the primary-style constructor inside operation connect to that database. The
        /// operation is awaited, so its asynchronous failures are caught here as well.
        /// </summary>
        public static async Task SingleDatabaseContext(string dbName, Func<Task> operation, ILogger logger = null)
        {
            try
            {
                CallContext.SetData("dbName", dbName);
                logger?.LogInformation($"Operation started - dbName {dbName}");
                await operation();
            }
            catch (Exception ex)
            {
                // Walks from the outer exception to the innermost, logging each message and stack
                // trace, so causes nested inside wrappers are not lost.
                for (var tempEx = ex; tempEx != null; tempEx = tempEx.InnerException)
                {
                    if (logger != null)
                        logger.LogError($"exception caught {tempEx.Message} dbName {dbName}\n{tempEx.StackTrace}");
                    else
                        System.Diagnostics.Trace.TraceError($"exception caught {tempEx.Message} dbName {dbName}\n{tempEx.StackTrace}");
                }
                // The same correlation id goes into both the logged line and the thrown message,
                // so a caller's error can be matched to the log entry.
                var cid = Guid.NewGuid().ToString().ToUpper();
                var m = $"SingleDatabaseContext Exception: {ex.Message}. dbName {dbName}. Correlation: {cid}";
                if (logger != null)
                    logger.LogError(m);
                else
                    System.Diagnostics.Trace.TraceError(m);
                // The original exception survives only as InnerException; callers see a plain
                // Exception at the top level.
                throw new Exception(m, ex);
            }
        }

        /// <summary>
        /// Like the overload above, but it returns the operation's result. It writes no start entry
        /// and logs only the summary line, not each inner exception.
        /// </summary>
        public static async Task<T> SingleDatabaseContext<T>(string dbName, Func<Task<T>> operation, ILogger logger = null)
        {
            T result;
            try
            {
                CallContext.SetData("dbName", dbName);
                result = await operation();
            }
            catch (Exception ex)
            {
                var cid = Guid.NewGuid().ToString().ToUpper();
                var m = $"SingleDatabaseContext Exception: {ex.Message}. dbName {dbName}. Correlation: {cid}";
                if (logger != null)
                    logger.LogError(m);
                else
                    System.Diagnostics.Trace.TraceError(m);
                throw new Exception(m, ex);
            }
            return result;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        public override async ValueTask DisposeAsync()
        {
            await base.DisposeAsync();
        }

        /// <summary>
        /// Fixed at false here.
        /// </summary>
        public static bool IsReplicated
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// With template "Database=[DBNAME]" and ambient dbName "Sales", the result is
        /// "Database=Sales". An empty or missing ambient value falls back to the session claim.
        /// Messaging ignores both and uses the MessagingDatabaseName setting, which defaults to "".
        /// </summary>
        public TDSContext(ConnectionType connType = ConnectionType.Primary, bool noRetry = false, bool noLazy = false,
            bool contextLogging = false, bool noTracking = false, bool editTracking = true)
        {
            if (ConnectionString == null)
                throw new Exception("Connection string not set");
            if (connType == ConnectionType.Messaging)
                this._connectionString = ConnectionString.Replace("[DBNAME]", Settings.GetSetting("MessagingDatabaseName", ""));
            else
            {
                var databaseName = CallContext.GetData("dbName")?.ToString() ?? "";
                if (!string.IsNullOrEmpty(databaseName))
                    this._connectionString = ConnectionString.Replace("[DBNAME]", databaseName);
                else
                    this._connectionString = ConnectionString.Replace("[DBNAME]", SessionAccess.GetClaim("Database"));
            }
            this._noRetry = noRetry;
            this._noLazy = noLazy;
            this._contextLogging = contextLogging;
            // Turning editTracking off also forces no-tracking: noTracking=false with
            // editTracking=false gives _noTracking=true.
            this._noTracking = noTracking || !editTracking;
        }

        private bool _contextLogging;
        private bool _noTracking;

        /// <summary>
        /// Uses the given name directly and ignores both the ambient value and the session claim.
        /// Logging and no-tracking stay false.
        /// </summary>
        public TDSContext(string name, bool noRetry = false, bool noLazy = false)
        {
            if (ConnectionString == null)
                throw new Exception("Connection string not set");

            this._connectionString = ConnectionString.Replace("[DBNAME]", name);
            this._noRetry = noRetry;
            this._noLazy = noLazy;
        }

        // by using this policy, if we see a deadlock transaction error, we can automatically
        // retry in X seconds up to Y times

        public static bool ResiliencyEnabled { get; set; } = true;

        public static void ConfigureContext(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// True when the setting DatabaseProvider is "PostgreSQL", SQL Server's stand-in; SQL Server otherwise.
        /// </summary>
        public static bool IsPostgreSQL => Settings.GetSetting("DatabaseProvider", "") == "PostgreSQL";

        /// <summary>
        /// On the PostgreSQL stand-in: SQL Server runs with MultipleActiveResultSets, so a lazy load in a query's
        /// projection queries while the results are still being read; Npgsql has no such mode. EF Core reads each
        /// result whole before shaping it when the strategy says it retries; this one runs each operation once.
        /// </summary>
        private sealed class ReadWholeResults(ExecutionStrategyDependencies dependencies) : IExecutionStrategy
        {
            /// <summary>
            /// Returning true is what makes EF Core buffer results. Both Execute methods run the
            /// operation once and never call verifySucceeded.
            /// </summary>
            public bool RetriesOnFailure => true;

            public TResult Execute<TState, TResult>(TState state, Func<DbContext, TState, TResult> operation, Func<DbContext, TState, ExecutionResult<TResult>> verifySucceeded)
                => operation(dependencies.CurrentContext.Context, state);

            public Task<TResult> ExecuteAsync<TState, TResult>(TState state, Func<DbContext, TState, CancellationToken, Task<TResult>> operation, Func<DbContext, TState, CancellationToken, Task<ExecutionResult<TResult>>> verifySucceeded, CancellationToken cancellationToken = default)
                => operation(dependencies.CurrentContext.Context, state, cancellationToken);
        }

        // The code writes local and UTC times alike, as SQL Server's datetime columns take them.
        static TDSContext() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

        /// <summary>
        /// On the PostgreSQL stand-in only: SQL Server's datetime columns and default functions in PostgreSQL's forms.
        /// </summary>
        public static void AdjustForPostgreSQL(ModelBuilder modelBuilder)
        {
            // Runs over every property of every entity type, so the SQL Server column types and
            // defaults must already be configured for these replacements to find them. For
            // example, "datetime2" becomes "timestamp", and a default of "GETDATE()" becomes
            // "now()".
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties()))
            {
                if (property.FindAnnotation(RelationalAnnotationNames.ColumnType)?.Value is string type && type.StartsWith("datetime", StringComparison.OrdinalIgnoreCase))
                    property.SetColumnType("timestamp");
                if (property.GetDefaultValueSql() is string sql)
                    property.SetDefaultValueSql(sql.Replace("getdate()", "now()", StringComparison.OrdinalIgnoreCase).Replace("newid()", "gen_random_uuid()", StringComparison.OrdinalIgnoreCase));
            }
        }
        /// <summary>
        /// Everything here is skipped when the options builder already arrives configured; only the
        /// base call runs then.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                // The no-retry path uses no lazy loading and no execution strategy, and it turns
                // on sensitive data logging, so parameter values can appear in logs.
                if (_noRetry)
                    (IsPostgreSQL ? optionsBuilder.UseNpgsql(_connectionString ?? "Name=TDS") : optionsBuilder.UseSqlServer(_connectionString ?? "Name=TDS"))
                    .EnableSensitiveDataLogging();
                else
                {
                    // The entities the business layer returns are read (serialised) after their context is closed: a
                    // navigation not loaded by then stays unloaded rather than throwing.
                    if (!this._noLazy)
                        optionsBuilder.UseLazyLoadingProxies().ConfigureWarnings(w => w.Ignore(CoreEventId.LazyLoadOnDisposedContextWarning));
                    // PostgreSQL gets the run-once buffering strategy whether or not
                    // ResiliencyEnabled is set.
                    if (IsPostgreSQL)
                        optionsBuilder.UseNpgsql(_connectionString ?? "Name=TDS", options => options.ExecutionStrategy(d => new ReadWholeResults(d)));
                    else
                    optionsBuilder.UseSqlServer(_connectionString ?? "Name=TDS", options =>
                    {
                        // Up to 5 retries with at most 10 seconds between them; null keeps the
                        // provider's default list of transient error numbers.
                        if (ResiliencyEnabled)
                            options.EnableRetryOnFailure(5, TimeSpan.FromSeconds(10), null);
                    });
                }
                // Read-only contexts (noTracking, or editTracking off) track no query results;
                // contextLogging writes the context's commands to the trace.
                if (_noTracking)
                    optionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
                // Commands are written at Information level and above to System.Diagnostics.Trace.
                if (_contextLogging)
                    optionsBuilder.LogTo(m => System.Diagnostics.Trace.WriteLine(m), LogLevel.Information);
            }
            base.OnConfiguring(optionsBuilder);
        }

        /// <summary>
        /// Every SaveChanges overload cleanses before calling the base save, so no save path skips
        /// it.
        /// </summary>
        public override int SaveChanges()
        {
            RunDataCleansing();
            return base.SaveChanges();
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            RunDataCleansing();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = new CancellationToken())
        {
            RunDataCleansing();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            RunDataCleansing();
            return base.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// DetectChanges runs first so that entries include entities reached only through
        /// navigations and edits made since the last detection. Every tracked entry is visited,
        /// whatever its state. Values changed here are picked up when the base save detects changes
        /// again.
        /// </summary>
        private void RunDataCleansing()
        {
            this.ChangeTracker.DetectChanges();

            foreach (var e in this.ChangeTracker.Entries())
            {
                var t = e.Entity.GetType();
                //Type of proxies
                if (e.Entity is Castle.DynamicProxy.IProxyTargetAccessor)
                    t = t.BaseType;
                // Property names listed for the type are exempt from cleansing. Types with no
                // entry have all their public string properties cleansed.
                var htmlFields = this._htmlValidFields.ContainsKey(t) ? _htmlValidFields[t] : new string[0];
                foreach (var p in t.GetProperties().Where(a => a.PropertyType == typeof(string) && !htmlFields.Contains(a.Name)))
                    p.SetValue(e.Entity, DataCleansing.CleanseClientInputData(p.GetValue(e.Entity)));
            }
        }
    }
}
