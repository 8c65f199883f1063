using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using static SelteRia.DBData.Authentication.Model.DatabaseMigration;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        /// <summary>
        /// Moves one school into its own database in numbered stages, and records the attempt in
        /// DatabaseMigrations in the auth database. Returns true only when every stage up to
        /// _lastMigrationStage has run in this call. A run is refused until the window of the
        /// earlier scheduled attempt has come. After the stages run, it checks earlier attempts to decide
        /// whether this one is cancelled, failed or complete, and emails the school's
        /// administrators the outcome.
        /// </summary>
        public static async Task<bool> MigrateToSeperateDatabase(int schoolId, int requestorId, ILogger logger = null)
        {
            // result starts false and is set to true only where the stage counter has passed
            // _lastMigrationStage, so every other path returns false: an unknown school, a refused
            // window, a missing auth school, or a loop that stopped early.
            var result = false;

            // logger is optional, so every log call in this method and in ProcessNotification is
            // guarded by a null check; with no logger the steps run the same way and write
            // nothing.
            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} started for School {schoolId}");

            // The primary-database school is loaded first because both the auth lookup and the
            // later stages need it; when it is null, the auth lookup is skipped, authmSchool_id
            // stays 0 and the method ends on the not-found branch.
            var school = await Business.School.GetSchool(schoolId);

            // will save having to use TDSContext.SingleDataContextAsync
            // and pass Task delegate to locate LISS School
            var authmSchool_id = 0;
            // The auth context is opened with the true flag here and without it elsewhere. The
            // school record is looked up by the AuthmSchoolID that is stored on the
            // primary-database school.
            using (var _auth = await AuthContext.GetContext(true))
            {
                // Find on this first auth context is synchronous and runs only when the primary
                // school was found; only the ID of the result is used, and the context is disposed
                // at the end of the using block.
                var authmSchool = school != null ? _auth.Schools.Find(school.AuthmSchoolID) : null;
                if (authmSchool != null)
                {
                    // Only the integer ID leaves this block, so no entity tracked by the disposed
                    // context is used later; the second auth context below loads its own copies of
                    // the school and the migration records.
                    authmSchool_id = authmSchool.ID;
                }
            }
            // IDs of 1 or below are treated as "not found", the same threshold used by the two
            // helpers above. This keeps the record with ID 1 out of migration.
            if (authmSchool_id <= 1)
            {
                // On this branch nothing is read from or written to DatabaseMigrations, no email
                // is sent, and the method returns false.
                if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} failed to locate School {schoolId}");
            }
            else
            {


                // Initialised to an empty array so the variable is definitely assigned before the
                // query inside the using block replaces it.
                var existingMigrations = new DatabaseMigration[] { };

                // This auth context stays open until the attempt is recorded. It loads the earlier
                // attempts, runs the create-database script and re-reads the school, while
                // removing and saving the migration record are done through separate auth contexts
                // opened further down.
                using (var ctx = await AuthContext.GetContext())
                {
                    // Only separate-database migrations for this school are loaded. Cancelled ones
                    // are kept in this array, because later checks compare against all earlier
                    // attempts.
                    existingMigrations = await ctx.DatabaseMigrations.Where(a => a.SchoolID == authmSchool_id && a.Type == MigrationType.Seperate).ToArrayAsync();
                    if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} found {existingMigrations.Length} previous migrations for School {schoolId}");

                    // An earlier attempt that is not cancelled is reused instead of adding a new
                    // row, so repeated requests build on one record.
                    var existingMigrationAttempt = existingMigrations.FirstOrDefault(a => !a.Cancelled);
                    // A new record starts at stage 0 with IncludeLogs false and no ID set here; a
                    // reused record keeps its stored values, such as IncludeLogs and Note, until
                    // code below changes them.
                    var migration = existingMigrationAttempt != null
                        ? existingMigrationAttempt
                        : new DatabaseMigration
                        {
                            SchoolID = authmSchool_id,
                            Type = MigrationType.Seperate,
                            Stage = 0,
                            IncludeLogs = false
                        };

                    // A stored NotBefore up to four hours from now, or already passed, is kept. For
                    // example, if now is 10:00 and the stored NotBefore is 09:00, it stays 09:00 and
                    // the stages run. With no attempt, or a stored value after 14:00, it becomes 14:00.
                    var notBefore = existingMigrationAttempt != null && existingMigrationAttempt.NotBefore <= DateTime.UtcNow.AddHours(4)
                        ? existingMigrationAttempt.NotBefore
                        : DateTime.UtcNow.AddHours(4);

                    // The chosen window is written onto the record before the check below, but the
                    // refused path never saves, so the new value is only stored when the run goes
                    // ahead.
                    migration.NotBefore = notBefore;

                    // The message reads the same whether the record was reused or newly built.
                    if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} created Migration Attempt for School {schoolId}");

                    // only migrate if this is really the next available window - prevents 2 schedules to be added too close
                    if (DateTime.UtcNow >= notBefore)
                    {
                        // For a new record notBefore is four hours ahead, so the window check
                        // fails and no stage runs in the same call; only a reused record whose
                        // window has already passed reaches this point. The auth school is then
                        // re-read through the context that holds the migration records, to get the
                        // source server, database name and credentials.
                        var authSchool = await ctx.Schools.FindAsync(authmSchool_id);

                        // If the auth school no longer exists, the else branch only logs and the
                        // migration record is not saved.
                        if (authSchool != null)
                        {
                            // This is the first part of the source connection string. Credentials
                            // and options are appended later, after the create-database step, so
                            // the string is built in two pieces.
                            var primaryDatabase = authSchool.SchoolServer + ";Initial Catalog=" + authSchool.SchoolDatabase;

                            // The name follows the fixed pattern tts_client_<schoolId>. The create
                            // script below uses the same pattern for its file names, login and
                            // user, so all of these must change together.
                            var dbName = "tts_client_" + schoolId;

                            // The logged stage is the one stored on the record, which the code
                            // below resets to 0 before any work starts.
                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} migration: {authSchool.ID} from {authSchool.SchoolDatabase} staring {migration.Stage}");

                            // Only the server and the new database name are logged; the username
                            // and password added to the connection string later are not written to
                            // the log.
                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} sql connection is Server={authSchool.SchoolServer};Database={dbName}");

                            // Falls back to the auth school ID when the primary school has no ID.
                            // The stages below are still passed schoolId, not this value.
                            var school_id = !school.ID.HasValue ? migration.SchoolID : school.ID.Value;

                            // The reference is copied onto the migration record so it stays with
                            // the attempt.
                            var school_reference = migration.Reference = school.Reference;

                            // hasChanges becomes true as soon as any stage runs, and it is set
                            // back to false in just one place, after the stage loop, which is the
                            // condition that sends the record to the removal branch further down.
                            var hasChanges = false;
                            // cancelAttempt starts false and is only raised by the checks against
                            // earlier attempts after the stage loop; its final value is stored on
                            // the record as Cancelled.
                            var cancelAttempt = false;
                            // stage 0 is creating the blank database
                            migration.Stage = 0;

                            // stage 0: Create the database
                            if (migration.Stage == 0)
                            {
                                // Status holds the label of the stage in progress and is
                                // overwritten as each stage begins, so after an early stop the
                                // stored Status names the last stage that started.
                                migration.Status = "Database";
                                // The script concatenates dbName and schoolId directly into the
                                // T-SQL, and the login password from the record is embedded as a
                                // string literal with each single quote doubled so the literal
                                // stays closed; the nested @cmd strings double their own quotes
                                // around the file paths for the same reason.
                                if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage}");
                                // The script creates the database only when no database with this
                                // name exists, so running it again is a no-op. Inside it, the
                                // files are added under [tts_new], detached, and then attached
                                // under the new name. Next it creates a SQL login and a db_owner
                                // user for the school, but only if a login with that name does not
                                // already exist.
                                var sqlCommand =
                                    "IF (NOT EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = '" + dbName + "'))\n" + //0th IF 
                                    "BEGIN \n" + // start 1st IF 
                                        "DECLARE @cmd VARCHAR(4000)\n" +
                                            "SET @cmd = 'USE [tts_new] \n " +
                                            "add file (name = tts_client_" + schoolId + "db, filename=''d:\\db\\tts_client_" + schoolId + ".mdf'', size=10, maxsize=unlimited, filegrowth=10%) to filegroup [PRIMARY] \n " +
                                            "add log file (name = tts_client_" + schoolId + "log, filename=''d:\\db\\tts_client_" + schoolId + "_Log.ldf'', size=100MB, filegrowth=10MB) \n " +
                                            "exec sys.sp_detach_db tts_client_" + schoolId + " \n ' \n " +
                                        "EXEC(@cmd) \n " +

                                        "/*********************************************/\n" +
                                        "/* Here is where you make whatever changes you need */\n" +
                                        "/*********************************************/\n" +

                                        "set @cmd = 'EXEC sp_attach_db " + dbName + " , ''d:\\db\\" + dbName + ".mdf'' , ''d:\\db\\" + dbName + "_log.ldf''' \n " +
                                        "EXEC(@cmd) \n " +

                                        "DECLARE @login_Count int\n" +
                                        "DECLARE @login_name nvarchar(255)\n" +
                                        "DECLARE @login_passw nvarchar(255)\n" +

                                        "SELECT @login_Count = COUNT(*) FROM sys.server_principals WHERE name = 'tts_client_" + schoolId + "'\n" +

                                        "IF (@login_Count = 0)\n" +
                                        "BEGIN\n" +
                                        "   SET @login_name = 'tts_client_" + schoolId + "'\n" +
                                        "   SET @login_passw = '" + migration.NewDatabasePassword?.Replace("'", "''") + "'\n" +

                                        "DECLARE @execstr nvarchar(255)\n" +
                                        "   SET @execstr = 'CREATE LOGIN ' + @login_name + ' WITH PASSWORD = ' + quotename(@login_passw,char(39)) + ', DEFAULT_DATABASE = [" + dbName + "], CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF'\n" +
                                        "   EXEC (@execstr)\n" +

                                        "   USE " + dbName + " " +
                                        "   CREATE USER tts_client_" + schoolId + " FOR LOGIN tts_client_" + schoolId + " " +
                                        "   EXEC sp_addrolemember 'db_owner', 'tts_client_" + schoolId + "' " +

                                        "END\n" +

                                        "set @cmd = '/*********************************************/\n" +
                                        "/* The database is ready. You can now change it to read-only */\n" +
                                        "/*********************************************/\n' \n" +
                                        "EXEC(@cmd) \n" +
                                    "END\n";
                                // Runs over the auth context's connection, so that account needs
                                // rights to create databases, create logins and attach files on
                                // this server.
                                await ctx.Database.ExecuteSqlRawAsync(sqlCommand);

                                // The script runs without a surrounding try, so any SQL error
                                // leaves the method as an exception before the migration record is
                                // saved; reaching this line means the create step finished without
                                // error.
                                hasChanges = true;

                                // After this the stage is 1, so the legacy-school check below,
                                // which only acts when the stage is 0, does not change anything on
                                // this path.
                                migration.Stage++;
                            }

                            // MultipleActiveResultSets is turned on. Some stages enumerate one
                            // query while issuing others on the same source context, and SQL
                            // Server needs MARS for that.
                            primaryDatabase += ";Persist Security Info=True;User ID=" + (string.IsNullOrEmpty(authSchool.SchoolDatabaseUsername) ? "sa" : authSchool.SchoolDatabaseUsername) + ";Password=" + (string.IsNullOrEmpty(authSchool.SchoolDatabasePassword) ? "<database-password>" : authSchool.SchoolDatabasePassword) + ";Connection Timeout=30;MultipleActiveResultSets=True;";

                            //check legacy schools
                            if (migration.Stage == 0 && authSchool.SchoolID >= 1149)
                            {
                                // For example, an auth school with SchoolID 1200 that is still at
                                // stage 0 is moved to stage 1, while one with SchoolID 1148 stays
                                // at stage 0.
                                migration.Stage = 1;
                            }

                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} check stage for School {schoolId} complete");

                            // userIds starts empty. It is only filled by the Users stage, and the
                            // later stages use it to rewrite audit columns and to filter
                            // user-scoped rows.
                            IEnumerable<int> userIds = Array.Empty<int>();

                            // The loop runs only when the stage is above 3 at this point. It
                            // continues until all stages are done, the attempt is cancelled, or an
                            // exam period begins. Stopping keeps the current stage value, so the
                            // run ends partway through.
                            if (migration.Stage > 3) //stages above 3 depend on the SOs / DOs being created in the database
                            {
                                // IsExamPeriod is checked before each stage. Once it is true, no
                                // further stages start in this run.
                                while (migration.Stage <= _lastMigrationStage && !migration.Cancelled && !DateTime.UtcNow.IsExamPeriod())
                                {
                                    // Each pass through the loop handles exactly one stage: the
                                    // matching case sets Status, logs, runs its work and
                                    // increments Stage, and the loop condition is checked again
                                    // before the next pass.
                                    if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} intentional stage for School {schoolId}. migration.stage:{migration.Stage}.");

                                    // A helper that throws stops the loop with Stage still on the
                                    // failed stage; the exception leaves the method before the
                                    // record is saved, so nothing about this run is stored and no
                                    // email is sent.
                                    switch (migration.Stage)
                                    {
                                        // stage 0: Database
                                        case 0:
                                            break;
                                        // stage 1: Settings
                                        case 1:
                                            migration.Status = "Settings";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // FinalizeAuthDatabase returns a completed task, so
                                            // this stage changes nothing but the stage counter.
                                            await FinalizeAuthDatabase(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 2: Users
                                        case 2:
                                            migration.Status = "Users";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // The school row has to exist in the new database
                                            // before any users that reference it are inserted.
                                            await MigrateSchool(dbName, school);
                                            // The returned IDs are the enabled users of the
                                            // school. Every later stage relies on them.
                                            userIds = await MigrateUsers(dbName, primaryDatabase, schoolId);
                                            // MigrateSchool and MigrateUsers run in order inside
                                            // one stage, so a failure in MigrateUsers leaves Stage
                                            // at 2 after MigrateSchool has already run.
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 3: Preferences
                                        case 3:
                                            migration.Status = "Preferences";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // Preferences follow Users because MigratePreferences
                                            // keeps only wizard file users whose UserID is in
                                            // userIds.
                                            await MigratePreferences(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 4: Person
                                        case 4:
                                            migration.Status = "Person";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // Declared outside the using block so the person IDs
                                            // outlive the short-lived source context that produced
                                            // them.
                                            int[] personIds;
                                            using (var personCtx = new TDSContext(primaryDatabase, false, true))
                                            {
                                                // This runs in memory against the source, so only
                                                // persons linked to migrated users are copied.
                                                personIds = await personCtx.Users.Where(a => userIds.Contains(a.UserID) && a.PersonId.HasValue).Select(a => a.PersonId.Value).Distinct().ToArrayAsync();
                                            }
                                            // MigratePersons receives both the user IDs and the
                                            // distinct person IDs; users without a PersonId add
                                            // nothing, and a person shared by two users appears
                                            // once.
                                            await MigratePersons(userIds, dbName, primaryDatabase, personIds, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 5: Staffing
                                        case 5:
                                            migration.Status = "Staffing";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // Every helper from here on opens its own target
                                            // context on dbName and disposes it on return, so no
                                            // tracked entity carries over from one stage to the
                                            // next.
                                            await MigrateStaffing(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 6: Student Options
                                        case 6:
                                            migration.Status = "Student Options";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // Student options are copied before tasks, courses and
                                            // timetables, in the fixed order of the case numbers.
                                            await MigrateStudentOptions(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 7: Tasks
                                        case 7:
                                            migration.Status = "Tasks";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // MigrateTasks takes the same four arguments as the
                                            // neighbouring helpers; like them, any exception it
                                            // throws ends the loop with Stage left at 7.
                                            await MigrateTasks(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 8: Courses
                                        case 8:
                                            migration.Status = "Courses";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // MigrateCourses pauses between pages of course files,
                                            // so this stage can take minutes; the exam-period
                                            // check in the loop condition is only evaluated
                                            // between stages, never during one.
                                            await MigrateCourses(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 9: Duty Organiser
                                        case 9:
                                            migration.Status = "Duty Organiser";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // MigrateOrganisers is called in both stage 9 and
                                            // stage 11. The second run inserts rows again for any
                                            // table it does not filter by what already exists.
                                            await MigrateOrganisers(userIds, dbName, primaryDatabase, schoolId, logger);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 10: Timetables
                                        case 10:
                                            migration.Status = "Timetables";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // MigrateTimetables fills TT_Teachers in the new
                                            // database, which is what the teacher block of the
                                            // organiser pass at stage 11 reads to choose which
                                            // teachers to copy.
                                            await MigrateTimetables(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 11: Duties
                                        case 11:
                                            migration.Status = "Duties";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // The second organiser pass repeats every read of
                                            // stage 9; for the tables filtered by existing
                                            // teachers, the lists it reads from the target now
                                            // include teachers added by the timetable stage.
                                            await MigrateOrganisers(userIds, dbName, primaryDatabase, schoolId, logger);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 12: Wizards
                                        case 12:
                                            migration.Status = "Wizards";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // This stage marks a change and moves on without
                                            // copying anything.
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 13: Archives
                                        case 13:
                                            migration.Status = "Archives";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // Archives run after timetables and both organiser
                                            // passes, so the teacher lists MigrateArchives reads
                                            // from the target already include the teachers those
                                            // stages copied.
                                            await MigrateArchives(userIds, dbName, primaryDatabase, schoolId, logger);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 14: Files
                                        case 14:
                                            migration.Status = "Files";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            // MigrateFiles selects folders by SchoolID and reaches
                                            // the three file families through those folders;
                                            // userIds is only handed on to CopyData.
                                            await MigrateFiles(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // stage 15: Scheduled Settings
                                        case 15:
                                            migration.Status = "Scheduled Settings";
                                            // When IncludeLogs is false, this stage is skipped but
                                            // still counts as a change. The flag is set to false
                                            // for new attempts, so settings are only copied when
                                            // an existing record has turned it on.
                                            if (migration.IncludeLogs)
                                            {
                                                if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                                // MigrateSettings builds role, group and
                                                // system-access rows only for users in userIds, so
                                                // an empty list here produces none of those
                                                // membership rows.
                                                await MigrateSettings(userIds, dbName, primaryDatabase, schoolId);
                                                hasChanges = true;
                                            }
                                            else
                                            {
                                                hasChanges = true;
                                            }
                                            migration.Stage++;
                                            break;
                                        // stage 16: System Logs
                                        case 16:
                                            migration.Status = "System Logs";
                                            // System logs follow the same IncludeLogs rule as
                                            // scheduled settings.
                                            if (migration.IncludeLogs)
                                            {
                                                if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                                await MigrateSystemLogs(userIds, dbName, primaryDatabase, schoolId, logger);
                                                hasChanges = true;
                                            }
                                            else
                                            {
                                                hasChanges = true;
                                            }
                                            migration.Stage++;
                                            break;
                                        // stage 17: Finish off Settings
                                        case 17:
                                            // Closing off is the last named stage; whether the
                                            // loop stops after it depends on _lastMigrationStage,
                                            // and any stage number above 17 that is still within
                                            // it falls to the default case.
                                            migration.Status = "Closing off";
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} starting stage {migration.Stage} {migration.Status}");
                                            await FinalizeAuthDatabase(userIds, dbName, primaryDatabase, schoolId);
                                            hasChanges = true;
                                            migration.Stage++;
                                            break;
                                        // Any stage number without a case just moves forward, so
                                        // the loop always ends.
                                        default:
                                            migration.Stage++;
                                            break;
                                    }
                                }

                                // Success means the stage counter has passed the last stage. If
                                // the loop stopped early because of an exam period or a
                                // cancellation, result stays false.
                                if (migration.Stage > _lastMigrationStage)
                                {
                                    // Cleared together with setting result, so a successful run
                                    // starts the checks below with no cancellation flag set.
                                    cancelAttempt = false;
                                    result = true;
                                }

                                // it (completed == null) after a migration fails
                                // so let's check if there were any previous failures
                                // or successful migrations - in that case we retry on next attempt
                                var otherMigrations = existingMigrations.Where(a => a.Completed.HasValue && a.Completed.Value != migration.Completed && !a.Cancelled);

                                // otherMigrations is a deferred filter over the in-memory array,
                                // evaluated again by each Any call. It keeps earlier attempts that
                                // are not cancelled and have a Completed time different from this
                                // record's. A reused record is also in that array, but its
                                // Completed is either null or equal to itself, so it never counts
                                // as another attempt; for a new record Completed is null, so every
                                // completed, uncancelled earlier attempt is included.
                                if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} checking other migrations for School {schoolId}");

                                // another attempt has already succeded so cancel this one
                                if (otherMigrations.Any(a => a.Completed.HasValue && a.Complete))
                                {
                                    if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} another migration has occurred for School {schoolId}. Cancelling..");
                                    cancelAttempt = true;
                                    hasChanges = false;
                                }
                                else
                                {
                                    // another migration has completed but failed so disable the migration to try again
                                    // and notify admin users
                                    if (otherMigrations.Any(a => !a.Completed.HasValue || !a.Complete) || cancelAttempt)
                                    {
                                        // This branch marks the attempt cancelled even when every
                                        // stage just succeeded; result is left unchanged, so the
                                        // method can still return true while the stored record
                                        // says Cancelled. For example, one uncancelled earlier
                                        // attempt with Completed set and Complete false is enough
                                        // to take this branch.
                                        cancelAttempt = true;

                                        if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} failed for School {schoolId}");
                                        // SingleDatabaseContextAsync runs the delegate against the
                                        // primary database, so that user lookups resolve in the
                                        // school's source data.
                                        await TDSContext.SingleDatabaseContextAsync(primaryDatabase, async () =>
                                        {
                                            // The requestor is looked up inside the
                                            // primary-database scope; when none is found, the
                                            // reload and save are skipped and the failure email
                                            // below is still sent.
                                            var requestor = await Business.UserData.GetUserRequestorById(requestorId);
                                            if (requestor != null)
                                            {
                                                using (var authCtx = await AuthContext.GetContext())
                                                {
                                                    // Reloading the requestor refreshes it from the
                                                    // database before saving. Nothing is changed on it
                                                    // in between.
                                                    await authCtx.Entry(requestor).ReloadAsync();

                                                    await authCtx.SaveChangesAsync();
                                                }
                                            }
                                        }, logger);

                                        if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} Notifying of failure {schoolId}");
                                        // Passing an id selects the failure email, which quotes
                                        // this ID for support.
                                        await ProcessNotification(primaryDatabase, schoolId, logger, id: migration.ID.ToString());
                                    }
                                    else
                                    {
                                        // Reached only when otherMigrations is empty, because the
                                        // two checks above together cover every entry, complete or
                                        // not; that includes a first attempt with no history. The
                                        // log says succeeded even if the loop stopped early.
                                        if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} succeeded for School {schoolId}");
                                        // Complete takes the success flag, so an attempt that
                                        // stopped early is recorded as not complete without being
                                        // cancelled.
                                        migration.Complete = result;
                                        // Note is cleared on this path so a reused record carries
                                        // no message from an earlier attempt.
                                        migration.Note = null;

                                        if (migration.IncludeLogs)
                                        {
                                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} Syncronising users for School {schoolId}");
                                            // Users are only synchronised when logs were included.
                                            await TDSContext.SingleDatabaseContextAsync(primaryDatabase, async () =>
                                            {
                                                // SynchroniseUsers receives the primary school ID,
                                                // not the auth school ID used on the migration
                                                // record.
                                                await Business.UserData.SynchroniseUsers(schoolId);
                                            }, logger);
                                        }

                                        if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} Notifying of success {schoolId}");
                                        // No id is passed, so the success template is used.
                                        await ProcessNotification(primaryDatabase, schoolId, logger);
                                    }
                                }
                            }

                            // Cancelled and Completed are stamped on every path that reaches here,
                            // whether the run succeeded, failed or was cancelled.
                            migration.Cancelled = cancelAttempt;
                            migration.Completed = DateTime.UtcNow;

                            // hasChanges is false only when a successful earlier attempt exists.
                            // In that case this record is removed and the school's database
                            // assignment is re-checked.
                            if (!hasChanges)
                            {
                                // A separate auth context is opened for the removal, so the record
                                // is attached to this context rather than to the one that loaded
                                // it.
                                using (var authCtx = await AuthContext.GetContext())
                                {
                                    authCtx.DatabaseMigrations.Remove(migration);
                                    await authCtx.SaveChangesAsync();
                                }

                                if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} cancelling, no changes made for School {schoolId}");

                                // school.ID.Value is read in this block, so this path needs the
                                // primary school to have an ID; the fallback to the auth ID used
                                // earlier does not apply here.
                                await TDSContext.SingleDatabaseContextAsync(primaryDatabase, async () =>
                                {
                                    // HasSchool with verifySchoolUser true decides whether the
                                    // school keeps its own database or falls back to the default
                                    // one.
                                    var schoolExists = await Business.School.HasSchool(school.ID.Value, verifySchoolUser: true);

                                    if (!schoolExists)
                                    {
                                        // Both assignment calls receive the primary school entity
                                        // that was loaded at the start of the method.
                                        await Business.School.AssignDefaultDatabase(school);
                                    }
                                    else
                                    {
                                        await Business.School.AssignSchoolDatabase(school);
                                    }
                                }, logger);

                                // The failure email is sent here with this migration's ID, even
                                // though this path was reached because another attempt succeeded.
                                await ProcessNotification(primaryDatabase, schoolId, logger, id: migration.ID.ToString());
                            }

                            // Every path that got past the window check and found the auth school
                            // ends here, so the record is stored with its stage, status, Cancelled
                            // flag and Completed time even when the stage loop did not run.
                            using (var authCtx = await AuthContext.GetContext())
                            {
                                // AddAsync inserts the migration as a new row. For a reused
                                // earlier attempt, that is the same key that was removed just
                                // above or that is already stored.
                                await authCtx.DatabaseMigrations.AddAsync(migration);
                                await authCtx.SaveChangesAsync();
                            }
                        }
                        else
                        {
                            // No migration row is written on this path, and result stays false.
                            if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} school authMSchool {authmSchool_id}");
                        }
                    }
                    else
                    {
                        // The refused path saves nothing: the record's new window and any other
                        // in-memory change are never written, because this context is not saved.
                        if (logger != null) logger.LogInformation($"{nameof(MigrateToSeperateDatabase)} cancelling, migration under 4 hours for School {schoolId}");
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Emails every Global or User Administrator of the school. A null id sends the success
        /// message, and any other value sends the failure message quoting that id. If the school
        /// has no administrators, nothing is sent.
        /// </summary>
        private static async Task ProcessNotification(string primaryDatabase, int schoolId, ILogger logger = null, string id = null)
        {

            if (logger != null) logger.LogInformation($"Attempt GetUserByPermission for User Admins to email for School {schoolId}");

            // The builder receives exactly one of the two HTML tables below and is read once, when
            // the message is sent.
            var messageContent = new StringBuilder();

            // SingleDatabaseContext runs the role query against the school's source database;
            // users holding either of the two role names are returned.
            var userAdmins = await TDSContext.SingleDatabaseContext(primaryDatabase, async () => await Business.UserData.GetUserListByRole(new[] { "Global Administrator", "User Administrator" }, schoolId), logger);

            if (logger != null) logger.LogInformation($"Finished GetUserByPermission for User Admins to email for School {schoolId}");

            // When no administrator matches, only a log line is written, and the caller is not
            // told that nobody was notified.
            if (userAdmins.Any())
            {
                if (logger != null) logger.LogInformation($"Found User Admins to email for School {schoolId}");

                // The id argument doubles as the outcome: null picks the success table, and any
                // value, such as the migration.ID.ToString() that callers pass, picks the failure
                // table. For example, an ID of 42 produces a failure message showing 42 in bold.
                if (id == null)
                {
                    // The regex removes any run of four or more whitespace characters, which
                    // strips the indentation of this verbatim string. Single spaces between words
                    // stay.
                    messageContent.Append(Regex.Replace($@"
                <table>
                    <tr>
                        <td valign=""top"" width=""30""><img src=""cid:tick.png"" width=""20"" height=""20"" style=""width: 20px; height: 20px"" /></td>
                        <td style=""color: #00a000;word-break:break-word;"">
                            We have completed migrating your data to a separate database.
                            <br/><br/>
                        </td>
                    </tr>
                    <tr>
                        <td></td>
                        <td style=""word-break:break-word;"">
                            You can now log back into the system and continue using it as normal.
                        </td>
                    </tr>
                </table>", @"\s{4,}", ""));
                }
                else
                {
                    // The same whitespace rule trims this template, including the newline and
                    // indentation after the closing table tag; id is interpolated between the bold
                    // tags so administrators can quote it.
                    messageContent.Append(Regex.Replace($@"
                <table>
                    <tr>
                        <td valign=""top"" width=""30""><img src=""cid:cross.png"" width=""20"" height=""20"" style=""width: 20px; height: 20px"" /></td>
                        <td style=""color: #a00000;word-break:break-word;"">
                            There was a problem migrating your data to a separate database.
                            <br/><br/>
                        </td>
                    <tr>
                        <td></td>
                        <td style=""word-break:break-word;"">
                            Please contact Schedulo support and quote the ID: 
                            <b>{id}</b> in order to allow us to investigate further.
                        </td>
                    </tr>
                    </tr>
                </table>
                ", @"\s{4,}", ""));
                }

                // The recipients are built from each administrator's ID cast to int and marked as
                // user recipients; the first text argument is the same for both outcomes, and only
                // the second switches between completed and failed.
                if (logger != null) logger.LogInformation($"Attempt SendGenericEmailTemplate for School {schoolId}");

                // Each administrator is sent both an in-app message and an email. The image names
                // cid:tick.png and cid:cross.png must match attachments supplied by the email
                // template.
                await TDSContext.SingleDatabaseContext(primaryDatabase, () => Emailing.SendGenericEmailTemplate("Schedulo Database Migration", id == null ? "Migration Completed" : "Migration Failed", messageContent.ToString(), userAdmins.Select(a => new MessageRecipient { RecipientType = RecipientType.User, RecipientID = (int)a.ID }).ToArray(), new[] { DistributionType.TDS, DistributionType.Email }), logger);

                if (logger != null) logger.LogInformation($"Finished SendGenericEmailTemplate for School {schoolId}");
            }
            else
            {
                if (logger != null) logger.LogInformation($"No User Admins found to email for School {schoolId}");
            }

            if (logger != null) logger.LogInformation($"Finsihed ProcessNotification for School {schoolId}");

        }

        /// <summary>
        /// Copies the school's enabled users, with their logins and password histories, in one
        /// transaction. Then it copies user preferences in a second transaction. Returns the IDs of
        /// the migrated users.
        /// </summary>
        private static async Task<IEnumerable<int>> MigrateUsers(string dbName, string primaryDatabase, int schoolId)
        {
            // Initialised empty; if the school has no enabled users, the list stays empty and
            // every user-scoped filter in the later stages matches nothing.
            var userIds = new int[] { };

            // ctx0 writes to the new database and ctx1 reads the primary one; both stay open
            // across the two transactions below.
            using (var ctx0 = new TDSContext(dbName, false, false))
            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
            {
                // These are read before any users are inserted, so on a fresh database they are
                // empty.
                var existingUserIds = await ctx0.Users.Select(a => a.UserID).ToArrayAsync();
                // The whole Teacher rows are loaded only to take their TeacherIDs, which exclude
                // teachers already present when teachers are copied below.
                var teachers = await ctx0.Teachers.ToArrayAsync();
                var exisitngTeacherIds = teachers.Select(a => a.TeacherID).ToArray();

                // Users
                {
                    // BeginTransaction is synchronous while commit and rollback are awaited; the
                    // transaction belongs to ctx0, so it covers what is written through that
                    // context until the commit.
                    using (var transaction = ctx0.Database.BeginTransaction())
                    {
                        try
                        {
                            // Logins and PasswordHistories are included in the query, so inserting
                            // users also brings their logins through the navigation graph.
                            var users = await ctx1.Users
                                .Include(a => a.Logins)
                                .ThenInclude(a => a.PasswordHistories)
                                .Where(a => a.SchoolID == schoolId && a.Enabled)
                                .ToArrayAsync();

                            // Captured before anything is inserted, so the returned list is the
                            // full set of enabled users for the school, whatever the teacher and
                            // history filters keep.
                            userIds = users.Select(a => a.UserID).ToArray();

                            // An empty ID list is passed here so the users' own audit columns are
                            // not rewritten at this point.
                            await CopyData(Array.Empty<int>(), users, ctx0, nameof(ctx0.Users), nameof(Model.User));

                            // Only users with a PersonId contribute, and Distinct means a person
                            // shared by two users is queried once.
                            var persons = users.Where(a => a.PersonId.HasValue).Select(a => a.PersonId.Value).Distinct().ToArray();

                            // teachers
                            var existingTeachers = await ctx1.Teachers.Where(a => persons.Contains(a.ID) && !exisitngTeacherIds.Contains(a.TeacherID)).ToArrayAsync();
                            // Teachers are copied inside the users transaction, so a failure while
                            // copying them also undoes the users.
                            await CopyData(userIds, existingTeachers, ctx0, nameof(ctx0.Teachers), nameof(Teacher));

                            // import the password histories
                            var logins = users.SelectMany(a => a.Logins).ToArray();
                            // SelectMany flattens the included histories across every login of
                            // every migrated user.
                            var passwordHistories = logins.SelectMany(a => a.PasswordHistories).ToArray();
                            // Password histories are already attached through the user graph, so
                            // this may insert tracked rows again.
                            await CopyData(userIds, passwordHistories, ctx0, nameof(ctx0.PasswordHistories), nameof(PasswordHistory));

                            // Commit comes only after users, teachers and password histories have
                            // all been written; any exception before it undoes all three.
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            // Rollback is awaited before the exception is rethrown, so the caller
                            // sees the original error and the stage loop stops without advancing.
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            // The connection is closed in every case. The next block opens a new
                            // transaction on it.
                            await ctx0.Database.CloseConnectionAsync();
                        }
                    }

                    // Clearing the tracker stops later SaveChanges calls from trying to insert
                    // these users again.
                    ctx0.ChangeTracker.Clear();
                }

                // preferences
                {
                    // A second transaction: a failure while copying preferences rolls back only
                    // the preferences, and the users committed above stay.
                    using (var transaction = ctx0.Database.BeginTransaction())
                    {
                        try
                        {
                            // This filter uses the user IDs that existed before this call, not the
                            // list just migrated.
                            var timetablePreferences = await ctx1.UserPreferences.Where(a => a.SchoolID == schoolId && !existingUserIds.Contains((int)a.UserID)).ToArrayAsync();
                            await CopyData(userIds, timetablePreferences, ctx0, nameof(ctx0.UserPreferences));
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx0.Database.CloseConnectionAsync();
                        }
                    }

                    ctx0.ChangeTracker.Clear();
                }

                // The contexts are disposed as the using blocks unwind after this return.
                return userIds;
            }
        }

        /// <summary>
        /// Copies folders, then the three file families (TDFX, SOFX, DOF) together with their
        /// published and recycled links. The parent ID lists are collected as each parent table is
        /// copied, and the children are then filtered by them. The copy order therefore has to stay
        /// parent first.
        /// </summary>
        private static async Task MigrateFiles(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {

            // One target context receives every file table, while each table gets its own
            // short-lived source context; no transaction is opened here, so each CopyData call
            // stands on its own.
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // Folders
                {
                    // folderIds drives the source-folder and file filters below; a school with no
                    // folders copies no files and no folder links.
                    var folderIds = new int[] { };
                    // users and students originate from: AuthContext migration

                    // folders
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Folders.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        folderIds = data.Select(a => a.ID).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.Folders), nameof(Folder));
                    }

                    // recycledFolders
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Recycled folders are selected by SchoolID directly rather than through
                        // folderIds.
                        var data = await ctx1.RecycledFolders.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.RecycledFolders), nameof(RecycledFolder));
                    }

                    // recycledFolderSourceFolders
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Recycled folder links are selected by source folder, so only links whose
                        // source folder belongs to this school are copied.
                        var data = await ctx1.RecycledFolderSourceFolders.Where(a => folderIds.Contains((int)a.SourceFolderId)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.RecycledFolderSourceFolders), nameof(RecycledFolderSourceFolder));
                    }

                    // tdfIds narrows only the published TDFX sources; the TDFX folder-link tables
                    // below are matched on folderIds instead.
                    var tdfIds = new int[] { };
                    // tdf
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Files are reached through their folder, so a TDFX row whose folder is
                        // not one of the school's is not copied.
                        var data = await ctx1.TDFX.Where(a => folderIds.Contains((int)a.FolderID)).ToArrayAsync();
                        tdfIds = data.Select(a => a.ID).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.TDFXes), nameof(TDFX));
                    }

                    // publishedTDFXSource
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.PublishedTDFXSources.Where(a => tdfIds.Contains((int)a.TDFID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.PublishedTDFXSources), nameof(PublishedTDFXSource));
                    }

                    // publishedTDFXSourceFolder
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Published source folders are keyed by SourceFolderId, so they follow
                        // folderIds, not tdfIds.
                        var data = await ctx1.PublishedTDFXSourceFolders.Where(a => folderIds.Contains((int)a.SourceFolderId)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.PublishedTDFXSourceFolders), nameof(PublishedTDFXSourceFolder));
                    }

                    // recycledTDFXSourceFolder
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.RecycledTDFXSourceFolders.Where(a => folderIds.Contains((int)a.SourceFolderId)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.RecycledTDFXSourceFolders), nameof(RecycledTDFXSourceFolder));
                    }

                    // The SOFX family repeats the TDFX pattern: collect the SOFX IDs, copy
                    // published sources by SOFID, then the published and recycled folder links by
                    // source folder.
                    var sofIds = new int[] { };
                    // sofx
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.SOFX.Where(a => folderIds.Contains((int)a.FolderID)).ToArrayAsync();
                        sofIds = data.Select(a => a.ID).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.SOFXes), nameof(SOFX));
                    }

                    // publishedSOFXSource
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.PublishedSOFXSources.Where(a => sofIds.Contains((int)a.SOFID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.PublishedSOFXSources), nameof(PublishedSOFXSource));
                    }

                    // publishedSOFXSourceFolder
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.PublishedSOFXSourceFolders.Where(a => folderIds.Contains((int)a.SourceFolderId)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.PublishedSOFXSourceFolders), nameof(PublishedSOFXSourceFolder));
                    }

                    // recycledSOFXSourceFolder
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.RecycledSOFXSourceFolders.Where(a => folderIds.Contains((int)a.SourceFolderId)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.RecycledSOFXSourceFolders), nameof(RecycledSOFXSourceFolder));
                    }

                    // The DOF family follows the same pattern, with DOFID as the key of its
                    // published sources.
                    var dofIds = new int[] { };
                    // dofx
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DOF.Where(a => folderIds.Contains((int)a.FolderID)).ToArrayAsync();
                        dofIds = data.Select(a => a.ID).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.DOFs), nameof(DOF));
                    }

                    // publishedDOFSource
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.PublishedDOFSources.Where(a => dofIds.Contains((int)a.DOFID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.PublishedDOFSources), nameof(PublishedDOFSource));
                    }

                    // publishedDOFSourceFolder
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.PublishedDOFSourceFolders.Where(a => folderIds.Contains((int)a.SourceFolderId)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.PublishedDOFSourceFolders), nameof(PublishedDOFSourceFolder));
                    }

                    // recycledDOFSourceFolder
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.RecycledDOFSourceFolders.Where(a => folderIds.Contains((int)a.SourceFolderId)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.RecycledDOFSourceFolders), nameof(RecycledDOFSourceFolder));
                    }
                }
            }
        }

        /// <summary>
        /// Copies archive groups for the school, then every archive table that belongs to those
        /// groups. Rows tied to a teacher already in the target are skipped for the teacher,
        /// student, meeting teacher and unavailability tables. The IDs are kept so the archives
        /// keep their source keys.
        /// </summary>
        private static async Task MigrateArchives(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId, ILogger logger)
        {
            // Like MigrateFiles, this runs without a transaction, with one short-lived source
            // context per table and one target context throughout.
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // ArchiveGroups
                {
                    // Every archive table below is filtered by GroupID against these IDs, so
                    // groups are read first; a school with no archive groups copies no archive
                    // rows.
                    var archiveGroupIds = new int[] { };

                    // archiveArchiveGroups
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.ArchiveGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        archiveGroupIds = data.Select(a => a.ID).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.ArchiveGroups), nameof(ArchiveGroup));
                    }

                    // archiveTd
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Each archive table carries its own GroupID, so it is filtered directly
                        // instead of through another archive table.
                        var data = await ctx1.Archive_TD.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_TDs), nameof(Archive_TD));
                    }

                    // archiveDay
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Day.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Days), nameof(Archive_Day));
                    }

                    // archivePeriod
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Period.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Periods), nameof(Archive_Period));
                    }

                    // archiveRoom
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Room.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Rooms), nameof(Archive_Room));
                    }

                    // archiveYardDutyArea
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_YardDutyArea.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_YardDutyAreas), nameof(Archive_YardDutyArea));
                    }

                    // archiveYardDutySession
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_YardDutySession.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_YardDutySessions), nameof(Archive_YardDutySession));
                    }

                    // archiveTimeframe
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Timeframe.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Timeframes), nameof(Archive_Timeframe));
                    }

                    // archiveFacultyGroup
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_FacultyGroup.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_FacultyGroups), nameof(Archive_FacultyGroup));
                    }

                    // archiveFaculty
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Faculty.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Faculties), nameof(Archive_Faculty));
                    }

                    // archiveYearLevel
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_YearLevel.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_YearLevels), nameof(Archive_YearLevel));
                    }

                    // archiveRollClass
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_RollClass.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_RollClasses), nameof(Archive_RollClass));
                    }

                    // archiveMeeting
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Meeting.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        // Meetings are followed by their allocations and unavailability rows, all
                        // selected by group.
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Meetings), nameof(Archive_Meeting));
                    }

                    // archiveMeetingAllocation
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_MeetingAllocation.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_MeetingAllocations), nameof(Archive_MeetingAllocation));
                    }

                    // archiveMeetingUnavailable
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_MeetingUnavailable.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_MeetingUnavailables), nameof(Archive_MeetingUnavailable));
                    }

                    // archiveClass
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Class.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Classes), nameof(Archive_Class));
                    }

                    // archiveClassGroup
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_ClassGroup.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_ClassGroups), nameof(Archive_ClassGroup));
                    }

                    // archiveMRCG
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_MRCG.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_MRCGs), nameof(Archive_MRCG));
                    }

                    // archiveMRCGClassGroup
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_MRCGClassGroup.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_MRCGClassGroups), nameof(Archive_MRCGClassGroup));
                    }

                    // archiveRoomUnavailable
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_RoomUnavailable.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_RoomUnavailables), nameof(Archive_RoomUnavailable));
                    }

                    // archiveAllocation
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Allocation.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Allocations), nameof(Archive_Allocation));
                    }

                    // archiveGroupUnavailable
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_GroupUnavailable.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_GroupUnavailables), nameof(Archive_GroupUnavailable));
                    }

                    // Teacher IDs already in the target are read before the archived teachers are
                    // copied, so this step does not clash with them.
                    var existingTeachers = await ctx.Teachers.Select(a => a.TeacherID).ToArrayAsync();

                    // archiveTimetableEdit
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_TimetableEdit.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        // Timetable edits are copied with no teacher filter, before the teacher
                        // list is refreshed.
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_TimetableEdits), nameof(Archive_TimetableEdit));
                    }

                    // archiveTeacher
                    var teachers = new Teacher[] { };
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        teachers = await ctx1.Teachers.ToArrayAsync();
                        // Rows are excluded when their TargetID is already a TeacherID in the
                        // target. For example, with target teachers 5 and 9, an archived teacher
                        // row with TargetID 9 is skipped and one with TargetID 7 is copied.
                        var data = await ctx1.Archive_Teacher.Where(a => archiveGroupIds.Contains((int)a.GroupID) && !existingTeachers.Contains((int)a.TargetID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Teachers), nameof(Archive_Teacher));
                    }

                    // The list is read again after the archived teachers are copied, so the next
                    // filters also skip the IDs that were just added.
                    existingTeachers = await ctx.Teachers.Select(a => a.TeacherID).ToArrayAsync();

                    // archiveStudent
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Archived students use the same TargetID exclusion against the refreshed
                        // teacher list.
                        var data = await ctx1.Archive_Student.Where(a => archiveGroupIds.Contains((int)a.GroupID) && !existingTeachers.Contains((int)a.TargetID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Students), nameof(Archive_Student));
                    }

                    // archiveFacultyTeacher
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Faculty-teacher links are copied for every archive group with no teacher
                        // exclusion.
                        var data = await ctx1.Archive_FacultyTeacher.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_FacultyTeachers), nameof(Archive_FacultyTeacher));
                    }

                    // archiveMeetingTeacher
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_MeetingTeacher.Where(a => archiveGroupIds.Contains((int)a.GroupID) && !existingTeachers.Contains((int)a.TargetID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_MeetingTeachers), nameof(Archive_MeetingTeacher));
                    }

                    // archiveTeacherUnavailable
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_TeacherUnavailable.Where(a => archiveGroupIds.Contains((int)a.GroupID) && !existingTeachers.Contains((int)a.TargetID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_TeacherUnavailables), nameof(Archive_TeacherUnavailable));
                    }

                    // archiveTeacherYardDutyUnavailable
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_TeacherYardDutyUnavailable.Where(a => archiveGroupIds.Contains((int)a.GroupID) && !existingTeachers.Contains((int)a.TargetID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_TeacherYardDutyUnavailables), nameof(Archive_TeacherYardDutyUnavailable));
                    }

                    // archiveYardDutyAreaUnavailable
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // From here on the archive tables are filtered by group alone.
                        var data = await ctx1.Archive_YardDutyAreaUnavailable.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_YardDutyAreaUnavailables), nameof(Archive_YardDutyAreaUnavailable));
                    }

                    // archiveYardDuty
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_YardDuty.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_YardDuties), nameof(Archive_YardDuty));
                    }

                    // archiveUnscheduledYardDuty
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_UnscheduledDuty.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_UnscheduledDuties), nameof(Archive_UnscheduledDuty));
                    }

                    // archiveStudentLesson
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_StudentLesson.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_StudentLessons), nameof(Archive_StudentLesson));
                    }

                    // archiveTimetable
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Timetable.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Timetables), nameof(Archive_Timetable));
                    }

                    // archiveCourse
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Archive_Course.Where(a => archiveGroupIds.Contains((int)a.GroupID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Archive_Courses), nameof(Archive_Course));
                    }
                }
            }
        }

        /// <summary>
        /// Copies duty organiser data. Only calendars dated within the last 700 days are copied,
        /// and the child tables are filtered by those calendars. For example, a run on day D copies
        /// calendars after D minus 700 days. Teacher rows and teacher details are copied last in
        /// one transaction.
        /// </summary>
        private static async Task MigrateOrganisers(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId, ILogger logger)
        {
            // Only the teacher block at the end runs in a transaction; the calendar tables and
            // their children are copied one CopyData call at a time.
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // DOCalendar
                {
                    // calendarIds limits most child tables below; tables selected by SchoolID,
                    // such as settings, reasons, bulletins and room extensions, are copied
                    // whatever their date.
                    var calendarIds = new int[] { };
                    // This is a rolling 700-day window measured from the run time in UTC.
                    var dateFrom = DateTime.UtcNow.AddDays(-700);

                    // doCalendar
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // The comparison is strictly greater than, so a calendar dated exactly at
                        // the cutoff is not copied.
                        var data = await ctx1.DO_Calendar.Where(a => a.SchoolID == schoolId && a.Date > dateFrom).ToArrayAsync();
                        calendarIds = data.Select(a => a.Id).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_Calendars), nameof(DO_Calendar));
                    }

                    // doDOSettings
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_DOSettings.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_DOSettings), nameof(DO_DOSetting));
                    }

                    // doCalendarPublished
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Published and day-edit rows follow their calendar's ID, so rows
                        // belonging to calendars older than the window are not copied.
                        var data = await ctx1.DO_CalendarPublished.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarPublisheds), nameof(DO_CalendarPublished));
                    }

                    // doCalendarDayEdit
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_CalendarDayEdit.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarDayEdits), nameof(DO_CalendarDayEdit));
                    }

                    // doCancellationReason
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_CancellationReason.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_CancellationReasons), nameof(DO_CancellationReason));
                    }

                    // doRoomAvailabilityReason
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_RoomAvailabilityReason.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_RoomAvailabilityReasons), nameof(DO_RoomAvailabilityReason));
                    }

                    // doTeacherAbsenceReasons
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_TeacherAbsenceReason.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_TeacherAbsenceReasons), nameof(DO_TeacherAbsenceReason));
                    }

                    // doBulletinMessages
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_BulletinMessages.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_BulletinMessages), nameof(DO_BulletinMessage));
                    }

                    // doCalendarActivity
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_CalendarActivity.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivities), nameof(DO_CalendarActivity));
                    }

                    // doCalendarActivityDay
                    {
                        // Activity IDs are read from the target after activities are copied, so
                        // only children of migrated activities are brought over. Each child block
                        // reads this list again.
                        var calendarActivityIds = ctx.DO_CalendarActivities.Select(a => a.Id).ToArray();
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.DO_CalendarActivityDay.Where(a => calendarActivityIds.Contains((int)a.CalendarActivityID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivityDays), nameof(DO_CalendarActivityDay));
                        }
                    }

                    // doCalendarActivityRollClass
                    {
                        // Read again from the target, so the list includes the activities copied
                        // above and any that were already present in the new database.
                        var calendarActivityIds = ctx.DO_CalendarActivities.Select(a => a.Id).ToArray();
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.DO_CalendarActivityRollClass.Where(a => calendarActivityIds.Contains((int)a.CalendarActivityID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivityRollClasses), nameof(DO_CalendarActivityRollClass));
                        }
                    }

                    // doCalendarActivityRoom
                    {
                        var calendarActivityIds = ctx.DO_CalendarActivities.Select(a => a.Id).ToArray();
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.DO_CalendarActivityRoom.Where(a => calendarActivityIds.Contains((int)a.CalendarActivityID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivityRooms), nameof(DO_CalendarActivityRoom));
                        }
                    }

                    // doCalendarActivityTeacher
                    {
                        var calendarActivityIds = ctx.DO_CalendarActivities.Select(a => a.Id).ToArray();
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.DO_CalendarActivityTeacher.Where(a => calendarActivityIds.Contains((int)a.CalendarActivityID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivityTeachers), nameof(DO_CalendarActivityTeacher));
                        }
                    }

                    // doCalendarActivityTeacherRoomLink
                    {
                        var calendarActivityIds = ctx.DO_CalendarActivities.Select(a => a.Id).ToArray();
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.DO_CalendarActivityTeacherRoomLink.Where(a => calendarActivityIds.Contains((int)a.CalendarActivityID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivityTeacherRoomLinks), nameof(DO_CalendarActivityTeacherRoomLink));
                        }
                    }

                    // doCalendarActivityStudent
                    {
                        var calendarActivityIds = ctx.DO_CalendarActivities.Select(a => a.Id).ToArray();
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.DO_CalendarActivityStudent.Where(a => calendarActivityIds.Contains((int)a.CalendarActivityID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivityStudents), nameof(DO_CalendarActivityStudent));
                        }
                    }

                    // doCalendarActivityTimeframe
                    {
                        var calendarActivityIds = ctx.DO_CalendarActivities.Select(a => a.Id).ToArray();
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.DO_CalendarActivityTimeframe.Where(a => calendarActivityIds.Contains((int)a.CalendarActivityID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_CalendarActivityTimeframes), nameof(DO_CalendarActivityTimeframe));
                        }
                    }

                    // doLessonCancellation
                    {
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            // Lesson cancellations are tied to the calendar rather than to an
                            // activity, so they use calendarIds.
                            var data = await ctx1.DO_LessonCancellation.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.DO_LessonCancellations), nameof(DO_LessonCancellation));
                        }
                    }

                    // doLoadAdjustments
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_LoadAdjustment.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_LoadAdjustments), nameof(DO_LoadAdjustment));
                    }

                    // doReminderMessages
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_ReminderMessage.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_ReminderMessages), nameof(DO_ReminderMessage));
                    }

                    // doRoomExtensions
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Room extensions are selected by school rather than calendar, so the
                        // 700-day window does not apply to them.
                        var data = await ctx1.DO_RoomExtension.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_RoomExtensions), nameof(DO_RoomExtension));
                    }

                    // doRoomAvailability
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_RoomAvailability.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_RoomAvailabilities), nameof(DO_RoomAvailability));
                    }

                    // doRoomReplacements
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_RoomReplacement.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_RoomReplacements), nameof(DO_RoomReplacement));
                    }

                    // doStudentAttendanceChange
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_StudentAttendanceChange.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_StudentAttendanceChanges), nameof(DO_StudentAttendanceChange));
                    }

                    // Absences, replacements and cache rows whose teacher already exists in the
                    // target are skipped.
                    var existingTeachers = await ctx.Teachers.Select(a => a.TeacherID).ToArrayAsync();

                    // doTeacherAbsence
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Absences are dropped when their TeacherID is already in the target's
                        // Teachers. For example, with existing teachers 3 and 8, an absence for
                        // teacher 8 is skipped and one for teacher 4 is copied.
                        var data = await ctx1.DO_TeacherAbsence.Where(a => calendarIds.Contains((int)a.CalendarID) && !existingTeachers.Contains((int)a.TeacherID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_TeacherAbsences), nameof(DO_TeacherAbsence));
                    }

                    // doTeacherReplacements
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Replacements are filtered on ReplacementTeacherID, not on the teacher
                        // who was absent.
                        var data = await ctx1.DO_TeacherReplacement.Where(a => calendarIds.Contains((int)a.CalendarID) && !existingTeachers.Contains((int)a.ReplacementTeacherID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_TeacherReplacements), nameof(DO_TeacherReplacement));
                    }

                    // doTeacherCache
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Cache rows use TargetID for the same exclusion.
                        var data = await ctx1.DO_TeacherCache.Where(a => calendarIds.Contains((int)a.CalendarID) && !existingTeachers.Contains((int)a.TargetID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_TeacherCaches), nameof(DO_TeacherCache));
                    }

                    // doUnsupervisedClasses
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_UnsupervisedClass.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_UnsupervisedClasses), nameof(DO_UnsupervisedClass));
                    }

                    // doYardDutyCancellations
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.DO_YardDutyCancellation.Where(a => calendarIds.Contains((int)a.CalendarID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.DO_YardDutyCancellations), nameof(DO_YardDutyCancellation));
                    }

                    // teachers
                    using (var transaction = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // Teacher IDs come from the target's timetable teachers, so this
                                // relies on the timetable stage having run before. In stage order,
                                // stage 9 runs before stage 10, so on that first run this list is
                                // empty.
                                var teacherIds = ctx.TT_Teachers.Select(a => a.TeacherID).ToArray();

                                // A teacher is copied only when its TeacherID appears among the
                                // target's timetable teachers and is not yet a Teacher in the
                                // target.
                                var teachers = await ctx1.Teachers.Where(a => teacherIds.Contains((int)a.TeacherID) && !existingTeachers.Contains((int)a.TeacherID)).ToArrayAsync();

                                await CopyData(userIds, teachers, ctx, nameof(ctx.Teachers), nameof(Teacher));

                                // teacherPersonIds holds Teacher.ID values, which are matched
                                // against DO_TeacherDetails.TeacherID below.
                                var teacherPersonIds = teachers.Select(a => a.ID).ToArray();

                                // detail
                                var teacherDetails = await ctx1.DO_TeacherDetails.Where(a => teacherPersonIds.Contains((int)a.TeacherID)).ToArrayAsync();
                                await CopyData(userIds, teacherDetails, ctx, nameof(ctx.DO_TeacherDetails), nameof(DO_TeacherDetail));

                                // emergencyTeacher
                                var extauthCtx0 = new TDSContext(primaryDatabase, false, true);
                                var existingDetailTeachers = await extauthCtx0.DO_TeacherDetails.Select(a => a.TeacherID).ToArrayAsync();
                                // Emergency teacher IDs are read from the source with no SchoolID
                                // filter.
                                var teacherIdsWithDetails = await extauthCtx0.DO_EmergencyTeachers.Select(a => a.TeacherID).ToArrayAsync();

                                // Emergency teachers and teacher-detail owners are merged, so each
                                // teacher row is copied once.
                                var dataPersonIds = teacherIdsWithDetails.Concat(teacherPersonIds).Distinct().ToArray();
                                var dataTeachers = await ctx1.Teachers.Where(a => dataPersonIds.Contains((int)a.TeacherID) && !existingTeachers.Contains((int)a.TeacherID)).ToArrayAsync();
                                await CopyData(userIds, dataTeachers, ctx, nameof(ctx.Teachers), nameof(Teacher));

                                // The emergency tables are only queried when at least one
                                // emergency teacher ID was found.
                                if (teacherIdsWithDetails.Length > 0)
                                {
                                    // Rows with no FromDate are kept. For example, on run date D,
                                    // an emergency teacher row starting at D minus six years is
                                    // left out and one starting at D minus four years is kept.
                                    var emergencyTeachers = await ctx1.DO_EmergencyTeachers.Where(a =>
                                        teacherIdsWithDetails.Contains((int)a.TeacherID) &&
                                        (a.FromDate == null || a.FromDate >= DateTime.UtcNow.AddYears(-5)))
                                        .ToArrayAsync();

                                    await CopyData(userIds, emergencyTeachers, ctx, nameof(ctx.DO_EmergencyTeachers), nameof(DO_EmergencyTeacher));

                                    // emergencyTeacherAvailability
                                    var emergencyTeacherAvailabilities = await ctx1.DO_EmergencyTeacherAvailability.Where(a =>
                                        teacherIdsWithDetails.Contains((int)a.TeacherID) &&
                                        (a.FromDate == null || a.FromDate >= DateTime.UtcNow.AddYears(-5)) &&
                                        (a.ToDate == null || a.ToDate >= DateTime.UtcNow.AddYears(-5)))
                                        .ToArrayAsync();

                                    // Availability rows need both FromDate and ToDate to be null
                                    // or within five years; a row that starts six years back is
                                    // excluded even if it ends next month.
                                    await CopyData(userIds, emergencyTeacherAvailabilities, ctx, nameof(ctx.DO_EmergencyTeacherAvailabilities), nameof(DO_EmergencyTeacherAvailability));
                                }

                                // teacherUncounted
                                var teacherUncounted = await ctx1.DO_TeacherUncounteds.ToArrayAsync();
                                // DO_TeacherUncounteds is copied whole from the source, with no
                                // school or teacher filter.
                                await CopyData(userIds, teacherUncounted, ctx, nameof(ctx.DO_TeacherUncounteds), nameof(DO_TeacherUncounted));
                            }

                            // Teachers, details, emergency rows and uncounted rows commit
                            // together; the calendar tables written before the transaction are not
                            // undone by a rollback here.
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx.Database.CloseConnectionAsync();
                        }
                    }

                    ctx.ChangeTracker.Clear();
                }
            }
        }

        /// <summary>
        /// Copies student options in one transaction: files, subjects, option subjects, students,
        /// then student choices. Students already present in the target are skipped.
        /// </summary>
        private static async Task MigrateStudentOptions(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            // All five tables are copied in one transaction on one target context, each read from
            // its own short-lived source context.
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // StudentOptions
                {
                    using (var transaction = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            var optionsIds = new int[] { };

                            // soFiles
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.SO_Files.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                optionsIds = data.Select(a => a.ID).ToArray();
                                await CopyData(userIds, data, ctx, nameof(ctx.SO_Files), nameof(SO_File));
                            }

                            // subjects
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // The school's subjects are also read by MigrateStaffing,
                                // MigrateTimetables and MigratePreferences; only
                                // MigratePreferences skips subjects already in the target.
                                var data = await ctx1.Subjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.Subjects), nameof(Subject));
                            }

                            // soSubjects
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.SO_Subjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.SO_Subjects), nameof(SO_Subject));
                            }

                            // These IDs come from emergency teachers, but they are used below to
                            // exclude students by ID.
                            var existingStudents = await ctx.DO_EmergencyTeachers.Select(a => a.TeacherID).ToArrayAsync();

                            // students
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // For example, if the target holds an emergency teacher with ID
                                // 12, the student with ID 12 is not copied.
                                var data = await ctx1.Students.Where(a => a.SchoolID == schoolId && !existingStudents.Contains((int)a.ID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.Students), nameof(Student));
                            }

                            // soStudents
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // SO_Students are selected by school within the same transaction
                                // as the students.
                                var data = await ctx1.SO_Students.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.SO_Students), nameof(SO_Student));
                            }

                            // Commit comes after students and SO_Students, so a failure on either
                            // undoes the option files and subjects as well.
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx.Database.CloseConnectionAsync();
                        }
                    }

                    ctx.ChangeTracker.Clear();
                }
            }
        }

        /// <summary>
        /// Copies timetable setup tables for the school in dependency order. Teacher-related tables
        /// are then copied in a single transaction, so a failure there rolls back only that block.
        /// The blocks above it are already saved.
        /// </summary>
        private static async Task MigrateTimetables(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            // The setup tables are copied without a transaction, one CopyData call at a time; only
            // the teacher-related block further down is transactional.
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // TimetableArchive
                {
                    // The IDs are widened to long to match the FieldID comparison below.
                    var fieldIds = new long[] { };

                    // ttFile
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Timetable files are copied first; nothing below filters by them.
                        var data = await ctx1.TT_Files.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Files), nameof(TT_File));
                    }

                    // ttFields
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Fields.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        fieldIds = data.Select(a => (long)a.ID).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Fields), nameof(TT_Field));
                    }

                    // ttFieldData
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Field data follows its field through FieldID, so only data of the
                        // school's fields is copied.
                        var data = await ctx1.TT_FieldData.Where(a => fieldIds.Contains((long)a.FieldID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_FieldData), nameof(TT_FieldDatum));
                    }

                    // ttDays
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Days.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Days), nameof(TT_Day));
                    }

                    // ttPeriods
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Periods.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Periods), nameof(TT_Period));
                    }

                    // ttYardDutySessions
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_YardDutySessions.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_YardDutySessions), nameof(TT_YardDutySession));
                    }

                    // rooms
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Base rooms come before timetable rooms, and base faculties before
                        // timetable faculties, in the same base-then-timetable pairing.
                        var data = await ctx1.Rooms.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Rooms), nameof(Room));
                    }

                    // ttRooms
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Rooms.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Rooms), nameof(TT_Room));
                    }

                    // ttYardDutyAreas
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_YardDutyAreas.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_YardDutyAreas), nameof(TT_YardDutyArea));
                    }

                    // faculties
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.Faculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Faculties), nameof(Faculty));
                    }

                    // ttFaculties
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Faculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Faculties), nameof(TT_Faculty));
                    }

                    // ttYearLevels
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_YearLevels.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_YearLevels), nameof(TT_YearLevel));
                    }

                    // ttRollClasses
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_RollClasses.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_RollClasses), nameof(TT_RollClass));
                    }

                    // ttMeetings
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Meetings come before their instances and unavailability rows.
                        var data = await ctx1.TT_Meetings.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Meetings), nameof(TT_Meeting));
                    }

                    // ttMeetingInstances
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_MeetingInstances.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_MeetingInstances), nameof(TT_MeetingInstance));
                    }

                    // ttMeetingUnavailables
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_MeetingUnavailables.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_MeetingUnavailables), nameof(TT_MeetingUnavailable));
                    }

                    // subjects
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // The school's subjects are read again here, with no check against
                        // subjects copied by earlier stages.
                        var data = await ctx1.Subjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.Subjects), nameof(Subject));
                    }

                    // ttSubjects
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Subjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Subjects), nameof(TT_Subject));
                    }

                    // ttSubjectFaculties
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_SubjectFaculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_SubjectFaculties), nameof(TT_SubjectFaculty));
                    }

                    // ttClasses
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Classes.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Classes), nameof(TT_Class));
                    }

                    // ttLines
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Lines.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Lines), nameof(TT_Line));
                    }

                    // ttClassLines
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // Lines come before class lines, which link the classes copied just above
                        // to those lines.
                        var data = await ctx1.TT_ClassLines.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_ClassLines), nameof(TT_ClassLine));
                    }

                    // ttRollClassGroups
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_RollClassGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_RollClassGroups), nameof(TT_RollClassGroup));
                    }

                    // ttRollClassGroupUnavailables
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_RollClassGroupUnavailables.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_RollClassGroupUnavailables), nameof(TT_RollClassGroupUnavailable));
                    }

                    // ttRollClassGroupAllocations
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_RollClassGroupAllocations.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_RollClassGroupAllocations), nameof(TT_RollClassGroupAllocation));
                    }

                    // ttMultiRollClassGroup
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_MultiRollClassGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_MultiRollClassGroups), nameof(TT_MultiRollClassGroup));
                    }

                    // ttRollClassGroupMultiRollClassGroups
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_RollClassGroupMultiRollClassGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_RollClassGroupMultiRollClassGroups), nameof(TT_RollClassGroupMultiRollClassGroup));
                    }

                    // ttRoomUnavailables
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_RoomUnavailables.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_RoomUnavailables), nameof(TT_RoomUnavailable));
                    }

                    // ttSettings
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.TT_Settings.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.TT_Settings), nameof(TT_Setting));
                    }

                    // Read before the teacher transaction starts; it decides which timetable
                    // teachers lead to Teacher rows being copied.
                    var existingTeachers = await ctx.Teachers.Select(a => a.TeacherID).ToArrayAsync();
                    var teachers = new TT_Teacher[] { };

                    // Everything from teachers to SO links is one transaction, so a failure on any
                    // of them undoes the whole block.
                    using (var transaction = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            // teachers
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // Only timetable teachers whose ID is not already a teacher in the
                                // target are used to find the Teacher rows to copy.
                                teachers = await ctx1.TT_Teachers.Where(a => a.SchoolID == schoolId && !existingTeachers.Contains((int)a.ID)).ToArrayAsync();
                                // The TeacherIDs of the chosen timetable teachers form the filter
                                // for the source Teachers.
                                var data = await ctx1.Teachers.Where(a => teachers.Select(b => b.TeacherID).Contains((int)a.TeacherID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.Teachers), nameof(Teacher));
                            }

                            // The list is refreshed after the insert, so the timetable teacher and
                            // student filters also skip the teachers just added.
                            existingTeachers = await ctx.Teachers.Select(a => a.TeacherID).ToArrayAsync();

                            // ttTeachers
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // Timetable teachers are excluded by their own ID against the
                                // refreshed TeacherIDs. For example, if the target now holds
                                // TeacherID 15, the timetable teacher whose ID is 15 is skipped.
                                var data = await ctx1.TT_Teachers.Where(a => a.SchoolID == schoolId && !existingTeachers.Contains((int)a.ID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_Teachers), nameof(TT_Teacher));
                            }

                            // Read again before the timetable students are filtered, which
                            // compares each student's ID against these teacher IDs.
                            existingTeachers = await ctx.Teachers.Select(a => a.TeacherID).ToArrayAsync();

                            // ttStudents
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_Students.Where(a => a.SchoolID == schoolId && !existingTeachers.Contains((int)a.ID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_Students), nameof(TT_Student));
                            }

                            // ttTeacherFaculties
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // The remaining teacher link tables are selected by SchoolID only.
                                var data = await ctx1.TT_TeacherFaculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_TeacherFaculties), nameof(TT_TeacherFaculty));
                            }

                            // ttMeetingTeachers
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_MeetingTeachers.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_MeetingTeachers), nameof(TT_MeetingTeacher));
                            }

                            // ttTeacherUnavailables
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_TeacherUnavailables.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_TeacherUnavailables), nameof(TT_TeacherUnavailable));
                            }

                            // ttTeacherUnscheduledDuties
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_TeacherUnscheduledDuties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_TeacherUnscheduledDuties), nameof(TT_TeacherUnscheduledDuty));
                            }

                            // ttSettingsTeachers
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_Settings_Teachers.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_Settings_Teachers), nameof(TT_Settings_Teacher));
                            }

                            // ttClassStudents
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_ClassStudents.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_ClassStudents), nameof(TT_ClassStudent));
                            }

                            // ttCourses

                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // Courses and their instances, rooms and teachers are copied by
                                // SchoolID inside the same teacher transaction.
                                var data = await ctx1.TT_Courses.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_Courses), nameof(TT_Course));
                            }

                            // ttCourseInstances
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_CourseInstances.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_CourseInstances), nameof(TT_CourseInstance));
                            }

                            // ttCourseRooms
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_CourseRooms.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_CourseRooms), nameof(TT_CourseRoom));
                            }

                            // ttCourseTeachers
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_CourseTeachers.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_CourseTeachers), nameof(TT_CourseTeacher));
                            }

                            // ttSOLink
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.TT_SOLinks.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.TT_SOLinks), nameof(TT_SOLink));
                            }

                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx.Database.CloseConnectionAsync();
                        }
                    }

                    ctx.ChangeTracker.Clear();
                }
            }
        }

        /// <summary>
        /// Copies staffing in two transactions: files, year levels, faculties, subjects and classes
        /// first, then teachers with their faculty, constraint and class links. Faculties and
        /// subjects are copied here as well as in other stages.
        /// </summary>
        private static async Task MigrateStaffing(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            // The target context is shared by both transactions, and the tracker is cleared after
            // each.
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // Staffing
                using (var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        // stFiles
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            // Staffing files are copied first in the first transaction.
                            var data = await ctx1.ST_Files.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_Files), nameof(ST_File));
                        }

                        // stYearLevels
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_YearLevels.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_YearLevels), nameof(ST_YearLevel));
                        }

                        // faculties
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            // Faculties and subjects are selected by school with no check for rows
                            // already in the target.
                            var data = await ctx1.Faculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.Faculties), nameof(Faculty));
                        }

                        // stFaculties
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_Faculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_Faculties), nameof(ST_Faculty));
                        }

                        // subjects
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.Subjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.Subjects), nameof(Subject));
                        }

                        // stSubjects
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_Subjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_Subjects), nameof(ST_Subject));
                        }

                        // stSubjectFaculties
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_SubjectFaculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_SubjectFaculties), nameof(ST_SubjectFaculty));
                        }

                        // stClasses
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_Classes.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_Classes), nameof(ST_Class));
                        }

                        // The structural tables commit before any teacher is considered, so a
                        // failure in the second transaction leaves them in place.
                        await transaction.CommitAsync();
                    }
                    catch (Exception)
                    {
                        await transaction.RollbackAsync();
                        throw;
                    }
                    finally
                    {
                        await ctx.Database.CloseConnectionAsync();
                    }
                }

                // Clearing the tracker keeps the committed structural rows from being treated as
                // pending by the second transaction.
                ctx.ChangeTracker.Clear();

                // This is read after the first transaction commits, so teachers added by earlier
                // stages are skipped.
                var existingTeachers = await ctx.Teachers.Select(a => a.TeacherID).ToArrayAsync();

                using (var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        // teachers
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            // Teacher IDs come from the school's staffing teachers.
                            var teacherIds = await ctx1.ST_Teachers.Where(a => a.SchoolID == schoolId).Select(a => a.TeacherID).ToArrayAsync();
                            // The exclusion is applied in memory after the query, so the
                            // existing-teacher list is not sent to SQL.
                            var teachers = (await ctx1.Teachers.Where(a => teacherIds.Contains(a.TeacherID)).ToArrayAsync())
                                .Where(a => !existingTeachers.Contains(a.TeacherID))
                                .ToArray();
                            await CopyData(userIds, teachers, ctx, nameof(ctx.Teachers), nameof(Teacher));
                        }

                        // stTeachers
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            // ST_Teachers themselves are copied without the existing-teacher
                            // filter.
                            var data = await ctx1.ST_Teachers.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_Teachers), nameof(ST_Teacher));
                        }

                        // stTeacherFaculties
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_TeacherFaculties.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_TeacherFaculties), nameof(ST_TeacherFaculty));
                        }

                        // stConstraints
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_Constraints.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_Constraints), nameof(ST_Constraint));
                        }

                        // stConstraintSplits
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_ConstraintSplits.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_ConstraintSplits), nameof(ST_ConstraintSplit));
                        }

                        // stConstraintClasses
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_ConstraintClasses.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_ConstraintClasses), nameof(ST_ConstraintClass));
                        }

                        // stConstraintConstraints
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_ConstraintConstraints.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_ConstraintConstraints), nameof(ST_ConstraintConstraint));
                        }

                        // stTeacherClasses
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            var data = await ctx1.ST_TeacherClasses.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            await CopyData(userIds, data, ctx, nameof(ctx.ST_TeacherClasses), nameof(ST_TeacherClass));
                        }

                        // Teacher links commit together; a failure on any of them undoes the
                        // teachers copied in this transaction.
                        await transaction.CommitAsync();
                    }
                    catch (Exception)
                    {
                        await transaction.RollbackAsync();
                        throw;
                    }
                    finally
                    {
                        await ctx.Database.CloseConnectionAsync();
                    }
                }

                ctx.ChangeTracker.Clear();
            }
        }

        /// <summary>
        /// Copies wizard preference files and the users tied to them, then wizard subject and rule
        /// data, then wizard students and their choices. Each later block runs in its own
        /// transaction.
        /// </summary>
        private static async Task MigratePreferences(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            // One target context serves three steps: wizard files and file users without a
            // transaction, then two transactions.
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // Wizards
                {
                    // fileIds narrows the file users below to files of this school.
                    var fileIds = new int[] { };

                    // WPFiles
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        var data = await ctx1.WP_Files.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                        fileIds = data.Select(a => a.ID).ToArray();
                        await CopyData(userIds, data, ctx, nameof(ctx.WP_Files), nameof(WP_File));
                    }

                    // WPFileUsers
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // File users are only kept when the user was migrated, so the foreign keys
                        // point at existing users.
                        var data = await ctx1.WP_FileUsers.Where(a => fileIds.Contains((int)a.FileID) && userIds.Contains(a.UserID)).ToArrayAsync();
                        await CopyData(userIds, data, ctx, nameof(ctx.WP_FileUsers), nameof(WP_FileUser));
                    }

                    // This transaction covers subjects through stream groups; the wizard files
                    // above were copied outside it and stay even if it rolls back.
                    using (var transaction = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            // temporary migrate from main database
                            var existingSubjects = await ctx.Subjects.Select(a => a.SubjectID).ToArrayAsync();
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                // For example, if subjects 4 and 6 are already in the target,
                                // every other subject of the school is copied.
                                var data = await ctxPrimaryDatabase.Subjects.Where(a => a.SchoolID == schoolId && !existingSubjects.Contains((int)a.SubjectID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.Subjects), nameof(Subject));
                            }

                            // WPSubjects
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Subjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                // The wizard tables are passed without a model name, the shorter
                                // CopyData form used throughout this method.
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Subjects));
                            }

                            // WPLines
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Lines.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Lines));
                            }

                            // WPClasses
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Classes.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Classes));
                            }

                            // WPConstraints
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Constraints.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Constraints));
                            }

                            // WPConstraintSubjects
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_ConstraintSubjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_ConstraintSubjects));
                            }

                            // WPGroups
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Groups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Groups));
                            }

                            // WPGroupSubjects
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_GroupSubjects.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_GroupSubjects));
                            }

                            // WPRules
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Rules.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                // Rules are followed by their parent, child and group rows, all
                                // selected by SchoolID.
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Rules));
                            }

                            // WPRulesParents
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_RuleParents.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_RuleParents));
                            }

                            // WPRulesChildren
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_RuleChildren.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_RuleChildren));
                            }

                            // WPRulesGroups
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_RuleGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_RuleGroups));
                            }

                            // WPStreams
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Streams.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Streams));
                            }

                            // WPStreamGroups
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_StreamGroups.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_StreamGroups));
                            }

                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx.Database.CloseConnectionAsync();
                        }
                    }

                    ctx.ChangeTracker.Clear();

                    // The second transaction covers wizard students and everything keyed on them.
                    using (var transaction = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            var wpStudentIds = new int[] { };

                            // WPStudents
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctx1.WP_Students.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                // wpStudentIds are the wizard student keys that the four child
                                // tables below are filtered by.
                                wpStudentIds = data.Select(a => a.WP_StudentID).ToArray();
                                // Students are copied before wizard students, because WP_Students
                                // refer to them.
                                var map = data.Select(a => a.StudentID).ToArray();

                                // Students are selected both by school and by the IDs the wizard
                                // students reference.
                                var studentData = await ctx1.Students.Where(a => a.SchoolID == schoolId && map.Contains((int)a.ID)).ToArrayAsync();
                                await CopyData(userIds, studentData, ctx, nameof(ctx.Students), nameof(Student));

                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Students));
                            }

                            // WPRestrictedClasses
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                // Restricted classes, receipts, preferences and confirmations all
                                // follow wpStudentIds.
                                var data = await ctxPrimaryDatabase.WP_RestrictedClasses.Where(a => wpStudentIds.Contains((int)a.WP_StudentID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_RestrictedClasses));
                            }

                            // WPReceipts
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Receipts.Where(a => wpStudentIds.Contains((int)a.WP_StudentID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Receipts));
                            }

                            // WPPreferences
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_Preferences.Where(a => wpStudentIds.Contains((int)a.WP_StudentID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_Preferences));
                            }

                            // WPParentConfirmations
                            using (var ctxPrimaryDatabase = new TDSContext(primaryDatabase, false, true))
                            {
                                var data = await ctxPrimaryDatabase.WP_ParentConfirmations.Where(a => wpStudentIds.Contains((int)a.WP_StudentID)).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.WP_ParentConfirmations));
                            }

                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx.Database.CloseConnectionAsync();
                        }
                    }

                    ctx.ChangeTracker.Clear();
                }
            }
        }

        /// <summary>
        /// Copies course files in pages of 100, pausing one minute between pages. Then it copies
        /// days, periods, rooms, teachers, classes and lessons, and finally composites and course
        /// changes, in one transaction. For example, 250 files gives ceiling(250/100) = 3 pages
        /// with two pauses, about two minutes.
        /// </summary>
        private static async Task MigrateCourses(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            using (var ctx = new TDSContext(dbName, false, false))
            {
                // CourseMaker
                {
                    var courseIds = new int[] { };

                    // pageSize sets both the Skip and Take window and the page count.
                    int pageSize = 100;
                    double totalPages = 0;
                    using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                    {
                        // The count is taken once before paging. For example, 0 files gives 0
                        // pages, the loop never runs, and courseIds stays empty for the lesson
                        // filter.
                        totalPages = Math.Ceiling((double)(await ctx1.CM_Files.Where(a => a.SchoolID == schoolId).CountAsync()) / (double)pageSize);
                    }

                    int page = 0;
                    // page is compared with a double page count; with 250 files, pages 0, 1 and 2
                    // run, and the loop ends when page reaches 3.
                    while (page < totalPages)
                    {
                        // Thread.Sleep blocks the calling thread for the full minute instead of
                        // yielding.
                        if (page > 0) Thread.Sleep(_forLoopPause);

                        // Each page gets a new source context and its own target transaction, so a
                        // failing page rolls back only its own rows.
                        using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                        {
                            using (var transaction = ctx.Database.BeginTransaction())
                            {
                                try
                                {
                                    // cmFiles
                                    var data = await ctx1.CM_Files.Where(a => a.SchoolID == schoolId).Skip(pageSize * page).Take(pageSize).ToArrayAsync();
                                    // courseIds is overwritten on each page, so after the loop it
                                    // holds only the last page's IDs. Lessons are filtered by that
                                    // list.
                                    courseIds = data.Select(a => a.ID).ToArray();
                                    await CopyData(userIds, data, ctx, nameof(ctx.CM_Files), nameof(CM_File));
                                    
                                    //WP File
                                    var cmFile = data.Select(a => a.ID).ToArray();
                                    // Links are only looked up when the page returned rows.
                                    if (cmFile.Length > 0)
                                    {
                                        var cmFileWpFilesPages = await ctx1.CM_FileWPFiles.Where(a => cmFile.Contains(a.CMFileID)).ToArrayAsync();
                                        // Only links whose wizard file exists in the target are
                                        // kept. The subquery runs against the target for each row.
                                        var idInDb = cmFileWpFilesPages.Where(a => ctx.WP_Files.Select(x => x.ID).Contains(a.WPFileID)).ToArray();
                                        await CopyData(userIds, idInDb, ctx, nameof(ctx.CM_FileWPFiles), nameof(CM_FileWPFile));
                                    }

                                    await transaction.CommitAsync();
                                }
                                catch (Exception)
                                {
                                    await transaction.RollbackAsync();
                                    throw;
                                }
                                finally
                                {
                                    await ctx.Database.CloseConnectionAsync();
                                }
                            }
                        }

                        page++;
                    }

                    // After paging, a single transaction covers the remaining course tables.
                    using (var transaction = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                            {
                                // cmDays
                                var data = await ctx1.CM_Days.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, data, ctx, nameof(ctx.CM_Days), nameof(CM_Day));

                                // cmPeriods
                                {
                                    // Day IDs are re-read from the source, and periods are kept
                                    // only when their DayID is one of the school's days.
                                    var days = await ctx1.CM_Days.Where(a => a.SchoolID == schoolId).Select(a => a.ID).ToArrayAsync();
                                    var datum = await ctx1.CM_Periods.Where(a => a.SchoolID == schoolId && days.Contains((int)a.DayID)).ToArrayAsync();
                                    await CopyData(userIds, datum, ctx, nameof(ctx.CM_Periods), nameof(CM_Period));
                                }

                                // cmRooms
                                var rooms = await ctx1.CM_Rooms.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                await CopyData(userIds, rooms, ctx, nameof(ctx.CM_Rooms), nameof(CM_Room));

                                // cmTeachers
                                {
                                    var datum = await ctx1.CM_Teachers.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                                    await CopyData(userIds, datum, ctx, nameof(ctx.CM_Teachers));
                                }

                                // cmClasses
                                {
                                    // Classes are matched against every course file of the school,
                                    // not just the last page.
                                    var courses = await ctx1.CM_Files.Where(a => a.SchoolID == schoolId).Select(a => a.ID).ToArrayAsync();
                                    var datum = await ctx1.CM_Classes.Where(a => a.SchoolID == schoolId && courses.Contains((int)a.FileID)).ToArrayAsync();
                                    await CopyData(userIds, datum, ctx, nameof(ctx.CM_Classes), nameof(CM_Class));
                                }

                                // cmClassStudents
                                {
                                    // Class IDs are read from the target, so only students of
                                    // migrated classes are copied.
                                    var classIds = ctx.CM_Classes.Select(a => a.ID).ToArray();

                                    var classStudents = await ctx1.CM_ClassStudents.Where(a => classIds.Contains((int)a.ClassID)).ToArrayAsync();
                                    await CopyData(userIds, classStudents, ctx, nameof(ctx.CM_ClassStudents));
                                }

                                // cmLesson
                                {
                                    var lessons = await ctx1.CM_Lessons.Where(a => courseIds.Contains((int)a.FileID)).ToArrayAsync();
                                    await CopyData(userIds, lessons, ctx, nameof(ctx.CM_Lessons));
                                }

                                // Class IDs are read back from the target after the classes are
                                // written, and composites are matched against them.
                                var classes = ctx.CM_Classes.Select(a => a.ID).ToArray();
                                var composites = new CM_Composite[] { };

                                // cmComposite
                                {
                                    composites = await ctx1.CM_Composites.Where(a => classes.Contains((int)a.ClassID)).ToArrayAsync();
                                    await CopyData(userIds, composites, ctx, nameof(ctx.CM_Composites));
                                }

                                // cmCourseChange
                                {
                                    // Course changes are chosen through the composites just read
                                    // from the source.
                                    var compositeIds = composites.Select(a => a.ID).ToArray();
                                    var courseChanges = await ctx1.CM_CourseChanges.Where(a => compositeIds.Contains((int)a.CompositeID)).ToArrayAsync();
                                    await CopyData(userIds, courseChanges, ctx, nameof(ctx.CM_CourseChanges));
                                }


                                // The commit sits inside the source using block, before ctx1 is
                                // disposed.
                                await transaction.CommitAsync();
                            }
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx.Database.CloseConnectionAsync();
                        }
                    }

                    ctx.ChangeTracker.Clear();
                }
            }
        }

        /// <summary>
        /// Copies settings, second-factor records, email setup, LISS and SIF configuration,
        /// subscriptions, identity providers and contact data in one transaction. It then builds
        /// the role, group and system-access membership rows from the users' comma-separated name
        /// lists.
        /// </summary>
        private static async Task MigrateSettings(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            // One source context serves every read in this method, and one target context receives
            // every write.
            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
            {
                using (var ctx2 = new TDSContext(dbName, false, false))
                {
                    // The target command timeout is raised to 300 seconds for the commands in this
                    // transaction.
                    ctx2.Database.SetCommandTimeout(300);
                    using (var transaction = ctx2.Database.BeginTransaction())
                    {
                        try
                        {
                            // Miscellaneous Preferences
                            var ssfs = await ctx1.Authentication_SchoolSecondFactors.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                            // useBulk: true is passed for most tables here; the calls that pass a
                            // model name, such as NVP and ClientSystem, and the three membership
                            // calls leave it out.
                            await CopyData(userIds, ssfs, ctx2, nameof(ctx2.Authentication_SchoolSecondFactors), useBulk: true);

                            // User second factors are selected by migrated user ID rather than by
                            // school.
                            var usfs = await ctx1.Authentication_UserSecondFactors.Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
                            await CopyData(userIds, usfs, ctx2, nameof(ctx2.Authentication_UserSecondFactors), useBulk: true);

                            // NVPs and ClientSystems are copied for every school, because no
                            // school filter is applied.
                            var nvps = await ctx1.NVPs.ToArrayAsync();
                            await CopyData(userIds, nvps, ctx2, nameof(ctx2.NVPs), nameof(NVP));

                            // Email - skipping email server and types
                            await CopyData(userIds, await ctx1.EmailServers.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.EmailServers), useBulk: true);
                            await CopyData(userIds, await ctx1.SendFromAddresses.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.SendFromAddresses), useBulk: true);
                            await CopyData(userIds, await ctx1.EmailTemplates.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.EmailTemplates), useBulk: true);
                            // Attachments are selected through their template's SchoolID rather
                            // than a SchoolID of their own.
                            await CopyData(userIds, await ctx1.EmailTemplateAttachments.Where(a => a.EmailTemplate.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.EmailTemplateAttachments), useBulk: true);

                            // LISS/SIF
                            await CopyData(userIds, await ctx1.LISSConsumptions.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.LISSConsumptions), useBulk: true);
                            await CopyData(userIds, await ctx1.LISSConsumptionsConfigs.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.LISSConsumptionsConfigs), useBulk: true);
                            await CopyData(userIds, await ctx1.LISSResolutionRules.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.LISSResolutionRules), useBulk: true);
                            await CopyData(userIds, await ctx1.SIFConsumptions.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.SIFConsumptions), useBulk: true);
                            await CopyData(userIds, await ctx1.ClientSystems.ToArrayAsync(), ctx2, nameof(ctx2.ClientSystems), nameof(ClientSystem));

                            // The subscriptions query is enumerated while each row is inserted,
                            // which needs MARS on the source connection.
                            var productSubscriptions = ctx1.ProductSubscriptions.Where(a => a.SchoolID == schoolId && a.Subscribed);
                            // Each subscription is passed as a one-element array, so CopyData runs
                            // once per subscribed row.
                            foreach (var productSubscription in productSubscriptions)
                            {
                                await CopyData(userIds, new[] { productSubscription }, ctx2, nameof(ctx2.ProductSubscriptions), useBulk: true);
                            }

                            // AdfS
                            await CopyData(userIds, await ctx1.SAMLIdentityProviders.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.SAMLIdentityProviders), useBulk: true);

                            // Contact - skipping contact type
                            await CopyData(userIds, await ctx1.Addresses.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.Addresses), useBulk: true);
                            await CopyData(userIds, await ctx1.EmailAddresses.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.EmailAddresses), useBulk: true);
                            await CopyData(userIds, await ctx1.Numbers.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.Numbers), useBulk: true);
                            await CopyData(userIds, await ctx1.SchoolAddresses.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.SchoolAddresses), useBulk: true);
                            await CopyData(userIds, await ctx1.SchoolEmailAddresses.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.SchoolEmailAddresses), useBulk: true);
                            await CopyData(userIds, await ctx1.SchoolNumbers.Where(a => a.SchoolID == schoolId).ToArrayAsync(), ctx2, nameof(ctx2.SchoolNumbers), useBulk: true);

                            // Security
                            var userRoles = await ctx2.UserRoles.ToArrayAsync();
                            // A user's UserRoles value is used when it is not empty. Otherwise the
                            // Roles value is used.
                            var usersUserRoles = await ctx1.Users.Where(a => a.SchoolID == schoolId && userIds.Contains(a.UserID)).Select(a => new { a.UserID, UserRoles = (a.UserRoles ?? "") != "" ? a.UserRoles : a.Roles }).ToArrayAsync();
                            // Each role string is split on commas and paired with its user,
                            // Distinct removes repeated pairs, and the join keeps only names that
                            // equal a UserRole name in the target. For example, the string
                            // Teacher,Admin for user 7 gives two pairs, and only those with a
                            // matching role become memberships.
                            var usersUserRoleIds = usersUserRoles
                                .SelectMany(a => (a.UserRoles ?? "").Split(',').Select(b => new { Name = b, a.UserID }))
                                .Distinct()
                                .Join(userRoles, a => a.Name, b => b.Name, (a, b) => new { a, b })
                                .Select(a => new UserRole_Membership() { UserID = a.a.UserID, UserRoleID = a.b.ID })
                                .ToArray();

                            await CopyData(userIds, usersUserRoleIds, ctx2, nameof(ctx2.UserRole_Memberships), nameof(UserRole_Membership));

                            // User Group Membership
                            var userGroups = await ctx2.UserGroups.ToArrayAsync();
                            // UserGroups follows the same rule, falling back to Groups when it is
                            // empty.
                            var usersUserGroups = await ctx1.Users.Where(a => a.SchoolID == schoolId && userIds.Contains(a.UserID)).Select(a => new { a.UserID, UserGroups = (a.UserGroups ?? "") != "" ? a.UserGroups : a.Groups }).ToArrayAsync();
                            // Groups follow the same split, de-duplicate and join steps, matched
                            // on GroupName.
                            var usersUserGroupIds = usersUserGroups
                                .SelectMany(a => (a.UserGroups ?? "").Split(',').Select(b => new { GroupName = b, a.UserID }))
                                .Distinct()
                                .Join(userGroups, a => a.GroupName, b => b.GroupName, (a, b) => new UserGroupMembership() { UserID = a.UserID, GroupID = b.ID })
                                .ToArray();
                            await CopyData(userIds, usersUserGroupIds, ctx2, nameof(ctx2.UserGroupMemberships));

                            // User System Access
                            var clientSystems = await ctx2.ClientSystems.ToArrayAsync();
                            // System access names have no fallback field; a null value becomes an
                            // empty string before it is split.
                            var usersSystemAccesses = await ctx1.Users.Where(a => a.SchoolID == schoolId && userIds.Contains(a.UserID)).Select(a => new { a.UserID, a.SystemAccessNames }).ToArrayAsync();
                            // System access names are matched to the client systems just copied
                            // into the target.
                            var usersSystemAccessIds = usersSystemAccesses
                                .SelectMany(a => (a.SystemAccessNames ?? "").Split(',').Select(b => new { Name = b, a.UserID }))
                                .Distinct()
                                .Join(clientSystems, a => a.Name, b => b.Name, (a, b) => new UserSystemAccess() { UserID = a.UserID, SystemID = b.ID })
                                .ToArray();
                            await CopyData(userIds, usersSystemAccessIds, ctx2, nameof(ctx2.UserSystemAccesses));

                            // The commit covers everything from second factors to system access,
                            // so a failure anywhere rolls all of it back.
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await ctx2.Database.CloseConnectionAsync();
                        }
                    }
                }
            }
        }
    }
}
