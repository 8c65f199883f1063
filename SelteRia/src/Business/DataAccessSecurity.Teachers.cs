using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity

    {
        /// <summary>
        /// Confirms that the requestor has access to the given ids. If not, it throws an exception in which case you should do NOT return any data. 
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="requestorId">The userid of currently logged In user.</param>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public static async Task ConfirmTeacherIDs(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns without any check or exception.
            if (ids.Any())
            {
                // Administrators skip the school comparison entirely.
                var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // One school of a requested teacher that the requestor has no SchoolPeople
                        // link to is enough to refuse. Example: a teacher in schools 1 and 2 with
                        // a requestor linked only to school 1 is refused.
                        bool nonAdminIds = await db.Teachers.Join(db.SchoolPeople,
                            p => p.PersonID,
                            r => r.PersonID,
                            (p, r) => new { p, r }).Where(x => ids.Contains(x.p.TeacherID) && !db.SchoolPeople.Join(db.Users,
                                u => u.PersonID,
                                v => v.PersonID,
                                (u, v) => new { u, v }).Where(y => y.v.UserID == requestorId).Select(y => y.u.SchoolID).Contains(x.r.SchoolID)).Select(x => x.p).AnyAsync();
                        // Callers rely on this exception to stop any data being returned.
                        if (nonAdminIds)
                            throw new UnauthorizedAccessException($"You do not have access to the teacher {ArrayToString(ids)}");

                    }




            }
        }
    }
}
