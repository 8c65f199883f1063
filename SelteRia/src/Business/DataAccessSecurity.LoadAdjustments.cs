/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for a load adjustment whose
 * calendar's school is not among their own; an empty id list returns before any admin or database
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {

        public static async Task CheckLoadAdjustmentAccess(
            IEnumerable<int> ids,
            int requestorId)
        {
            if (!ids.Any()) return;

            //Admins get access to everything
            var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId).ConfigureAwait(false);
            if (!hasAdmin)
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {

                    // A single query finds the requestor's schools by joining SchoolPeople to
                    // Users on PersonID, then checks for any requested row outside them. Ids with
                    // no matching row are never flagged.
                    var hasDenyAccess = await db.DO_LoadAdjustments.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                        .Where(v => v.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.Calendar.SchoolID)).AnyAsync().ConfigureAwait(false);
                    // The message lists every requested id, not just the denied ones.
                    if (hasDenyAccess) throw new UnauthorizedAccessException(string.Format("You do not have access to the load adjustment {0}", ArrayToString(ids)));
                }

            }
        }

    }
}
