#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen;

namespace SelteRia.Business
{
  public partial class DataAccessSecurity
  {
    public static async Task TestClassGroupArchivesSecurity(int requestorId, IEnumerable<int> ids)
    {
      // Empty input or an administrator returns before any database query.
      if (!ids.Any() || await AuthenticationData.CheckHasAdmin(requestorId))
        return;
      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
      {
        // Throws when any requested archive belongs to a TD whose school is not among the
        // requestor's schools, found through SchoolPeople linked to the user's PersonID. Requested
        // IDs with no archive row never trigger the error.
        if (await db.Archive_ClassGroups.Join(db.Archive_TDs, p => p.Archive_TDID, q => q.ID, (p, q) => new
        {
          p = p,
          q = q
        }).Where(joined => ids.Contains(joined.p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new
        {
          u = u,
          v = v
        }).Where(userPair => userPair.v.UserID == requestorId).Select(u => u.u.SchoolID).Contains(joined.q.SchoolID)).Select(joined => joined.p.ID).AnyAsync())
          throw new UnauthorizedAccessException(string.Format("You do not have access to the Class Group Archives {0}", ArrayToString(ids)));
      }
    }
  }
}
