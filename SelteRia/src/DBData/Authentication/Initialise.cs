/*
 * Copies schools, users with their school links and admin rows, client applications with versions,
 * subscriptions and access logs from the primary database into the authentication database, then
 * installs stored procedures. InitialiseAuthenticationDatabase seeds only when EnsureCreatedAsync
 * reports that it has just created the database. It then runs five stages in a fixed order, each
 * with fresh contexts: it checks that the target table is empty, reads the source rows, maps them
 * and saves. Schools must come before users, and users before logs, because later stages rely on
 * rows saved earlier. InitialiseProcedures runs on every call.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;

namespace SelteRia.DBData.Authentication
{

    /// <summary>
    /// Seeds the sign-in database from the main school database on first creation only; each stage
    /// below runs in its own pair of contexts.
    /// </summary>
    public class Initialise
    {
        // ---------------------------------------------------------------------------------------------------
        //
        public static async Task InitialiseAuthenticationDatabase()
        {
            // The database every seeded school is stored in: the primary database the schools are copied from.
            string primaryDatabase = "";

            // Only the database name is read from this connection, and the context is disposed
            // straight away. That name is written into the Database field of every copied school,
            // so all schools point at the same primary database.
            using (SelteRia.DBData.Primary.TDSContext primaryContext = new SelteRia.DBData.Primary.TDSContext())
                primaryDatabase = primaryContext.Database.GetDbConnection().Database;

            // This outer context lives for the whole method and is used only for
            // EnsureCreatedAsync, MoveIdentitiesPastKeys and InitialiseProcedures. Each stage
            // opens its own AuthContext, so entities tracked by one stage are never seen by the
            // next.
            using (var authContext = new AuthContext())
            {
                // Seeding only happens when this call has just created the database; an existing
                // database is left untouched.
                if (await authContext.Database.EnsureCreatedAsync())
                {
                    // ---------------------------------------------------------------------------------------
                    using (var authContextSchools = new AuthContext())
                    using (var primaryContext = new SelteRia.DBData.Primary.TDSContext())
                    using (var primaryTransaction = primaryContext.Database.BeginTransaction())
                    {
                        // Skips the stage if schools already exist, so a repeated run adds no
                        // duplicates.
                        if (await authContextSchools.Schools.AnyAsync() == false)
                        {
                            // Loads every school into memory before joining, so the left join
                            // below runs on the client. (No column of this schema holds support
                            // access, so it is left at its default.)
                            var primarySchools = await (from school in primaryContext.Schools
                                                        select new
                                                        {
                                                            // The whole School entity is wrapped, so every
                                                            // column is loaded and the fields used in the
                                                            // mapping below (ID, Key, Name,
                                                            // AuthenticationDomain, Timezone,
                                                            // AuthenticationMode) are available without another
                                                            // query.
                                                            School = school
                                                        })
                                                        .ToArrayAsync();

                            // Inner join, so schools without an address are absent here and are
                            // filled in with empty strings below.
                            var primaryAddresses = await (from school in primaryContext.Schools
                                                          join schoolAddress in primaryContext.SchoolAddresses on school.ID equals schoolAddress.SchoolID
                                                          join address in primaryContext.Addresses on schoolAddress.AddressID equals address.ID
                                                          select new
                                                          {
                                                              // State and Country are reached through navigation
                                                              // properties, which EF Core translates into extra
                                                              // joins in the same SQL query. The result has one
                                                              // row for each school and address link, keyed by
                                                              // SchoolID for the in-memory join below.
                                                              SchoolID = school.ID,
                                                              City = address.City,
                                                              State = address.StateNavigation.Name,
                                                              Country = address.CountryNavigation.Name
                                                          })
                                                          .ToArrayAsync();

                            // Left join in memory; a school with no address row gets a null
                            // Address rather than being dropped.
                            var schools = (from school in primarySchools
                                           join address in primaryAddresses on school.School.ID equals address.SchoolID into addresses
                                           from address in addresses.DefaultIfEmpty()
                                           select new
                                           {
                                               // For example, a school with ID 7 and no address row
                                               // matches nothing, so DefaultIfEmpty yields null and
                                               // the school is kept with Address set to null. A
                                               // school with one address row gets that row's City,
                                               // State and Country.
                                               School = school.School,
                                               Address = address,
                                           })
                                           .ToArray();

                            // -------------------------------------------------------------------------------
                            await authContextSchools.Schools.AddRangeAsync(from school in schools
                                                                            select new SelteRia.DBData.Authentication.Model.School
                                                                            {
                                                                                // Every school gets the same derived connection
                                                                                // string; null address parts become empty strings.
                                                                                SchoolID = school.School.ID,
                                                                                SchoolKey = school.School.Key,
                                                                                Name = school.School.Name,
                                                                                AddressCity = school.Address?.City ?? "",
                                                                                AddressState = school.Address?.State ?? "",
                                                                                AddressCountry = school.Address?.Country ?? "",
                                                                                Domain = school.School.AuthenticationDomain,
                                                                                Database = primaryDatabase,
                                                                                Timezone = school.School.Timezone,
                                                                                AuthenticationMode = (SelteRia.DBData.Authentication.Model.School.AuthenticationModes)school.School.AuthenticationMode
                                                                            });

                            // Schools are saved before users so the school links added later can
                            // refer to them.
                            await authContextSchools.SaveChangesAsync();
                        }
                        // Closes the connection explicitly before the transaction and context are
                        // disposed.
                        await primaryContext.Database.CloseConnectionAsync();
                    }
                    // ---------------------------------------------------------------------------------------
                    using (var authContextUsers = new AuthContext())
                    using (var primaryContext = new SelteRia.DBData.Primary.TDSContext())
                    using (var primaryTransaction = primaryContext.Database.BeginTransaction())
                    {
                        // Runs only while the users table is empty.
                        if (await authContextUsers.Users.AnyAsync() == false)
                        {
                            // Picks one mobile per person, the row with the lowest ID among
                            // mobile numbers; the join back to Numbers runs as a query per group in
                            // memory.
                            var phoneNumbers = (from mobile in await (from number in primaryContext.Numbers
                                                                      join personNumber in primaryContext.PersonNumbers on number.ID equals personNumber.NumberID
                                                                      where number.Type == (int)SelteRia.Model.NORLAVEX_Number.NumberType.Mobile
                                                                      select new { PersonID = personNumber.PersonID, ID = number.ID })
                                                                      .ToArrayAsync()
                                                group mobile.ID by mobile.PersonID into numberGroup
                                                select new { PersonID = numberGroup.Key, NumberID = numberGroup.Min() } into numberId
                                                join phone in primaryContext.Numbers on numberId.NumberID equals phone.ID
                                                select new { PersonID = numberId.PersonID, PhoneNumber = phone.PhoneNumber })
                                                .ToArray();

                            // Left join on phone numbers, so a user with no mobile gets a null
                            // MobileNumber but is still copied.
                            var users = (from user in await (from primaryUser in primaryContext.Users
                                                             join person in primaryContext.People on primaryUser.PersonID equals person.ID
                                                             select new { User = primaryUser, Person = person })
                                                             .ToArrayAsync()
                                         join phoneNumber in phoneNumbers on user.Person.ID equals phoneNumber.PersonID into userPhoneNumbers
                                         from phoneNumber in userPhoneNumbers.DefaultIfEmpty()
                                         select new
                                         {
                                             // Member names such as UserID and Title are taken
                                             // from the source properties, and those names are
                                             // what the User mapping below reads. PhoneNumber is
                                             // named explicitly because it may come from a missing
                                             // match and be null.
                                             user.User.UserID,
                                             user.User.Username,
                                             PhoneNumber = phoneNumber != null ? phoneNumber.PhoneNumber : null,
                                             user.Person.Title,
                                             user.Person.FirstName,
                                             user.Person.MiddleName,
                                             user.Person.LastName,
                                             user.Person.Gender,
                                             user.User.PasswordSalt,
                                             user.User.Password,
                                             user.Person.ProfilePictureFile,
                                             user.User.WorkTitle,
                                             user.User.FailAttempts,
                                             user.User.TimeoutApplied,
                                             user.User.Timeout,
                                             user.Person.Status,
                                             user.User.Locked
                                         })
                                         .ToArray();

                            // -------------------------------------------------------------------------------
                            await authContextUsers.Users.AddRangeAsync(from user in users
                                                                        select new SelteRia.DBData.Authentication.Model.User
                                                                        {
                                                                            // Username also seeds EmailAddress.
                                                                            UserID = user.UserID,
                                                                            Username = user.Username,
                                                                            EmailAddress = user.Username,
                                                                            MobileNumber = user.PhoneNumber,
                                                                            Title = user.Title,
                                                                            FirstName = user.FirstName,
                                                                            MiddleName = user.MiddleName,
                                                                            LastName = user.LastName,
                                                                            Gender = user.Gender,
                                                                            PasswordSalt = user.PasswordSalt,
                                                                            Password = user.Password,
                                                                            ProfilePicture = Convert.ToBase64String(user.ProfilePictureFile ?? new byte[0]),
                                                                            WorkTitle = user.WorkTitle,
                                                                            FailAttempts = user.FailAttempts,
                                                                            TimeoutApplied = (float?)user.TimeoutApplied,
                                                                            Timeout = user.Timeout,
                                                                            Active = user.Status ?? false,
                                                                            Locked = user.Locked,
                                                                        });

                            // Users are saved first so the later load returns tracked entities to
                            // attach links and admin rows to.
                            await authContextUsers.SaveChangesAsync();

                            // -------------------------------------------------------------------------------
                            var schoolLinks = await (from link in primaryContext.SchoolPeople
                                                     join linkUser in primaryContext.Users on link.PersonID equals linkUser.PersonID
                                                     select new
                                                     {
                                                         // Each SchoolPeople row is tied to a user through
                                                         // the shared PersonID. A person with more than one
                                                         // user row therefore produces one link row per user.
                                                         // The query runs in the database and is fully loaded
                                                         // before the in-memory join below.
                                                         SchoolID = link.SchoolID,
                                                         UserID = linkUser.UserID
                                                     })
                                                     .ToArrayAsync();

                            // Tracked by this context, so changes to these entities are saved by
                            // the final SaveChangesAsync.
                            var authUsers = await authContextUsers.Users.ToArrayAsync();

                            // Links whose user was not copied drop out of the inner join.
                            foreach (var link in from schoolLink in schoolLinks
                                                 join authUser in authUsers on schoolLink.UserID equals authUser.UserID
                                                 select new { SchoolID = schoolLink.SchoolID, User = authUser })
                            {
                                // Avoids adding a second link for the same school when the source
                                // has duplicate link rows.
                                if (link.User.Schools.Any(a => a.SchoolID == link.SchoolID) == false)
                                {
                                    // The link is added through the user's Schools collection and
                                    // sets only SchoolID. The user side of the link comes from
                                    // that navigation when the context saves, not from a field set
                                    // here.
                                    link.User.Schools.Add(new UserSchoolLink()
                                    {
                                        SchoolID = link.SchoolID,
                                    });
                                }
                            }

                            // -------------------------------------------------------------------------------
                            var adminSystemUsers = await primaryContext.AdminSystemUsers.ToArrayAsync();

                            // Only admin users that also exist as copied users receive an
                            // AdminUser row.
                            foreach (var user in from systemUser in adminSystemUsers
                                                 join authUser in authUsers on systemUser.UserID equals authUser.UserID
                                                 select authUser)
                            {
                                // Keyed by UserID, so each user has at most one admin row;
                                // duplicate source rows just replace the navigation.
                                user.AdminUser = new List<AdminUser> { new AdminUser()
                                {
                                    // UserID is set on the admin row as well as through the
                                    // AdminUser navigation, so both the key and the owning user
                                    // point at the same copied user.
                                    UserID = user.UserID,
                                } };
                            }

                            // One save covers both the school links and the admin rows.
                            await authContextUsers.SaveChangesAsync();
                        }
                        // Runs whether or not the users stage copied anything, so the primary
                        // connection is closed before the context and transaction leave their
                        // using blocks.
                        await primaryContext.Database.CloseConnectionAsync();
                    }
                    // ---------------------------------------------------------------------------------------
                    using (var authContextClients = new AuthContext())
                    using (var primaryContext = new SelteRia.DBData.Primary.TDSContext())
                    using (var primaryTransaction = primaryContext.Database.BeginTransaction())
                    {
                        // Runs only while no client applications exist.
                        if (await authContextClients.Applications.AnyAsync() == false)
                        {
                            // Applications and versions are loaded whole and copied in one save,
                            // so versions can refer to applications added in the same batch.
                            var clientSystems = await primaryContext.ClientSystems.ToArrayAsync();
                            // All version rows are loaded without filtering. Their ClientSystemID
                            // becomes ApplicationID below, so they line up with applications
                            // copied under their source IDs in the same save.
                            var clientSystemVersions = await primaryContext.ClientSystemVersions.ToArrayAsync();

                            // Shared and SchoolID are both derived from the source SchoolID. For
                            // example, SchoolID 0 gives SchoolID null and Shared true, while
                            // SchoolID 12 gives SchoolID 12 and Shared false. A null LogoFile
                            // becomes an empty byte array and so the empty Base64 string, and
                            // LogoutPath is always null.
                            await authContextClients.Applications.AddRangeAsync(from clientSystem in clientSystems
                                                                                       select new ClientApplication()
                                                                                       {
                                                                                           // A SchoolID of 0 is stored as null, meaning the
                                                                                           // application belongs to no school.
                                                                                           ApplicationID = clientSystem.ID,
                                                                                           SchoolID = clientSystem.SchoolID != 0 ? clientSystem.SchoolID : null,
                                                                                           Name = clientSystem.Name,
                                                                                           Description = clientSystem.Description,
                                                                                           ApplicationToken = clientSystem.IdentificationToken,
                                                                                           SharedSecret = clientSystem.AuthenticationToken,
                                                                                           ApplicationPath = clientSystem.ApplicationPath,
                                                                                           LoginPath = clientSystem.ApplicationLoginPath,
                                                                                           LogoutPath = null,
                                                                                           ResponsePath = clientSystem.ApplicationResponsePath,
                                                                                           StrictPaths = clientSystem.EnforceStrictPaths,
                                                                                           LogoFile = Convert.ToBase64String(clientSystem.LogoFile ?? new byte[0]),
                                                                                           ReadSinglePermissions = clientSystem.ReadSinglePermissions,
                                                                                           ReadMultiPermissions = clientSystem.ReadMultiPermissions,
                                                                                           ReadAdminPermissions = clientSystem.ReadAdminPermissions,
                                                                                           WriteSinglePermissions = clientSystem.WriteSinglePermissions,
                                                                                           WriteMultiPermissions = clientSystem.WriteMultiPermissions,
                                                                                           WriteAdminPermissions = clientSystem.WriteAdminPermissions,
                                                                                           Certificate = clientSystem.Certificate,
                                                                                           CertificateFingerprint = clientSystem.CertificateFingerprint,
                                                                                           CertificateExpiry = clientSystem.CertificateExpiry,
                                                                                           Order = clientSystem.Order,
                                                                                           Shared = clientSystem.SchoolID == 0,
                                                                                           Live = clientSystem.Live
                                                                                       });

                            // Versions keep their source application ID, which matches
                            // ApplicationID copied above.
                            await authContextClients.ApplicationVersions.AddRangeAsync(from version in clientSystemVersions
                                                                                              select new ClientApplicationVersion()
                                                                                              {
                                                                                                  // The source ClientSystemID is copied as the key
                                                                                                  // that links the version to its application.
                                                                                                  // LogoutPath is left null here as well, the same as
                                                                                                  // for applications.
                                                                                                  ApplicationID = version.ClientSystemID,
                                                                                                  Version = version.Version,
                                                                                                  Default = version.Default,
                                                                                                  ApplicationPath = version.ApplicationPath,
                                                                                                  LoginPath = version.ApplicationLoginPath,
                                                                                                  LogoutPath = null,
                                                                                                  ResponsePath = version.ApplicationResponsePath
                                                                                              });

                            // One save writes the applications and the versions together, so a
                            // version never reaches the database without its application being
                            // written in the same call.
                            await authContextClients.SaveChangesAsync();
                        }
                        // Reached whether or not the applications stage ran, closing the primary
                        // connection before disposal as in the earlier stages.
                        await primaryContext.Database.CloseConnectionAsync();
                    }
                    // ---------------------------------------------------------------------------------------
                    using (var authContextSubscriptions = new AuthContext())
                    using (var primaryContext = new SelteRia.DBData.Primary.TDSContext())
                    using (var primaryTransaction = primaryContext.Database.BeginTransaction())
                    {
                        // The subscriptions stage runs only while the Subscriptions table is
                        // empty, so a repeated run over a partly seeded database adds no duplicate
                        // subscriptions.
                        if (await authContextSubscriptions.Subscriptions.AnyAsync() == false)
                        {
                            // Every product subscription is loaded into memory, so the GroupBy
                            // below runs on the client with LINQ to Objects rather than being
                            // translated to SQL.
                            var productSubscriptions = await primaryContext.ProductSubscriptions.ToArrayAsync();

                            // Keeps the first subscription per application and school pair; later
                            // duplicates with other expiry dates are dropped, and order follows
                            // the loaded rows.
                            var clientSubscriptions = productSubscriptions
                                                      .GroupBy(subscription => new { subscription.ClientSystemID, subscription.SchoolID }, subscription => subscription)
                                                      .Select(subscriptionGroup => subscriptionGroup.First());

                            // For example, two source rows for application 3 and school 5 with
                            // different expiry dates form one group, and only the row loaded first
                            // becomes a Subscription. Rows with different pairs are copied one
                            // each.
                            await authContextSubscriptions.Subscriptions.AddRangeAsync(from subscription in clientSubscriptions
                                                                                        select new Subscription()
                                                                                        {
                                                                                            // SchoolID is copied unchanged here. Unlike client
                                                                                            // applications, a SchoolID of 0 is not mapped to
                                                                                            // null.
                                                                                            SchoolID = subscription.SchoolID,
                                                                                            ApplicationID = subscription.ClientSystemID,
                                                                                            Expiry = subscription.ExpiryDate
                                                                                        });

                            // All subscriptions are written in one save after the mapping above is
                            // enumerated by AddRangeAsync.
                            await authContextSubscriptions.SaveChangesAsync();
                        }
                        // Closes the primary connection whether or not the subscriptions stage
                        // ran.
                        await primaryContext.Database.CloseConnectionAsync();
                    }
                    // ---------------------------------------------------------------------------------------
                    using (var authContextLogs = new AuthContext())
                    using (var primaryContext = new SelteRia.DBData.Primary.TDSContext())
                    using (var primaryTransaction = primaryContext.Database.BeginTransaction())
                    {
                        // The logs stage runs last, after the users stage has saved, so the user
                        // IDs read below include every user copied in this run.
                        if (await authContextLogs.AccessLogs.AnyAsync() == false)
                        {
                            // Only logs whose user was copied are kept, so the log foreign key to
                            // users holds.
                            var userIds = await authContextLogs.Users.Select(m => m.UserID).ToArrayAsync();

                            // Logs are copied in pages of this size to bound memory and the size
                            // of each save.
                            int chunk = 1000;
                            // The count is taken once, before paging. For example, 0 rows gives
                            // pages of 0, and the loop still runs once for count 0 and reads an
                            // empty page. Rows added to the source during the loop do not change
                            // the number of pages.
                            int total = await primaryContext.Authentication_AccessLogs.CountAsync();
                            // Fractional page count, e.g. 2500 rows gives 2.5 and the loop runs
                            // for pages 0, 1 and 2.
                            double pages = Convert.ToDouble(total) / Convert.ToDouble(chunk);

                            // The "<=" covers the final partial page; when the total is an exact
                            // multiple one extra, empty page is read.
                            for (int count = 0; count <= pages; count++)
                            {
                                // Ordering by Logged gives Skip and Take a stable order between
                                // pages; rows with equal timestamps may still shift.
                                var logs = (await primaryContext.Authentication_AccessLogs
                                            .OrderBy(log => log.Logged)
                                            .Skip(count * chunk)
                                            .Take(chunk)
                                            .ToArrayAsync())
                                            .Where(log => userIds.Contains(log.UserId));

                                // Filtering happens after Skip and Take, in memory, so page
                                // boundaries depend on all logs, not only the kept ones. A page
                                // can therefore hold fewer than 1000 logs, and none are skipped
                                // because others were filtered out. This projection is deferred.
                                var accessLogs = from log in logs
                                                 select new AccessLog()
                                                 {
                                                     // Keeps the source Guid so log IDs stay the same in
                                                     // both databases.
                                                     ID = log.Id,
                                                     ApplicationID = log.ClientSystemID,
                                                     IPAddress = log.IPAddress,
                                                     Browser = log.Browser,
                                                     Location = log.Location,
                                                     Logged = log.Logged,
                                                     Platform = log.Platform,
                                                     Source = log.Source,
                                                     Status = log.Status,
                                                     UserID = log.UserId,
                                                 };

                                // AddRangeAsync enumerates the deferred projection here, so the
                                // filter and the mapping of this page run at this point, before
                                // the save that follows.
                                await authContextLogs.AccessLogs.AddRangeAsync(accessLogs);
                                // Saved per page so each page's rows are written before the next
                                // page is read.
                                await authContextLogs.SaveChangesAsync();
                            }
                        }
                        // Closes the primary connection whether or not the logs stage ran.
                        await primaryContext.Database.CloseConnectionAsync();
                    }
                    // Called only on PostgreSQL and only after a fresh seed, once every stage has
                    // inserted rows that carry their source key values, such as UserID and
                    // ApplicationID.
                    if (SelteRia.DBData.Primary.TDSContext.IsPostgreSQL)
                        await SelteRia.DBData.Primary.Initialise.MoveIdentitiesPastKeys(authContext);
                }
                // Runs on every call, including when the database already existed and seeding was
                // skipped, so the procedure scripts are applied again each time this method is
                // called.
                await InitialiseProcedures(authContext);
            }
        }

        /// <summary>
        /// Installs the authentication database's procedures (CORE_GetSessionDetails) from the embedded
        /// SelteRia.DBData.Authentication.Procedures.* scripts, or on the PostgreSQL stand-in its forms
        /// (stubs/PostgreSQL/Authentication); each script replaces its procedure, split on GO by Primary.Initialise.AddProcedure.
        /// </summary>
        public static async Task InitialiseProcedures(AuthContext context)
        {
            // Scripts are read from the manifest resources of the assembly that contains this
            // class, not from files on disk.
            var assembly = typeof(Initialise).Assembly;
            // The prefix depends on TDSContext.IsPostgreSQL. Outside PostgreSQL it is
            // "SelteRia.DBData.Authentication.Procedures.", so a resource named
            // "SelteRia.DBData.Authentication.Procedures.X.sql" matches, and on PostgreSQL only
            // names under the PostgreSQL prefix match.
            var prefix = (SelteRia.DBData.Primary.TDSContext.IsPostgreSQL ? "SelteRia.StandIn.PostgreSQL." : "SelteRia.DBData.") + "Authentication.Procedures.";
            // The prefix test is case-sensitive. Each matching script is awaited before the next
            // starts, so procedures are installed one at a time on the same context.
            foreach (var procedure in assembly.GetManifestResourceNames().Where(a => a.StartsWith(prefix)))
                await SelteRia.DBData.Primary.Initialise.AddProcedure(assembly, procedure, context);
        }
    }
}
