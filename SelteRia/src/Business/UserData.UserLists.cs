/*
 * Builds user views by reading from two databases: the primary TDSContext holds people, roles and
 * school links, and AuthContext holds login-side records. Each lookup first resolves a set of
 * UserIDs, by email address, person and school, school, every school, or role membership.
 * Single-user lookups pass the id to GetUser, and the list lookups funnel into GetUserList over
 * ids. That method runs the access check, loads both sides and joins them on UserID into
 * Model.User through the Fullset projection.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class UserData
    {
        /// <summary>
        /// Finds the first user whose person has a linked email address exactly equal to
        /// emailAddress, then loads it through GetUser for the requestor.
        /// </summary>
        public static async Task<Model.User> GetUserByEmail(string emailAddress, int requestorId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var userId = await ctx.Users
                    .Include(a => a.Person)
                    .ThenInclude(a => a.PersonEmailAddresses)
                    .ThenInclude(a => a.EmailAddress)
                    .Where(a => a.Person.PersonEmailAddresses.Any(b => b.EmailAddress.Address == emailAddress)).Select(a => (long?)a.UserID)
                    .FirstOrDefaultAsync();
                // UserID is selected as nullable, so FirstOrDefaultAsync yields null when no address
                // matches; the result is then null instead of a lookup of id zero.
                return userId != null ? await GetUser((int) userId, requestorId) : null;
            }
        }

        public static async Task<Model.User> GetUserByPerson(int personId, int schoolId, int requestorId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Matches only when the person is linked to the given school, so a valid personId
                // at another school returns null just like an unknown one.
                var userId = await ctx.Users.Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress).Include(a => a.Person).ThenInclude(a => a.SchoolPeople).Where(a => a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId) && a.Person.ID == personId).Select(a => (long?)a.UserID).FirstOrDefaultAsync();
                return userId != null ? await GetUser((int)userId, requestorId) : null;
            }
        }

        public static async Task<IEnumerable<Model.User>> GetAllUserList(int? schoolId, int requestorId)
        {
            var users = new List<Model.User>();

            // With a school given only that school is read; otherwise every SchoolID in the auth
            // database is listed and each school's users are appended in turn.
            if (schoolId.HasValue)
            {
                users.AddRange(await GetUserList(schoolId.Value, requestorId));
            }
            else
            {
                IEnumerable<long> allSchoolIds;
                using (var ctx = await AuthContext.GetContext(false))
                {
                    allSchoolIds = await ctx.Schools
                        .Select(a => a.SchoolID)
                        .ToArrayAsync();
                }

                // Each school runs its own access check and queries, and a user linked to two
                // schools is added once per school, so the combined list can hold the same user
                // twice.
                foreach (var allSchoolId in allSchoolIds)
                    users.AddRange(await GetUserList((int)allSchoolId, requestorId));
            }

            return users;

        }

        /// <summary>
        /// The users whose people belong to the school, through the same access check and mapping.
        /// </summary>
        public static async Task<IEnumerable<Model.User>> GetUserList(int schoolId, int requestorId)
        {
            long[] userIds;
            // This context is disposed right after the id query, before the overload opens its own
            // contexts.
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
                userIds = await ctx.Users.Where(a => a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId)).Select(a => (long)a.UserID).ToArrayAsync();
            return await GetUserList(userIds, requestorId);
        }

        public static async Task<IEnumerable<Model.User>> GetUserList(IEnumerable<long> userIds, int requestorId)
        {
            // The check covers the whole id set and runs before any user data is read.
            await DataAccessSecurity.CheckUserAccess(userIds, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            using (var authCtx = await AuthContext.GetContext(false))
            {
                // Auth records are filtered only by id; the recycled and deleted filter applies to
                // the primary side below.
                var users = await authCtx.Users
                .Include(a => a.SupportUser)
                .Include(a => a.AdminUser)
                .Include(a => a.Schools)
                    .Where(a => userIds.Contains(a.UserID))
                .ToArrayAsync();

                var authUsers = await ctx.Users
                        .Include(a => a.UserSystemAccessUsers)
                            .ThenInclude(a => a.System)
                        .Include(a => a.UserRole_Memberships)
                            .ThenInclude(a => a.UserRole)
                        .Include(a => a.Person)
                            .ThenInclude(a => a.SchoolPeople)
                        .Include(a => a.Person)
                            .ThenInclude(a => a.Students)
                        .Include(a => a.Person)
                            .ThenInclude(a => a.Teachers)
                        .Include(a => a.Person)
                            .ThenInclude(a => a.Users)
                        .Include(a => a.Person)
                            .ThenInclude(a => a.PersonNumbers)
                                .ThenInclude(a => a.Number)
                        .Include(a => a.Person)
                            .ThenInclude(a => a.PersonAddresses)
                                .ThenInclude(a => a.Address)
                        .Include(a => a.Person)
                            .ThenInclude(a => a.PersonEmailAddresses)
                                .ThenInclude(a => a.EmailAddress)
                    .Where(a => userIds.Contains(a.UserID) &&
                                !a.RecycledOn.HasValue &&
                                !a.IsDeleted)
                    .ToArrayAsync();

                // An inner join, so a user appears only when present in both sets. With ids
                // {1,2,3}, user 2 deleted and user 3 missing from auth, only user 1 is returned.
                // AsQueryable lets the Fullset expression be applied to the in-memory pairs.
                return users.Join(
                    authUsers,
                    a => a.UserID,
                    a => a.UserID, 
                    (a, b) => new Model.User.UserProjectType()
                    {
                        Auth = a,
                        User = b
                    }).AsQueryable().Select(Model.User.Fullset).ToArray();
            }
        }

        public static async Task<IEnumerable<Model.User>> GetUserListByRole(IEnumerable<string> roles, int schoolId, int requestorId)
        {
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // One row per membership, so a user holding two of the listed roles yields the
                // same id twice. Duplicates do not multiply the result, because each side of the
                // later join holds each user once. An empty roles list yields no ids and an empty
                // result.
                var userIds = await ctx.UserRole_Memberships
                    .Include(a => a.UserRole)
                    .Include(a => a.User).ThenInclude(a => a.Person).ThenInclude(a => a.SchoolPeople)
                    .Where(a => roles.Contains(a.UserRole.Name) && a.User.Person.SchoolPeople.Any(b => b.SchoolID == schoolId))
                    .Select(a => a.UserID).ToArrayAsync();

                return await UserData.GetUserList(userIds.Select(a => (long)a), requestorId);
            }
        }
    }
}
