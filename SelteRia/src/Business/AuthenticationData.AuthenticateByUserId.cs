using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;

namespace SelteRia.Business
{
    /// <summary>
    /// Authentication class to handle user authentication processes
    /// </summary>
    public partial class AuthenticationData : IDisposable
    {
        /// <summary>
        /// Authenticate the user in the database by user id
        /// </summary>
        /// <param name="userId">User Id to authenticate</param>
        /// <param name="systemToken">Identification token of the client system; none is client system 1</param>
        /// <returns>AuthenticationResponse for the user</returns>
        public static async Task<Model.AuthenticationResponse> AuthenticateUser(long userId, Guid? systemToken = null)
        {
            // Response returned for the session
            Model.AuthenticationResponse response = new Model.AuthenticationResponse();

            // Identify database
            DBData.Authentication.Model.School dbSchool = null;

            // Get the AuthenticationContext
            using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                // Get the user
                DBData.Authentication.Model.User user = await ctx.Users.Include(a => a.Schools).ThenInclude(a => a.School).FirstOrDefaultAsync(a => a.UserID == userId);

                // Only the first school link is used; an unknown id or a user with no school links
                // leaves dbSchool null.
                dbSchool = user?.Schools?.FirstOrDefault()?.School;
            }
            // This single check covers both a missing user and a user without a school.
            if (dbSchool == null)
                throw new Exception("Could not identify appropriate user school");

            // Gather session timeout parameter
            int sessionTimeOut = 30;

            // User data for the session
            Tuple<DBData.Primary.Model.User, DBData.Primary.Model.ClientSystem, DBData.Primary.Model.School> userData = null;

            // The token names the system as the sign-in database's Applications know it, shared or the user's school's
            // own (a school's own database gives the shared systems other tokens); its ID is the same in every database
            int systemId = 1;
            if (systemToken != null)
                systemId = (int)((await ClientSystemData.GetApplication((Guid)systemToken, (int)userId))?.ApplicationID ?? 0);

            // Open the user's context
            using (DBData.Primary.TDSContext tdsCtx = new DBData.Primary.TDSContext(dbSchool.Database, false, false))
            {
                // Validate the user
                var data = await tdsCtx.Users.Join(tdsCtx.ClientSystems, p => systemId, r => r.ID, (p, r) => new { p, r })
                                       .Where(p => p.p.Person.Status == true
                                                   && p.p.UserID == userId
                                                   && !p.p.RecycledOn.HasValue
                                                   && !p.r.RecycledOn.HasValue)
                                       .Select(p => new { User = p.p, System = p.r, School = p.p.Person.SchoolPeople.First().School })
                                       .FirstOrDefaultAsync();
                // Null when the person is inactive, the user or client system is recycled, or the
                // id is absent; userData then stays null and the throw below runs after this
                // context is disposed.
                if (data != null)
                {
                    // The join key ties every user to the chosen client system (ID 1 by default). Item3 is
                    // the school of the person's first SchoolPeople entry, and its ID drives the
                    // session, the timeout setting and the central school lookup.
                    userData = new Tuple<DBData.Primary.Model.User, DBData.Primary.Model.ClientSystem, DBData.Primary.Model.School>(data.User, data.System, data.School);

                    // Build the session permissions
                    Model.Permissions sessionPermissions = await BuildSessionPermissions(data.User.UserID, data.System, tdsCtx);

                    // Clear existing and expired sessions
                    tdsCtx.UserSessions.RemoveRange(await tdsCtx.UserSessions.Where(a => a.UserID == data.User.UserID && a.ClientSystemID == data.System.ID).ToArrayAsync());
                    // The removals above are only tracked here, so the user's old sessions for
                    // this system are deleted only when SaveChangesAsync runs below.
                    await ClearExpiredSessions();

                    // Create a new session identifier
                    var session = await tdsCtx.StoredProcedures.CORE_CreateUserSession(null,
                                                                                        data.System.ID,
                                                                                        data.User.UserID,
                                                                                        sessionPermissions.ReadSinglePermissions,
                                                                                        sessionPermissions.ReadMultiPermissions,
                                                                                        sessionPermissions.ReadAdminPermissions,
                                                                                        sessionPermissions.WriteSinglePermissions,
                                                                                        sessionPermissions.WriteMultiPermissions,
                                                                                        sessionPermissions.WriteAdminPermissions,
                                                                                        userData.Item3.ID);
                    // These two identifiers are later copied into the central session record.
                    response.SessionIdentifier = session.Item1;
                    response.AuthenticationIdentifier = session.Item2;
                    // This commits the removals queued above, after the stored procedure has
                    // created the new session.
                    await tdsCtx.SaveChangesAsync();

                    // Get setting
                    sessionTimeOut = await SettingsData.GetSetting(userData.Item3.ID, "SessionTimeOut", tdsCtx, sessionTimeOut);
                }
            }

            // Validate that data exists
            if (userData == null)
                throw new Exception("User or system access not found");

            // Build session with Authentication Context
            using (DBData.Authentication.AuthContext authCtx = await DBData.Authentication.AuthContext.GetContext())
            {
                // Build response
                response.Response = Model.AuthenticationResponse.ResponseType.Success;
                // FirstAsync throws if the central store lacks this school, even though the school
                // database already holds the new session.
                response.School = await authCtx.Schools.FirstAsync(a => a.SchoolID == userData.Item3.ID);
                response.User = await authCtx.Users.FirstOrDefaultAsync(a => a.UserID == userData.Item1.UserID);

                // Store active session 
                authCtx.UserSessions.Add(new DBData.Authentication.Model.UserSession
                {
                    AuthenticationID = response.AuthenticationIdentifier,
                    SessionID = response.SessionIdentifier,
                    Database = response.School.Database,
                    User = response.User,
                    School = response.School,
                    Timeout = sessionTimeOut,
                    LastAccess = DateTime.UtcNow,
                });
                // Timeout is the school's SessionTimeOut setting, or 30 if that setting is absent;
                // LastAccess is in UTC.
                await authCtx.SaveChangesAsync();

                return response;
            }
        }
    }
}
