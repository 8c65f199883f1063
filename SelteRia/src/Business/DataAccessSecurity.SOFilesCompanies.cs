using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Checks if the User has access to all the SO Files with the given IDs.  Throws UnauthorizedAccessException if not.
        /// </summary>
        public static async Task EnsureHasAccessToAllASync(IEnumerable<int> ids, int requestorId)
        {
            // An empty ID list passes without the admin check or any database query.
            if (ids.Any())
            {
                //Admins have access to all items. (no district filter)
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);
                    // Looks for any requested file whose school is not linked to the requestor's
                    // person; one such row denies the whole set. IDs with no matching file return
                    // no row, so they never cause a denial.
                    if (await db.SO_Files.Where(p => ids.Contains(p.ID) &&
                                                     !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                                     .Where(v => v.v.UserID.Equals(requestorId))
                                                                     .Select(pair => pair.u.SchoolID)
                                                                     .Contains(p.SchoolID))
                                         .AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the SO file {ArrayToString(ids)}");
                }
            }
        }

        /// <summary>
        /// Checks if the User has access to all the Companies with the given IDs.  Throws UnauthorizedAccessException if not.
        /// </summary>
        public static async Task EnsureHasAccessToAllASync(IEnumerable<long> ids, int requestorId)
        {
            // An empty list passes with no lookup, as for SO files.
            if (ids.Any())
            {
                //Admins have access to all items. (no district filter)
                if (!await AuthenticationData.CheckHasAdmin(requestorId))
                {
                    using TDSContext db = new(TDSContext.ConnectionType.Primary, false, false);
                    // Same test as for SO files, matched on the company's SchoolID; one company
                    // outside the requestor's schools denies them all.
                    if (await db.Companies.Where(c => ids.Contains(c.CompanyID) &&
                                                      !db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                                                                      .Where(v => v.v.UserID.Equals(requestorId))
                                                                      .Select(pair => pair.u.SchoolID)
                                                                      .Contains((int)c.SchoolID!))
                                          .AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the Companies {ArrayToString(ids)}");
                }
            }
        }
    }
}
