/*
 * Checks that a requestor may reach the given tasks, throwing UnauthorizedAccessException
 * otherwise. Admins pass without a database query, and others are checked against the schools
 * their user record links them to through SchoolPeople.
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
        public static async Task CheckHasAccessToTasks(int id, int requestorId) => await CheckHasAccessToTasks(new int[] { id }, requestorId);
        public async static Task CheckHasAccessToTasks(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, before the admin lookup.
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (isAdmin)
                    return;

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // True when any requested task's SchoolID is outside the requestor's schools;
                    // ids not found in Tasks_Tasks don't count.
                    var authorized = await db.Tasks_Tasks.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users.Where(v => v.UserID == requestorId), u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.u.SchoolID).Contains(p.SchoolID)).AnyAsync();

                    if (authorized)
                        throw new UnauthorizedAccessException($"You do not have access to the tasks {ArrayToString(ids)}");
                }
            }
        }
    }
}
