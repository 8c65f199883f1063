/*
 * Throws UnauthorizedAccessException when a non-admin requestor names any PNP student whose file
 * belongs to a school where the requestor is not a person; empty input and admins skip the
 * database.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {

        public static async Task Check_PNP_Student_ID(IEnumerable<long> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId)) //Admins don't have to follow this rule
            {
                // The requestor's schools come from a correlated subquery joining SchoolPeople to
                // Users on PersonID, so the test is a single query. A requested ID with no PNP
                // student row yields no row and does not deny.
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Same rule, applied to the school of each student's PNP file.
                    if (await db.PNP_Students.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(p.PNP_File.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the PNP Student {0}", ArrayToString(ids)));
                }
            }
        }
    }
}
