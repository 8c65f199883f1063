/*
 * Checks that a requestor may access a set of teacher uncounted records, and throws
 * UnauthorizedAccessException otherwise. Admins pass at once; anyone else passes only when each
 * requested record's calendar belongs to one of their schools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckHasAccessToTeacherUncounteds(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin lookup and no database query.
            if (ids.Any()) {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            
                if (!hasAdmin) {


                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // A record fails if its id is requested and its calendar's SchoolID is not
                        // among the requestor's schools. For example, a requestor linked to
                        // schools 3 and 5 fails on a record whose calendar is in school 7.
                        bool anyBad = await db.DO_TeacherUncounteds.AnyAsync(p =>
                            ids.Contains(p.Id) &&
                            !db.SchoolPeople.Join(db.Users,
                                    u => u.PersonID,
                                    v => v.PersonID,
                                    (u, v) => new
                                    {
                                        u, v
                                    })
                                .Where(h__TransparentIdentifier0 => h__TransparentIdentifier0.v.UserID == requestorId)
                                .Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.u.SchoolID)
                                .Contains(p.Calendar.SchoolID)
                        );

                        // The message lists every requested id, not only the failing ones.
                        if (anyBad)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the teacher uncounteds {0}", ArrayToString(ids)));

                    }
                }
            }
        }



    }
}
