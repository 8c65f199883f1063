using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task ValidateAccessCalendarActivityStudentIdsAsync(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns without any check.
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                // Administrators skip the per-school check entirely.
                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    // Throws if any requested row's calendar school is outside the requester's
                    // linked schools; ids matching no row raise nothing.
                    if (await db.DO_CalendarActivityStudents.Where(p => ids.Contains(p.Id)
                       && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                       .Where(p => p.v.UserID == requestorId)
                       .Select(p => p.u.SchoolID)
                       .Contains(p.CalendarActivityDay!.CalendarActivity!.Calendar!.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException(
                            $"You do not have access to the calendar activity students {ArrayToString(ids)}");
                }
            }
        }
    }
}
