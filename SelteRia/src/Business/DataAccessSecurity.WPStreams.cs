/*
 * Checks that a requestor may access every requested WP stream and throws
 * UnauthorizedAccessException if not. Admins skip the check, and so does an empty ID list.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task GetAllWPStreamAccess(IEnumerable<long> ids, int requestorId)
        {
            // An empty ids returns at once, before the admin lookup or any database work.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false);
                // Rejects if any requested stream's file school is outside the requestor's
                // schools, found by joining Users to SchoolPeople on PersonID; IDs with no
                // WP_Streams row never match, so they pass.
                if (await db.WP_Streams.AnyAsync(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(p.WP_File.SchoolID)))
                    throw new UnauthorizedAccessException(string.Format("You do not have access to the WP Stream {0}", ArrayToString(ids)));
            }
        }
    }
}
