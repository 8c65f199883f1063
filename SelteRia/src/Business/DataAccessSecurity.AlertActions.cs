/*
 * Verifies that a requestor may act on given alert action records and throws
 * UnauthorizedAccessException if not. Admins pass without a database query, while other users pass
 * only if every requested alert action's task belongs to a school linked to their person record.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        #region Action Check
public static async Task CheckAccessAlertActions(int id, int requestorId) => await CheckAccessAlertActions(new int[] { id }, requestorId);
static public async Task CheckAccessAlertActions(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin check or query.
            if (ids.Any())
            {
                bool hasAdmin = await SelteRia.Business.AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // Ids with no matching row are not flagged, since only existing rows are
                        // tested.
                        bool noAccess = await db.Tasks_AlertActions
                                        .Where(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(u => u.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.Task.SchoolID))
                                        .AnyAsync();

                        // One denied id rejects the whole batch.
                        if (noAccess)
                            throw new UnauthorizedAccessException($"You do not have access to the alert actions {ArrayToString(ids)}");
                    }
                }
            }
        }


        #endregion
    }
}
