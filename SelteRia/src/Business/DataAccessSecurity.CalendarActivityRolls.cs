/*
 * Refuses access to calendar activity rolls unless the id list is empty, the requestor is an
 * administrator, or every existing requested roll lies in a school the requestor is linked to
 * through SchoolPeople and Users.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {

        public static async Task CheckAccessForClassRolls(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    // The school is reached through CalendarActivityDayRoom, CalendarActivityDay,
                    // CalendarActivity and Calendar. A true result means at least one roll failed,
                    // and the call throws.
                    var hasClasses = await db.DO_CalendarActivityRolls.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                                                         .Where(v => v.v.UserID == requestorId)
                                                                                         .Select(h => h.u.SchoolID)
                                                                                         .Contains(p.CalendarActivityDayRoom.CalendarActivityDay.CalendarActivity.Calendar.SchoolID))
                                                                        .AnyAsync();
                    if (hasClasses)
                        throw new UnauthorizedAccessException($"You do not have access to the calendar activity rolls {ArrayToString(ids)}");
                }
            }
        }
    }
}
