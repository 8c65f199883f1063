/*
 * Lets only admins, or users linked to a meeting's school, reference timetable meetings; otherwise
 * it throws UnauthorizedAccessException to stop the caller.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        // Checks if user has access to the meetings
        public async static Task CheckHasAccessTTMeeting(IEnumerable<long> ids, int requestorId)
        {
            // An empty id set, or an admin requestor, passes without querying the database.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                // Fails if any requested meeting's file school is not among the requestor's
                // schools; ids matching no meeting are not rejected.
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // Ensure user has means to view all these meeting IDs
                    if (await db.TT_Meetings
                        .AnyAsync(p => ids.Contains(p.ID) && db.SchoolPeople.Join(
                            db.Users,
                            u => u.PersonID,
                            v => v.PersonID, (u, v) => new { u, v })
                        .Where(v => v.v.UserID == requestorId)
                        .Select(u => u.u.SchoolID).Contains(p.TT_File.SchoolID)==false))
                    {
                        // The message lists every requested id, not only the denied ones.
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the TT Meeting {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
