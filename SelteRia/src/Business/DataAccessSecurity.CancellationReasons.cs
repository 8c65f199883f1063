using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    /* This class manages the filters that prevent a user from accessing data they do not have permission to access */
    public partial class DataAccessSecurity
    {

        /* Cancellation Reasons */
        public static async Task RequestorCanAccessCancellationReasons(IEnumerable<int> ids, int requestorId)
        {
            // An empty set returns without any check.
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Finds any requested reason whose school is not one of the requestor's
                        // schools; a reason with no school is compared as school 0. Ids with no
                        // matching reason produce no row, so they never cause refusal.
                        bool unauthorized = await db.DO_CancellationReasons.Where(p => ids.Contains(p.Id) && !db.SchoolPeople
                                              .Join(db.Users,
                                              u => u.PersonID,
                                              v => v.PersonID,
                                              (u, v) => new { u, v })
                                              .Where(v => v.v.UserID == requestorId)
                                              .Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.u.SchoolID).Contains(p.SchoolID ?? 0))
                                              .AnyAsync();
                        // One unmatched reason refuses the whole set, and the message lists every
                        // requested id.
                        if (unauthorized)
                            throw (new UnauthorizedAccessException(string.Format("You do not have access to the cancellation reasons {0}", ArrayToString(ids))));
                    }
                }
            }
        }
    }
}
