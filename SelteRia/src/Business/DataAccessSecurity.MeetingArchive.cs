/*
 * Lets a requestor reach archived meetings only if they are an admin or each requested meeting's
 * archived TD belongs to a school their person is linked to through SchoolPeople. Otherwise it
 * throws UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Wraps the single id in a one-element array so both overloads share one check.
        /// </summary>
        public static async Task CheckHasArchiveMeetingsAccess(int id, int requestorId) => await CheckHasArchiveMeetingsAccess(new int[] { id }, requestorId);
        public static async Task CheckHasArchiveMeetingsAccess(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns at once without the admin lookup or the query. Admins skip
            // the query.
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // True if any requested meeting's TD school is outside the requestor's
                    // schools. Ids with no matching meeting yield no row, so they never deny
                    // access.
                    bool otherPerson = await (from p in db.Archive_Meetings
                                              join q in db.Archive_TDs on p.Archive_TDID equals q.ID
                                              where ids.Contains(p.ID) && 
                                              !(from u in db.SchoolPeople
                                                join v in db.Users on u.PersonID equals v.PersonID
                                                where v.UserID == requestorId select u.SchoolID).Contains(q.SchoolID)
                                              select p.ID).AnyAsync();

                    // The message lists every requested id, not just the denied ones.
                    if (otherPerson) throw new UnauthorizedAccessException(
                        $"You do not have access to the Meetings Archives {ArrayToString(ids)}");
                }
        }
    }
}
