using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        #region Access
        

        /// <summary>
        /// Returns normally on access; refusal comes only as UnauthorizedAccessException.
        /// </summary>
        public static async Task CheckCalendarActivityTeacherAccess(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list or an admin requestor returns without querying, so both pass.
            if (ids.Any() && !(await AuthenticationData.CheckHasAdmin(requestorId)))
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                // Refuses when any requested record's calendar belongs to a school the requestor
                // is not linked to. Ids matching no record cause no refusal.
                if (await db.DO_CalendarActivityTeachers.Where(p => ids.Contains(p.Id) &&
                        !(from u in db.SchoolPeople
                          join v in db.Users on u.PersonID
                          equals v.PersonID
                          where v.UserID == requestorId
                          select u.SchoolID
                         ).Contains(p.CalendarActivityDay.CalendarActivity.Calendar.SchoolID)
                    )
                    .AnyAsync()) throw new UnauthorizedAccessException($"You do not have access to the calendar activity teachers {ArrayToString(ids)}");
            }
        }
        #endregion
    }
}
