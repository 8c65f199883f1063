/*
 * Loads a user by joining two databases: the authentication store (admin and support links,
 * schools, FIDO2 credentials) and the primary store (person, contact details, roles, system
 * access). GetUser checks access, reads at most one row per user ID from each store, pairs them in
 * memory and projects the pair through Model.User.Fullset. GetCutdownUser projects only the
 * authentication row through Model.User.Cutdown. The student and teacher lookups turn a code
 * within a school into a user ID and then hand off to GetUser, which does the access check.
 */
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class UserData
    {
        public static async Task<Model.User> GetUser(int userId, int requestorId, bool myRecord = false)
        {
            // The access check is awaited before either context is opened, so it runs before any
            // data is read.
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            using (var ctx2 = await DBData.Authentication.AuthContext.GetContext())
            {
                // Take(1) with ToArrayAsync brings back at most one row. The two stores are
                // separate contexts, so the join below has to run in memory.
                var authUser = await ctx2.Users.Include(a => a.AdminUser)
                                         .Include(a => a.SupportUser)
                                         .Include(a => a.Schools)
                                         .Include(a => a.UserFido2)
                                         .Where(a => a.UserID == userId)
                                         .Take(1).ToArrayAsync()
                                         ;

                // Recycled or deleted users are filtered out here. If that removes the primary
                // row, the join below finds no match and GetUser returns null, even when the
                // authentication row exists.
                var primaryUser = await ctx.Users.Include(a => a.Person).ThenInclude(a => a.Users)
                                           .Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                                           .Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                                           .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                                           .Include(a => a.Person).ThenInclude(a => a.Students)
                                           .Include(a => a.Person).ThenInclude(a => a.Teachers)
                                           .Include(a => a.UserRole_Memberships).ThenInclude(a => a.UserRole)
                                           .Include(a => a.UserSystemAccessUsers).ThenInclude(a => a.System)
                                           .Where(a => a.UserID == userId && !a.RecycledOn.HasValue && !a.IsDeleted)
                                           .Take(1).ToArrayAsync()
                                           ;

                // This is an inner join on UserID. AsQueryable lets the Fullset expression run
                // over the in-memory pair. For example, an authentication row for user 7 with no
                // live primary row gives an empty join, so FirstOrDefault returns null.
                var ret = authUser.Join(primaryUser, a => a.UserID, a => a.UserID, (a, b) => new Model.User.UserProjectType() { Auth = a, User = b })
                                       .AsQueryable()
                                       .Select(Model.User.Fullset).FirstOrDefault();


                // When the caller marks this as its own record but the requestor is a different
                // user, the requestor's basic digest from the authentication store is attached to
                // the result. That digest is null if the requestor has no row.
                if (myRecord && ret != null && userId != requestorId)
                {
                    Model.User rowToReset = ret;

                    var impersonator = await ctx2.Users.Where(a => a.UserID == requestorId)
                                        .Select(Model.UserDigest.Basic)
                                        .FirstOrDefaultAsync()
                                        ;
                    rowToReset.SetImpersonator(impersonator);
                }
                return ret;
            }
        }

        public static async Task<Model.User> GetCutdownUser(int userId, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            using (var ctx2 = await DBData.Authentication.AuthContext.GetContext())
            {
                var authUser = await ctx2.Users.Include(a => a.AdminUser)
                                         .Include(a => a.SupportUser)
                                         .Include(a => a.Schools)
                                         .Include(a => a.UserFido2)
                                         .Where(a => a.UserID == userId)
                                         .Take(1).ToArrayAsync()
                                         ;


                // User is set to null, so the Cutdown projection only has the authentication row
                // to work with. No recycled or deleted filter is applied, and a missing row gives
                // null.
                return authUser.Select(a => new Model.User.UserProjectType() { Auth = a, User = null })
                                       .AsQueryable()
                                       .Select(Model.User.Cutdown).FirstOrDefault();
            }
        }

        public static async Task<IEnumerable<DBData.Authentication.Model.UserFido2>> GetUserFido2Credentials(int userId)
        {
            using (var ctx2 = await DBData.Authentication.AuthContext.GetContext())
            {
                // If the user is not found, the null-conditional falls through to an empty list,
                // so callers never receive null.
                return (await ctx2.Users.Where(a => a.UserID == userId).Include(a => a.UserFido2).FirstOrDefaultAsync())?.UserFido2 ?? new List<DBData.Authentication.Model.UserFido2>();
            }
        }

        public static async Task<Model.User> GetUserByStudent(string studentCode, int schoolId, int requestorId)
        {
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // The cast to int? makes "no match" come back as null rather than 0. If several
                // users match the school and code, only the first one the database returns is
                // used.
                var userId = await ctx.Users.Include(a => a.Person).ThenInclude(a => a.Students)
                                      .Include(a => a.Person).ThenInclude(a => a.SchoolPeople)
                                      .Where(a => a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId) && a.Person.Students.Any(b => b.Code == studentCode))
                                      .Select(a => (int?)a.UserID).FirstOrDefaultAsync();

                // GetUser is called with myRecord left false, so no impersonator is attached. Its
                // own access check still applies.
                return (userId != null) ? await GetUser(userId.Value, requestorId) : null;
            }
        }

        public static async Task<Model.User> GetUserByTeacher(string teacherCode, int schoolId, int requestorId)
        {
            using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                var userId = await ctx.Users.Include(a => a.Person).ThenInclude(a => a.Teachers)
                                      .Include(a => a.Person).ThenInclude(a => a.SchoolPeople)
                                      .Where(a => a.Person.SchoolPeople.Any(b => b.SchoolID == schoolId) && a.Person.Teachers.Any(b => b.Code == teacherCode))
                                      .Select(a => (int?)a.UserID).FirstOrDefaultAsync();

                // This mirrors the student lookup but matches on teacher codes. A null ID skips
                // GetUser and returns null.
                return (userId != null) ? await GetUser(userId.Value, requestorId) : null;
            }
        }
    }
}
