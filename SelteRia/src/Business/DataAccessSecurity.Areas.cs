/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for any area outside the
 * schools their user record is linked to.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    /// <summary>
    /// Wraps one id in an array so both overloads share one check.
    /// </summary>
    public static async Task CheckAreasAccess(int id, int requestorId) => await CheckAreasAccess(new int[] { id }, requestorId);
    public static async Task CheckAreasAccess(IEnumerable<int> ids, int requestorId)
    {
        // Empty input passes without any admin or database lookup.
        if (ids.Any())
        {
            var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!hasAdmin)
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Schools come from joining SchoolPeople to Users on PersonID; ids matching no
                    // area are ignored.
                    if (await db.Areas.AnyAsync(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.SchoolID)))
                    {
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the area {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
