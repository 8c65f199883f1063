/*
 * Throws UnauthorizedAccessException unless the requestor is an admin or is linked, through a
 * shared person record, to each listed school found in the database.
 */
using AutoMapper;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task AssertHasAccessToSchools(int requestorId, IEnumerable<int> ids) {
            // An empty ID list passes without any query, and admins skip the check entirely.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId)) {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                // Looks for any listed school missing from the requestor's schools (SchoolPeople
                // joined to Users on PersonID); IDs with no matching school row never cause the
                // throw.
                if (await db.Schools.Where(p => ids.Contains(p.ID) && !db.SchoolPeople
                    .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                    .Where(pair => pair.v.UserID.Equals(requestorId))
                    .Select(pair => pair.u.SchoolID)
                    .Contains(p.ID)).AnyAsync()) {
                    throw new UnauthorizedAccessException($"You do not have access to the school {ArrayToString(ids)}");
                }
            }
        }
    }
}
