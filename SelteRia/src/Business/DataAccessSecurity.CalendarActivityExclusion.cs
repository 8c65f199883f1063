/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for any calendar activity
 * whose calendar's school is not one of their schools. Admins skip the database query entirely.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace SelteRia.Business {
    public partial class DataAccessSecurity {
        public static async Task Check_CalendarActivity_Exclusion(IEnumerable<int> ids, int requestorId) {
            // An empty id list returns without any check.
            if (ids.Any()) {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin) {
                    using TDSContext db = new(TDSContext.ConnectionType.Primary);
                    // Joining SchoolPeople to Users on PersonID yields the requestor's school ids.
                    // Ids matching no activity are never flagged.
                    bool anyExclusions = await db.DO_CalendarActivities.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(pair => pair.v.UserID == requestorId).Select(pair => pair.u.SchoolID).Contains(p.Calendar.SchoolID)).AnyAsync();
                    if (anyExclusions) throw new UnauthorizedAccessException(string.Format("You do not have access to the calendar activities {0}", ArrayToString(ids)));
                }
            }
        }
    }
}
