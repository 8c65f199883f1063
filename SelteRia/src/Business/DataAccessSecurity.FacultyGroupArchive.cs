/*
 * Checks that a requestor may access archived faculty groups, throwing UnauthorizedAccessException
 * when any requested group's archived TD belongs to a school the requestor is not linked to.
 * Requestors for whom CheckHasAdmin returns true skip the query. The single-id overload wraps its
 * id in an array and delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckFacultyGroupTDsArchives(int id, int requestorId) => await CheckFacultyGroupTDsArchives(new int[] { id }, requestorId);
        public async static Task CheckFacultyGroupTDsArchives(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin check or database access.
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

                    // The query matches a group whose archived TD's SchoolID is absent from the
                    // schools joined to the requestor's user through SchoolPeople, so ids with no
                    // archive row never fail.
                    var errorTDFacultyGroupsArchiveExists = await db.Archive_FacultyGroups
                        .Join(db.Archive_TDs, p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                        .Where(p => ids.Contains(p.p.ID) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .Where(p => p.v.UserID == requestorId)
                            .Select(p => p.u.SchoolID).Contains(p.q.SchoolID))
                        .Select(p => p.p.ID)
                        .AnyAsync();
                    // The message lists every requested id, not only the rejected ones.
                    if (errorTDFacultyGroupsArchiveExists) throw new UnauthorizedAccessException($"You do not have access to the Faculty Groups Archives {ArrayToString(ids)}");
                }
            }
        }
    }
}
