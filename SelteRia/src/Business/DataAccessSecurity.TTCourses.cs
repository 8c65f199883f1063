/*
 * Rejects requests for TT courses by ID with UnauthorizedAccessException unless the requester is
 * an admin or is linked, through their user's person, to the school owning each course's TT_File.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using SelteRia.DBData.Primary;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckTTCourseId(IEnumerable<long> ids, int requestorId)
        {
            // An empty ID set passes without any admin or database check.
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                    // A single query looks for any requested course whose school is outside the
                    // requester's SchoolPeople schools; one such course rejects the whole set,
                    // while IDs matching no course are ignored.
                    if (await db.TT_Courses.AnyAsync(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                                  join v in db.Users on u.PersonID equals v.PersonID
                                                                                  where v.UserID.Equals(requestorId)
                                                                                  select u.SchoolID).Contains(p.TT_File.SchoolID)))
                        throw new UnauthorizedAccessException($"You do not have access to the TT Course {ArrayToString(ids)}");
                }
            }
        }
    }
}
