/*
 * Installs versioned update scripts, stored procedures and functions into one or more school
 * databases and records a log for each database. The scripts are embedded assembly resources. The
 * batch entry point gathers the distinct school databases plus the primary one, sorts them, and
 * resumes after the last one it reported, so a caller can run the work in slices. The other entry
 * points each target one named database. Every path goes through ProcessDBProcedures. It reads the
 * stored DBVersion, runs newer update scripts in version order while advancing the stored version,
 * and then reinstalls the procedures and functions. AddProcedure runs each resource as separate GO
 * batches, and on SQL Server the helpers check for and drop existing objects first.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Authentication;
using ZenvaFen.Settings;
using System.Data.Common;
using SelteRia.DBData.Primary.Model;
using Microsoft.Extensions.Logging;

namespace SelteRia.DBData.Primary;

/// <summary>
/// Every member is static and each database call opens its own context, so calls share nothing
/// except the embedded resources.
/// </summary>
public class InitialiseSPs
{
    /// <summary>
    /// Where the procedures' and functions' resource names start: on the PostgreSQL stand-in its forms (stubs/PostgreSQL,
    /// each script dropping its function first) are installed instead of the T-SQL ones.
    /// </summary>
    static string Resources => TDSContext.IsPostgreSQL ? "SelteRia.StandIn.PostgreSQL." : "SelteRia.DBData.Primary.";

    /// <summary>
    /// Used by SetDBVersion when no ILogger is passed; it writes through System.Diagnostics
    /// tracing.
    /// </summary>
    protected static void LogInfo(string message)
    {
        System.Diagnostics.Trace.TraceInformation(message);
    }

    /// <summary>
    /// A batchSize of 0 turns off the batch limit, so the loop runs to the end of the database list
    /// in one call.
    /// </summary>
    public static async Task<Dictionary<string, Dictionary<string, Dictionary<string, string>>>> InitialisePrimaryDatabase(ILogger? logger = null)
        => await InitialisePrimaryDatabase(logger: logger, batchSize: 0, dbName_LastProcessed: "", dbNameIndex_LastProcessed: 0);

    public static async Task<Dictionary<string, Dictionary<string, Dictionary<string, string>>>> InitialisePrimaryDatabase(ILogger? logger = null, int batchSize = 1, string dbName_LastProcessed = "", int dbNameIndex_LastProcessed = 0)
    {
        Dictionary<string, Dictionary<string, Dictionary<string, string>>> result = [];
        string? primary = Settings.GetSetting("PrimaryDatabaseName", "");
        Assembly assembly = typeof(Initialise).Assembly;
        var procedures = assembly.GetManifestResourceNames().Where(a => a.StartsWith(Resources + "Procedures"));
        var functions = assembly.GetManifestResourceNames().Where(a => a.StartsWith(Resources + "Functions"));

        var databases = new List<string>();
        // The candidate list is the distinct Database values across all schools in the
        // authentication store.
        using (AuthContext ctx = await AuthContext.GetContext(false))
            databases.AddRange(await ctx.Schools.Select(a => a.Database).Distinct().ToArrayAsync());
        // The primary database is added only when no school already uses it, so it appears exactly
        // once.
        if (!databases.Contains(primary)) databases.Add(primary);
        // Sorting keeps each database at the same index between calls, which the resume logic
        // below depends on.
        databases = [.. databases.OrderBy(a => a)];
        Dictionary<string, Dictionary<string, string>> processLog = [];

        // Resumes only when the name at the reported index still matches. For example, with sorted
        // [A, B, C], name "B" and index 1, skipTo is 2 and only C is processed. A mismatch
        // restarts from 0. This pair is the "name|index" pair this method returns as lastResult.
        int skipTo = dbName_LastProcessed == databases[dbNameIndex_LastProcessed] ? dbNameIndex_LastProcessed + 1 : 0;
        // The index is incremented at the top of the loop, so it ends as the absolute position in
        // databases of the last database processed, not the position within the batch.
        int databaseIndex = skipTo-1;
        var batchProcessedDbs = new List<string>();
        int batchProcessedCount = 0;
        foreach (var database in databases.Skip(skipTo))
        {
            databaseIndex++;
            await ProcessDBProcedures(database, procedures, functions, assembly, processLog, logger);
            batchProcessedDbs.Add(database);
            batchProcessedCount++;
            // With batchSize 2, the loop stops after the second database even if more remain; the
            // "continue" flag in the summary then tells the caller to call again.
            if (batchSize != 0 && batchProcessedCount >= batchSize)
                break;
        }
        // Counts databases whose log item has Error equal to "True". ProcessDBProcedures sets this
        // on an exception or on a version mismatch.
        var errors = processLog.Where(a => a.Value.ContainsKey("Error") && a.Value["Error"] == "True");
        // "continue" is True while databases remain after the last one processed. "lastResult"
        // carries the name and absolute index to pass back as dbName_LastProcessed and
        // dbNameIndex_LastProcessed.
        Dictionary<string, string> batch = new()
        {
            { "continue", (databaseIndex + 1 < databases.Count).ToString() },
            { "batchErrorCount", errors.Count().ToString() },
            { "message", $"{batchProcessedCount} db(s) processed in last batch. "+ $"Last db ({databases[databaseIndex]}) {databaseIndex + 1} of {databases.Count}. BatchSize = {batchSize}. "+$"Error Count {errors.Count()}"},
            { "lastResult", databases[databaseIndex]+"|"+ databaseIndex},
            { "batchSize", batchSize.ToString() },
        };
        // The result has two entries: per-database log items keyed by database name, and the
        // summary nested under the key "message".
        result.Add("processedDatabases", processLog);
        result.Add("batchSummary", new Dictionary<string, Dictionary<string, string>>() { ["message"] = batch });
        return result;
    }

    /// <summary>
    /// Processes one named database without reading the school list; the summary has the same keys
    /// as the batch form, with "continue" always False.
    /// </summary>
    public static async Task<Dictionary<string, Dictionary<string, Dictionary<string, string>>>> InitialisePrimaryDatabase(string database, ILogger? logger = null)
    {
        Dictionary<string, Dictionary<string, Dictionary<string, string>>> result = [];
        Assembly assembly = typeof(Initialise).Assembly;
        var procedures = assembly.GetManifestResourceNames().Where(a => a.StartsWith(Resources + "Procedures"));
        var functions = assembly.GetManifestResourceNames().Where(a => a.StartsWith(Resources + "Functions"));

        Dictionary<string, Dictionary<string, string>> processLog = [];
        await ProcessDBProcedures(database, procedures, functions, assembly, processLog, logger);
        var errors = processLog.Where(e => e.Value.ContainsKey("Error") && e.Value["Error"] == "True");
        Dictionary<string, string> batch = new()
        {
            { "continue", "False" },
            { "batchErrorCount", errors.Count().ToString() },
            { "message", $"1 db(s) processed in last batch. "+$"Last db (database) 1 of database. BatchSize = 1. "+$"Error Count {errors.Count()}" },
            { "lastResult", database+"|"+1 },
            { "batchSize", "1" },
        };
        result.Add("processedDatabases", processLog);
        result.Add("batchSummary", new Dictionary<string, Dictionary<string, string>>() { ["message"] = batch });
        return result;
    }

    /// <summary>
    /// Passes no process log, so any failure in ProcessDBProcedures is rethrown to the caller
    /// instead of being recorded.
    /// </summary>
    public static async Task InitialiseSingleSeparatedDB(string database, ILogger? logger = null)
    {
        Assembly assembly = typeof(Initialise).Assembly;
        var procedures = assembly.GetManifestResourceNames().Where(a => a.StartsWith(Resources + "Procedures"));
        var functions = assembly.GetManifestResourceNames().Where(a => a.StartsWith(Resources + "Functions"));

        await ProcessDBProcedures(database, procedures, functions, assembly, null, logger);
    }

    public static async Task ProcessDBProcedures(
        string database, 
        IEnumerable<string> procedures, 
        IEnumerable<string> functions, 
        Assembly assembly,
        Dictionary<string, Dictionary<string, string>>? processLog = null,
        ILogger? logger = null
        )
    {
        // Holds one log item for this database. Error starts as the string "False" and is later
        // compared as a string, so the same bool ToString form must be used throughout.
        Dictionary<string, string> processLog_item = new();
        double? dbVersion_target = null;
        double? dbVersion_after = null;
        processLog_item.Add("Error", false.ToString());
        try
        {
            // If this read throws, dbVersion_before is never recorded, so the finally block skips
            // the second version read.
            double dbVersion = await GetDBVersion(database);
            processLog_item.Add("dbVersion_before", dbVersion.ToString());
            //first check if there are updates that need to be applied
            var updates = assembly.GetManifestResourceNames().Where(a => a.StartsWith(@"SelteRia.DBData.Primary.Updates.V")).OrderBy(a => GetUpdateVersion(a)).ThenBy(a => a);
            // Updates are ordered by their parsed version number. An update is
            // applied only when its parsed version is higher than the version read before the
            // loop, and the stored version is set after each one succeeds.
            foreach (var update in updates)
            {
                var version = GetUpdateVersion(update);
                // dbVersion is not refreshed inside the loop. For example, with stored 4.1 and
                // updates 4.0, 4.2 and 5.0, it applies 4.2 then 5.0, and dbVersion_target ends at
                // 5.0, the highest applied.
                if (version > dbVersion)
                {
                    dbVersion_target = version;
                    await AddProcedure(database, assembly, update);
                    // The version is stored right after each script succeeds. If a later update
                    // throws, the database keeps the version of the last successful one, and a
                    // rerun starts after it.
                    await SetDBVersion(database, version, logger);
                }
            }

            //First procedures with names starting _
            foreach (var procedure in procedures.Where(a => GetProcedureName(a).StartsWith("_")))
                await AddProcedure(database, assembly, procedure);

            //Then the remaining Stored Procedures
            foreach (var procedure in procedures.Where(a => !GetProcedureName(a).StartsWith("_")))
            {
                // On SQL Server an existing procedure is dropped before its script runs; the
                // underscore-prefixed procedures above get no such check.
                if (!TDSContext.IsPostgreSQL && await CheckSPExists(database, GetProcedureName(procedure)))
                    await DropSP(database, GetProcedureName(procedure));
                await AddProcedure(database, assembly, procedure);
            }
            foreach (var function in functions)
            {
                // Functions are handled the same way, after all procedures, using the
                // function-specific existence check and drop.
                if (!TDSContext.IsPostgreSQL && await CheckFunctionExists(database, GetProcedureName(function)))
                    await DropFunction(database, GetProcedureName(function));
                await AddProcedure(database, assembly, function);
            }
        }
        catch (Exception e)
        {
            // The message includes the stack trace. When a process log was supplied, the exception
            // is swallowed so the batch can move on to the next database.
            processLog_item["Error"] = true.ToString();
            string msg = $"Error processing database {database}: {e.Message}\n{e.StackTrace}";
            processLog_item.Add("ErrorMsg", msg);
            // Without a log, the item is rethrown as one message, and string.Join renders each
            // dictionary entry as "[key, value]".
            if (processLog == null) {
                processLog_item.Add("database", database);
                throw new Exception(string.Join(Environment.NewLine, processLog_item));
            }
        }
        finally
        {
            // The version is read again only if the first read succeeded.
            if (processLog_item.ContainsKey("dbVersion_before"))
                dbVersion_after = await GetDBVersion(database);
            if (dbVersion_target.HasValue) processLog_item.Add("dbVersion_target", dbVersion_target.Value.ToString());
            if (dbVersion_after.HasValue) processLog_item.Add("dbVersion_after", dbVersion_after.Value.ToString());
            // A run with no exception is still marked as an error when the version stored
            // afterwards differs from the highest update applied. When no update was applied, this
            // check is skipped.
            if (processLog_item["Error"] == false.ToString() && processLog_item.ContainsKey("dbVersion_target") && processLog_item.ContainsKey("dbVersion_after")&& processLog_item["dbVersion_target"]!= processLog_item["dbVersion_after"])
                processLog_item["Error"] = true.ToString();
            // This runs even after the catch rethrows. Because Dictionary.Add throws on a repeated
            // key, each database can be logged only once per log.
            processLog?.Add(database, processLog_item);
        }

    }

    private static double GetUpdateVersion(string update)
    {
        // For example, "SelteRia.DBData.Primary.Updates.V4.2.AddTable.sql" becomes "4.2.AddTable",
        // splits into [4, 2, AddTable], and the last segment, the script name, is removed.
        List<string> segs = update.Replace(@"SelteRia.DBData.Primary.Updates.V", "").Replace(".sql", "").Split(@".").ToList();
        segs.Remove(segs.Last());
        // Underscores are removed before parsing, so a segment like "1_0" joins with "3" as
        // "1_0.3" and parses as 10.3.
        return double.Parse(string.Join('.', segs).Replace("_", ""));
    }

    /// <summary>
    /// Takes the segment just before the extension, so
    /// "SelteRia.DBData.Primary.Procedures.GetUser.sql" gives "GetUser".
    /// </summary>
    static string GetProcedureName(string procedure)
    {
        string[] tmp = procedure.Split(@".");
        return tmp[tmp.Length - 2];
    }

    public static async Task<double> GetDBVersion(string database)
    {
        using var ctx = new TDSContext(database);
        // Reads the DBVersion row for SchoolID 1. A missing row counts as 3.0, so every update
        // numbered above 3.0 runs on a database that has no row yet.
        return double.Parse(await ctx.NVPs.Where(a => a.SchoolID == 1 && a.Name == "DBVersion").Select(a => a.Value).FirstOrDefaultAsync() ?? "3.0");
    }
    /// <summary>
    /// Updates the SchoolID 1 DBVersion row in place, or inserts it with both timestamps set.
    /// previous stays empty when a row is inserted.
    /// </summary>
    public static async Task SetDBVersion(string database, double version, ILogger? logger = null)
    {
        string previous = string.Empty;
        using (var ctx = new TDSContext(database))
        {
            var setting = await ctx.NVPs.Where(a => a.SchoolID == 1 && a.Name == "DBVersion").FirstOrDefaultAsync();
            if (setting != null)
            {
                previous= setting.Value;
                setting.Value = version.ToString();
                setting.EditedOn = DateTime.UtcNow;
            }
            else
                await ctx.NVPs.AddAsync(new NVP { 
                    SchoolID = 1,
                    Name = "DBVersion",
                    Value = version.ToString(),
                    CreatedOn = DateTime.UtcNow,
                    EditedOn = DateTime.UtcNow,
                });
            await ctx.SaveChangesAsync();
        }
        string msg = $"SetDBVersion: {version} Database: {database} Previous Value: {previous}";
        // The message goes to the supplied logger if there is one, otherwise to trace output.
        if (logger != null)
            logger.LogInformation(msg);
        else
            LogInfo(msg);

    }

    static async Task<bool> CheckSPExists(string database, string name)
    {
        using var ctx = new TDSContext(database);
        var conn = ctx.Database.GetDbConnection();

        DbCommand cmd = conn.CreateCommand();
        // Because of GROUP BY, a missing procedure yields no row. The output parameter is then
        // never assigned and comes back as DBNull, which is read as false.
        cmd.CommandText = "SELECT @returnVal=COUNT(*) FROM sys.objects WHERE [type] = 'P' AND [name] = @name GROUP BY [name]";
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Add(new SqlParameter("@returnVal", SqlDbType.BigInt) { Direction = ParameterDirection.Output });
        cmd.Parameters.Add(new SqlParameter("@name", name));
        await conn.OpenAsync();
        await cmd.ExecuteNonQueryAsync();
        object result = (cmd.Parameters[0] as SqlParameter).Value;
        return result!= DBNull.Value && (long)result > 0;
    }

    /// <summary>
    /// Errors are only traced, not rethrown, so ProcessDBProcedures goes on to run the creation
    /// script.
    /// </summary>
    static async Task DropSP(string database, string name)
    {
        try
        {
            using var ctx = new TDSContext(database);
            var conn = ctx.Database.GetDbConnection();
            DbCommand cmd = conn.CreateCommand();
            // Brackets quote the name, and any ] inside it is doubled, which is how T-SQL escapes
            // a delimited identifier.
            cmd.CommandText = "DROP PROCEDURE ["+ name.Replace("]", "]]") + "]";
            cmd.CommandType = CommandType.Text;
            await conn.OpenAsync();
            await cmd.ExecuteNonQueryAsync();
        }
        catch(Exception ex)
        {
            Trace.TraceError("An error occurred dropping procedure "+ name + ": " + ex.Message );

        }

    }

    static async Task DropFunction(string database, string name)
    {
        try
        {
            using var ctx = new TDSContext(database);
            var conn = ctx.Database.GetDbConnection();
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "DROP FUNCTION [" + name.Replace("]", "]]") + "]";
            cmd.CommandType = CommandType.Text;
            await conn.OpenAsync();
            await cmd.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            Trace.TraceError("An error occurred dropping procedure " + name + ": " + ex.Message);

        }

    }

    static async Task<bool> CheckFunctionExists(string database, string name)
    {
        using var ctx = new TDSContext(database);
        var conn = ctx.Database.GetDbConnection();

        DbCommand cmd = conn.CreateCommand();
        // Uses the same no-row-means-DBNull pattern as CheckSPExists. The type codes cover scalar,
        // inline and table-valued SQL functions, plus CLR scalar and table functions.
        cmd.CommandText = "SELECT @returnVal=COUNT(*) FROM sys.objects WHERE [type] IN (N'FN', N'IF', N'TF', N'FS', N'FT') AND [name] = @name GROUP BY [name]";
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Add(new SqlParameter("@returnVal", SqlDbType.BigInt) { Direction = ParameterDirection.Output });
        cmd.Parameters.Add(new SqlParameter("@name", name));
        await conn.OpenAsync();
        await cmd.ExecuteNonQueryAsync();
        object result = (cmd.Parameters[0] as SqlParameter).Value;
        return (result != DBNull.Value && (long)result > 0);
    }

    public static async Task AddProcedure(string database, Assembly assembly, string procedure)
    {
        using var ctx = new TDSContext(database, false, false);
        // Gives each batch up to 300 seconds, for long update scripts.
        ctx.Database.SetCommandTimeout(300);
        try
        {
            using StreamReader reader = new(assembly.GetManifestResourceStream(procedure));
            // The scripts generally returned from sql admintools have GO on a line by itself.
            // Providing there is only one Windows end of line character, this should work.
            string? sql = await reader.ReadToEndAsync();
            // GO is a client-side separator, not T-SQL, so each piece is sent separately. For
            // example, "CREATE ...\r\nGO\r\nGRANT ...\r\nGO\r\n" gives two batches, and
            // RemoveEmptyEntries drops the empty piece after the last GO.
            string[] scripts = sql.Replace("GO\r\n", "GO\n").Split("GO\n", StringSplitOptions.RemoveEmptyEntries);
            foreach (var script in scripts)
              await ctx.Database.ExecuteSqlRawAsync(script.Replace("{", "{{").Replace("}", "}}"));
        }
        catch (Exception ex)
        {
            // The error is rewrapped with the resource name, so the per-database log shows which
            // script failed.
            throw new Exception($"Error processing {procedure}: {ex.Message}");
        }
    }

    /// <summary>
    /// Makes sure the EF Core migrations history table exists, using the same output-parameter
    /// count pattern as the existence checks.
    /// </summary>
    public static async Task VerifyMigrations(string database)
    {
        using var ctx = new TDSContext(database);
        var conn = ctx.Database.GetDbConnection();

        DbCommand cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT @returnVal=COUNT(*) FROM sys.objects WHERE [type] = 'U' AND [name] = '__EFMigrationsHistory' GROUP BY [name]";
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Add(new SqlParameter("@returnVal", SqlDbType.BigInt) { Direction = ParameterDirection.Output });
        await conn.OpenAsync();
        await cmd.ExecuteNonQueryAsync();
        object tmp = (cmd.Parameters[0] as SqlParameter).Value;
        long result = tmp == DBNull.Value ? 0 : (long)tmp;
        if (result <= 0) // 0 if the table does not exist
        {
            // Creates the history table with its key and records the initial migration, so EF Core
            // treats that migration as already applied.
            cmd = conn.CreateCommand();
            cmd.CommandText = "CREATE TABLE [dbo].[__EFMigrationsHistory]([MigrationId] [nvarchar](150) NOT NULL,[ProductVersion] [nvarchar](32) NOT NULL)";
            cmd.CommandType = CommandType.Text;
            await cmd.ExecuteNonQueryAsync();

            cmd = conn.CreateCommand();
            cmd.CommandText = "ALTER TABLE [dbo].[__EFMigrationsHistory] ADD CONSTRAINT [PK___EFMigrationsHistory] PRIMARY KEY CLUSTERED ([MigrationId] ASC)";
            cmd.CommandType = CommandType.Text;
            await cmd.ExecuteNonQueryAsync();

            cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT [dbo].[__EFMigrationsHistory] ([MigrationId],[ProductVersion]) VALUES ('20230703023821_InitialCreate','6.0.16')";
            cmd.CommandType = CommandType.Text;
            await cmd.ExecuteNonQueryAsync();
        }
            
    }
}
