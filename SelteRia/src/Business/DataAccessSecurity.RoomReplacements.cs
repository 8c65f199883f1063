/*
 * Checks that a requestor may update room availability replacements, throwing
 * UnauthorizedAccessException when any listed replacement lies outside their schools. An empty id
 * list or an admin requestor passes without any database query.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task ValidateAccessToRoomAvailabilityReplacementForUpdateAsync(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
                    // Matches replacements whose calendar's school is not among the requestor's
                    // schools, which come from joining SchoolPeople to Users on PersonID.
                    var roomReplacements = db.DO_RoomReplacements.Where(p => ids.Contains(p.Id) 
                        && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .Where(pair => pair.v.UserID.Equals(requestorId)).Select(pair => pair.u.SchoolID).Contains(p.RoomAvailability.Calendar.SchoolID));
                    // Ids with no matching row are never flagged.
                    if (await roomReplacements.AnyAsync()) throw new UnauthorizedAccessException($"You do not have access to the room availability replacement {ArrayToString(ids)}");
                }
            }
        }
    }
}
