/*
 * Throws unless the requestor is an admin or every requested archive group is in a school linked
 * to the requestor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task VerifyAdminAccessToArchiveGroups(IEnumerable<int> ids, int requestorId)
        {
            // Short circuit to avoid calling the database
            if(ids.Any())
            {
                // Admins skip the per-school query entirely.
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if(!isAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // True if any requested group's school is not among the requestor's
                        // schools (SchoolPeople joined to Users on PersonID); ids with no matching
                        // group never match, so they pass.
                        bool result = await db.ArchiveGroups
                            .Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new {u, v}).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID))
                            .AnyAsync();

                        // The message lists all requested ids, not only the rejected ones.
                        if (result) throw new UnauthorizedAccessException($"You do not have access to the folder {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
