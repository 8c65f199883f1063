/*
 * Builds UserDigest projections for a caller, either for a given set of user ids or for the users
 * linked to a school. Both methods first ask AuthenticationData whether the requestor has admin or
 * support rights. They then use a TDSContext on the primary connection to turn person-to-school
 * links into user ids. Finally they load those users from AuthContext, with their admin, support
 * and school navigations, through UserDigest.Projection. List narrows the ids for ordinary
 * requestors and then calls DataAccessSecurity.CheckUserAccess, while ListBySchool handles school
 * ids 1 and 0 as special cases.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using User = SelteRia.DBData.Authentication.Model.User;

namespace SelteRia.Business
{
    public partial class UserData
    {
        /// <summary>
        /// Admin or support requestors pass their ids through unfiltered. Ids with no matching user
        /// in the authentication store are simply absent from the result.
        /// </summary>
        public static async Task<IEnumerable<UserDigest>> List(IEnumerable<long> userIds, int requestorId)
        {
            bool isAdminOrSupport = await AuthenticationData.CheckHasAdminOrSupport(requestorId);

            int[] validSchoolIds;
            long[] activeUserIds;
            if (!isAdminOrSupport)
            {
                using (TDSContext dbContext = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Collects the schools the requestor is linked to, counting only non-recycled
                    // links of a non-deleted user account.
                    validSchoolIds = await dbContext.SchoolPeople
                        .Join(dbContext.Users, u => u.PersonID, v => v.PersonID, (u, v) => new {u, v})
                        .Where(v => v.v.UserID == requestorId && v.u.RecycledOn == null && v.v.IsDeleted == false)
                        .Select(v => v.u.SchoolID)
                        .ToArrayAsync();

                    // Keeps the requested users who have a non-recycled link to any of the
                    // requestor's schools. If the requestor has no schools, this array is empty,
                    // and so is every id passed on.
                    activeUserIds = await dbContext.Users
                        .Join(dbContext.SchoolPeople, p => p.PersonID, r => r.PersonID, (p, r) => new {p, r})
                        .Where(j => validSchoolIds.Contains(j.r.SchoolID) && j.r.RecycledOn == null && userIds.Contains(j.p.UserID))
                        .Select(j => (long) j.p.UserID)
                        .ToArrayAsync();
                    // Intersect also drops duplicate ids. For example, a request for {5, 7, 7, 9},
                    // where 7 shares no school with the requestor, leaves {5, 9}.
                    userIds = userIds.Intersect(activeUserIds);
                }
            }

            // Let us first check that the requestor has access to these userIds.
            // Throws an exception if anything is reported amiss.
            await DataAccessSecurity.CheckUserAccess(userIds, requestorId);

            // The using declaration disposes the authentication context when the method returns,
            // after ToArrayAsync has already materialised the rows.
            using var auth = await AuthContext.GetContext();
            // Each UserID is cast to int before being matched against the id list.
            return await auth.Users
                .Include(a => a.AdminUser)
                .Include(a => a.SupportUser)
                .Include(a => a.Schools)
                .Where(a => userIds.Contains((int)a.UserID))
                .Select(UserDigest.Projection)
                .ToArrayAsync();
        }

        public static async Task<IEnumerable<UserDigest>> ListBySchool(int schoolId, string? userGroup, int requestorId)
        {
            // Let us first check that the requestor actually belongs to this School.
            bool isAdminOrSupport = await AuthenticationData.CheckHasAdminOrSupport(requestorId);
            UserDigest[] returnValue;

            // School id 1 lists every user with a user name, not marked deleted, that has any
            // non-recycled school link. It does this only for admin or support requestors, and
            // anyone else gets an empty array.
            if (schoolId == 1)
            {
                if (isAdminOrSupport)
                {
                    using (TDSContext dbContext = new TDSContext(TDSContext.ConnectionType.Primary))
                    {
                        var userIds = await dbContext.Users
                            .Join(dbContext.SchoolPeople, p => p.PersonID, r => r.PersonID, (p, r) => new { p, r })
                            .Where(j => j.p.Username != null && j.r.RecycledOn == null && j.p.IsDeleted == false)
                            .Select(j => j.p.UserID)
                            .ToArrayAsync();

                        var auth = await AuthContext.GetContext();

                        returnValue = await auth.Users
                            .Include(a => a.AdminUser)
                            .Include(a => a.SupportUser)
                            .Include(a => a.Schools)
                            .Where(a => userIds.Contains((int)a.UserID))
                            .Select(UserDigest.Projection)
                            .ToArrayAsync();
                    }

                }
                else
                    returnValue = [];
            }
            else
            if (schoolId == 0)
            {
                // get all districts this user is associate with
                using (TDSContext tdsContext = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // School id 0 stands for all schools the requestor is linked to. Unlike in
                    // List, the requestor's recycled links are counted here as well.
                    var schoolIds = await tdsContext.SchoolPeople
                        .Join(tdsContext.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                        .Where(j => j.v.UserID == requestorId && j.v.IsDeleted == false)
                        .Select(j => j.u.SchoolID)
                        .ToArrayAsync();

                    // A user linked to two of these schools appears twice in userIds. Contains
                    // still yields a single digest per matching user.
                    var userIds = await tdsContext.Users
                        .Join(tdsContext.SchoolPeople, a => a.PersonID, b => b.PersonID, (a, b) => new { a, b })
                        .Where(j => schoolIds.Contains(j.b.SchoolID) && j.a.Username != null && j.b.RecycledOn == null && j.a.IsDeleted == false)
                        .Select(j => j.a.UserID)
                        .ToArrayAsync();
                    var auth = await AuthContext.GetContext();

                    returnValue = await auth.Users
                        .Include(a => a.AdminUser)
                        .Include(a => a.SupportUser)
                        .Include(a => a.Schools)
                        .Where(a => userIds.Contains((int)a.UserID))
                        .Select(UserDigest.Projection)
                        .ToArrayAsync();
                }
            } else
            {
                using (TDSContext tdsContext = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Admin or support requestors skip the membership check and may list any
                    // school.
                    if (!isAdminOrSupport)
                    {
                        bool belongsToSchool = await tdsContext.SchoolPeople
                            .Join(tdsContext.Users, u => u.PersonID, v => v.PersonID, (u, v) => new { u, v })
                            .AnyAsync(j => j.v.UserID == requestorId && j.u.SchoolID == schoolId && j.v.IsDeleted == false);
                        // A requestor outside the school gets an empty result instead of an
                        // exception, with no call to DataAccessSecurity.
                        if (!belongsToSchool)
                            return Array.Empty<UserDigest>();
                    }

                    // Only users with a user name, not marked deleted, whose link to this school is
                    // not recycled are returned. A user linked more than once yields repeated ids,
                    // which Contains tolerates.
                    var userIds = await tdsContext.Users
                        .Join(tdsContext.SchoolPeople, a => a.PersonID, b => b.PersonID, (a, b) => new { a, b })
                        .Where(j => j.b.SchoolID == schoolId && j.a.Username != null && j.b.RecycledOn == null && j.a.IsDeleted == false)
                        .Select(j => j.a.UserID)
                        .ToArrayAsync();
                    var auth = await AuthContext.GetContext();

                    returnValue = await auth.Users
                        .Include(a => a.AdminUser)
                        .Include(a => a.SupportUser)
                        .Include(a => a.Schools)
                        .Where(a => userIds.Contains((int)a.UserID))
                        .Select(UserDigest.Projection)
                        .ToArrayAsync();
                }
            }
            // Every branch above assigns returnValue before control reaches this point.
            return returnValue;
        }
    }
}
