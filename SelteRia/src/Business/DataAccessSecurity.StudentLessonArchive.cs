/*
 * Throws UnauthorizedAccessException when a non-admin requestor asks for archived student lessons
 * held under a school they are not linked to through SchoolPeople and Users.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {


        public static async Task CheckArchiveStudentLessonSecurity(int requestorId, IEnumerable<int> ids)
        {

            // An empty id list returns without any check.
            if (ids.Any())
            {
                bool IsAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!IsAdmin)
                {
                    // Admins skip the database entirely.
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);


                    // Flags any requested lesson whose archive record's school is outside the
                    // requestor's schools; ids absent from the archive raise nothing.
                    if (await db.Archive_StudentLessons
                        .Join(db.Archive_TDs, p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                        .Where(h => ids.Contains(h.p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u,v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains(h.q.SchoolID))
                        .Select(h => h.p.ID)
                        .AnyAsync())
                    {
                        // The message lists every requested id, not just the denied ones.
                        throw new UnauthorizedAccessException(string.Format("You do not have access to the Student Lessons Archives {0}", ArrayToString(ids)));
                    }
                }

            }
        }
    }
}
