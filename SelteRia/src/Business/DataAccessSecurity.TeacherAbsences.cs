/*
 * Enforces access to teacher absence records. A non-admin requestor passes only if every requested
 * absence belongs, through its calendar, to a school linked to the requestor's person; otherwise
 * an UnauthorizedAccessException is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckUserHasAccessTeacherAbsencesAsync(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns before the admin lookup, and admins skip the database
            // query.
            if (ids.Any() && !(await AuthenticationData.CheckHasAdmin(requestorId)))
            {
                using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);
                // Looks for any requested absence whose calendar school is missing from the
                // schools joined to the requestor's user record. Ids with no matching absence row
                // are never found here, so they do not cause a rejection.
                if (await db.DO_TeacherAbsences.Where(p => ids.Contains(p.Id) && !Queryable.Contains(from u in db.SchoolPeople
                                                                                                     join v in db.Users
                                                                                                       on u.PersonID equals v.PersonID
                                                                                                     where v.UserID == requestorId
                                                                                                     select u.SchoolID, p.Calendar.SchoolID)).AnyAsync())
                    throw new UnauthorizedAccessException($"You do not have access to the teacher absences {ArrayToString(ids)}");
            }
        }
    }
}
