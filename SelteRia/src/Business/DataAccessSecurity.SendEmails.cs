/*
 * Refuses a non-admin requestor access to SendEmails rows whose school is not one of the schools
 * linked to that requestor through SchoolPeople and Users. When refused, it throws
 * UnauthorizedAccessException listing every requested id. An empty id list, or a requestor who is
 * an admin, returns without opening a database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Microsoft.Data.SqlClient;
using ZenvaFen;
using System.Collections;

namespace SelteRia.Business {
    public partial class DataAccessSecurity {



/// <summary>
/// Same rule as SecurityCheck_EmailServer, applied to SendEmails rows.
/// </summary>
private static async Task SecurityCheck_Email(IEnumerable<int> ids, int requestorId) {
                if (ids.Any()) {
                    if (!(await AuthenticationData.CheckHasAdmin(requestorId))) {
                        // A row with a null SchoolID fails the HasValue test and so never refuses.
                        // Ids with no SendEmails row are never found either. Only an existing row
                        // tied to some other school refuses the whole batch.
                        using (SelteRia.DBData.Primary.TDSContext db = new (SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) 
                            if (await db.SendEmails.Where(p => ids.Contains(p.Id) && p.SchoolID.HasValue &&
                                !db.SchoolPeople
                                  .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                  .Where(h => h.v.UserID == requestorId)
                                  .Select(u => u.u.SchoolID)
                                  .Contains(p.SchoolID.Value)).AnyAsync()) throw new UnauthorizedAccessException(String.Format("You do not have access to the email {0}", ArrayToString(ids)));
                    }
                }


}


    }
}
