/*
 * Checks that a requestor may act on a set of SO option records, and throws if any record belongs
 * to a school outside those linked to the requestor's person, unless the requestor is an admin.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using Microsoft.Extensions.Logging;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks.Sources;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task ValidateSecuritySOOption(IEnumerable<long> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin lookup or database query.
            if (ids.Any())
            {
                // Admins pass without any per-school check.
                if (await AuthenticationData.CheckHasAdmin(requestorId))
                    return;
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
                {
                    // Flags any requested option whose file's SchoolID is not among the
                    // requestor's schools, found by joining SchoolPeople to Users on PersonID; ids
                    // with no matching option row match nothing and pass.
                    var AnyUnauthedOSOLineId = await db.SO_Options.Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                                                        join v in db.Users on u.PersonID equals v.PersonID
                                                                                                        where v.UserID.Equals(requestorId)
                                                                                                        select u.SchoolID).Contains(p.SO_File.SchoolID))
                    .AnyAsync();

                    // The message lists every requested id, not only the unauthorized ones.
                    if (AnyUnauthedOSOLineId)
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the SO Line {0}", DataAccessSecurity.ArrayToString(ids)));
                }
            }
        }
    }
}
