/*
 * Checks that a requestor who is neither admin nor support shares a school with every user or
 * person asked for. Both checks first gather the requestor's active school IDs: memberships not
 * recycled, user not deleted. They then count the distinct targets with an active membership in
 * one of those schools. They throw when that count differs from the number of ids passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// {0} receives the id list as formatted by ArrayToString.
        /// </summary>
        private const string ERROR_MSG_USER_ACCESS = "You do not have access to the user {0}";

        public static async Task UserAccess(int requestorId, IEnumerable<long> ids)
        {
            if (ids.Any())
            {
                // Support staff are treated like admins here and skip the school comparison.
                var hasPermission = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!hasPermission)
                    hasPermission = await AuthenticationData.CheckHasSupport(requestorId);

                if (!hasPermission)
                {
                    using var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false);
                    // Materialised with ToArray so that the next query can use the school IDs as a
                    // local list.
                    var schoolIds = db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                        .Where(x => x.v.UserID == requestorId && x.u.RecycledOn == null && x.v.IsDeleted == false)
                            .Select(x => x.u.SchoolID).ToArray();

                    // Duplicates are counted once on the left but twice by ids.Count(), so a list
                    // such as 5, 5 throws even when user 5 is reachable. An id with no user row
                    // likewise leaves the count short and throws.
                    if (db.Users.Join(db.SchoolPeople, p => p.PersonID, r => r.PersonID, (p, r) => new { p, r })
                        .Where(x => (ids.Contains(x.p.UserID) && schoolIds.Contains(x.r.SchoolID)) && x.r.RecycledOn == null).Select(x => x.p.UserID).Distinct().Count() != ids.Count())
                        throw new UnauthorizedAccessException(string.Format(ERROR_MSG_USER_ACCESS, ArrayToString(ids)));
                }
            }
        }
        public static async Task SchoolAccess(int requestorId, string userCode)
        {
            var hasPermission = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!hasPermission)
                hasPermission = await AuthenticationData.CheckHasSupport(requestorId);

            if (!hasPermission)
            {
                using var db = new DBData.Primary.TDSContext();
            }
        }
        /// <summary>
        /// Same rule as UserAccess, but matched on PersonID and with no empty-list shortcut. An
        /// empty ids gives 0 equal to 0 and passes. The exception thrown carries no message.
        /// </summary>
        public static async Task UserPersonAccess(int requestorId, IEnumerable<int> ids)
        {
            var hasPermission = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!hasPermission)
                hasPermission = await AuthenticationData.CheckHasSupport(requestorId);

            if (!hasPermission)
            {
                using var db = new DBData.Primary.TDSContext();
                var schoolIds = db.SchoolPeople.Join(db.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                    .Where(x => x.v.UserID == requestorId && x.u.RecycledOn == null && x.v.IsDeleted == false)
                        .Select(x => x.u.SchoolID).ToArray();

                if (db.Users.Join(db.SchoolPeople, p => p.PersonID, r => r.PersonID, (p, r) => new { p, r })
                    .Where(x => ids.Contains(x.p.PersonID) && schoolIds.Contains(x.r.SchoolID) && x.r.RecycledOn == null).Select(x => x.p.PersonID).Distinct().Count() != ids.Count())
                    throw new UnauthorizedAccessException();
            }
        }
    }
}
