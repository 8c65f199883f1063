/*
 * Checks that a requestor may touch a set of timetable-day rows, throwing
 * UnauthorizedAccessException if not. Empty input and admins pass without any row lookup;
 * otherwise one query looks for any requested day outside the requestor's schools.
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
    /// <summary>
    /// Methods to check if a person has access to a particular data row
    /// </summary>
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Returns normally when access is allowed, so callers rely on the exception alone.
        /// </summary>
        public static async Task CheckAccessTTDays(IEnumerable<long> ids, int requestorId)
        {
            if (!ids.Any())
                return;

            bool requestorIsAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (requestorIsAdmin)
            {
                return;
            }

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Looks for any requested day whose timetable file's school is not among the
                // schools tied to the requestor through SchoolPeople and Users by PersonID. For
                // example, with ids {1,2}, a requestor tied only to school 5, and day 2 in school
                // 7, this is true.
                bool daysInSchool = await db.TT_Days.Where(p => ids.Contains(p.ID) && !db.SchoolPeople
                                    .Join(db.Users,
                                        u => u.PersonID,
                                        v => v.PersonID,
                                        (u, v) => new
                                        {
                                            u,
                                            v
                                        })
                                    .Where(pair => pair.v.UserID == requestorId)
                                    .Select(pair => pair.u.SchoolID)
                                    .Contains(p.TT_File.SchoolID)).AnyAsync();

                // One disallowed day rejects the whole set, and the message lists every requested
                // id.
                if (daysInSchool)
                    throw new UnauthorizedAccessException(string.Format("You do not have access to the TT Day {0}", ArrayToString(ids)));
            }
        }
    }
}
