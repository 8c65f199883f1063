/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for any status action whose
 * task belongs to a school they are not linked to, where links come from joining school-person
 * records to users on person ID.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckStatusActionRequestor(IEnumerable<int> ids, int requestorId)
        {
            // An empty ids list skips the admin check and the database, and admins skip the school
            // check.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                // One out-of-scope match is enough to throw, while IDs with no matching status
                // action row pass silently.
                if (await db.Tasks_StatusActions
                        .Where(p => ids.Contains(p.ID) && !(db.SchoolPeople.Join(
                          db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                          .Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.Task.SchoolID)))
                        .AnyAsync())

                    throw new UnauthorizedAccessException($"You do not have access to the status actions {DataAccessSecurity.ArrayToString(ids)}");
            }
        }
    }
}
