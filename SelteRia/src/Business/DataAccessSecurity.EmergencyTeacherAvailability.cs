/*
 * Rejects a non-admin requestor's request for emergency teacher availability records whose
 * calendar belongs to a school they are not linked to, by throwing UnauthorizedAccessException.
 * The requestor's schools come from SchoolPeople joined to Users on PersonID, checked in one query
 * against the primary database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckAccessToEmergencyTeacherAvailability(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list or an admin requestor skips the query, so nothing is thrown.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // One out-of-school record is enough to throw; ids matching no record are
                    // ignored, so unknown ids pass.
                    if (await db.DO_EmergencyTeacherAvailabilities.AnyAsync(p => ids.Contains(p.Id) && !(from u in db.SchoolPeople
                                                                                                         join v in db.Users
                                                                                                         on u.PersonID equals v.PersonID
                                                                                                         where v.UserID.Equals(requestorId)
                                                                                                         select u.SchoolID).Contains(p.Calendar.SchoolID)))
                        throw new System.UnauthorizedAccessException($"You do not have access to the emergency teacher availabilities {ArrayToString(ids)}");
                }
            }
        }
    }
}
