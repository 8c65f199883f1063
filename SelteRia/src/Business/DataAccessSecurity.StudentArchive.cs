/*
 * Checks that a requestor may reach Student Archive records. Admins pass. For everyone else, each
 * requested Archive_Students row must belong, through its Archive_TDs parent, to a school linked
 * to the requestor by SchoolPeople and Users. Otherwise UnauthorizedAccessException is thrown,
 * naming all requested ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Checks if the User has access to the Student Archive ids
        /// </summary>
        /// <param name="requestorId"></param>
        /// <param name="ids"></param>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public static async Task CheckArchiveStudentsAccess(int requestorId, IEnumerable<int> ids)
        {
            // An empty id list returns at once, before the admin lookup or any query.
            if (ids.Any())
            {
                bool hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasAdmin)
                {
                    using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
                    {
                        // A single query finds any requested archive row whose Archive_TDs school
                        // lies outside the requestor's schools. For ids {4, 9}, where row 9's
                        // parent belongs to another school, denied becomes true and all of {4, 9}
                        // appear in the message. Ids that have no row are not matched and do not
                        // refuse.
                        bool denied = await (from p in db.Archive_Students
                                join q in db.Archive_TDs
                                    on p.Archive_TDID equals q.ID
                                where ids.Contains(p.ID)
                                      && !(from u in db.SchoolPeople
                                            join v in db.Users
                                                on u.PersonID equals v.PersonID
                                            where v.UserID == requestorId
                                            select u.SchoolID).Contains(q.SchoolID)
                                select p.ID).AnyAsync();
                        if (denied)
                            throw new UnauthorizedAccessException(string.Format("You do not have access to the Student Archives {0}", ArrayToString(ids)));
                    }
                }
            }
        }
    }
}
