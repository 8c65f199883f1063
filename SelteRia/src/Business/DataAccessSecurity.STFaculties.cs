/*
 * Rejects a request for ST faculty records unless the requestor is an admin or linked to each
 * record's school.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task VerifySTFacultyAccess(IEnumerable<int> ids, int requestorId)
        {
            // An empty id set or an admin requestor passes without a database query.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // The requestor's schools come from joining SchoolPeople to Users on PersonID;
                    // one faculty whose file's school is outside them fails the whole set.
                    if (await db.ST_Faculties.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(
                        db.Users,
                        u => u.PersonID,
                        v => v.PersonID,
                        (u, v) => new { u, v })
                    .Where(pair => pair.v.UserID.Equals(requestorId))
                    .Select(pair => pair.u.SchoolID).Contains(p.ST_File.SchoolID)).AnyAsync())
                    {
                        // The message lists every requested id, not only the denied ones.
                        throw new UnauthorizedAccessException(
                            string.Format("You do not have access to the ST Faculty {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
