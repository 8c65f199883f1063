/*
 * Rejects a non-admin requestor's access to report actions when any listed action's task belongs
 * to a school the requestor is not linked to through SchoolPeople and Users.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    #region Security methods

    public static async Task CheckUserAccessReportAction(IEnumerable<int> ids, int requestorId)
    {
        // An empty id list or an admin requestor returns at once, without opening the database.
        if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
        {
            using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            // One action outside the requestor's schools fails the whole set, while ids with no
            // matching row never cause the throw.
            if (await db.Tasks_ReportActions.Where(p => ids.Contains(p.ID)
                    && !(from u in db.SchoolPeople
                         join v in db.Users on u.PersonID equals v.PersonID
                         where v.UserID.Equals(requestorId)
                         select u.SchoolID).Contains(p.Task.SchoolID)).AnyAsync())
                throw new UnauthorizedAccessException($"You do not have access to the report actions {DataAccessSecurity.ArrayToString(ids)}");
        }
    }
    #endregion
}
