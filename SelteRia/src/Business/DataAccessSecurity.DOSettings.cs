using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using SelteRia.DBData;
using System.Security.Policy;
using SelteRia.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Dynamic;
using System.Linq.Expressions;

namespace SelteRia.Business
{
	public partial class DataAccessSecurity
    {
        public static async Task AssertUserHasAccessToDOSettings(IEnumerable<int> ids, int requestorId)
        {
            // An empty id set returns at once, without the admin lookup. Administrators skip the
            // school check entirely.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                //Assert that the requestor has access to the schools of all the settings
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // Runs as a single query. It is true when any requested setting's SchoolID is
                    // missing from the schools linked to the requestor's person through
                    // SchoolPeople.
                    var accessDisallowed = await db.DO_DOSettings.Where(p => ids.Contains(p.Id) && !db.SchoolPeople
                                                    .Join(db.Users, u => u.PersonID, v => v.PersonID, (u,v) => new { u, v})
                                                    .Where(h => h.v.UserID.Equals(requestorId))
                                                    .Select(h => h.u.SchoolID)
                                                    .Contains(p.SchoolID))
                                                    .AnyAsync();

                    // The message lists every requested id, not only the refused ones.
                    if (accessDisallowed) throw new UnauthorizedAccessException(String.Format("You do not have access to the DOSettings {0}", ArrayToString(ids)));
                }
            }
        }
    }
}
