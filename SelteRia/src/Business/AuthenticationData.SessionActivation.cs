/*
 * Both methods first purge expired sessions, then look up the token in the authentication store to
 * learn which database holds the session, and open a TDSContext on that database for the
 * tenant-side check. UpdateSessionActivationAsync matches the session together with its client
 * system's token and stamps LastAccess in both stores. VerifyPersonActiveStatusAsync only reads,
 * reporting whether the session's person still has an active status.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        #region Authentication

        /// <summary>
        /// Updates the Last Access date (LastAccess) of the session
        /// </summary>
        /// <param name="authenticationToken"></param>
        /// <returns>False if the session is no longer active. True if session is updated.</returns>
        public async static Task<bool> UpdateSessionActivationAsync(Guid authenticationToken, Guid clientToken = default(Guid))
        {
            bool ret = false;
            // Expired sessions are removed first, so a lapsed token is not found below and the
            // method returns false.
            await ClearExpiredSessions();

            using (var auth = await AuthContext.GetContext(false))
            {
                // The central record names the database that holds the session; with no record,
                // nothing is written and the result stays false.
                var authP = await auth.UserSessions.FirstOrDefaultAsync(a => a.AuthenticationID == authenticationToken);

                if (authP != null)
                {
                    using (var db = new TDSContext(authP.Database, false, true))
                    {
                        // The join makes the session's client system carry the given client token,
                        // so a right authentication token from a different client yields null and
                        // no tenant-side update.
                        var session = await db.UserSessions.Join(db.ClientSystems, a => a.ClientSystemID, b => b.ID, (a, b) => new { a, b })
                            .Where(a => a.a.AuthenticationToken == authenticationToken && a.b.IdentificationToken == clientToken)
                            .Select(h => h.a)
                            .FirstOrDefaultAsync();
                        if (session != null)
                        {
                            session.LastAccess = DateTime.UtcNow;
                            try
                            {
                                // A concurrency conflict on this save is swallowed, and the method
                                // still reports true.
                                await db.SaveChangesAsync();
                            }
                            catch (DbUpdateConcurrencyException)
                            {
                            }
                            ret = true;
                        }
                    }

                    // This stamp runs whether or not the tenant-side session matched, so the
                    // central record is refreshed even when false is returned.
                    authP.LastAccess = DateTime.UtcNow;
                    try
                    {
                        await auth.SaveChangesAsync();
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                    }
                }
            } 

            return ret;
        }

        /// <summary>
        /// Forces the revalidation of user belonging
        /// </summary>
        /// <param name="authenticationToken"></param>
        /// <returns>False if session is no longer active or the person is inactive. True if session is intact.</returns>
        public async static Task<bool> VerifyPersonActiveStatusAsync(Guid authenticationToken)
        {
            await ClearExpiredSessions();

            using (var auth = await AuthContext.GetContext(false))
            {
                var authP = await auth.UserSessions.FirstOrDefaultAsync(a => a.AuthenticationID == authenticationToken);

                if (authP != null)
                {
                    using (var db = new TDSContext(authP.Database, false, false))
                    {
                        // Only sessions whose person has Status true count; the client token is
                        // not compared here, but the join still drops sessions lacking a client
                        // system row.
                        var session = await db.UserSessions.Join(db.ClientSystems, a => a.ClientSystemID, b => b.ID, (a, b) => new { a, b })
                            .AnyAsync(a => a.a.AuthenticationToken == authenticationToken
                            && a.a.User.Person.Status == true); 
                        if (session)
                        {
                            return true;
                        }
                    }
                }
            }
            // Reached when the token is unknown after the purge or the person is inactive.
            return false;
        }

        #endregion
    }
}
