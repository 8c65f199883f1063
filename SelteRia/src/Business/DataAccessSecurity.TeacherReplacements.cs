/*
 * Verifies that a requestor may reach a set of teacher replacement records, and throws
 * UnauthorizedAccessException when they may not. Users passing the admin check skip the database
 * query; anyone else must be linked to the school of every listed replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public static async Task CheckUserHasAccess_TeacherReplacements(IEnumerable<int> ids, int requestorId )
        {
            // An empty id list returns at once, with no admin check and no query.
            if (ids.Any())
            {

                bool result = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!result)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Denied if any listed replacement's absence calendar belongs to a school
                        // outside the requestor's schools, which are found through Users and
                        // SchoolPeople. Ids that match no replacement cause no denial.
                        bool accessDenied =
                        await
                            (from p in db.DO_TeacherReplacements
                             where ids.Contains(p.Id)
                                && !(from u in db.SchoolPeople
                                     join v in db.Users on u.PersonID equals v.PersonID
                                     where v.UserID.Equals(requestorId)
                                     select u.SchoolID).Contains(p.TeacherAbsence.Calendar.SchoolID)
                             select p).AnyAsync();

                        // The message lists every requested id, not just the ones that were
                        // refused.
                        if (accessDenied) throw new UnauthorizedAccessException(string.Format("You do not have access to the teacher absence replacements {0}", DataAccessSecurity.ArrayToString(ids)));
                    }
                }
            }
        }

    }

}
