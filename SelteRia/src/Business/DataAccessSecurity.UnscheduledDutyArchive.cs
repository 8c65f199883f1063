/*
 * Checks that a requestor may access the given archived unscheduled duties and throws if not.
 * Empty id lists and admins pass with no database query. Otherwise one query looks for any
 * requested duty whose archive TD belongs to a school the requestor is not linked to through their
 * person record.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task AssertUnscheduledDuty_Archive_Access(IEnumerable<int> ids, int requestorId)
        {
            // An empty list returns at once, with no admin lookup.
            if (ids.Any())
            {
                var rHasAdministrativeAccess = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!rHasAdministrativeAccess)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Ids with no matching archive row are dropped by the join, so they never
                        // cause a failure.
                        if (await (from p in db.Archive_UnscheduledDuties
                                   join q in db.Archive_TDs
                                   on p.Archive_TDID equals q.ID
                                   where ids.Contains(p.ID)
                                         && !(from u in db.SchoolPeople
                                              join v in db.Users
                                              on u.PersonID equals v.PersonID
                                              where v.UserID.Equals(requestorId)
                                              select u.SchoolID).Contains(q.SchoolID)
                                   select p.ID).AnyAsync())
                        {
                            // The message lists every requested id, not only the ones that were
                            // refused.
                            throw new UnauthorizedAccessException($"You do not have access to the Unscheduled Duty Archives {ArrayToString(ids)}");
                        }
                    }
                }
            }
        }
    }
}
