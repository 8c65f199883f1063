/*
 * Gates access to client systems, throwing UnauthorizedAccessException when a non-admin requestor
 * lacks it and returning normally otherwise. Both overloads skip the database entirely for admins
 * and otherwise open a primary TDSContext and look for an unrecycled access row joining the user
 * to an unrecycled system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {

        /// <summary>
        /// A non-admin passes if they have an access row for the system or if the system is
        /// unrecycled with SchoolID 0.
        /// </summary>
        public static async Task CheckUserClientSystemAccess(int requestorId, int clientSystemId)
        {
            if (await AuthenticationData.CheckHasAdmin(requestorId) == false)
            {
                using (var tdsContext = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    // System ID 1 is excluded, so a row pointing at it never counts as access
                    // here.
                    var hasAccess = await (
                        from q in tdsContext.ClientSystems
                        join u in tdsContext.UserSystemAccesses on q.ID equals u.SystemID
                        where
                            u.UserID.Equals(requestorId)
                            && u.SystemID.Equals(clientSystemId)
                            && q.ID != 1
                            && !q.RecycledOn.HasValue
                            && !u.RecycledOn.HasValue
                        select u
                    ).AnyAsync();
                    // Fallback: an unrecycled system with SchoolID 0 is open to any requestor even
                    // without an access row.
                    if (!hasAccess && !await tdsContext.ClientSystems.AnyAsync(p => p.ID.Equals(clientSystemId) && p.SchoolID.Equals(0) && !p.RecycledOn.HasValue))
                        throw new UnauthorizedAccessException($"You do not have access to the client system {clientSystemId}");
                }
            }
        }

        /// <summary>
        /// Unlike the single-id overload, this has no SchoolID 0 fallback, so every id needs its
        /// own access row.
        /// </summary>
        public static async Task CheckUserClientSystemAccess(int requestorId, IEnumerable<int> ids)
        {
            if (await AuthenticationData.CheckHasAdmin(requestorId) == false)
            {
                using (var tdsContext = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    // One query per id on the shared context; an empty sequence returns without
                    // error.
                    foreach (int id in ids)
                    {
                        var hasAccess = await (
                            from q in tdsContext.ClientSystems
                            join u in tdsContext.UserSystemAccesses on q.ID equals u.SystemID
                            where
                                u.UserID.Equals(requestorId)
                                && u.SystemID.Equals(id)
                                && q.ID != 1
                                && !q.RecycledOn.HasValue
                                && !u.RecycledOn.HasValue
                            select u
                        ).AnyAsync();
                        // Stops at the first denied id, naming it in the message; later ids are
                        // not checked.
                        if (!hasAccess)
                            throw new UnauthorizedAccessException($"You do not have access to the client system {id}");
                    }
                }
            }
        }
    }
}
