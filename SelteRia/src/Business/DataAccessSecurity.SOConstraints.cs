using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;


namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Throws UnauthorizedAccessException unless the requestor is an administrator or every
        /// listed constraint's file belongs to one of the requestor's schools. The ids are enumerated
        /// several times, so they must be re-enumerable.
        /// </summary>
        public static async Task CheckSO_ConstraintsPermission(IEnumerable<long> ids, int requestorId)
        {
            // An empty list passes with no admin lookup and no database query.
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!isAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        // True when any requested constraint's file school is outside the schools linked
                        // to the requestor's person through SchoolPeople.
                        var hasMissmatchPermission = await db.SO_Constraints
                            .Where(p => ids.Contains(p.ID) && (from u in db.SchoolPeople
                                                               join v in db.Users on u.PersonID equals v.PersonID
                                                               where v.UserID == requestorId
                                                               select u.SchoolID).Contains(p.SO_File.SchoolID) == false).AnyAsync();

                        if (hasMissmatchPermission)
                            throw new System.UnauthorizedAccessException($"You do not have access to the SO Line {ArrayToString(ids)}");
                    }
                }
            }
        }

        /// <summary>
        /// Same check for int ids; constraint IDs are cast to int for the comparison.
        /// </summary>
        public static async Task CheckSO_ConstraintsPermission(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!isAdmin)
                {
                    using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        var hasMissmatchPermission = await db.SO_Constraints
                            .Where(p => ids.Contains((int)p.ID) && (from u in db.SchoolPeople
                                                               join v in db.Users on u.PersonID equals v.PersonID
                                                               where v.UserID == requestorId
                                                               select u.SchoolID).Contains(p.SO_File.SchoolID) == false).AnyAsync();

                        if (hasMissmatchPermission)
                            throw new System.UnauthorizedAccessException($"You do not have access to the SO Line {ArrayToString(ids)}");
                    }
                }
            }
        }
    }
}
