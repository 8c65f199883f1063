/*
 * Throws UnauthorizedAccessException unless the requestor is an admin or each matched timetable
 * subject's file belongs to a school linked to the requestor.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckUserHasAccessAsync_SubjectIDs(IEnumerable<long> ids, int requestorId)
        {
            // An empty ID set returns at once, with no admin lookup or database query.
            if (ids.Any() == true)
            {
                // Admins skip the per-school check entirely.
                if (await AuthenticationData.CheckHasAdmin(requestorId) == false)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // One subject outside the requestor's SchoolPeople schools fails the whole
                        // set; IDs with no subject row are never counted.
                        if (await db.TT_Subjects
                                .Where(p => ids.Contains(p.ID) && db.SchoolPeople
                                .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                .Where(h => h.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(p.TT_File.SchoolID) == false)
                                .AnyAsync())
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the TT Subject {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
