/*
 * Confirms a requestor may access the given user role records, otherwise throwing
 * UnauthorizedAccessException. Admins pass without querying the roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckUserRolesAccess(int id, int requestorId) => await CheckUserRolesAccess(new int[] { id }, requestorId);
        public static async Task CheckUserRolesAccess(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, without checking admin rights.
            if (ids.Any())
            {
                bool isUnrestricted = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isUnrestricted)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // A role fails if its SchoolID is nonzero and not among the requestor's
                        // schools, found through the Users and SchoolPeople tables by PersonID.
                        // For example, a role in school 3 fails for a requestor in schools 1 and
                        // 2. Roles in school 0 and ids with no matching row never fail.
                        bool invalidAccess = await db.UserRoles.Where(p => ids.Contains(p.ID) && p.SchoolID != 0 && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(h => h.v.UserID == requestorId).Select(h => h.u.SchoolID).Contains(p.SchoolID)).AnyAsync();
                        if (invalidAccess)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the user role {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
