/*
 * Throws UnauthorizedAccessException for a batch of teacher-detail ids unless the requestor passes
 * the admin check or each matching record's calendar school is linked to the requestor.
 */
#nullable enable
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckTeacherBatch(IEnumerable<int> ids, int requestorId)
        {
            // An empty batch returns at once, with no admin check and no database query.
            if (ids.Any())
            {
                if (await AuthenticationData.CheckHasAdmin(requestorId)) return;

                using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                // The requestor's schools come from SchoolPeople joined to Users on PersonID. Ids
                // with no matching record are not rejected, since only rows that exist are tested
                // against those schools.
                if (
                    await db.DO_TeacherDetails.Where(p => ids.Contains(p.Id) && !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v }).Where(v => v.v.UserID.Equals(requestorId)).Select(u => u.u.SchoolID).Contains<int>(p.Calendar!.SchoolID))
                    .AnyAsync()) throw new UnauthorizedAccessException(string.Format("You do not have access to the teacher details {0}", ArrayToString(ids)));
            }
            return;
        }
    }
}
