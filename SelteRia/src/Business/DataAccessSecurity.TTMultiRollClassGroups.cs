/*
 * Checks whether a requestor may act on a set of multi-roll class groups. It throws
 * UnauthorizedAccessException unless the requestor is an admin, or each matching group's timetable
 * file belongs to one of the requestor's schools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckMultiRollClassGroupAccess(IEnumerable<long> ids, int requestorId)
        {
            // An empty id list returns without checking admin status or touching the database.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The subquery maps the requestor's UserID to a PersonID and then to that
                    // person's SchoolIDs. A single group outside those schools throws, while ids
                    // with no matching row never cause a throw.
                    if (await db.TT_MultiRollClassGroups.AnyAsync(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                                               join v in db.Users on u.PersonID equals v.PersonID 
                                                                                               where v.UserID.Equals(requestorId)
                                                                                               select u.SchoolID).Contains(p.TT_File.SchoolID)))
                        throw new UnauthorizedAccessException($"You do not have access to the TT Multi Roll Class Group {ArrayToString(ids)}");
                }
            }
        }
    }
}
