/*
 * Rejects a requestor's access to task executions unless they are an admin or every execution's
 * task belongs to a school linked to their person record. A failing check throws
 * UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

#nullable disable
namespace SelteRia.Business;

public partial class DataAccessSecurity
{
  public static async Task CheckRequestorHasAccessToExecution(int id, int requestorId) => await CheckRequestorHasAccessToExecution(new int[] { id }, requestorId);
  public static async Task CheckRequestorHasAccessToExecution(IEnumerable<int> ids, int requestorId)
  {
    // An empty id set returns without the admin lookup or a database query, and admins skip the
    // school check.
    if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
    {
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        // A single execution outside the requestor's schools fails the whole set. Ids with no
        // matching execution produce no rows and so never throw.
        if (await db.Tasks_Executions.Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                         join v in db.Users on u.PersonID equals v.PersonID
                                                                         where v.UserID.Equals(requestorId)
                                                                         select u.SchoolID).Contains(p.Task.SchoolID)).AnyAsync())
          throw new UnauthorizedAccessException(string.Format("You do not have access to the executions {0}", DataAccessSecurity.ArrayToString(ids)));
      }
    }
  }
}
