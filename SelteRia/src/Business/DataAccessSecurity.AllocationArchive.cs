/*
 * Lets the method return normally when a requestor may see the given allocation archive records,
 * and throws UnauthorizedAccessException when they may not. Admins pass without a database query.
 * Everyone else passes only when each archive's TD belongs to a school linked to them through
 * SchoolPeople and Users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Wraps the single id in a one-element array and uses the same check as the list overload.
        /// </summary>
        public static async Task CanAccessAllocationArchive(int id, int requestorId) => await CanAccessAllocationArchive(new int[] { id }, requestorId);
        public async static Task CanAccessAllocationArchive(IEnumerable<int> ids, int requestorId)
        {
            // An empty id list returns without any admin or database check.
            if (ids.Any())
            {
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                    {
                        // Throws if any requested allocation's TD school is outside the
                        // requestor's schools. Ids with no matching row add nothing, so they never
                        // cause a throw. For example, with ids {5, 9}, a requestor linked only to
                        // school 3, and allocation 9 on a school-4 TD, the call throws and the
                        // message lists both ids.
                        if (await (from p in db.Archive_Allocations
                                   join q in db.Archive_TDs
                                         on p.Archive_TDID equals q.ID
                                   where ids.Contains(p.ID) &&
                                         !(from u in db.SchoolPeople
                                           join v in db.Users
                                                 on u.PersonID equals v.PersonID
                                           where v.UserID.Equals(requestorId)
                                           select u
                                          ).Select(u => u.SchoolID).Contains(q.SchoolID)
                                   select p.ID).AnyAsync())
                            throw new UnauthorizedAccessException($"You do not have access to the Allocation Archives {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
