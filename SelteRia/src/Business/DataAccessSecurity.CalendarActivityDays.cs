/*
 * Restricts a requestor to calendar activity days whose calendar belongs to one of their schools,
 * with admins exempt. A single query looks for any requested day outside those schools and throws
 * UnauthorizedAccessException if one exists.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Checks if the requestor has access to the specified calendar activity days
        /// </summary>
        public static async Task CheckAccessCalendarActivityDays(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, without the admin lookup or a database context.
            if (ids.Any())
            {
                if (await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    return;
                }

                using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
                {
                    // The subquery links the user to a person and then to schools. Ids that match
                    // no day yield no row, so they never cause a throw.
                    if ((await db.DO_CalendarActivityDays.Where(p => ids.Contains(p.Id) && !(
                          from u in db.SchoolPeople
                          join v in db.Users on u.PersonID equals v.PersonID
                          where v.UserID == requestorId
                          select u.SchoolID
                        ).Contains(p.CalendarActivity.Calendar.SchoolID)
                    ).AnyAsync()))
                    {
                        // The message lists every requested id, not only the denied ones.
                        throw new UnauthorizedAccessException(String.Format("You do not have access to the calendar activity days {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
