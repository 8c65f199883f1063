/*
 * Resolves an authentication token to the client system the session belongs to, along with the
 * application paths the client should use. The session row in the authentication store names the
 * primary database to open. That database is searched for the system tied to the same token. The
 * authentication store then supplies the system's application versions and the user's preferred
 * version. Missing sessions or systems raise exceptions, so callers receive either a populated
 * result or an error.
 */
using System.Data;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Business
{
	public partial class AuthenticationData : IDisposable
	{
		public async Task<Model.ClientSystem?> GetSystemBySession(Guid authenticationToken)
		{
            Model.ClientSystem? response = null;

            using (AuthContext context = await AuthContext.GetContext(false))
            {
                // The session row is looked up first because its Database value chooses which
                // primary database the next step opens.
                DBData.Authentication.Model.UserSession? session = await context.UserSessions.FirstOrDefaultAsync(a => a.AuthenticationID == authenticationToken);
                if (session == null) throw new Exception("Session not found");

                using (TDSContext primary = new TDSContext(session.Database, false, true))
                {
                    // Recycled systems are skipped, and a system matches when any of its user
                    // sessions carries the same token.
                    DBData.Primary.Model.ClientSystem? system = await primary.ClientSystems
                        .Include(a => a.UserSessions)
                        .FirstOrDefaultAsync(a => a.RecycledOn.HasValue == false && a.UserSessions.Any(b => b.AuthenticationToken == authenticationToken));
                    if (system == null)
                    {
                        Trace.TraceInformation($"Auth session ({authenticationToken}) not found in database {ZenvaFen.Session.SessionAccess.GetClaim("Database")}");
                        throw new Exception("Error locating session information");
                    }

                    // Versions are matched by ApplicationID equal to the system's ID, so the two
                    // stores share that key.
                    DBData.Authentication.Model.ClientApplicationVersion[] versions = await context.ApplicationVersions.Where(a => a.ApplicationID == system.ID).ToArrayAsync();

                    DBData.Authentication.Model.User? user = await context.Users.Include(a => a.Schools).ThenInclude(a => a.School).FirstOrDefaultAsync(a => a.UserID == session.UserID);
                    DBData.Authentication.Model.School? school = user?.Schools?.FirstOrDefault()?.School;
                    // The preference key is built from the system ID; ID 7 gives "System_7". It is
                    // read from the user's first school's database.
                    string? preferred = await SettingsData.GetPreference($"System_{system.ID}", school.Database, (int)session.UserID);

                    // The fallback order is the preferred version, then the one flagged Default,
                    // then the first row. The result is null only when no version rows exist.
                    DBData.Authentication.Model.ClientApplicationVersion? version = versions.FirstOrDefault(a => a.Version == preferred);
                    version = version ?? versions.FirstOrDefault(a => a.Default);
                    version = version ?? versions.FirstOrDefault();

                    response = new Model.ClientSystem(system!, false);
                    if (version != null)
                    {
                        response.Version = version.Version;
                        response.ApplicationPath = version.ApplicationPath;
                        response.ApplicationLoginPath = version.LoginPath;
                        response.ApplicationResponsePath = version.LogoutPath;
                    }
                    else
                    {
                        // With no version rows, the paths come from the application record
                        // instead, and Version is left unset.
                        DBData.Authentication.Model.ClientApplication? application = await context.Applications.Where(a => a.ApplicationID == system.ID).FirstOrDefaultAsync();
                        response.ApplicationPath = application!.ApplicationPath;
                        response.ApplicationLoginPath = application.LoginPath;
                        response.ApplicationResponsePath = application.LogoutPath;
                    }
                }
            }

			return response;
		}
    }
}
