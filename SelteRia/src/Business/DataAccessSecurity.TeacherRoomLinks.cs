/*
 * Throws UnauthorizedAccessException unless the requestor is an admin or belongs, through a
 * school-person record, to the school of the calendar owning every requested calendar activity
 * teacher room link.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task ValidataUserOwnsDOCalendarActivityTeacherRoomLinkArchives(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list passes without any lookup, and the admin check is only made when
            // ids are present.
            if (ids.Any() && !(await AuthenticationData.CheckHasAdmin(requestorId)))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                // The query matches requested links whose calendar school is outside the
                // requestor's schools; ids without a stored row never match, so they pass.
                if (await db.DO_CalendarActivityTeacherRoomLinks
                                .Where(p => ids.Contains(p.Id) && (!(db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                                                       .Where(v => v.v.UserID == requestorId)
                                                                                       .Select(pair => pair.u.SchoolID))
                                                                                 .Contains(p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID)))
                                .AnyAsync())
                {
                    // The message lists every requested id, not only the failing ones.
                    throw new UnauthorizedAccessException(String.Format("You do not have access to the calendar activity teacher room link archive {0}", DataAccessSecurity.ArrayToString(ids)));
                }
            }
        }
    }
}
