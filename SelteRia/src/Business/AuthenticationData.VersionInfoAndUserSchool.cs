/*
 * Resolves which client system version and application path an authentication token should use,
 * and finds a user's current school. GetVersionInfo reads the session and the user's first linked
 * school from the authentication store. It then opens the session's own database to list the
 * versions of non-recycled client systems tied to the token. A per-user preference picks a version
 * by name, falling back to the first row.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Session;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// Determine the name of the version and the path for an auth token
        /// </summary>
        public static async Task<Tuple<string, string>> GetVersionInfo(Guid authenticationToken)
        {
            using AuthContext authContext = await AuthContext.GetContext();
            {
                // An unknown token fails here, before the session's own database is opened.
                DBData.Authentication.Model.UserSession session = await authContext.UserSessions.Where(a => a.AuthenticationID == authenticationToken).FirstOrDefaultAsync();
                if (session == null)
                    throw new Exception("Session not found");
                var school = await authContext.Users.Include(a => a.Schools).ThenInclude(a => a.School).Where(a => a.UserID == session.UserID).Select(a => a.Schools.FirstOrDefault().School).FirstOrDefaultAsync();

                using TDSContext context = new TDSContext(session.Database);
                // Each row pairs a client system with one of its versions, so a system with three
                // versions yields three rows sharing one ID.
                var query = context.ClientSystems
                    .Include(a => a.UserSessions)
                    .Include(a => a.ClientSystemVersions)
                    .Where(a => a.RecycledOn == null && a.UserSessions.Any(b => b.AuthenticationToken == authenticationToken))
                    .SelectMany(a => a.ClientSystemVersions.Select(b => new { a.ID, b.Version, b.ApplicationPath }));

                var clientSystems = await query.ToArrayAsync();
                
                if (clientSystems.Length == 0)
                {
                    // Reached when no non-recycled client system with at least one version is
                    // linked to the token in the session's database.
                    Trace.TraceInformation($"Auth session ({authenticationToken}) not found in database {SessionAccess.GetClaim("Database")}");
                    throw new Exception($"Error locating session information");
                }

                // The preference key uses only the first row's system ID, so ID 7 gives
                // "System_7"; it is read from the school's database for the session's user.
                string versionName = await SettingsData.GetPreference("System_" + clientSystems[0].ID.ToString(), school.Database, (int)session.UserID);
                var versionInfo = clientSystems.FirstOrDefault(a => a.Version == versionName);
                // If no row's version equals the preference, for example an empty or stale name,
                // both values come from the first row.
                return Tuple.Create(versionInfo?.Version ?? clientSystems[0].Version, versionInfo?.ApplicationPath ?? clientSystems[0].ApplicationPath);
            }
        }

        /// <summary>
        /// Determine the current school for the user
        /// </summary>
        public static async Task<DBData.Authentication.Model.School> GetSchoolForUser(int userId)
        {
            using AuthContext authContext = await AuthContext.GetContext();
            {
                DBData.Authentication.Model.User user = await authContext.Users.Include(a => a.Schools).ThenInclude(a => a.School).Where(a => a.UserID == userId).FirstOrDefaultAsync();
                // Returns null when the user is missing or has no linked schools; with several
                // schools, the first one returned is used.
                return user?.Schools?.FirstOrDefault()?.School;
            }
        }
    }
}
