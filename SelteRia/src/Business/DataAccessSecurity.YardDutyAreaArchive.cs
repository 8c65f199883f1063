/*
 * Rejects access to archived yard duty areas unless the requesting user is an admin or is linked
 * to the school of every listed area, throwing UnauthorizedAccessException on the first mismatch.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    public static async Task CheckArchiveYardDutyAreaList(IEnumerable<int> ids, int requestorId)
    {
        // An empty id list returns without any lookup, and admins skip the school check.
        if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            // Each area reaches its school through its archive TD row, and any such school outside
            // the requestor's SchoolPeople schools fails the check. Ids with no matching row yield
            // nothing, so they pass.
            if (await (from p in db.Archive_YardDutyAreas
                 join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                 where ids.Contains(p.ID) && !(from u in db.SchoolPeople join v in db.Users on u.PersonID equals v.PersonID select new {
                            u,
                            v
                        }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(q.SchoolID)
                 select p.ID).AnyAsync())
                throw new UnauthorizedAccessException(
                    $"You do not have access to the Yard Duty Areas Archives {ArrayToString(ids)}");
        }
    }
}
