/*
 * Refuses a non-admin any student whose own SchoolID is not one of the requestor's schools.
 */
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
        /// An empty list returns before the admin lookup, and IDs with no Students row pass. One
        /// refused row is enough to throw, and the message lists all requested IDs.
        /// </summary>
        public static async Task CheckAllStudents(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    // Same rule as for TT students, but it compares the student's own SchoolID.
                    var hasNoAccess = await db.Students.AnyAsync(p => ids.Contains(p.ID) && db.SchoolPeople.Join(db.Users,
                        u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                        .Where(v => v.v.UserID == requestorId)
                        .Select(h0 => h0.u.SchoolID).Contains(p.SchoolID) == false);
                    if (hasNoAccess)
                        throw new UnauthorizedAccessException($"You do not have access to the Student {ArrayToString(ids)}");
                }
            }
        }
    }
}
