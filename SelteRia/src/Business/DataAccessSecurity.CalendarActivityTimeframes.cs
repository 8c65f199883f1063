using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    private static async Task CheckRequestorHasAccess(int requestorId, IEnumerable<int> ids)
    {
        // An empty id list passes without an admin lookup or query.
        if (ids.Any())
        {
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            // Administrators skip the per-school check entirely.
            if (!isAdmin)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                // True when any requested period's calendar belongs to a school not linked to the
                // requestor through SchoolPeople and Users; that single match refuses the whole
                // request.
                var denied = await db.DO_CalendarActivityTimeframes.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u,v) => new {u,v } ).Where(v=>v.v.UserID == requestorId).Select(v => v.u.SchoolID).Contains(p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID)).AnyAsync();
                if (denied)
                    throw new UnauthorizedAccessException($"You do not have access to the calendar activity periods {ArrayToString(ids)}");
            }
        }
    }
}
