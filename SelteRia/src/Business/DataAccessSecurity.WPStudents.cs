/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for WP student records
 * outside their schools.
 */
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
    public static async Task WPStudentAccess(IEnumerable<long> ids, int requestorId)
    {
      // Empty ids or an admin requestor skip the database query, so neither can throw.
      if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
        {
          using TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

          // Schools come from SchoolPeople rows whose PersonID matches the requestor's user. A
          // student fails when its file's SchoolID is not among them. Ids with no matching row
          // never cause a throw.
          if (await db.WP_Students.AnyAsync(p => ids.Contains(p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID == requestorId).Select(v => v.u.SchoolID).Contains(p.WP_File.SchoolID)))
            throw new UnauthorizedAccessException(string.Format("You do not have access to the WP Student {0}", DataAccessSecurity.ArrayToString(ids)));
        }
    }
  }
}
