/*
 * Checks that every requested ST subject belongs, through its ST_File, to a school where the
 * non-admin requestor is a person, and throws UnauthorizedAccessException otherwise.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData;
using System.Threading.Tasks;
using Nito.AsyncEx;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using SelteRia.DBData.Primary;
using System.Linq;
using System.Linq.Expressions;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckSTSubjectAccess(IEnumerable<int> ids, int requestorId)
        {

            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);
                    // This runs as one server-side query that keeps requested subjects whose
                    // file's SchoolID is not in the requestor's school set, built from
                    // SchoolPeople joined to Users on PersonID. For example, with schools {3, 5} a
                    // subject in school 7 gives a row, so the call throws.
                    if (await db.ST_Subjects.Where(p => ids.Contains(p.ID) && !db.SchoolPeople
                                                      .Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                      .Where(h => h.v.UserID == requestorId)
                                                      .Select(h => h.u.SchoolID)
                                                      .Contains(p.ST_File.SchoolID)).AnyAsync())
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the ST Subject {0}", ArrayToString(ids)));
                }
            }
        }
    }
}
