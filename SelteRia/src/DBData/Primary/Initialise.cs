/*
 * Creates and seeds the primary database, and keeps databases in an Azure SQL elastic pool.
 * InitialisePrimaryDatabase drives one TDSContext through one transaction. It runs the schema
 * batches, then seeds the admin account, user groups, client systems and versions, countries,
 * settings and reference rows. The Get* helpers build these rows and the Add* helpers queue or
 * save them on that same context. Existing systems are matched by Name and versions by system ID
 * plus version text, so those are updated rather than added again. After the commit come the SQL
 * Server table swaps or the PostgreSQL sequence moves, then the sign-in database and the portal
 * application. DatabaseInElasticPool checks membership and calls SetDatabasePool to move a
 * database that is outside the pool.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using ClientSystem = SelteRia.DBData.Primary.Model.ClientSystem;
using ClientSystemVersion = SelteRia.DBData.Primary.Model.ClientSystemVersion;

#pragma warning disable EF1002

namespace SelteRia.DBData.Primary
{
    public partial class Initialise
    {
        /// <summary>
        /// Moves database name into the elastic pool poolName. A null or empty poolName makes it a
        /// no-op, and no context is opened. Both names go into the ALTER DATABASE text inside
        /// square brackets, with each ] doubled so a name cannot close its bracket early: a pool
        /// called a]b is written as [a]]b]. The logger is optional and only receives the start
        /// message.
        /// </summary>
        static async Task SetDatabasePool(string name, string poolName, ILogger logger = null)
        {
            if (!string.IsNullOrEmpty(poolName))
            {
                if (logger != null)
                    logger.LogInformation($"Moving database {name} to elastic pool {poolName}");

                // The context is opened on the database being moved. Its connection is closed in
                // the finally block whether the statement succeeds or throws, and there is no
                // catch, so any exception still reaches the caller.
                using (var ctx = new TDSContext(name, true))
                {
                    try
                    {
                        // This will not wait, as it will disconnect the database connection
                        await ctx.Database.ExecuteSqlRawAsync($"ALTER DATABASE [{name.Replace("]", "]]")}] MODIFY ( SERVICE_OBJECTIVE = ELASTIC_POOL ( name = [{poolName.Replace("]", "]]")}]) );");
                    }
                    finally
                    {
                        await ctx.Database.CloseConnectionAsync();
                    }
                }
            }
        }
        /// <summary>
        /// Reports whether a connection to database can be opened. It returns true once OpenAsync
        /// completes and false on any exception at all, so an absent database, a refused login or a
        /// network failure all read as false. Nothing is queried; the connection is opened only as
        /// a test.
        /// </summary>
        public static async Task<bool> DatabaseExists(string database)
        {
            try
            {
                using (var ctx = new TDSContext(database, true, true))
                {
                    await ctx.Database.GetDbConnection().OpenAsync();
                }

                return true;
            }
            catch
            {
                // Ignored
                return false;
            }
        }
        /// <summary>
        /// Returns true only when sys.databases joined to sys.database_service_objectives shows
        /// dbName in the pool poolName. When the check finds no match, it asks SetDatabasePool to
        /// move the database but still returns false. False therefore covers "not in the pool when
        /// checked", "check failed" and "poolName empty". Errors are logged and swallowed rather
        /// than thrown.
        /// </summary>
        public static async Task<bool> DatabaseInElasticPool(string dbName, string poolName, ILogger logger = null)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(poolName))
            {
                using (var ctx = new TDSContext(dbName, true, false))
                {
                    try
                    {
                        // @result is an output parameter that the SELECT assigns only when a row
                        // matches; with no matching row it keeps DBNull. A null dbName is sent as
                        // DBNull, which matches no row under =, so the result is false.
                        var paramList = new[] { new SqlParameter() { ParameterName = "@result", SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Output },
                                                new SqlParameter("@dbName", (object)dbName ?? DBNull.Value),
                                                new SqlParameter("@poolName", (object)poolName ?? DBNull.Value) };
                        // Joining on database_id gives each database's elastic pool name. A
                        // database in no pool has a null elastic_pool_name, which never equals
                        // @poolName.
                        var query = $"SELECT @result = 1 " +
                                    $"FROM sys.databases d " +
                                    $"JOIN sys.database_service_objectives slo ON d.database_id = slo.database_id " +
                                    $"WHERE d.name = @dbName AND slo.elastic_pool_name = @poolName;";

                        await ctx.Database.ExecuteSqlRawAsync(query, paramList);
                        // Worked cases: a matching row sets @result to 1, so result becomes true;
                        // no match leaves DBNull, so result stays false. The DBNull test must come
                        // first, because casting DBNull to int would throw.
                        result = paramList[0].Value != DBNull.Value && ((int)paramList[0].Value) == 1;

                        // The move is requested from inside this context's using block.
                        // SetDatabasePool therefore works over its own, second context while this
                        // one is still open.
                        if (!result)
                            await SetDatabasePool(dbName, poolName, logger);

                        if (logger != null)
                            logger.LogInformation($"DatabaseInElasticPool check: dbName={dbName} pool={poolName}... Result: {result}");
                    }
                    catch (Exception ex)
                    {
                        // The stack trace is taken from the outermost exception before the loop
                        // walks to the innermost one. The log thus pairs the deepest message with
                        // the top-level trace.
                        var trace = ex.StackTrace;

                        while (ex.InnerException != null)
                        {
                            ex = ex.InnerException;
                        }

                        var msg = "DatabaseInElasticPool check error: " + ex.Message;

                        // With no logger, the same two lines go to System.Diagnostics.Trace
                        // instead, so an error is never written to both.
                        if (logger != null)
                        {
                            logger.LogError(msg);
                            logger.LogError(trace);
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine(msg);
                            System.Diagnostics.Trace.WriteLine(trace);
                        }
                    }
                    finally
                    {
                        // This close runs after both the success path and a logged error, before
                        // the context is disposed.
                        await ctx.Database.CloseConnectionAsync();
                    }
                }
            }

            // If an exception was thrown before result was assigned, or the move was requested,
            // the method returns false.
            return (result);
        }

        /// <summary>
        /// Builds the primary database. The schema scripts, the seeded rows and the first
        /// migrations run inside one transaction, so any exception rolls all of them back and is
        /// rethrown. The two archive table swaps at the end run after the commit and sit outside
        /// it, as do the sign-in database's seeding and the authentication portal's application. skipAuth only skips the authentication database initialise
        /// (Authentication.Initialise) and nothing else.
        /// </summary>
        public static async Task InitialisePrimaryDatabase(string name, ILogger logger = null, bool skipAuth = false)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames();

            // Without a logger the start message goes to the console. The completion message at
            // the end is written only when a logger is given; it has no console fallback.
            if (logger != null)
                logger.LogInformation("Creating primary database " + name);
            else
                Console.WriteLine("Creating primary database " + name);

            // 1) Create the main database schema
            using (TDSContext ctx = new TDSContext(name, true, true))
            {
                // On the PostgreSQL stand-in the schema comes from the model, not from the T-SQL create batches.
                if (TDSContext.IsPostgreSQL)
                    await ctx.Database.EnsureCreatedAsync();

                // clApp is declared outside the try so that the portal application built inside
                // the transaction is still in scope after the commit, when it is added to the
                // authentication context.
                ClientApplication clApp = null;
                // The transaction belongs to ctx. Helpers such as AddSetting, AddCountry and
                // AddSettingPermission are handed the same ctx, so their own SaveChanges calls
                // land inside this transaction rather than committing on their own.
                using (var transaction = await ctx.Database.BeginTransactionAsync())
                {
                    try
                    {
                        if (logger != null)
                            logger.LogInformation("Creating primary database structures");

                        // On SQL Server the schema comes from the batches that
                        // ZenvaFen.TTSSettings.LoadCreateQueries returns, run as one raw command.
                        // One Settings row with a fixed mID follows.
                        if (!TDSContext.IsPostgreSQL)
                        {
                            await ctx.Database.ExecuteSqlRawAsync(ZenvaFen.TTSSettings.LoadCreateQueries());
                            await ctx.Database.ExecuteSqlRawAsync("INSERT INTO dbo.[Settings](mID) VALUES('9c6d8b26-6b35-4989-91b3-9290017fb005');");
                        }

                        // Create the standard admin account
                        var psn = new Person()
                        {
                            Title = "",
                            FirstName = "Orbit",
                            LastName = "Scheduling",
                            Gender = "",
                            Status = true,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = 1,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = 1
                        };
                        // The admin (user 1) creates its own person, and the user needs the
                        // person: the person is saved first, its creator check held off until
                        // the user is saved. The User is linked to the person through its Person
                        // navigation, and holds the login name and password. (No column holds the
                        // old e-mail field.)
                        await ctx.Database.ExecuteSqlRawAsync(TDSContext.IsPostgreSQL ? "SET LOCAL session_replication_role = replica;" : "ALTER TABLE [dbo].[Person] NOCHECK CONSTRAINT ALL;");
                        // The person is saved on its own first, so it has a key before the user
                        // that points at it is created. The checks switched off just above let its
                        // CreatedBy of 1 stand while no user 1 exists yet.
                        await ctx.People.AddAsync(psn);
                        await ctx.SaveChangesAsync();

                        // The password is hashed as sign-in checks it (the user's salt, then the system's).
                        var adminSalt = ZenvaFen.Security.Security.GetNewUserSalt();
                        // UserID is set to 1 explicitly, matching the CreatedBy of 1 on the person
                        // above and on most rows this method seeds. The stored password is
                        // GetEncryptedPassword applied to the plain text admin with the freshly
                        // made salt.
                        var usr = new Model.User()
                        {
                            UserID = 1,
                            Person = psn,
                            Username = "admin",
                            PasswordSalt = adminSalt,
                            Password = Business.AuthenticationData.GetEncryptedPassword("admin", adminSalt),
                            WorkTitle = "",
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = 1,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = 1
                        };
                        await ctx.Users.AddAsync(usr);

                        // The user must be saved before the admin role row below, because that
                        // row needs a saved UserID.
                        await ctx.SaveChangesAsync();
                        // Checks come back on only after user 1 exists. On SQL Server, WITH CHECK
                        // revalidates the rows already present, so the person's CreatedBy is
                        // verified now, and a failure throws into the rollback. On PostgreSQL, SET
                        // LOCAL lasts only until the transaction ends, and origin restores normal
                        // trigger firing for the rest of it.
                        await ctx.Database.ExecuteSqlRawAsync(TDSContext.IsPostgreSQL ? "SET LOCAL session_replication_role = origin;" : "ALTER TABLE [dbo].[Person] WITH CHECK CHECK CONSTRAINT ALL;");

                        // Create the default system admin role
                        var asu = new AdminSystemUser()
                        {
                            UserID = usr.UserID
                        };
                        // The admin role row takes usr.UserID after the save, which is 1 here, and
                        // is saved straight away.
                        var asuEntry = await ctx.AdminSystemUsers.AddAsync(asu);
                        await ctx.SaveChangesAsync();

                        // 2) Create the system user groups
                        var sysGroups = ctx.UserGroups.Where(w => w.SchoolID == 0);
                        // After the name, the arguments run readSingle, readMulti, readAdmin,
                        // writeSingle, writeMulti, writeAdmin, then onlyIfHave. Sales, for
                        // example, gets readSingle 1 and writeSingle 1 with every other mask 0.
                        // Support adds readAdmin 1 and writeAdmin 1 to that.
                        var grpSales = GetUserGroup(1, "Sales", 1, 0, 0, 1, 0, 0, false);
                        var grpSupport = GetUserGroup(2, "Support", 1, 0, 1, 1, 0, 1, false);
                        var grpDevelopers = GetUserGroup(3, "Developers", 0, 0, 1, 0, 0, 1, false);
                        var grpClients = GetUserGroup(4, "Client Services", 0, 0, 1, 0, 0, 1, false);

                        // Already defined, update
                        if (sysGroups.Any())
                        {
                            // sysGroups is a query, not a list, so Any and each First run against
                            // the database. If some system group exists but one of IDs 1 to 4 does
                            // not, First throws and the whole transaction rolls back.
                            var dbSales = sysGroups.First(w => w.ID == 1);
                            var dbSupport = sysGroups.First(w => w.ID == 2);
                            var dbDevelopers = sysGroups.First(w => w.ID == 3);
                            var dbClients = sysGroups.First(w => w.ID == 4);

                            // UpdateItem is handed the freshly built group. No save is made in
                            // this branch, unlike the add branch below.
                            dbSales.UpdateItem(grpSales);
                            dbSupport.UpdateItem(grpSupport);
                            dbDevelopers.UpdateItem(grpDevelopers);
                            dbClients.UpdateItem(grpClients);
                        }
                        // Need to add
                        else
                        {
                            // A database with no system groups takes all four, with their explicit
                            // IDs 1 to 4, in one save.
                            await ctx.UserGroups.AddAsync(grpSales);
                            await ctx.UserGroups.AddAsync(grpSupport);
                            await ctx.UserGroups.AddAsync(grpDevelopers);
                            await ctx.UserGroups.AddAsync(grpClients);

                            await ctx.SaveChangesAsync();
                        }

                        // 3) Create the authentication server account
                        var clients = ConfigurationManager.AppSettings["SamlClientKeySecret"];
                        var sstore = new SystemKeyStore(ctx);
                        // UserID 1 is the admin created above; the row is saved once the
                        // authentication server's system (11) is. (No column of this schema holds
                        // the key secret or a school here.)
                        var use = new UserSystemAccess()
                        {
                            UserID = 1,
                            SystemID = 11,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = 1,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = 1
                        };

                        // SamlClientKeySecret must hold two GUIDs separated by |: the first
                        // becomes id and the second secret. An absent setting, a value without |,
                        // or a part that is not a GUID throws here and rolls back everything done
                        // so far.
                        string[] keySecret = ConfigurationManager.AppSettings["SamlClientKeySecret"].Split('|');
                        var id = Guid.Parse(keySecret[0]);
                        var secret = Guid.Parse(keySecret[1]);
                        clApp = new ClientApplication()
                        {
                            Name = "Authentication Portal",
                            ApplicationToken = id,
                            SharedSecret = secret,
                            Versions = new List<ClientApplicationVersion> { new ClientApplicationVersion() { Version = "1.0.0.0" } },
                            Description = "",
                            Live = true
                        };

                        // Existing systems and versions are read once, before anything below is
                        // added. The name and version checks further down test these snapshots, so
                        // rows added during this run are not seen by them.
                        var dbClientSystems = (await ctx.ClientSystems.ToArrayAsync());
                        var dbClientSystemVersions = (await ctx.ClientSystemVersions.ToArrayAsync());

                        // mask stays 0, so each mask | 2^n below is just the single bit for the
                        // Users permission. If Permission.Users were 3, for example, the result
                        // would be 8. Math.Pow returns a double, which the cast turns back into a
                        // long.
                        long mask = 0;

                        // 4) Create the default system that will be able to access the sys_user_groups account defined above
                        // (the product's icons, tts_icon.png and tts_icon_auth.png, ship nowhere: the systems go without a logo)
                        var adminConsole = GetClientSystem(1, "Administration Console", "The Orbit Scheduling Administration Console", Guid.NewGuid(), Guid.NewGuid(), 1, []);
                        // GetClientSystem already gives all six masks long.MaxValue, which has
                        // every bit but the sign bit set. The console keeps that full set here
                        // explicitly.
                        adminConsole.ReadAdminPermissions = adminConsole.ReadSinglePermissions = adminConsole.ReadMultiPermissions = adminConsole.WriteAdminPermissions = adminConsole.WriteSinglePermissions = adminConsole.WriteMultiPermissions = long.MaxValue;
                        // A version row carries only its system's ID, since GetClientSystemVersion
                        // sets no ID of its own. The third argument marks the default version,
                        // true here.
                        var adminConsoleV1 = GetClientSystemVersion(1, "1.0.0.0", true);

                        // 5) Other system users
                        var organiser = GetClientSystem(2, "Daily Organiser", "The Orbit Scheduling End User Reporting Software", Guid.NewGuid(), Guid.NewGuid(), 2, []);
                        var organiserV5 = GetClientSystemVersion(2, "5.0.0.0", false);
                        var organiserV9 = GetClientSystemVersion(2, "9.0.0.0", false);
                        var organiserV10 = GetClientSystemVersion(2, "10.0.0.0", true);

                        var courses = GetClientSystem(3, "Course Manager", "Server", Guid.NewGuid(), Guid.NewGuid(), 3, []);
                        var coursesV0 = GetClientSystemVersion(3, "0.0.0.0", false);
                        var coursesV1 = GetClientSystemVersion(3, "1.0.0.0", true);

                        var preferences = GetClientSystem(4, "Preferences Manager", "Server", Guid.NewGuid(), Guid.NewGuid(), 4, []);
                        var preferencesV0 = GetClientSystemVersion(4, "0.0.0.0", false);
                        var preferencesV1 = GetClientSystemVersion(4, "1.0.0.0", true);

                        var staff = GetClientSystem(5, "Staffing", "Server", Guid.NewGuid(), Guid.NewGuid(), 5, []);
                        var staffV0 = GetClientSystemVersion(5, "0.0.0.0", false);
                        var staffV1 = GetClientSystemVersion(5, "1.0.0.0", true);
                        // Staffing, both desktop clients, daily reports and both portals are
                        // narrowed to the Users bit alone in all six masks, read and write alike.
                        staff.ReadAdminPermissions = staff.ReadSinglePermissions = staff.ReadMultiPermissions = staff.WriteAdminPermissions = staff.WriteSinglePermissions = staff.WriteMultiPermissions = mask | (long)Math.Pow(2, (int)ZenvaFen.Security.Security.Permission.Users);

                        var dClientV9 = GetClientSystem(6, "Desktop Client V9", "TEST", Guid.NewGuid(), Guid.NewGuid(), 6, []);
                        var dClientV9V9 = GetClientSystemVersion(6, "9.0.0.0", false);
                        dClientV9.ReadAdminPermissions = dClientV9.ReadSinglePermissions = dClientV9.ReadMultiPermissions = dClientV9.WriteAdminPermissions = dClientV9.WriteSinglePermissions = dClientV9.WriteMultiPermissions = mask | (long)Math.Pow(2, (int)ZenvaFen.Security.Security.Permission.Users);

                        var dClientV10 = GetClientSystem(7, "Desktop Client V10", "TEST", Guid.NewGuid(), Guid.NewGuid(), 7, []);
                        var dClientV10V10 = GetClientSystemVersion(7, "10.0.0.0", true);
                        dClientV10.ReadAdminPermissions = dClientV10.ReadSinglePermissions = dClientV10.ReadMultiPermissions = dClientV10.WriteAdminPermissions = dClientV10.WriteSinglePermissions = dClientV10.WriteMultiPermissions = mask | (long)Math.Pow(2, (int)ZenvaFen.Security.Security.Permission.Users);

                        var dailyReports = GetClientSystem(8, "Daily Reports", "User reporting software", Guid.NewGuid(), Guid.NewGuid(), 8, []);
                        var dailyReportsV0 = GetClientSystemVersion(8, "0.0.0.0", false);
                        var dailyReportsV1 = GetClientSystemVersion(8, "1.0.0.0", true);
                        dailyReports.ReadAdminPermissions = dailyReports.ReadSinglePermissions = dailyReports.ReadMultiPermissions = dailyReports.WriteAdminPermissions = dailyReports.WriteSinglePermissions = dailyReports.WriteMultiPermissions = mask | (long)Math.Pow(2, (int)ZenvaFen.Security.Security.Permission.Users);

                        var studentsPortal = GetClientSystem(9, "Student Portal", "Timetabling areas for students", Guid.NewGuid(), Guid.NewGuid(), 9, []);
                        var studentsPortalV0 = GetClientSystemVersion(9, "0.0.0.0", false);
                        var studentsPortalV1 = GetClientSystemVersion(9, "1.0.0.0", true);
                        studentsPortal.ReadAdminPermissions = studentsPortal.ReadSinglePermissions = studentsPortal.ReadMultiPermissions = studentsPortal.WriteAdminPermissions = studentsPortal.WriteSinglePermissions = studentsPortal.WriteMultiPermissions = mask | (long)Math.Pow(2, (int)ZenvaFen.Security.Security.Permission.Users);

                        var teachersPortal = GetClientSystem(10, "Teacher Portal", "Timetabling areas for staff", Guid.NewGuid(), Guid.NewGuid(), 10, []);
                        var teachersPortalV0 = GetClientSystemVersion(10, "0.0.0.0", false);
                        var teachersPortalV1 = GetClientSystemVersion(10, "1.0.0.0", true);
                        teachersPortal.ReadAdminPermissions = teachersPortal.ReadSinglePermissions = teachersPortal.ReadMultiPermissions = teachersPortal.WriteAdminPermissions = teachersPortal.WriteSinglePermissions = teachersPortal.WriteMultiPermissions = mask | (long)Math.Pow(2, (int)ZenvaFen.Security.Security.Permission.Users);
                        
                        // The authentication system uses the id and secret from
                        // SamlClientKeySecret, not new GUIDs. Its keys therefore match the
                        // ClientApplication added to the authentication context after the commit.
                        var tts_auth = GetClientSystem(99, "Timetabling Solutions Authentication", "The Orbit Scheduling Authentication Server", id, secret, 99, []);
                        // The authentication version is built for system ID 11. That is the ID the
                        // add branch below stores for this system and the SystemID of the user
                        // access row.
                        var tts_authV1 = GetClientSystemVersion(11, "1.0.0.0", false);
                        tts_auth.ReadAdminPermissions = tts_auth.ReadSinglePermissions = tts_auth.ReadMultiPermissions = tts_auth.WriteAdminPermissions = tts_auth.WriteSinglePermissions = tts_auth.WriteMultiPermissions = mask | (long)Math.Pow(2, (int)ZenvaFen.Security.Security.Permission.Users);

                        // 6) add all of the systems (merging with any worked on values if this is an upgrade)
                        if (dbClientSystems.Any(a => a.Name == "Administration Console"))
                        {
                            // Matching is by exact Name against the snapshot. An existing row
                            // keeps its ID but takes the freshly generated tokens, so each rerun
                            // gives it new GUIDs, and all six masks are overwritten. Description
                            // is reset only here, for the organiser and for the authentication
                            // system. A system not yet present is added instead, with an explicit
                            // ID and the description in the add call. Its empty logo is converted
                            // to Base64 and back, ending as an empty array.
                            var sys = dbClientSystems.First(a => a.Name == "Administration Console");
                            sys.IdentificationToken = adminConsole.IdentificationToken;
                            sys.AuthenticationToken = adminConsole.AuthenticationToken;
                            sys.ReadAdminPermissions = adminConsole.ReadAdminPermissions;
                            sys.ReadSinglePermissions = adminConsole.ReadSinglePermissions;
                            sys.ReadMultiPermissions = adminConsole.ReadMultiPermissions;
                            sys.WriteAdminPermissions = adminConsole.WriteAdminPermissions;
                            sys.WriteSinglePermissions = adminConsole.WriteSinglePermissions;
                            sys.WriteMultiPermissions = adminConsole.WriteMultiPermissions;
                            sys.Description = "TDS Server";
                        }
                        else
                            await AddClientSystem(1, "Administration Console", "TDS Server", adminConsole.IdentificationToken, adminConsole.AuthenticationToken, adminConsole.ReadSinglePermissions, adminConsole.ReadMultiPermissions, adminConsole.ReadAdminPermissions, adminConsole.WriteSinglePermissions, adminConsole.WriteMultiPermissions, adminConsole.WriteAdminPermissions, adminConsole.ApplicationPath, adminConsole.ApplicationLoginPath, adminConsole.ApplicationResponsePath, adminConsole.EnforceStrictPaths, adminConsole.Certificate, adminConsole.CertificateFingerprint, Convert.ToBase64String(adminConsole.LogoFile), adminConsole.Order, true, null, ctx);

                        // This is the same merge as the console's. The organiser keeps its full
                        // masks, and its Description becomes Reporting Utility whether it is
                        // updated or added.
                        if (dbClientSystems.Any(a => a.Name == "Daily Organiser"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Daily Organiser");
                            sys.IdentificationToken = organiser.IdentificationToken;
                            sys.AuthenticationToken = organiser.AuthenticationToken;
                            sys.ReadAdminPermissions = organiser.ReadAdminPermissions;
                            sys.ReadSinglePermissions = organiser.ReadSinglePermissions;
                            sys.ReadMultiPermissions = organiser.ReadMultiPermissions;
                            sys.WriteAdminPermissions = organiser.WriteAdminPermissions;
                            sys.WriteSinglePermissions = organiser.WriteSinglePermissions;
                            sys.WriteMultiPermissions = organiser.WriteMultiPermissions;
                            sys.Description = "Reporting Utility";
                        }
                        else
                            await AddClientSystem(2, "Daily Organiser", "Reporting Utility", organiser.IdentificationToken, organiser.AuthenticationToken, organiser.ReadSinglePermissions, organiser.ReadMultiPermissions, organiser.ReadAdminPermissions, organiser.WriteSinglePermissions, organiser.WriteMultiPermissions, organiser.WriteAdminPermissions, organiser.ApplicationPath, organiser.ApplicationLoginPath, organiser.ApplicationResponsePath, organiser.EnforceStrictPaths, organiser.Certificate, organiser.CertificateFingerprint, Convert.ToBase64String(organiser.LogoFile), organiser.Order, true, null, ctx);

                        // Course Manager and the systems after it reset no Description when
                        // updated. When added, most get an empty one, while the two desktop
                        // clients get the text passed in their add calls.
                        if (dbClientSystems.Any(a => a.Name == "Course Manager"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Course Manager");
                            sys.IdentificationToken = courses.IdentificationToken;
                            sys.AuthenticationToken = courses.AuthenticationToken;
                            sys.ReadAdminPermissions = courses.ReadAdminPermissions;
                            sys.ReadSinglePermissions = courses.ReadSinglePermissions;
                            sys.ReadMultiPermissions = courses.ReadMultiPermissions;
                            sys.WriteAdminPermissions = courses.WriteAdminPermissions;
                            sys.WriteSinglePermissions = courses.WriteSinglePermissions;
                            sys.WriteMultiPermissions = courses.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(3, "Course Manager", "", courses.IdentificationToken, courses.AuthenticationToken, courses.ReadSinglePermissions, courses.ReadMultiPermissions, courses.ReadAdminPermissions, courses.WriteSinglePermissions, courses.WriteMultiPermissions, courses.WriteAdminPermissions, courses.ApplicationPath, courses.ApplicationLoginPath, courses.ApplicationResponsePath, courses.EnforceStrictPaths, courses.Certificate, courses.CertificateFingerprint, Convert.ToBase64String(courses.LogoFile), courses.Order, true, null, ctx);

                        if (dbClientSystems.Any(a => a.Name == "Preferences Manager"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Preferences Manager");
                            sys.IdentificationToken = preferences.IdentificationToken;
                            sys.AuthenticationToken = preferences.AuthenticationToken;
                            sys.ReadAdminPermissions = preferences.ReadAdminPermissions;
                            sys.ReadSinglePermissions = preferences.ReadSinglePermissions;
                            sys.ReadMultiPermissions = preferences.ReadMultiPermissions;
                            sys.WriteAdminPermissions = preferences.WriteAdminPermissions;
                            sys.WriteSinglePermissions = preferences.WriteSinglePermissions;
                            sys.WriteMultiPermissions = preferences.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(4, "Preferences Manager", "", preferences.IdentificationToken, preferences.AuthenticationToken, preferences.ReadSinglePermissions, preferences.ReadMultiPermissions, preferences.ReadAdminPermissions, preferences.WriteSinglePermissions, preferences.WriteMultiPermissions, preferences.WriteAdminPermissions, preferences.ApplicationPath, preferences.ApplicationLoginPath, preferences.ApplicationResponsePath, preferences.EnforceStrictPaths, preferences.Certificate, preferences.CertificateFingerprint, Convert.ToBase64String(preferences.LogoFile), preferences.Order, true, null, ctx);

                        if (dbClientSystems.Any(a => a.Name == "Staffing"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Staffing");
                            sys.IdentificationToken = staff.IdentificationToken;
                            sys.AuthenticationToken = staff.AuthenticationToken;
                            sys.ReadAdminPermissions = staff.ReadAdminPermissions;
                            sys.ReadSinglePermissions = staff.ReadSinglePermissions;
                            sys.ReadMultiPermissions = staff.ReadMultiPermissions;
                            sys.WriteAdminPermissions = staff.WriteAdminPermissions;
                            sys.WriteSinglePermissions = staff.WriteSinglePermissions;
                            sys.WriteMultiPermissions = staff.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(5, "Staffing", "", staff.IdentificationToken, staff.AuthenticationToken, staff.ReadSinglePermissions, staff.ReadMultiPermissions, staff.ReadAdminPermissions, staff.WriteSinglePermissions, staff.WriteMultiPermissions, staff.WriteAdminPermissions, staff.ApplicationPath, staff.ApplicationLoginPath, staff.ApplicationResponsePath, staff.EnforceStrictPaths, staff.Certificate, staff.CertificateFingerprint, Convert.ToBase64String(staff.LogoFile), staff.Order, true, null, ctx);

                        if (dbClientSystems.Any(a => a.Name == "Desktop Client V9"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Desktop Client V9");
                            sys.IdentificationToken = dClientV9.IdentificationToken;
                            sys.AuthenticationToken = dClientV9.AuthenticationToken;
                            sys.ReadAdminPermissions = dClientV9.ReadAdminPermissions;
                            sys.ReadSinglePermissions = dClientV9.ReadSinglePermissions;
                            sys.ReadMultiPermissions = dClientV9.ReadMultiPermissions;
                            sys.WriteAdminPermissions = dClientV9.WriteAdminPermissions;
                            sys.WriteSinglePermissions = dClientV9.WriteSinglePermissions;
                            sys.WriteMultiPermissions = dClientV9.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(6, "Desktop Client V9", "upgrade me", dClientV9.IdentificationToken, dClientV9.AuthenticationToken, dClientV9.ReadSinglePermissions, dClientV9.ReadMultiPermissions, dClientV9.ReadAdminPermissions, dClientV9.WriteSinglePermissions, dClientV9.WriteMultiPermissions, dClientV9.WriteAdminPermissions, dClientV9.ApplicationPath, dClientV9.ApplicationLoginPath, dClientV9.ApplicationResponsePath, dClientV9.EnforceStrictPaths, dClientV9.Certificate, dClientV9.CertificateFingerprint, Convert.ToBase64String(dClientV9.LogoFile), dClientV9.Order, true, null, ctx);

                        if (dbClientSystems.Any(a => a.Name == "Desktop Client V10"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Desktop Client V10");
                            sys.IdentificationToken = dClientV10.IdentificationToken;
                            sys.AuthenticationToken = dClientV10.AuthenticationToken;
                            sys.ReadAdminPermissions = dClientV10.ReadAdminPermissions;
                            sys.ReadSinglePermissions = dClientV10.ReadSinglePermissions;
                            sys.ReadMultiPermissions = dClientV10.ReadMultiPermissions;
                            sys.WriteAdminPermissions = dClientV10.WriteAdminPermissions;
                            sys.WriteSinglePermissions = dClientV10.WriteSinglePermissions;
                            sys.WriteMultiPermissions = dClientV10.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(7, "Desktop Client V10", "TEST", dClientV10.IdentificationToken, dClientV10.AuthenticationToken, dClientV10.ReadSinglePermissions, dClientV10.ReadMultiPermissions, dClientV10.ReadAdminPermissions, dClientV10.WriteSinglePermissions, dClientV10.WriteMultiPermissions, dClientV10.WriteAdminPermissions, dClientV10.ApplicationPath, dClientV10.ApplicationLoginPath, dClientV10.ApplicationResponsePath, dClientV10.EnforceStrictPaths, dClientV10.Certificate, dClientV10.CertificateFingerprint, Convert.ToBase64String(dClientV10.LogoFile), dClientV10.Order, true, null, ctx);

                        if (dbClientSystems.Any(a => a.Name == "Daily Reports"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Daily Reports");
                            sys.IdentificationToken = dailyReports.IdentificationToken;
                            sys.AuthenticationToken = dailyReports.AuthenticationToken;
                            sys.ReadAdminPermissions = dailyReports.ReadAdminPermissions;
                            sys.ReadSinglePermissions = dailyReports.ReadSinglePermissions;
                            sys.ReadMultiPermissions = dailyReports.ReadMultiPermissions;
                            sys.WriteAdminPermissions = dailyReports.WriteAdminPermissions;
                            sys.WriteSinglePermissions = dailyReports.WriteSinglePermissions;
                            sys.WriteMultiPermissions = dailyReports.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(8, "Daily Reports", "", dailyReports.IdentificationToken, dailyReports.AuthenticationToken, dailyReports.ReadSinglePermissions, dailyReports.ReadMultiPermissions, dailyReports.ReadAdminPermissions, dailyReports.WriteSinglePermissions, dailyReports.WriteMultiPermissions, dailyReports.WriteAdminPermissions, dailyReports.ApplicationPath, dailyReports.ApplicationLoginPath, dailyReports.ApplicationResponsePath, dailyReports.EnforceStrictPaths, dailyReports.Certificate, dailyReports.CertificateFingerprint, Convert.ToBase64String(dailyReports.LogoFile), dailyReports.Order, true, null, ctx);

                        if (dbClientSystems.Any(a => a.Name == "Student Portal"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Student Portal");
                            sys.IdentificationToken = studentsPortal.IdentificationToken;
                            sys.AuthenticationToken = studentsPortal.AuthenticationToken;
                            sys.ReadAdminPermissions = studentsPortal.ReadAdminPermissions;
                            sys.ReadSinglePermissions = studentsPortal.ReadSinglePermissions;
                            sys.ReadMultiPermissions = studentsPortal.ReadMultiPermissions;
                            sys.WriteAdminPermissions = studentsPortal.WriteAdminPermissions;
                            sys.WriteSinglePermissions = studentsPortal.WriteSinglePermissions;
                            sys.WriteMultiPermissions = studentsPortal.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(9, "Student Portal", "", studentsPortal.IdentificationToken, studentsPortal.AuthenticationToken, studentsPortal.ReadSinglePermissions, studentsPortal.ReadMultiPermissions, studentsPortal.ReadAdminPermissions, studentsPortal.WriteSinglePermissions, studentsPortal.WriteMultiPermissions, studentsPortal.WriteAdminPermissions, studentsPortal.ApplicationPath, studentsPortal.ApplicationLoginPath, studentsPortal.ApplicationResponsePath, studentsPortal.EnforceStrictPaths, studentsPortal.Certificate, studentsPortal.CertificateFingerprint, Convert.ToBase64String(studentsPortal.LogoFile), studentsPortal.Order, true, null, ctx);

                        if (dbClientSystems.Any(a => a.Name == "Teacher Portal"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Teacher Portal");
                            sys.IdentificationToken = teachersPortal.IdentificationToken;
                            sys.AuthenticationToken = teachersPortal.AuthenticationToken;
                            sys.ReadAdminPermissions = teachersPortal.ReadAdminPermissions;
                            sys.ReadSinglePermissions = teachersPortal.ReadSinglePermissions;
                            sys.ReadMultiPermissions = teachersPortal.ReadMultiPermissions;
                            sys.WriteAdminPermissions = teachersPortal.WriteAdminPermissions;
                            sys.WriteSinglePermissions = teachersPortal.WriteSinglePermissions;
                            sys.WriteMultiPermissions = teachersPortal.WriteMultiPermissions;
                        }
                        else
                            await AddClientSystem(10, "Teacher Portal", "", teachersPortal.IdentificationToken, teachersPortal.AuthenticationToken, teachersPortal.ReadSinglePermissions, teachersPortal.ReadMultiPermissions, teachersPortal.ReadAdminPermissions, teachersPortal.WriteSinglePermissions, teachersPortal.WriteMultiPermissions, teachersPortal.WriteAdminPermissions, teachersPortal.ApplicationPath, teachersPortal.ApplicationLoginPath, teachersPortal.ApplicationResponsePath, teachersPortal.EnforceStrictPaths, teachersPortal.Certificate, teachersPortal.CertificateFingerprint, Convert.ToBase64String(teachersPortal.LogoFile), teachersPortal.Order, true, null, ctx);

                        // The authentication system takes the configured id and secret as its
                        // tokens, not new GUIDs, so reruns leave them unchanged unless the setting
                        // changes. When added, it is stored under ID 11 with Order 99, whatever ID
                        // GetClientSystem was given.
                        if (dbClientSystems.Any(a => a.Name == "Timetabling Solutions Authentication"))
                        {
                            var sys = dbClientSystems.First(a => a.Name == "Timetabling Solutions Authentication");
                            sys.IdentificationToken = tts_auth.IdentificationToken;
                            sys.AuthenticationToken = tts_auth.AuthenticationToken;
                            sys.ReadAdminPermissions = tts_auth.ReadAdminPermissions;
                            sys.ReadSinglePermissions = tts_auth.ReadSinglePermissions;
                            sys.ReadMultiPermissions = tts_auth.ReadMultiPermissions;
                            sys.WriteAdminPermissions = tts_auth.WriteAdminPermissions;
                            sys.WriteSinglePermissions = tts_auth.WriteSinglePermissions;
                            sys.WriteMultiPermissions = tts_auth.WriteMultiPermissions;

                            sys.Description = "TDS Authentication Server";
                        }
                        else
                            await AddClientSystem(11, "Timetabling Solutions Authentication", "The Orbit Scheduling Authentication Server", tts_auth.IdentificationToken, tts_auth.AuthenticationToken, tts_auth.ReadSinglePermissions, tts_auth.ReadMultiPermissions, tts_auth.ReadAdminPermissions, tts_auth.WriteSinglePermissions, tts_auth.WriteMultiPermissions, tts_auth.WriteAdminPermissions, tts_auth.ApplicationPath, tts_auth.ApplicationLoginPath, tts_auth.ApplicationResponsePath, tts_auth.EnforceStrictPaths, tts_auth.Certificate, tts_auth.CertificateFingerprint, Convert.ToBase64String(tts_auth.LogoFile), tts_auth.Order, true, null, ctx);

                        // The client systems must exist before their versions are added, because
                        // versions refer to ClientSystemID, and before the authentication server
                        // account (system 11, the authentication server).
                        await ctx.SaveChangesAsync();

                        await ctx.UserSystemAccesses.AddAsync(use);
                        await ctx.SaveChangesAsync();

                        // Add the versions, again with preservation
                        var toAdd = new[]
                        {
                            (adminConsoleV1, adminConsole.ApplicationLoginPath, adminConsole.ApplicationResponsePath),
                            (organiserV5, organiser.ApplicationLoginPath, organiser.ApplicationResponsePath),
                            (organiserV9, organiser.ApplicationLoginPath, organiser.ApplicationResponsePath),
                            (organiserV10, organiser.ApplicationLoginPath, organiser.ApplicationResponsePath),
                            (coursesV1, courses.ApplicationLoginPath, courses.ApplicationResponsePath),
                            (preferencesV1, preferences.ApplicationLoginPath, preferences.ApplicationResponsePath),
                            (staffV1, staff.ApplicationLoginPath, staff.ApplicationResponsePath),
                            (dClientV9V9, dClientV9.ApplicationLoginPath, dClientV9.ApplicationResponsePath),
                            (dClientV10V10, dClientV10.ApplicationLoginPath, dClientV10.ApplicationResponsePath),
                            (dailyReportsV1, dailyReports.ApplicationLoginPath, dailyReports.ApplicationResponsePath),
                            (studentsPortalV1, studentsPortal.ApplicationLoginPath, studentsPortal.ApplicationResponsePath),
                            (studentsPortalV0, studentsPortal.ApplicationLoginPath, studentsPortal.ApplicationResponsePath),
                            (teachersPortalV1, teachersPortal.ApplicationLoginPath, teachersPortal.ApplicationResponsePath),
                            (tts_authV1, tts_auth.ApplicationLoginPath, tts_auth.ApplicationResponsePath)
                        };

                        foreach (var (v, login, response) in toAdd)
                        {

                            if (!dbClientSystemVersions.Any(a => a.ClientSystemID == v.ClientSystemID && a.Version == v.Version))
                            {
                                // ApplicationPath keeps the "" GetClientSystemVersion gave it
                                // (the column takes no null). The login and response paths come
                                // from the parent system.
                                v.ApplicationLoginPath = login;
                                v.ApplicationResponsePath = response;

                                // AddClientSystemVersion only queues the row. It is written by the
                                // save that follows the two portal systems.
                                await AddClientSystemVersion(v.ID, v.ClientSystemID, v.Version, v.Default, v.ApplicationPath, v.ApplicationLoginPath, v.ApplicationResponsePath, ctx);
                            }
                        }

                        // The Portal system is always queued with ID 99 and the authentication
                        // system's tokens in swapped positions: the configured secret as its
                        // identification token and the configured id as its authentication token.
                        // It is not live and does not enforce strict paths.
                        await AddClientSystem(99, "Portal", "API Portal for Developers", tts_auth.AuthenticationToken, tts_auth.IdentificationToken, tts_auth.ReadSinglePermissions, tts_auth.ReadMultiPermissions, tts_auth.ReadAdminPermissions, tts_auth.WriteSinglePermissions, tts_auth.WriteMultiPermissions, tts_auth.WriteAdminPermissions, tts_auth.ApplicationPath, tts_auth.ApplicationLoginPath, tts_auth.ApplicationResponsePath, false, tts_auth.Certificate, tts_auth.CertificateFingerprint, Convert.ToBase64String(tts_auth.LogoFile), tts_auth.Order, false, null, ctx);

                        // Doesn't matter which system, it won't be used for linking on other databases
                        await AddClientSystem(999, "Portal Installer", "API Portal for Developers database installer", tts_auth.IdentificationToken, tts_auth.AuthenticationToken, 0, 0, 0, 0, 0, 0, null, null, null, false, null, null, Convert.ToBase64String(tts_auth.LogoFile), tts_auth.Order, false, null, ctx);

                        // This save writes the queued versions together with the Portal and Portal
                        // Installer systems. The installer, ID 999, has all six masks 0 and null
                        // paths, certificate and fingerprint.
                        await ctx.SaveChangesAsync();

                        // System 99's version is queued only after the Portal row has been saved,
                        // so its parent already exists.
                        await ctx.ClientSystemVersions.AddAsync(new ClientSystemVersion() { ClientSystemID = 99, ApplicationPath = "", ApplicationLoginPath = "", ApplicationResponsePath = "", Version = "1.0.0.0", Default = false, CreatedBy = 1, CreatedOn = DateTime.UtcNow, EditedBy = 1, EditedOn = DateTime.UtcNow });

                        await ctx.SaveChangesAsync();

                        // 7) Insert the countries
                        await AddCountry("United Kingdom", 7, new[] { "England", "Northern Ireland", "Scotland", "Wales" }, ctx);
                        // Each AddCountry call saves its own country and states: the United
                        // Kingdom takes code 7 and the USA code 1. The states are linked through
                        // the Country navigation, not by an ID.
                        await AddCountry("USA", 1, new[] { "Alabama", "Alaska", "Arizona", "Arkansas", "California", "Colorado", "Connecticut", "Delaware", "Florida", "Georgia", "Hawaii", "Idaho", "Illinois", "Indiana", "Iowa", "Kansas", "Kentucky", "Louisiana", "Maine", "Maryland", "Massachusetts", "Michigan", "Minnesota", "Mississippi", "Missouri", "Montana", "Nebraska", "Nevada", "New Hampshire", "New Jersey", "New Mexico", "New York", "North Carolina", "North Dakota", "Ohio", "Oklahoma", "Oregon", "Pennsylvania", "Rhode Island", "South Carolina", "South Dakota", "Tennessee", "Texas", "Utah", "Vermont", "Virginia", "Washington", "West Virginia", "Wisconsin", "Wyoming", "District of Columbia", "Puerto Rico", "Guam", "American Samoa", "United States Virgin Islands", "Northern Mariana Islands" }, ctx);

                        await ctx.SaveChangesAsync();

                        // 8) Add extra settings
                        await AddSetting("Institution_Venue_Constraint_Type", "1", ctx);

                        // These are two access-level rows, both with area 0 and scope 0.
                        // AddSettingPermission saves each one at once.
                        await AddSettingPermission("Show availability in classes", 0, 0, ctx);
                        await AddSettingPermission("Show restriction dialog in conflicts", 0, 0, ctx);

                        // 8) Initialise other properties: the email queue's initialiser (Utils.InitialiseEmailQueue) exists
                        // nowhere in this product, and nothing tells what it set up; the seed goes on without it.

                        // 9) Make sure that we always have a school name defined
                        var sname = await ctx.NVPs.Where(w => w.SchoolID == 1 && w.Name == "School_Name").FirstOrDefaultAsync();

                        // School_Name is added only when school 1 has none, so a name set earlier
                        // survives a rerun. The venue constraint setting above, by contrast, is
                        // added unconditionally.
                        if (sname == null)
                            await AddSetting("School_Name", "Unspecified", ctx);

                        // 10) Setup the initial sys user
                        var user = new Model.User()
                        {
                            UserID = 1,
                            CreatedOn = DateTime.UtcNow,
                            EditedOn = DateTime.UtcNow
                        };

                        // The bare user is added only when no row with UserID 1 exists. On this
                        // path user 1 was saved earlier in the same transaction, so the count is 1
                        // and the add is skipped.
                        if (await ctx.Users.Where(w => w.UserID == 1).CountAsync() == 0)
                            await ctx.Users.AddAsync(user);

                        // SelteRiaInitialisesBuild holds the build time in Unix seconds.
                        // Convert.ToInt64 turns an absent setting into 0 and throws on text that
                        // is not a number, which rolls the transaction back.
                        var bi = ConfigurationManager.AppSettings["SelteRiaInitialisesBuild"];
                        var d = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(bi)).UtcDateTime;
                        var settingBuildDate = await ctx.NVPs.Where(w => w.SchoolID == 1 && w.Name == "bld_compiled").FirstOrDefaultAsync();

                        // The time is stored as day/month/year text. In a custom format string, /
                        // and : are replaced by the current culture's date and time separators, so
                        // the stored text follows the machine's culture. An existing bld_compiled
                        // row for school 1 is updated in place, while a new one is saved at once
                        // by AddSetting.
                        if (settingBuildDate == null)
                            await AddSetting("bld_compiled", d.ToString("dd/MM/yyyy HH:mm:ss"), ctx);
                        else
                            settingBuildDate.Value = d.ToString("dd/MM/yyyy HH:mm:ss");

                        // Anon user, whose person is the system account (person 2)
                        await ctx.Users.AddAsync(new Model.User()
                        {
                            UserID = 2,
                            Person = new Person() { Title = "", FirstName = "", LastName = "", Gender = "", Status = true, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                            Username = "",
                            PasswordSalt = "",
                            Password = "",
                            WorkTitle = "",
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = 1,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = 1
                        });
                        // User 2 and its new person are written here. The SchoolPerson rows below
                        // name persons 1 and 2 by number, so they rely on this person receiving
                        // key 2, as the admin's person received 1.
                        await ctx.SaveChangesAsync();

                        // System user (the icons, Resources/Icons and FingerPrintIcon, ship nowhere:
                        // the school goes without a logo)
                        await ctx.Schools.AddAsync(new Model.School()
                        {
                            ID = 1,
                            Name = "TDS Server",
                            DisplayName = "TDS Server",
                            Key = "admin",
                            Timezone = "AUS Eastern Standard Time", // the product's default (SchoolData.GetNewSchool)
                            Status = true
                        });
                        // Both the system person (2) and the admin person (1) are linked to school
                        // 1, which is queued just above with an explicit ID. All three rows are
                        // saved together further down.
                        await ctx.SchoolPeople.AddAsync(new SchoolPerson()
                        {
                            PersonID = 2, // System account
                            SchoolID = 1 // Main database
                        });
                        await ctx.SchoolPeople.AddAsync(new SchoolPerson()
                        {
                            PersonID = 1, // Admin account
                            SchoolID = 1 // Main database
                        });

                        // 11) Setup extra core Settings
                        await ctx.DO_RoomAvailabilityReasons.AddRangeAsync(new DO_RoomAvailabilityReason() { Id = 1, Code = "NONE", Name = "No reason given", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                        new DO_RoomAvailabilityReason() { Id = 2, Code = "OTHER", Name = "Other", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                        new DO_RoomAvailabilityReason() { Id = 3, Code = "FIXED", Name = "Room maintenance or repairs", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                        new DO_RoomAvailabilityReason() { Id = 4, Code = "RESERVED", Name = "Reserved for use by another school or organisation", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 });

                        // The absence reasons are seeded only into an empty table. Code repeats
                        // across rows, so the IDs starting at 1001 are what tell the rows apart.
                        if (await ctx.DO_TeacherAbsenceReasons.CountAsync() == 0)
                        {
                            // The four room reasons queued just above have no such guard and go in
                            // with the fixed IDs 1 to 4 on every run. Every absence reason is
                            // Counted except Holiday, 1012.
                            await ctx.DO_TeacherAbsenceReasons.AddRangeAsync(new DO_TeacherAbsenceReason() { Id = 1001, Counted = true, Code = "CPD", Name = "Continuous Professional Development", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1002, Counted = true, Code = "TRAINING", Name = "Training", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1003, Counted = true, Code = "OTHER", Name = "Other", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1004, Counted = true, Code = "OOTC", Name = "Out of school visit", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1005, Counted = true, Code = "SICK", Name = "Illness", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1006, Counted = true, Code = "SCHOOL", Name = "School business", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1007, Counted = true, Code = "FAMILY", Name = "Family business", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1008, Counted = true, Code = "APPOINTMENT", Name = "Appointment (education)", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1009, Counted = true, Code = "APPOINTMENT", Name = "Appointment (health)", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1010, Counted = true, Code = "APPOINTMENT", Name = "Appointment (legal)", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1011, Counted = true, Code = "APPOINTMENT", Name = "Appointment (personal)", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1012, Counted = false, Code = "HOLIDAY", Name = "Holiday", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1013, Counted = true, Code = "OTHER", Name = "Other COVID-19 related reason", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1014, Counted = true, Code = "SICK", Name = "Risk Assessment", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1015, Counted = true, Code = "SICK", Name = "Self-isolating", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1016, Counted = true, Code = "SICK", Name = "School Closed", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 },
                                                                          new DO_TeacherAbsenceReason() { Id = 1017, Counted = true, Code = "REQUISITION", Name = "Sickness", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 });
                        }

                        // The merge fields are seeded only when the table is empty. Placeholders
                        // are stored HTML-escaped, as &lt;NAME&gt;, and each Label holds the
                        // expression text that the placeholder stands for. (The e-mail link fields,
                        // whose escaped expressions pass the 100 characters a Label holds, have no
                        // column here.)
                        if (await ctx.MergeFields.CountAsync() == 0)
                        {
                            // Labels hold expression text, a quoted literal, or a file name:
                            // &lt;LESSON_START_TIME&gt;, for example, maps to
                            // Pro.DO_DateTime.ToString("HH:mm"). Three pairs share a label: the
                            // start time and hour-minute fields, the two application name fields,
                            // and the two URL fields.
                            await ctx.MergeFields.AddRangeAsync(new MergeField() { Name = "&lt;UNIT_NAME&gt;", Label = "Pro.Title" },
                                                                new MergeField() { Name = "&lt;LESSON_START_TIME&gt;", Label = "Pro.DO_DateTime.ToString(\"HH:mm\")" },
                                                                new MergeField() { Name = "&lt;LESSON_START_HOURMIN&gt;", Label = "Pro.DO_DateTime.ToString(\"HH:mm\")" },
                                                                new MergeField() { Name = "&lt;APPLICATION_NAME&gt;", Label = "\"Daily Organiser\"" },
                                                                new MergeField() { Name = "&lt;APPLICATION_SHORT_NAME&gt;", Label = "\"Daily Organiser\"" },
                                                                new MergeField() { Name = "&lt;APPLICATION_URL&gt;", Label = "\"https://staff.orbit-scheduling.example:7191\"" },
                                                                new MergeField() { Name = "&lt;STAFF_AWAY_START&gt;", Label = "Pro.AbsenceStart.Value.ToString(\"dd-MM-yyyy HH:mm\")" },
                                                                new MergeField() { Name = "&lt;STAFF_AWAY_END&gt;", Label = "Pro.AbsenceEnd.Value.ToString(\"dd-MM-yyyy HH:mm\")" },
                                                                new MergeField() { Name = "&lt;STAFF_REST_OF_DAY_STAFF_COVER_LIST&gt;", Label = "Pro.CoverByList" },
                                                                new MergeField() { Name = "&lt;EMAIL_REPORTS&gt;", Label = "Pro.Reports" },
                                                                new MergeField() { Name = "&lt;SYSTEM_MESSAGE&gt;", Label = "Pro.Message" },
                                                                new MergeField() { Name = "&lt;TIMETABLEY_WIMEY_DATE&gt;", Label = "Pro.Timestamp" },
                                                                new MergeField() { Name = "&lt;EMAIL_LOGO&gt;", Label = "pic_logo.png" },
                                                                new MergeField() { Name = "&lt;PUPIL_TEACHER_PERSONAL_COVER_LIST&gt;", Label = "Pro.ChangesList" },
                                                                new MergeField() { Name = "&lt;EMAIL_TITLE&gt;", Label = "Pro.Subject" },
                                                                new MergeField() { Name = "&lt;EMAIL_BASE_URL&gt;", Label = "\"https://staff.orbit-scheduling.example:7191\"" });
                        }

                        // The Daily Organiser's e-mail templates (their bodies, Properties/Resources.resx) ship
                        // nowhere in this product; the seed goes on without them.

                        // The system's generic e-mail template (no school), which Emailing.SendGenericEmailTemplate
                        // writes every generic message in: the title and the content.
                        await ctx.EmailTemplates.AddAsync(new EmailTemplate() { ClientSystemID = 1, Name = "GenericEmailTemplate", Subject = "[EmailTitle]", Body = "<h1>[EmailTitle]</h1>[EmailContent]", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 });
                        // The system's recovery e-mail (sent when an account locks) and account activation e-mail
                        // (Users.SendActivations), with the links their senders put in.
                        await ctx.EmailTemplates.AddAsync(new EmailTemplate() { ClientSystemID = 1, Name = "RecoveryEmail", Subject = "Account recovery", Body = "<p>Your account is locked. Recover it here: [RecoveryLink]</p>", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 });
                        // All three templates belong to client system 1 and are added on every run
                        // with no check for existing names. Bracketed tokens such as [EmailTitle]
                        // and [ActivationLink] mark the places their senders fill in.
                        await ctx.EmailTemplates.AddAsync(new EmailTemplate() { ClientSystemID = 1, Name = "AccountActivateEmail", Subject = "Account activation", Body = "<p>Activate your account here: [ActivationLink]</p>", CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 });

                        // This saves the seeded rows that are still pending: the room and absence
                        // reasons, merge fields, the system's e-mail templates, users, the school and the school-person links.
                        await ctx.SaveChangesAsync();

                        // The mail server and its default sender are seeded only when no server
                        // row exists, so an edited server survives a rerun. The sender is linked
                        // through the EmailServer navigation to srv.Entity, so its foreign key is
                        // filled in by the save rather than set by hand.
                        if (await ctx.EmailServers.CountAsync() == 0)
                        {
                            var srv = await ctx.EmailServers.AddAsync(new EmailServer()
                            {
                                Password = "<smtp-password>",
                                UserName = "<smtp-user>",
                                Address = "smtp.eu.mailgun.org",
                                Port = 587,
                                UseSSL = true,
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = 1,
                                EditedOn = DateTime.UtcNow,
                                EditedBy = 1
                            });

                            await ctx.SendFromAddresses.AddRangeAsync(new SendFromAddress() { EmailServer = srv.Entity, Name = "Orbit Organiser", Address = "teachers@orbit-scheduling.example", Default = true, CreatedOn = DateTime.UtcNow, CreatedBy = 1, EditedOn = DateTime.UtcNow, EditedBy = 1 });

                            await ctx.SaveChangesAsync();
                        }

                        // The old blacklist rows were e-mail address patterns (sender, recipient), over the 200
                        // characters a Word holds; this schema's Blacklist holds the words a password may not
                        // contain (AuthenticationData.CheckPassword): they are not seeded there.

                        // The old LISS configuration row's values (Blocking, Directory, Connections, limits)
                        // have no column in this schema's LISSConfig (ID, CallName, Name, Order, all
                        // required): there is no row to seed.

                        if (!TDSContext.IsPostgreSQL)
                        {
                            // 12) Apply any additional migrations to bring this up to data
                            #region Migration 10 - 11

                            await ctx.Database.ExecuteSqlRawAsync("ALTER TABLE [dbo].[dd_Removed] ADD [CoverFor] NVARCHAR (64) NULL;");

                            #endregion

                            #region Migration 11 - 12

                            // GroupAppPermissions pairs a client system with a user group. The
                            // composite primary key (AppID, GroupID) allows each pairing once, and
                            // both columns must name existing ClientSystems and UserGroups rows.
                            await ctx.Database.ExecuteSqlRawAsync("CREATE TABLE dbo.[GroupAppPermissions](" +
                                                                            "[AppID] INT NOT NULL, [GroupID] INT NOT NULL," +
                                                                                "  CONSTRAINT [ixroua] PRIMARY KEY CLUSTERED (AppID, GroupID ASC)," +
                                                                                "  CONSTRAINT [gapp_appid] FOREIGN KEY(AppID) REFERENCES[dbo].[ClientSystems] (ID)," +
                                                                                "  CONSTRAINT [gapp_groupid] FOREIGN KEY(GroupID) REFERENCES[dbo].[UserGroups] (ID)," +
                                                                            ");");

                            #endregion

                            #region Migration 12 - 13

                            // Archive_Events has an identity ID but no primary key. Besides ID,
                            // SchoolID and InSim are its only required columns.
                            await ctx.Database.ExecuteSqlRawAsync(
                                "CREATE TABLE [dbo].[Archive_Events] (" +
                                    "[ID] INT IDENTITY (1, 1) NOT NULL," +
                                    "[Name] NVARCHAR(255) NULL," +
                                    "[Domain] INT NULL," +
                                    "[Type] INT NULL," +
                                    "[Code] NVARCHAR(255) NULL," +
                                    "[StartDate] DATETIME2(0) NULL," +
                                    "[EndDate] DATETIME2(0) NULL," +
                                    "[SchoolID] INT NOT NULL," +
                                    "[InSim] BIT NOT NULL);");

                            // Archive_LessonDigest has no identity on ID, so the INSERT ... SELECT
                            // after the commit can copy every existing ID as it stands. ToSend
                            // defaults to 1 when an insert leaves it out.
                            await ctx.Database.ExecuteSqlRawAsync(
                                "CREATE TABLE [dbo].[Archive_LessonDigest] (" +
                                    "[ID] INT NOT NULL," +
                                    "[CreatedOn] DATETIME2(0) NOT NULL," +
                                    "[CreatedBy] INT NOT NULL," +
                                    "[SchoolID] INT NOT NULL," +
                                    "[PersonID] INT NOT NULL," +
                                    "[WeekStart] DATE NOT NULL," +
                                    "[WeekEnd] DATE NOT NULL," +
                                    "[SendAttempts] INT NOT NULL," +
                                    "[SentTime] DATETIME2(0) NULL," +
                                    "[ToSend] BIT DEFAULT(1) NOT NULL);");

                            await ctx.LessonDigests.AddAsync(new LessonDigest()
                            {
                                ID = 0,
                                CreatedOn = DateTime.UtcNow,
                                CreatedBy = 1,
                                SchoolID = 1,
                                PersonID = 1,
                                WeekStart = DateTime.UtcNow,
                                WeekEnd = DateTime.UtcNow,
                                SendAttempts = 1,
                                SentTime = DateTime.UtcNow,
                                ToSend = false
                            });

                            await ctx.SaveChangesAsync();

                            ctx.LessonDigests.Remove(await ctx.LessonDigests.FirstAsync());

                            // Archive_LessonDigestCovers also has no identity or keys. Its [End]
                            // column is bracketed because END is a reserved word in T-SQL, and the
                            // copy after the commit brackets it the same way.
                            await ctx.Database.ExecuteSqlRawAsync(
                                "CREATE TABLE [dbo].[Archive_LessonDigestCovers] (" +
                                    "[ID] INT NOT NULL," +
                                    "[LD_ID] INT NOT NULL," +
                                    "[State] INT NOT NULL," +
                                    "[RID] INT NOT NULL," +
                                    "[Changes] NVARCHAR(MAX) NULL," +
                                    "[PupilsAffected] NVARCHAR(MAX) NULL," +
                                    "[Start] DATETIME2 NULL," +
                                    "[End] DATETIME2 NULL);");

                            #endregion
                        }
                    }
                    catch (Exception)
                    {
                        // The rollback undoes the work of this context; the sign-in database is
                        // made after the commit.
                        await transaction.RollbackAsync();
                        // throw; rethrows the same exception with its original stack trace, so the
                        // caller sees what failed after the rollback has run.
                        throw;
                    }

                    // The commit is reached only when the try block finishes. Everything after it
                    // writes outside this transaction and is not undone by a later failure.
                    await transaction.CommitAsync();

                    // On SQL Server each of the two tables is rebuilt from its archive copy: the
                    // rows are copied across, the old table is dropped, and the archive table is
                    // renamed into its place. Each of these batches runs on its own, after the
                    // commit. On PostgreSQL, MoveIdentitiesPastKeys instead moves each identity
                    // sequence past the explicit keys the seed wrote.
                    if (!TDSContext.IsPostgreSQL)
                    {
                        // The covers table is rebuilt before the digest table. The explicit column
                        // list, with [End] in brackets, must line up column for column between the
                        // live table and its archive.
                        await ctx.Database.ExecuteSqlRawAsync(
                            "INSERT INTO [dbo].[Archive_LessonDigestCovers] (ID, LD_ID, State, RID, Changes, PupilsAffected, Start, [End]) SELECT ID, LD_ID, State, RID, Changes, PupilsAffected, Start, [End] FROM [dbo].[LessonDigestCovers]; " +
                            "DROP TABLE [dbo].[LessonDigestCovers]; " +
                            "RENAME OBJECT [dbo].[Archive_LessonDigestCovers] To [LessonDigestCovers];");


                        // The same three steps rebuild LessonDigests from Archive_LessonDigest,
                        // which keeps each ID and the ToSend value the old rows had.
                        await ctx.Database.ExecuteSqlRawAsync(
                            "INSERT INTO [dbo].[Archive_LessonDigest] (ID, CreatedOn, CreatedBy, SchoolID, PersonID, WeekStart, WeekEnd, SendAttempts, SentTime, ToSend) SELECT ID, CreatedOn, CreatedBy, SchoolID, PersonID, WeekStart, WeekEnd, SendAttempts, SentTime, ToSend FROM [dbo].[LessonDigests]; " +
                            "DROP TABLE [dbo].[LessonDigests]; " +
                            "RENAME OBJECT [dbo].[Archive_LessonDigest] To [LessonDigests];");
                    }
                    else
                        await MoveIdentitiesPastKeys(ctx);

                    // The sign-in database is made and seeded from this one once its rows are committed (the
                    // schools and users it copies are those seeded above).
                    if (!skipAuth)
                        await TDSContext.SingleDatabaseContext(name, Authentication.Initialise.InitialiseAuthenticationDatabase);

                    // This writes to a separate authentication context with its own SaveChanges.
                    using (AuthContext actx = (await AuthContext.GetContext()))
                    {
                        // This runs whether or not skipAuth is set, and its save is separate from
                        // the primary database's. If it fails, the primary database stays
                        // committed and the exception reaches the caller.
                        await actx.Applications.AddAsync(clApp);

                        await actx.SaveChangesAsync();
                    }
                }
            }

            if (logger != null)
                logger.LogInformation("Primary database " + name + " creation completed");
        }

        /// <summary>
        /// On the PostgreSQL stand-in: SQL Server's identity goes on past the keys a seed gives (user groups, room and
        /// absence reasons, the rows the sign-in database copies); the stand-in's sequences are moved past them.
        /// </summary>
        internal static async Task MoveIdentitiesPastKeys(DbContext ctx)
        {
            // Only entity types with a single-column int or long primary key, generated on add and
            // mapped to a table, are touched. Composite, GUID and keyless types are skipped; a
            // keyless type gives a null key, which fails the Count test.
            foreach (var key in ctx.Model.GetEntityTypes().Select(e => e.FindPrimaryKey()).Where(k => k?.Properties.Count == 1 && k.Properties[0].ValueGenerated == Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd && (k.Properties[0].ClrType == typeof(int) || k.Properties[0].ClrType == typeof(long)) && k.DeclaringEntityType.GetTableName() != null))
            {
                // The table name is double-quoted, with the schema prefixed when the model sets
                // one, as in "public"."Users". The column name comes from the model as well.
                string table = (key.DeclaringEntityType.GetSchema() is string schema ? $"\"{schema}\"." : "") + $"\"{key.DeclaringEntityType.GetTableName()}\"", column = key.Properties[0].GetColumnName();
                // setval with false as its third argument makes the next nextval return the given
                // value itself. If the highest key in a table is 1017, the next generated key is
                // 1018. An empty table gets 0 + 1, so its keys start at 1.
                await ctx.Database.ExecuteSqlRawAsync($"SELECT setval(pg_get_serial_sequence('{table}', '{column}'), coalesce(max(\"{column}\"), 0) + 1, false) FROM {table}");
            }
        }

        /// <summary>
        /// Queues one ClientSystem with the given explicit ID and does not save it; the caller's
        /// later SaveChangesAsync writes it. logo is Base64 text decoded back to bytes, so ""
        /// yields an empty array. SchoolID is fixed at 0, and the creator and editor at 1.
        /// </summary>
        static async Task AddClientSystem(int id, string name, string description, Guid identificationToken, Guid authenticationToken, long readSingle, long readMulti, long readAdmin, long writeSingle, long writeMulti, long writeAdmin, string applicationPath, string loginPath, string responsePath, bool enforce, string certificate, string fingerprint, string logo, int order, bool live, DateTime? certExpiry, TDSContext ctx)
        {
            var logoFile = Convert.FromBase64String(logo);

            await ctx.ClientSystems.AddAsync(new ClientSystem()
            {
                ID = id,
                Name = name,
                Description = description,
                IdentificationToken = identificationToken,
                AuthenticationToken = authenticationToken,
                ReadSinglePermissions = readSingle,
                ReadMultiPermissions = readMulti,
                ReadAdminPermissions = readAdmin,
                WriteSinglePermissions = writeSingle,
                WriteMultiPermissions = writeMulti,
                WriteAdminPermissions = writeAdmin,
                SchoolID = 0,
                ApplicationPath = applicationPath,
                ApplicationLoginPath = loginPath,
                ApplicationResponsePath = responsePath,
                EnforceStrictPaths = enforce,
                Certificate = certificate,
                CertificateFingerprint = fingerprint,
                LogoFile = logoFile,
                Order = order,
                Live = live,
                CertificateExpiry = certExpiry,
                CreatedBy = 1,
                CreatedOn = DateTime.UtcNow,
                EditedBy = 1,
                EditedOn = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Queues one version row without saving it. The caller's next SaveChangesAsync writes it,
        /// so the parent system must be saved first or in that same save.
        /// </summary>
        static async Task AddClientSystemVersion(int id, int clientSystemId, string version, bool defaultVersion, string applicationPath, string loginPath, string responsePath, TDSContext ctx)
        {
            await ctx.ClientSystemVersions.AddAsync(new ClientSystemVersion()
            {
                ClientSystemID = clientSystemId,
                Version = version,
                Default = defaultVersion,
                ApplicationPath = applicationPath,
                ApplicationLoginPath = loginPath,
                ApplicationResponsePath = responsePath,
                CreatedBy = 1,
                CreatedOn = DateTime.UtcNow,
                EditedBy = 1,
                EditedOn = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Builds an unsaved ClientSystem. Every permission mask starts at long.MaxValue and the
        /// paths, certificate and fingerprint at "", so callers narrow the masks afterwards. ident
        /// and secret become the identification and authentication tokens.
        /// </summary>
        static ClientSystem GetClientSystem(int id, string name, string description, Guid ident, Guid secret, int order, byte[] logo)
        {
            return (new ClientSystem()
            {
                ID = id,
                Name = name,
                Description = description,
                IdentificationToken = ident,
                AuthenticationToken = secret,
                ApplicationPath = "",
                ApplicationLoginPath = "",
                ApplicationResponsePath = "",
                ReadSinglePermissions = long.MaxValue,
                ReadMultiPermissions = long.MaxValue,
                ReadAdminPermissions = long.MaxValue,
                WriteSinglePermissions = long.MaxValue,
                WriteMultiPermissions = long.MaxValue,
                WriteAdminPermissions = long.MaxValue,
                Certificate = "",
                CertificateFingerprint = "",
                EnforceStrictPaths = false,
                Order = order,
                LogoFile = logo,
                SchoolID = 0,
                CreatedOn = DateTime.UtcNow,
                CreatedBy = 1,
                EditedOn = DateTime.UtcNow,
                EditedBy = 1
            });
        }

        /// <summary>
        /// Builds an unsaved version with empty paths. InitialisePrimaryDatabase fills in the login
        /// and response paths from the parent system before adding it.
        /// </summary>
        static ClientSystemVersion GetClientSystemVersion(int systemId, string version, bool defaultVersion)
        {
            return (new ClientSystemVersion()
            {
                ClientSystemID = systemId,
                Version = version,
                Default = defaultVersion,
                ApplicationPath = "",
                ApplicationLoginPath = "",
                ApplicationResponsePath = "",
                CreatedOn = DateTime.UtcNow,
                CreatedBy = 1,
                EditedOn = DateTime.UtcNow,
                EditedBy = 1
            });
        }

        /// <summary>
        /// Builds an unsaved user group with an explicit ID. SchoolID 0 is the value the
        /// system-group query in InitialisePrimaryDatabase filters on.
        /// </summary>
        static UserGroup GetUserGroup(int id, string name, long readSingle, long readMulti, long readAdmin, long writeSingle, long writeMulti, long writeAdmin, bool onlyIfHave)
        {
            return (new UserGroup()
            {
                ID = id,
                GroupName = name,
                ReadSinglePermissions = readSingle,
                ReadMultiPermissions = readMulti,
                ReadAdminPermissions = readAdmin,
                WriteSinglePermissions = writeSingle,
                WriteMultiPermissions = writeMulti,
                WriteAdminPermissions = writeAdmin,
                SchoolID = 0,
                AssignOnlyIfHave = onlyIfHave
            });
        }

        /// <summary>
        /// Adds one name/value setting for school 1 and saves at once, so each call is its own
        /// round trip. There is no check for an existing name; callers make that check themselves
        /// where they need it.
        /// </summary>
        static async Task AddSetting(string name, string value, TDSContext ctx)
        {
            await ctx.NVPs.AddAsync(new NVP() { SchoolID = 1, Name = name, Value = value, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow });
            await ctx.SaveChangesAsync();
        }

        /// <summary>
        /// Adds one NVPAccessLevel row and saves it at once, within whatever transaction ctx holds.
        /// </summary>
        static async Task AddSettingPermission(string name, int area, int scope, TDSContext ctx)
        {
            await ctx.NVPAccessLevels.AddAsync(new NVPAccessLevel() { Name = name, Area = area, Scope = scope });
            await ctx.SaveChangesAsync();
        }

        /// <summary>
        /// Adds a country and each of its states, linking them through the Country navigation so
        /// the states take its key on save. An empty states array saves just the country, and
        /// everything goes out in one SaveChangesAsync.
        /// </summary>
        static async Task AddCountry(string name, int code, string[] states, TDSContext ctx)
        {
            var country = new Country() { Name = name, Code = code };
            await ctx.Countries.AddAsync(country);

            foreach (var state in states)
                await ctx.States.AddAsync(new State() { Country = country, Name = state });

            await ctx.SaveChangesAsync();
        }

        static readonly string[] _excludedProcs = ["_NormalizeCollations"];

        /// <summary>
        /// Returns the second-to-last dot-separated part of a resource name: A.B.MyProc.sql gives
        /// MyProc. A name with no dot has only one part, and indexing ^2 then throws
        /// IndexOutOfRangeException.
        /// </summary>
        static string GetProcedureName(string procedure)
        {
            var split = procedure.Split(".");

            return split[^2];
        }

        /// <summary>
        /// Runs one embedded SQL resource against ctx as separate batches split at GO lines. The
        /// resource must exist, because a null stream makes the StreamReader constructor throw.
        /// </summary>
        internal static async Task AddProcedure(Assembly assembly, string procedure, DbContext ctx)
        {
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(procedure)!))
            {
                // CRLF after GO is first turned into LF, so one separator serves both line
                // endings, and empty pieces, such as the one after a trailing GO, are dropped. The
                // match is case-sensitive and needs GO directly before the line break, so go, or
                // GO followed by spaces, does not separate batches.
                var scripts = (await reader.ReadToEndAsync()).Replace("GO\r\n", "GO\n").Split("GO\n", StringSplitOptions.RemoveEmptyEntries);

                foreach (var script in scripts)
                {
                    // Each brace is doubled because the raw SQL call formats its text for
                    // parameter placeholders. The doubled braces come back as single ones instead
                    // of being read as {0}-style slots.
                    await ctx.Database.ExecuteSqlRawAsync(script.Replace("{", "{{").Replace("}", "}}"));
                }
            }
        }
    }
}
