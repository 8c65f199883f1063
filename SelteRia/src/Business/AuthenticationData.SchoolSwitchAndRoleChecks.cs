/*
 * Moves a signed-in session from one school to another, answers role and access questions, ends
 * sessions, and dispatches authorization headers by scheme. SetSchoolID resolves the target school
 * in the authentication store, finds its row in that school's own database, and returns quietly if
 * the user has no right to go there. It then copies or updates the session row in the target
 * database, removes the old row when the database changed, and finally repoints the authentication
 * store's session. Role checks read the authentication store, while CheckSchoolAccess reads a
 * school database. Logout paths end sessions through ClearUserSessions or by deleting rows
 * directly.
 */
using Azure.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text.Json;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using ZenvaFen.Security.Errors;
using ZenvaFen.Security.SAML;
using Microsoft.Extensions.Logging;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// Order matters here: every database change comes after the permission check, and the
        /// authentication store is updated last, so an exception part way leaves that store still
        /// pointing at the old school and database.
        /// </summary>
        public static async Task SetSchoolID(Guid sessionToken, int schoolId)
        {
            // Support status is read once here and drives every cleanup and insert branch below.
            var session = await GetUserSession(sessionToken);
            var isSupport = await CheckHasSupport(session.UserID);

            DBData.Primary.Model.School schoolSchool = null;
            DBData.Primary.Model.User schoolUser = null;
            DBData.Authentication.Model.School school = null;

            using (var ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                // FirstAsync throws when the school ID is unknown in the authentication store,
                // before any school database is opened.
                school = await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId);
            }

            using (var ctx = new DBData.Primary.TDSContext(school.Database))
            {
                // The school database keys schools by SchoolKey and has its own ID, and that local
                // ID is the one used for SchoolPeople and the new session row.
                schoolSchool = await ctx.Schools.FirstOrDefaultAsync(a => a.Key == school.SchoolKey);
                if (schoolSchool == null)
                    throw new Exception("School not found");
            }

            // Check currently authenticated DB allows support user access and or has an enabled admin users account.
            // Otherwise check the user has a login to the school to handover to, if not skip and retain the last school
            if (!await CheckHasAdmin(session.UserID) && (!isSupport || !await CheckSchoolAllowsSupport(school.SchoolID))
                && !await CheckSchoolAccess(schoolSchool.ID, (int)session.UserID, school.Database))
                return;

            // Declared outside the block so its ClientSystemID and permission flags can be copied
            // into the target database's session later.
            DBData.Primary.Model.UserSession schoolSession;
            using (var ctx = new DBData.Primary.TDSContext(session.Database))
            {
                schoolSession = await ctx.UserSessions.FirstOrDefaultAsync(a => a.AuthenticationToken == session.AuthenticationID);
                if (schoolSession == null)
                    throw new Exception("Session not found");

                // Person is included because this instance may be added to the target database at
                // the insert below, and SchoolPeople rows are matched on PersonID.
                schoolUser = await ctx.Users.Include(a => a.Person).FirstOrDefaultAsync(a => a.UserID == session.UserID);
                if (schoolUser == null)
                    throw new Exception("User not found");

                // Cleanup user from any schools as they were a support user
                if (isSupport)
                {
                    // For a support user, every school link except school 1 is dropped from the
                    // current database, so the old school no longer lists them.
                    ctx.SchoolPeople.RemoveRange(await ctx.SchoolPeople
                        .Where(a => a.SchoolID != 1 && a.PersonID == schoolUser.PersonID)
                        .ToArrayAsync());
                }

                // Saves even when nothing was removed; for non-support users there are no pending
                // changes.
                await ctx.SaveChangesAsync();
            }

            using (var ctx = new DBData.Primary.TDSContext(school.Database))
            {
                // A user missing from the target database is an error unless they are support
                // staff, who get a copy of their current-database user.
                var user = await ctx.Users.Include(a => a.Person).FirstOrDefaultAsync(a => a.UserID == session.UserID);
                if (user == null)
                {
                    if (isSupport)
                    {
                        // Adds the user and its included Person, as loaded from the session's
                        // database, to the target database's context and saves them at once.
                        ctx.Users.Add(schoolUser);
                        await ctx.SaveChangesAsync();

                        user = schoolUser;
                    }
                    else
                        throw new Exception("User not found");
                }

                // Clear out a support school relationship that may have been left, if any
                if (isSupport)
                {
                    // Same cleanup as in the source database, so a support user ends with at most
                    // the one school link added next, besides school 1.
                    ctx.SchoolPeople.RemoveRange(await ctx.SchoolPeople
                        .Where(a => a.SchoolID != 1 && a.PersonID == user.PersonID)
                        .ToArrayAsync());

                    await ctx.SaveChangesAsync();
                }

                // Establish the current school as an association
                if (isSupport && !await ctx.SchoolPeople.AnyAsync(a => a.SchoolID == schoolSchool.ID && a.PersonID == user.PersonID))
                {
                    // Runs only when the AnyAsync check finds no existing link, so repeated
                    // switches do not duplicate the association.
                    ctx.SchoolPeople.Add(new DBData.Primary.Model.SchoolPerson
                    {
                        SchoolID = schoolSchool.ID,
                        PersonID = user.PersonID
                    });

                    await ctx.SaveChangesAsync();
                }

                // A session row with this token already exists when the switch stays in the same
                // database or a row was left there earlier; then only its SchoolID changes.
                var existingSession = await ctx.UserSessions.FirstOrDefaultAsync(a => a.AuthenticationToken == session.AuthenticationID);
                if (existingSession == null)
                {
                    // The new row copies the source session's client system and all six permission
                    // flags; ImpersonatingID is kept only when both databases are the same,
                    // otherwise it is null.
                    ctx.UserSessions.Add(new DBData.Primary.Model.UserSession
                    {
                        AuthenticationToken = session.AuthenticationID,
                        SessionID = session.SessionID,
                        UserID = user.UserID,
                        SchoolID = schoolSchool.ID,
                        ClientSystemID = schoolSession.ClientSystemID,
                        ImpersonatingID = session.Database == school.Database ? schoolSession.ImpersonatingID : null,
                        ReadSinglePermissions = schoolSession.ReadSinglePermissions,
                        ReadMultiPermissions = schoolSession.ReadMultiPermissions,
                        ReadAdminPermissions = schoolSession.ReadAdminPermissions,
                        WriteSinglePermissions = schoolSession.WriteSinglePermissions,
                        WriteMultiPermissions = schoolSession.WriteMultiPermissions,
                        WriteAdminPermissions = schoolSession.WriteAdminPermissions,
                        Created = DateTime.UtcNow,
                        LastAccess = DateTime.UtcNow
                    });
                }
                else
                    existingSession.SchoolID = schoolSchool.ID;

                await ctx.SaveChangesAsync();
            }

            // Only when the database changed: in the same database the row found above was just
            // updated, and deleting it would end the session.
            if (session.Database != school.Database)
            {
                using (var ctx = new DBData.Primary.TDSContext(session.Database))
                {
                    // FileLocks are loaded with the session rows so the context tracks them when
                    // those rows are removed.
                    ctx.UserSessions.RemoveRange(await ctx.UserSessions
                        .Include(a => a.FileLocks)
                        .Where(a => a.AuthenticationToken == session.AuthenticationID)
                        .ToArrayAsync());

                    await ctx.SaveChangesAsync();
                }
            }

            using (var ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                // FirstAsync throws if the authentication store has no session for this ID, after
                // the school databases have already been changed.
                var authSession = await ctx.UserSessions.FirstAsync(a => a.AuthenticationID == session.AuthenticationID);
                authSession.SchoolID = school.SchoolID;
                authSession.Database = school.Database;
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns null when GetUserSession gives no session; otherwise the client system is looked
        /// up by the session's authentication ID and user.
        /// </summary>
        public static async Task<ClientSystem> GetSystem(Guid authenticationToken)
        {
            var session = await GetUserSession(authenticationToken);
            return session == null ? null : await GetClientSystemBySession(session.AuthenticationID, (int)session.UserID);
        }

        /// <summary>
        /// Retrieves a users latest language version preference if available for shared access users this will return null if the session is invalid
        /// </summary>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        public static async Task<Tuple<string, string>> GetPreferredVersion(Guid authenticationToken)
        {
            var session = await GetUserSession(authenticationToken);

            if (session.User != null)
            {
                // Item1 is the "Version" preference and Item2 the "CultureName" preference, both
                // read from the session's current database for its user.
                return new Tuple<string, string>(await SettingsData.GetPreference("Version", session.Database, (int)session.UserID),
                    await SettingsData.GetPreference("CultureName", session.Database, (int)session.UserID));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when any SupportUsers row names the user; the count of rows does not matter.
        /// </summary>
        public static async Task<bool> CheckHasSupport(long userId)
        {
            using (var ctx = await AuthContext.GetContext())
                return await ctx.SupportUsers.AnyAsync(a => a.UserID == userId);
        }

        /// <summary>
        /// True when any AdminUsers row names the user.
        /// </summary>
        public static async Task<bool> CheckHasAdmin(long userId)
        {
            using (var ctx = await AuthContext.GetContext())
                return await ctx.AdminUsers.AnyAsync(a => a.UserID == userId);
        }

        /// <summary>
        /// The web preference files of the user's schools that the user may work on: files with no
        /// linked users (WP_FileUsers) are open to the school, the others only to their linked users.
        /// </summary>
        public static async Task<List<int>> GetWPScopePermittedFiles(int userId)
        {
            // Reads the Primary connection, so it sees that database's schools and files only.
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Not executed here: this query stays composable and is folded into the file query
                // below as a subquery, giving one database round trip.
                var schoolIds = db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                    .Where(x => x.v.UserID == userId).Select(x => x.u.SchoolID);
                // Example: a file of one of the user's schools with no WP_FileUsers rows is
                // returned for any such user; a file linked to users 5 and 7 is returned for user
                // 5 but not user 6.
                return await db.WP_Files.Where(f => schoolIds.Contains(f.SchoolID)
                        && (!db.WP_FileUsers.Any(l => l.WP_FileID == f.ID) || db.WP_FileUsers.Any(l => l.WP_FileID == f.ID && l.WP_UserID == userId)))
                    .Select(f => f.ID).ToListAsync();
            }
        }

        /// <summary>
        /// One query over the authentication store's Users; true only if the user exists there and
        /// has at least one support or admin row.
        /// </summary>
        public static async Task<bool> CheckHasAdminOrSupport(long userId)
        {
            using (var ctx = await AuthContext.GetContext())
                return await ctx.Users
                    .Include(a => a.AdminUser)
                    .Include(a => a.SupportUser)
                    .AnyAsync(a => a.UserID == userId && (a.SupportUser.Any() || a.AdminUser.Any()));
        }

        /// <summary>
        /// Checks if the support property is enabled on the school
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        public static async Task<bool> CheckSchoolAllowsSupport(long schoolId)
        {
            // Unlike the role checks, an unknown school throws rather than answering false, so
            // callers see the difference between "not allowed" and "not found".
            DBData.Authentication.Model.School school;
            using (var ctx = await AuthContext.GetContext())
            school = await ctx.Schools.FirstOrDefaultAsync(a => a.SchoolID == schoolId);

            if (school == null)
                throw new Exception("The given school was not found");
            return school.SupportAccess;
        }

        /// <summary>
        /// A migration blocks only once its NotBefore time has passed and while Completed is null;
        /// one scheduled for later, or already completed, gives false.
        /// </summary>
        public static async Task<bool> CheckHasMigration(long schoolId)
        {
            using (var ctx = await DBData.Authentication.AuthContext.GetContext())
                return await ctx.DatabaseMigrations.AnyAsync(a => a.SchoolID == schoolId && a.NotBefore <= DateTime.UtcNow && a.Completed == null);
        }

        /// <summary>
        /// Admins count as multi-site without any MultiSiteUsers row.
        /// </summary>
        public static async Task<bool> CheckMultiSiteAdmin(int userId)
        {
            if (await CheckHasAdmin(userId))
                return true;

            bool result = false;
            using (var ctx = await DBData.Authentication.AuthContext.GetContext())
                result = await ctx.MultiSiteUsers.AnyAsync(a => a.UserID == userId);

            return result;
        }

        /// <summary>
        /// Unlike the single-user overload, admin rows are not consulted here; only MultiSiteUsers
        /// decides each entry.
        /// </summary>
        public static async Task<Dictionary<int, bool>> CheckMultiSiteAdmin(int[] userIds)
        {
            Dictionary<int, bool> result;
            using (var ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                // One query for all IDs; only the matching user IDs come back, and the pairing is
                // done in memory.
                var multiSites = await ctx.MultiSiteUsers
                            .Where(a => userIds.Contains((int)a.UserID))
                            .Select(a => a.UserID)
                            .ToArrayAsync();

                // Left join of the requested IDs to the matches. Example: userIds [3, 4] with a
                // row for 4 gives {3: false, 4: true}. ToDictionary throws if an ID is repeated in
                // the input or matched by more than one row.
                result = userIds.GroupJoin(multiSites,
                    a => a,
                    b => b,
                    (a, b) => new
                    {
                        UserId = a,
                        b,
                    })
                    .SelectMany(a => a.b.DefaultIfEmpty(), (a, b) => new
                    {
                        UserID = a.UserId,
                        IsMultiSite = b != default
                    })
                        .ToDictionary(a => a.UserID,
                            a => a.IsMultiSite);
            }
            return result;
        }

        /// <summary>
        /// Answers whether the user has a login linked to the given school in the named database,
        /// using that database's own school ID.
        /// </summary>
        public static async Task<bool> CheckSchoolAccess(int schoolId, int requestorId, string dbName)
        {
            try
            {
                // Check user has a login to the school, if so they can handover, otherwise return false to prevent the handover
                using (var ctx = new DBData.Primary.TDSContext(dbName))
                {
                    // AsNoTracking because the result is only a yes or no and no entity is
                    // changed.
                    return await ctx.Users.AsNoTracking().AnyAsync(a => a.UserID == requestorId && a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId));
                }
            }
            catch (Exception ex)
            {
                // Database may not exist yet, or the user may not have a login. Either will result in an exception
                Debug.WriteLine("AuthenticationData.CheckSchoolAccess: " + ex.Message);
                // Any failure counts as no access, so SetSchoolID skips the switch instead of
                // failing.
                return false;
            }
        }

        /// <summary>
        /// End a session, but check that the supplied user ID matches. Used for logout
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        public static async Task EndUserSession(int userId, Guid authenticationToken)
        {
            // Only a row matching both the user and the token is ended, so a token given with
            // the wrong user ID ends nothing. It is ended in both stores, as the sign-in service's logout ends it.
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // The token list is empty when no row matches both the user and the token.
                await ClearUserSessions(await db.UserSessions
                    .Where(p => p.UserID == userId && p.AuthenticationToken == authenticationToken)
                    .Select(p => p.AuthenticationToken).ToArrayAsync());
            }
        }

        /// <summary>
        /// End a session. this is to be used when switching schools
        /// </summary>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        public static async Task EndUserSession(Guid authenticationToken)
        {
            // Deletes by token alone in the Primary database, with no user check and without
            // touching the authentication store.
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                db.UserSessions.RemoveRange(await db.UserSessions
                    .Where(p => p.AuthenticationToken.Equals(authenticationToken))
                    .ToArrayAsync());

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// The sign-in service's logout: ends the session it signed in (in both stores) and answers the client system's
        /// logout request with the logout response signed with the system's certificate, partial when it had no session.
        /// </summary>
        public static async Task<(RequestDigest Request, string Response)> EndSAMLSession(Guid systemToken, string issuer, string samlRequest, bool compressed, Guid? authenticationToken, ILogger logger = null)
        {
            // The client system is resolved first because its certificate signs the logout
            // response.
            var system = await GetSAMLClientSystem(systemToken, logger);
            // The request is parsed even when no session is given, since the response must still
            // answer it.
            var request = SamlHelper.ProcessLogoutRequest(samlRequest, compressed);
            if (authenticationToken != null)
                await ClearUserSessions(new[] { authenticationToken.Value });
            // The flag passed is whether a session token was supplied and ended here; the returned
            // request lets the caller see what was asked.
            return (request, SamlHelper.GetLogoutResponse(issuer, request, authenticationToken != null, system.Certificate));
        }

        /// <summary>
        /// The scheme name is matched case-insensitively; "tdsparty" uses only the header
        /// information, and any unknown scheme ends in an unauthorised fault.
        /// </summary>
        public static async Task<AuthenticationSet> ValidateAuthentication(string mode, string information, string requestUri, string method, bool sessionRequired)
        {
            switch (mode.ToLower())
            {
                case "bearer":
                    return await ValidateBearer(information, method, sessionRequired);

                case "basic":
                    return await ValidateBasic(information, method, sessionRequired);

                case "tds":
                    return await ValidateNORLAVEX(information, requestUri, method, sessionRequired);

                case "tdsparty":
                    return await ValidateNORLAVEXParty(information);

                default:
                    throw new FaultException<UnauthorisedDigestFault>(new UnauthorisedDigestFault("The authorization header was missing, blank, or malformed"));
            }
        }
    }
}
