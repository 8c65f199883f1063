/*
 * Rejects access to reminder messages whose calendar's school is outside the schools linked to the
 * requesting user's person record, unless that user is an admin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.DBData.Primary;

namespace SelteRia.Business {
    /// <summary>
    /// Data Security Layer
    /// </summary>
    public partial class DataAccessSecurity {

        public static async Task CheckReminderMessage(IEnumerable<int> ids, int requestorId) {
            // An empty id list returns at once, with no admin lookup or database query.
            if (ids.Any()) {
                bool isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin) {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary)) {
                        // Joins SchoolPeople to Users on PersonID to get the requestor's schools;
                        // one requested message whose calendar school is not among them fails the
                        // whole request.
                        if (await db.DO_ReminderMessages.Where(p => ids.Contains(p.Id)
                                 && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                 .Where(h=>h.v.UserID == requestorId)
                                 .Select(u => u.u.SchoolID).Contains(p.Calendar.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException($"You do not have access to the reminder messages {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
