/*
 * Turns an authentication token into session details by reading two stores: an authentication
 * context that holds user sessions tied to a school and a database name, and a primary context
 * opened against that database name or a configured default. GetSessionDetails first awaits
 * ClearExpiredSessions. It then looks up the auth session. After that it either falls back to a
 * client-system record matched by identification token or merges the auth session with the
 * primary-database session to add permissions and impersonation. Each matched lookup stamps
 * LastAccess in UTC and ignores concurrency conflicts on save. The other helpers run short queries
 * for single values and return a default when nothing matches.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using ZenvaFen.Settings;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// Loads session information for an authentication token.
        /// </summary>
        public static async Task<CORE_GetSessionDetails> GetSessionDetails(Guid authenticationToken, bool sessionRequired)
        {
            // result stays null unless sessionRequired is true and an auth session matches, and
            // that null state decides which primary-database branch runs below.
            CORE_GetSessionDetails result = null;
            if (sessionRequired)
            {    
                // Awaited before the lookup so that whatever ClearExpiredSessions does finishes
                // before this token is queried.
                await ClearExpiredSessions();
                using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext(false))
                {
                    // User is included twice because each ThenInclude path needs its own Include;
                    // this loads both the AdminUser and SupportUser collections that IsAdmin and
                    // IsSupport read.
                    DBData.Authentication.Model.UserSession session = await ctx.UserSessions
                                                    .Include(a => a.User)
                                                    .ThenInclude(a => a.AdminUser)
                                                    .Include(a => a.User)
                                                    .ThenInclude(a => a.SupportUser)
                                                    .Where(a => a.AuthenticationID == authenticationToken)
                                                    .FirstOrDefaultAsync();

                    if (session != null)
                    {
                        // IsAdmin and IsSupport are true when the user has at least one row in the
                        // matching role collection.
                        result = new CORE_GetSessionDetails()
                        {
                            AuthenticationToken = session.AuthenticationID,
                            UserID = (int)session.UserID,
                            Username = session.User.Username,
                            FirstName = session.User.FirstName,
                            LastName = session.User.LastName,
                            SchoolID = (int)session.SchoolID,
                            Database = session.Database,
                            IsAdmin = session.User.AdminUser.Any(),
                            IsSupport = session.User.SupportUser.Any()
                        };

                        // A DbUpdateConcurrencyException on this save is swallowed, so a
                        // concurrent change to the same session row costs only the timestamp
                        // update and not the lookup, because result is already built.
                        session.LastAccess = DateTime.UtcNow;

                        try
                        {
                            await ctx.SaveChangesAsync();
                        }
                        catch (DbUpdateConcurrencyException) { }
                    }
                }
            }

            // With no auth session, or when sessionRequired is false, the database name falls back
            // to the PrimaryDatabaseName setting, which defaults to an empty string.
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext(result?.Database ?? Settings.GetSetting("PrimaryDatabaseName", ""), false))
            {
                // Because result is null whenever this branch runs, the projected school, database
                // and role fields come out null or false, and every permission is zero. Only the
                // client-system ID and tokens carry data.
                if (result == null || !sessionRequired)
                {
                    CORE_GetSessionDetails nonDbSession = await ctx.ClientSystems
                                                                      .Where(a => a.IdentificationToken == authenticationToken)
                                                                      .Select(a => new CORE_GetSessionDetails()
                                                                      {
                                                                          UserID = null,
                                                                          ImpersonatingID = null,
                                                                          SchoolID = result != null ? result.SchoolID : null,
                                                                          Database = result != null ? result.Database : null,
                                                                          ClientSystemID = a.ID,
                                                                          IdentificationToken = a.IdentificationToken,
                                                                          AuthenticationToken = a.AuthenticationToken,
                                                                          IsAdmin = result != null ? result.IsAdmin : false,
                                                                          IsSupport = result != null ? result.IsSupport : false,
                                                                          ReadSinglePermissions = 0,
                                                                          ReadMultiPermissions = 0,
                                                                          ReadAdminPermissions = 0,
                                                                          WriteSinglePermissions = 0,
                                                                          WriteMultiPermissions = 0,
                                                                          WriteAdminPermissions = 0
                                                                      })
                                                                      .FirstOrDefaultAsync();

                    // When no client system has this identification token, result becomes null and
                    // the method returns null.
                    result = nonDbSession;
                }
                else if (result != null)
                {
                    // The primary session is matched on AuthenticationToken, which is the same
                    // Guid used as AuthenticationID in the auth store. ClientSystem is included
                    // because the merge reads its ID and tokens.
                    DBData.Primary.Model.UserSession dbSession = await ctx.UserSessions
                                                        .Include(a => a.User)
                                                        .Include(a => a.ClientSystem)
                                                        .Where(a => a.AuthenticationToken == authenticationToken)
                                                        .FirstOrDefaultAsync();

                    // If no primary session matches, result keeps the auth-only details, with no
                    // client-system fields, impersonation or permissions set.
                    if (dbSession != null)
                    {
                        // Names, database and role flags come from the auth session, while user,
                        // school, impersonation, client-system tokens and permissions come from
                        // the primary session. AuthenticationToken is taken from the client
                        // system, not from the token passed in.
                        result = new CORE_GetSessionDetails()
                        {
                            UserID = dbSession.UserID,
                            Username = dbSession.User.Username,
                            FirstName = result.FirstName,
                            LastName = result.LastName,
                            ImpersonatingID = dbSession.ImpersonatingID,
                            SchoolID = dbSession.SchoolID,
                            Database = result.Database,
                            ClientSystemID = dbSession.ClientSystem.ID,
                            IdentificationToken = dbSession.ClientSystem.IdentificationToken,
                            AuthenticationToken = dbSession.ClientSystem.AuthenticationToken,
                            IsAdmin = result.IsAdmin,
                            IsSupport = result.IsSupport,
                            ReadSinglePermissions = dbSession.ReadSinglePermissions,
                            ReadMultiPermissions = dbSession.ReadMultiPermissions,
                            ReadAdminPermissions = dbSession.ReadAdminPermissions,
                            WriteSinglePermissions = dbSession.WriteSinglePermissions,
                            WriteMultiPermissions = dbSession.WriteMultiPermissions,
                            WriteAdminPermissions = dbSession.WriteAdminPermissions
                        };

                        // Same timestamp-and-ignore-conflict pattern as the auth session above.
                        dbSession.LastAccess = DateTime.UtcNow;

                        try
                        {
                            await ctx.SaveChangesAsync();
                        }
                        catch (DbUpdateConcurrencyException) { }
                    }
                }
            }

            // Returns null only when no lookup matched: no client system in the fallback branch,
            // or no auth session while sessionRequired is true.
            return result;
        }

        /// <summary>
        /// Always reads the Primary connection type, not the database recorded for the session.
        /// </summary>
        public static async Task<int> GetUserID(Guid authenticationToken)
        {
            // The -1 is always overwritten. FirstOrDefaultAsync yields 0 for an int when no
            // session matches, so callers see 0, not -1, for an unknown token.
            int result = -1;

            using (DBData.Primary.TDSContext db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false))
            {
                result = await (from p in db.UserSessions
                                where p.AuthenticationToken.Equals(authenticationToken)
                                select p.UserID).FirstOrDefaultAsync();
            }
            return result;
        }
        /// <summary>
        /// No matching row and a session without impersonation both return null, so callers cannot
        /// tell the two apart.
        /// </summary>
        public static async Task<int?> GetImpersonatingID(Guid authenticationToken)
        {
            // Overwritten by the query in every case, so -1 is never returned.
            int? result = -1;

            using (DBData.Primary.TDSContext db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false))
            {
                result = await (from p in db.UserSessions
                                where p.AuthenticationToken == authenticationToken
                                select p.ImpersonatingID).FirstOrDefaultAsync();
            }
            return result;
        }

        /// <summary>
        /// Reads the school from the authentication store. An unknown token returns 0 from
        /// FirstOrDefaultAsync, not the initial -1.
        /// </summary>
        public static async Task<int> GetSchoolID(Guid authenticationToken)
        {
            int result = -1;

            using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext(false))
            {
                result = await ctx.UserSessions
                                      .Where(a => a.AuthenticationID == authenticationToken)
                                      .Select(a => (int)a.SchoolID)
                                      .FirstOrDefaultAsync();
            }

            return result;
        }

        /// <summary>
        /// Takes two queries: the first finds a school that lists the user, and the second reads
        /// that school's database name.
        /// </summary>
        public static async Task<string> GetFirstDbName(int userId)
        {
            using (DBData.Authentication.AuthContext authCtx = await DBData.Authentication.AuthContext.GetContext(false))
            {
                
                // There is no ordering, so "first" is whichever matching school the database
                // returns. A user with no school yields 0, which skips the second query.
                long schoolId = await authCtx.Schools.Where(s => s.Users.Any(u => u.UserID == userId))
                                                              .Select(s => s.SchoolID)
                                                              .FirstOrDefaultAsync();
                // School IDs of zero or below are treated as not found, and the method returns
                // null.
                if (schoolId > 0)
                {
                    return await authCtx.Schools.Where(s => s.SchoolID == schoolId)
                                                .Select(s => s.Database)
                                                .FirstOrDefaultAsync();
                }
            }

            return null;
        }

        /// <summary>
        /// Projects the session's school through the AuthSchool selector and returns null when the
        /// token has no session.
        /// </summary>
        public static async Task<SelteRia.Model.TDS_School> GetSchool(Guid authenticationToken)
        {
            using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext(false))
            {
                return await ctx.UserSessions
                                    .Include(a => a.School)
                                    .Where(a => a.AuthenticationID == authenticationToken)
                                    .Select(a => a.School)
                                    .Select(SelteRia.Model.TDS_School.AuthSchool)
                                    .FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Returns the database name stored on the auth session, or null for an unknown token.
        /// GetSessionDetails reads the same value and uses it to open the primary context.
        /// </summary>
        public static async Task<string> GetDatabase(Guid authenticationToken)
        {
            using (DBData.Authentication.AuthContext db = await DBData.Authentication.AuthContext.GetContext(false))
            {
                return await db.UserSessions
                                  .Where(a => a.AuthenticationID == authenticationToken)
                                  .Select(a => a.Database)
                                  .FirstOrDefaultAsync();
            }
        }
    }
}
