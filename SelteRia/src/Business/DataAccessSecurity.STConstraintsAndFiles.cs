using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Throws <see cref="UnauthorizedAccessException"/> if the user does not have the necessary access to implement any of the STConstraints.
        /// </summary>
        public static async Task CheckHasSTConstraintAccess(int requestorId, IEnumerable<int> ids)
        {
            // An empty id list returns at once, before the admin lookup, so it never throws.
            // Administrators also skip the school check.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                // Throws if any constraint's file belongs to a school not linked to the requestor
                // through SchoolPeople and Users by PersonID. Ids that match no constraint never
                // cause a throw.
                if (await db.ST_Constraints.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.ST_File.SchoolID)).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the ST Constraint {ArrayToString(ids)}");
            }
        }

        /// <summary>
        /// Throws <see cref="UnauthorizedAccessException"/> if the user does not have the necessary access to any of the ST Files.
        /// </summary>
        public static async Task CheckHasSTFileAccess(int requestorId, IEnumerable<int> ids)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                // Same rule as for constraints, but the school comes from the file itself. One
                // unlinked file refuses the whole list.
                if (await db.ST_Files.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the ST File {ArrayToString(ids)}");
            }
        }
    }
}
