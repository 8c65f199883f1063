/*
 * Advances one school's move from the shared primary database to a database of its own by a single
 * stage per call, driven by an open migration record in the authentication database. Each call
 * reads the school and that record, clears the school's sessions, derives the new database name,
 * and then runs the work for the record's current stage. On success, the finally block re-reads
 * the record in a fresh context and advances its stage. On failure, it logs the error with a
 * correlation id; if the stage is past 1 (or the migration was cancelled) and before
 * _lastMigrationStage - 1, it also sends a notification, drops the new database and closes the
 * record. Finishing a migration therefore takes one call per stage.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.Business;
using ZenvaFen.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Task = System.Threading.Tasks.Task;
using Settings = ZenvaFen.Settings.Settings;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        /// <summary>
        /// Returns false when the failure path dropped the new database or the record was closed
        /// (failed or complete). Returns true otherwise: after a stage that succeeded without
        /// finishing, or after a failure that left the record open for a retry. The catch swallows
        /// stage errors, so they show up only in the logs and the record. Errors raised before the
        /// try, or inside the catch's cleanup, propagate to the caller.
        /// </summary>
        public static async Task<bool> MigrateTestSchool(int schoolId, ILogger? logger)
        {
            Model.School? school = null;
            Authentication.Model.School? authschool = null;
            DatabaseMigration? migration = null;
            string DBName = Settings.GetSetting("PrimaryDatabaseName", "");

            using (AuthContext? context = await AuthContext.GetContext())
            {
                // FirstAsync throws when no row matches. Because this runs before the try, a
                // missing school or open record leaves no stage bookkeeping and no correlation
                // log.
                authschool = await context.Schools.FirstAsync(a => a.SchoolID == schoolId);
                // Only an open record of the separate type qualifies: Completed unset and Complete
                // false. The finally block repeats this same filter, so the record must still be
                // open when that block runs.
                migration = await context.DatabaseMigrations.FirstAsync(a => a.SchoolID == schoolId && a.Type == DatabaseMigration.MigrationType.Seperate && a.Completed == null && a.Complete == false);
            }

            // The school's recorded database must still be the shared one at every stage except
            // _lastMigrationStage - 1, where this requirement is lifted.
            if (migration.Stage != _lastMigrationStage - 1)
            {
                if (authschool.Database != DBName)
                {
                    throw new Exception("This school has already been migrated");
                }
            }
            // Runs on every call, before any stage work, whatever the stage.
            await Business.AuthenticationData.ClearSchoolSessions(schoolId);
            using (TDSContext? db = new TDSContext(DBName, false, true))
            {
                // The school row always comes from the shared database, and later stages pass its
                // ID as the source key.
                school = await db.Schools.FirstAsync(a => a.ID == schoolId);
            }
            // Rebuilds the target name on each call from city, country, state, name and ID. The
            // joined string goes through ToGuid, and only the first dash-separated group,
            // uppercased, follows the prefix: a GUID string "1a2b3c4d-..." yields prefix +
            // "1A2B3C4D". Every stage reaches the same database only while those school fields and
            // the ToGuid result stay unchanged.
            string DB = Settings.GetSetting("DatabasePrefix", "") + (authschool.AddressCity + authschool.AddressCountry + authschool.AddressState + authschool.Name + authschool.SchoolID).ToGuid().ToString().Split('-')[0].ToUpper();
            string elasticPool = Settings.GetSetting("ElasticPool", "");
            string? correlationId = null;

            // Once clearLog is true, the finally block does not advance the stage, so the same
            // stage repeats on the next call. clearLogOnFailure becomes the return value.
            bool clearLog = false;
            bool clearLogOnFailure = true;

            try
            {
                try
                {
                    // A cancellation is raised as an exception so that it takes the failure path,
                    // where the cancelled flag forces the notify-and-drop branch before stage
                    // _lastMigrationStage - 1.
                    if (migration.Cancelled) throw new Exception("The migration was cancelled by the user");
                    // Stays empty through stage 3. From stage 4 on, it holds the user IDs that
                    // stage 3 copied into the new database, and later stages receive it.
                    int[] migrationUsers = new int[0];

                    if (migration.Stage > 3)
                    {
                        using TDSContext? migrationDB = new TDSContext(DB, false, false);
                        migrationUsers = await migrationDB.Users.Select(a => a.UserID).ToArrayAsync();
                    }

                    if (logger != null)
                    {
                        logger.LogInformation($"Running migration step {migration.Stage} of {_lastMigrationStage} for DB {DB}");
                    }
                    else
                    {
                        Trace.WriteLine($"Running migration step {migration.Stage} of {_lastMigrationStage} for DB {DB}");
                    }

                    // A stage value with no case, such as one above 16, runs nothing but still
                    // advances in the finally block.
                    switch (migration.Stage)
                    {
                        case 1:
                            await Initialise.InitialisePrimaryDatabase(DB, logger); // This sets up a database (school instance of TDS) for migration.
                            break;
                        case 2:
                            await InitialiseSPs.InitialiseSingleSeparatedDB(DB, logger); // Create the Stored Procedures for the new school database.
                            if (logger != null)
                            {
                                logger.LogInformation($"Migration step {migration.Stage} for InitialiseSingleSeparatedDB has completed for DB {DB}");
                            }

                            // With no elastic pool configured, clearLog stays false and the school
                            // settings are always migrated.
                            if (!string.IsNullOrEmpty(elasticPool))
                            {
                                // If the elastic pool check returns false, MigrateSchool is
                                // skipped and stage 2 is held for the next call.
                                clearLog = !await Initialise.DatabaseInElasticPool(DB, elasticPool, logger);
                            }

                            if (!clearLog) await MigrateSchool(DB, school); // Migrate the main school settings from the shared database.
                            break;
                        case 3:
                            await MigrateUsers(DB, DBName, school.ID); // Copy all users from the shared database.
                            break;
                        case 4:
                            await MigrateFiles(migrationUsers, DB, DBName, school.ID); // Copy any attachments.
                            break;
                        case 5:
                            await MigrateStudentOptions(migrationUsers, DB, DBName, school.ID); // Copy student option information.
                            break;
                        case 6:
                            await MigrateTimetables(migrationUsers, DB, DBName, school.ID); // Copy the timetable information for any user - Teacher/Student
                            break;
                        case 7:
                            await MigrateArchives(migrationUsers, DB, DBName, school.ID, logger); // Copy any archives present in the database.
                            if (logger != null)
                            {
                                logger.LogInformation($"Migration step {migration.Stage} has completed for DB {DB}");
                            }

                            break;
                        case 8:
                            await MigrateOrganisers(migrationUsers, DB, DBName, school.ID, logger); // Copy any organiser information.
                            if (logger != null)
                            {
                                logger.LogInformation($"Migration step {migration.Stage} has completed for DB {DB}");
                            }

                            break;
                        case 9:
                            await MigrateStaffing(migrationUsers, DB, DBName, school.ID); // Teacher replacements
                            break;
                        case 10:
                            await MigratePreferences(migrationUsers, DB, DBName, school.ID); // User preferences
                            break;
                        case 11:
                            await MigrateCourses(migrationUsers, DB, DBName, school.ID); // Courses, Elective Blocks and StudentCourses
                            break;
                        case 12:
                            // With logs excluded, this stage does no work but still counts as done
                            // and advances.
                            if (migration.IncludeLogs)
                            {
                                await MigrateSystemLogs(migrationUsers, DB, DBName, school.ID, logger); // Migrate the system logs
                            }

                            break;
                        case 13:
                            await MigrateTasks(migrationUsers, DB, DBName, school.ID); // Migrate any tasks.
                            break;
                        case 14:
                            await MigrateSettings(migrationUsers, DB, DBName, school.ID); // Migrate custom settings
                            break;
                        case 15:
                            await FinalizeAuthDatabase(migrationUsers, DB, DBName, schoolId); // Finalise the DB set in the authentication database.
                            if (logger != null)
                            {
                                logger.LogInformation($"Migration step {migration.Stage} 'FinalizeAuthDatabase' has completed for DB {DB}");
                            }

                            break;
                        case 16:
                            // On the success path ProcessNotification gets no correlation id,
                            // while the failure path below passes one.
                            await ProcessNotification(DBName, schoolId, logger);
                            if (logger != null)
                            {
                                logger.LogInformation($"Migration step {migration.Stage} for ProcessNotification has completed for DB {DB}");
                            }

                            break;
                    }

                    if (logger != null)
                    {
                        logger.LogInformation($"End of running migration step {migration.Stage} of {_lastMigrationStage} for School {schoolId}");
                    }
                }
                catch (Exception exception)
                {
                    Exception ex = exception;
                    // A non-null correlationId is the failure flag that the finally block reads,
                    // and it stops the stage increment.
                    correlationId = Guid.NewGuid().ToString().ToUpper();
                    // The stack trace comes from the outermost exception. The loop below logs each
                    // wrapper's message and stops on the innermost exception, whose message is
                    // logged last alongside that outer trace.
                    string stackTrace = ex.StackTrace;

                    while (ex.InnerException != null)
                    {

                        string msg = $"Outer Exception Message: Correlation ({correlationId}) - {ex.Message}";

                        if (logger != null)
                        {
                            logger.LogError(msg);
                        }
                        else
                        {
                            Trace.WriteLine(msg);
                        }

                        ex = ex.InnerException;
                    }

                    if (logger != null)
                    {
                        logger.LogError($"Correlation ({correlationId}) - {ex.Message}");
                        logger.LogError(stackTrace);
                    }
                    else
                    {
                        Trace.WriteLine($"Correlation ({correlationId}) - {ex.Message}");
                        Trace.WriteLine(stackTrace);
                    }

                    // A stage-1 failure that is not a cancellation neither notifies nor drops. The
                    // record stays open at stage 1 so the next call retries it.
                    // From stage _lastMigrationStage - 1 the school already runs on the new
                    // database, so it is never dropped there.
                    if ((migration.Stage > 1 || migration.Cancelled) && migration.Stage < _lastMigrationStage - 1)
                    {
                        // If the notification or the database drop throws here, the exception
                        // leaves the method once the finally block has run, and no value is
                        // returned.
                        if (logger != null) logger.LogInformation($"Attempt Exception - ProcessNotification message for School {schoolId}");
                        await ProcessNotification(DBName, schoolId, logger, correlationId);
                        if (logger != null) logger.LogInformation($"Finsihed Exception - ProcessNotification message for School {schoolId}");
                        using TDSContext? clearLoggingDb = new TDSContext(DB, false, false);
                        // Uses the derived per-school name, so it deletes the database this
                        // migration was building, not the shared one.
                        await clearLoggingDb.Database.EnsureDeletedAsync();
                        clearLogOnFailure = false;
                    }
                }
            }
            finally
            {
                if (logger != null)
                {
                    logger.LogInformation($"Finally code block reached migration step {migration.Stage} of {_lastMigrationStage} for School {schoolId}. id={correlationId} id == null ({correlationId == null})");
                }

                using AuthContext? loggingContext = await AuthContext.GetContext();
                // A new context is opened because the first one was disposed. This read also picks
                // up the current Cancelled flag, which may differ from the snapshot the catch
                // tested.
                DatabaseMigration? loggingMigration = await loggingContext.DatabaseMigrations.FirstAsync(a => a.SchoolID == schoolId && a.Type == DatabaseMigration.MigrationType.Seperate && a.Completed == null && a.Complete == false);
                // For example, a successful stage-5 call saves stage 6, while a failing call or an
                // elastic-pool hold saves stage 5 again.
                if (correlationId == null && !clearLog) loggingMigration.Stage++;
                // When the stage just run was _lastMigrationStage - 1 and it succeeded, the
                // increment makes Stage equal _lastMigrationStage and sets Complete to true.
                loggingMigration.Complete = loggingMigration.Stage == _lastMigrationStage;

                // Reads as (failed and (past stage 1 or cancelled) and (before stage
                // _lastMigrationStage - 1 or cancelled)) or complete. Setting Completed
                // removes the record from the open-migration filter, so any later call finds none
                // and throws.
                if (correlationId != null && (loggingMigration.Stage > 1 || loggingMigration.Cancelled) && (loggingMigration.Stage < _lastMigrationStage - 1 || loggingMigration.Cancelled) || loggingMigration.Complete)
                {
                    loggingMigration.Completed = DateTime.UtcNow;
                    clearLogOnFailure = false;
                }

                if (logger != null) logger.LogInformation($"Finally code block reached - save. migration.Complete = {loggingMigration.Complete}");
                // Persists the stage, Complete and Completed changes even when the stage failed.
                // If this save throws, its exception replaces any exception already leaving the
                // method.
                await loggingContext.SaveChangesAsync();
            }

            return clearLogOnFailure;
        }
    }
}
