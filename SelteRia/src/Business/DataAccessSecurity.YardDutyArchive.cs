/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for archived yard duties
 * outside their schools; admins always pass, and an empty id set returns without any lookup.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        #region CheckAuthorizedArchiveYardDutySubscriptionAccess

        public static async Task CheckAuthorizedArchiveYardDutySubscriptionAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!hasAdmin)
                {
                    using var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                    // A duty counts as unauthorized when its archived TD's SchoolID is not among
                    // the schools linked to the requestor's person through SchoolPeople. Ids with
                    // no matching archived duty produce no row, so they never cause a failure.
                    var isUnauthorized = await (
                        from p in context.Archive_YardDuties
                        join q in context.Archive_TDs on p.Archive_TDID equals q.ID
                        where ids.Contains(p.ID) && !(
                            from u in context.SchoolPeople
                            join v in context.Users on u.PersonID equals v.PersonID
                            where v.UserID == requestorId
                            select u.SchoolID
                        ).Contains(q.SchoolID)
                        select p.ID
                    ).AnyAsync();

                    // The message lists every requested id, not only those that failed.
                    if (isUnauthorized)
                        throw new UnauthorizedAccessException(
                            $"You do not have access to the Yard Duty Archives {ArrayToString(ids)}");
                }
            }
        }

        #endregion
    }
}
