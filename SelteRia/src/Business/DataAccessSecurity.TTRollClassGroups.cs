/*
 * Throws UnauthorizedAccessException when any requested roll class group's timetable file belongs
 * to a school not linked to the requestor, and skips the check for requestors that
 * AuthenticationData.CheckHasAdmin accepts.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    // This class can be used for verifying if a user has access to an entity such as a test or a school.
    public partial class DataAccessSecurity
    {
        public static async Task CheckHasAccessToRollClassGroup(IEnumerable<long> ids, int requestorId)
        {
            // An empty id list returns at once, with no admin lookup or query.
            if (ids.Any())
            {
                bool isTDSAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!isTDSAdmin)
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // One query finds any group whose TT_File school is outside the
                        // requestor's schools, joined through SchoolPeople and Users; ids with no
                        // matching group match nothing and pass.
                        bool hasNoAccess = await db.TT_RollClassGroups.Where<TT_RollClassGroup>(p => ids.Contains(p.ID)
                        && !(from u in db.SchoolPeople
                             join v in db.Users on u.PersonID equals v.PersonID
                             where v.UserID == requestorId
                             select u.SchoolID).Contains(p.TT_File.SchoolID)).AnyAsync();
                        // The message lists every requested id, not only the denied ones.
                        if (hasNoAccess)
                            throw new UnauthorizedAccessException($"You do not have access to the TT Roll Class Group {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
