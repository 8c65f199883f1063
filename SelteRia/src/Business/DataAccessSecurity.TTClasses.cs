/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for any TT class whose
 * TT_File school is not one the requestor is linked to through SchoolPeople and Users.
 */
#pragma warning disable CS8600,CS8602,CS8604,CS8625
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
        public static async Task CheckTTClassAccess(IEnumerable<long> ids, int requestorId)
        {
            // An empty id list returns before the admin lookup, and admins skip the database query
            // entirely.
            if(ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                // Ids with no matching TT_Classes row are never flagged, so unknown ids pass
                // silently.
                if(await db.TT_Classes.Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new {u, v}).Where(pair => pair.v.UserID.Equals(requestorId)).Select(pair => pair.u.SchoolID).Contains(p.TT_File.SchoolID)).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the TT Class {ArrayToString(ids)}");
            }
            return;
        }
    }
}
