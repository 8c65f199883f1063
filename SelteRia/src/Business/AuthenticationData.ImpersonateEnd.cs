/*
 * Clears the impersonator on every row of the session that owns a given authentication token, in
 * the primary database.
 */
#nullable disable
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {

        public async Task ImpersonateEnd(Guid authenticationToken)
        {
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Self-joining on SessionID matches the row with this token, then returns every
                // row of its session, including rows with other tokens.
                var sessions = await context.UserSessions.Join(context.UserSessions, a => a.SessionID, b => b.SessionID, (a,b) => new { a, b}).Where(b => b.a.AuthenticationToken == authenticationToken).Select(b => b.b).ToArrayAsync();

                // This could happen if a session was terminated outside the impersonating session
                if (!sessions.Any())
                    throw new System.Security.Authentication.AuthenticationException("Could not find session to terminate impersonation");

                foreach (var session in sessions)
                {
                    session.ImpersonatingID = null;
                }

                // Writes every cleared value in one save; nothing changes before this.
                await context.SaveChangesAsync();
            }
        }

    }
}
