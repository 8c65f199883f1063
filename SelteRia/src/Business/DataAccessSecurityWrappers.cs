/*
 * Rejects a requestor lacking admin or support rights when any requested user set belongs to a
 * school they are not linked to.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task EnsureUserSetAccess(IEnumerable<Guid> ids, int requestorId)
        {
            // An empty id list returns at once, with no role or database checks.
            if (ids.Any())
            {
                //call helper and get what is needed
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    // Admin, or else support, rights skip the school check.
                    if (!await AuthenticationData.CheckHasSupport(requestorId))
                    {
                        // The requestor's schools come from joining SchoolPeople to Users on
                        // PersonID; e.g. sets in schools 5 and 7 against a requestor linked only
                        // to school 5 throw.
                        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                            if (await db.UserSets.AnyAsync(p => ids.Contains(p.SetID) && !db.SchoolPeople.Join(db.Users,  u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(p.SchoolID)))
                                throw new UnauthorizedAccessException(string.Format("You do not have access to the user ser {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
