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
/// Throws UnauthorizedAccessException when a non-admin requests any email server tied to a school
/// they are not linked to. Servers with no SchoolID, and ids that match no row, never cause a
/// refusal.
/// </summary>
private async Task SecurityCheck_EmailServer(IEnumerable<int> ids, int requestorId) {
                // An empty id list returns at once, with no admin lookup and no database query.
                if (ids.Any()) {
                    if (!(await AuthenticationData.CheckHasAdmin(requestorId))) {
                        // The requestor's schools come from SchoolPeople joined to Users on
                        // PersonID, and the whole test runs as one AnyAsync query. The error
                        // message lists every requested id, not only the refused ones.
                        using (SelteRia.DBData.Primary.TDSContext db = new (SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) 
                            if (await db.EmailServers.Where(p => ids.Contains(p.Id) && p.SchoolID.HasValue &&
                                !db.SchoolPeople
                                  .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                  .Where(h => h.v.UserID == requestorId)
                                  .Select(u => u.u.SchoolID)
                                  .Contains(p.SchoolID.Value)).AnyAsync()) throw new UnauthorizedAccessException(String.Format("You do not have access to the email server {0}", ArrayToString(ids)));
                    }
                }


}

/// <summary>
/// Same rule as SecurityCheck_EmailServer, applied to SendEmails rows.
/// </summary>
private async Task SecurityCheck_Email(IEnumerable<int> ids, int requestorId) {
                if (ids.Any()) {
                    if (!(await AuthenticationData.CheckHasAdmin(requestorId))) {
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

/// <summary>
/// Same rule as SecurityCheck_EmailServer, applied to EmailTemplates, whose school column is named
/// SchoolId.
/// </summary>
private async Task SecurityCheck_EmailTemplate(IEnumerable<int> ids, int requestorId) {
                if (ids.Any()) {
                    if (!(await AuthenticationData.CheckHasAdmin(requestorId))) {
                        using (SelteRia.DBData.Primary.TDSContext db = new (SelteRia.DBData.Primary.TDSContext.ConnectionType.Primary, false, false)) 
                            if (await db.EmailTemplates.Where(p => ids.Contains(p.Id) && p.SchoolId.HasValue &&
                                !db.SchoolPeople
                                  .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                  .Where(h => h.v.UserID == requestorId)
                                  .Select(u => u.u.SchoolID)
                                  .Contains(p.SchoolId.Value)).AnyAsync()) throw new UnauthorizedAccessException(String.Format("You do not have access to the email template {0}", ArrayToString(ids)));
                    }
                }


}

    }
}
