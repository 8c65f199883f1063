using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Throws for a non-admin if any existing reason's calendar school is not linked to the
        /// requestor's person; ids with no matching row never cause refusal.
        /// </summary>
        public static async Task EnsureAccessToDoRoomAvailabilityReasons(IEnumerable<int> ids, int requestorId)
        {
            // An empty list returns at once, skipping the admin lookup and query.
            if (ids.Any())
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                        if (await db.DO_RoomAvailabilityReasons.Where(p => ids.Contains(p.Id) && !(from u in db.SchoolPeople join v in db.Users on u.PersonID equals v.PersonID where v.UserID == requestorId select u.SchoolID).Contains(p.Calendar.SchoolID)).AnyAsync())
                            throw new UnauthorizedAccessException(String.Format("You do not have access to the room availability reasons {0}", ArrayToString(ids)));
        }
    }
}
