/*
 * Denies a requestor access to WP lines outside their own schools by throwing
 * UnauthorizedAccessException, and admins pass without checks.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public async static Task CheckUserAccess_WPLines(IEnumerable<long> ids, int requestorId)
        {
            // An empty ID set returns at once, skipping the admin lookup and the database query.
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Matches any requested line whose file's school is not among the
                        // requestor's schools (found through person-to-user links); IDs matching
                        // no line never fail.
                        if (await db.WP_Lines.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u,v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.WP_File.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException($"You do not have access to the WP Line {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
