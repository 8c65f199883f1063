/*
 * Manages user roles for a school. Roles visible at a school are those owned by it or shared with
 * SchoolID 0, always excluding the built-in "Users" role. The public members count and list these
 * roles with licence status from the school's product subscriptions, read one user's roles, add a
 * role to a user and replace a role's membership. Every public entry point runs an access check
 * before touching data. CheckRoleAccess is shared by AddRole and Update, and it gates changes to
 * roles marked AssignOnlyIfHave.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen.Security.Errors;
using UserRole = SelteRia.Model.UserRole;

namespace SelteRia.Business
{
    /// <summary>
    /// Each call opens and disposes its own TDSContext. CheckRoleAccess is the exception, because
    /// it reuses the caller's context.
    /// </summary>
    public class UserRolesData
    {
        /// <summary>
        /// Uses the same school, "Users" and recycled filters as List. It does not apply the
        /// AssignOnlyIfHave visibility rule.
        /// </summary>
        public static async Task<int> Count(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using var db = new TDSContext();
            return db.UserRoles.Where(a => a.Name != "Users" && (a.SchoolID == schoolId || a.SchoolID == 0) && a.RecycledOn.HasValue != notRecycled).Count();
        }
        public static async Task<IEnumerable<UserRole>> List(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // Evaluated once and embedded in the query as a constant.
            var isSysAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            var result = new List<UserRole>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                var subscriptions = await db.ProductSubscriptions.Where(a => a.SchoolID == schoolId).ToArrayAsync();
                // A role marked AssignOnlyIfHave is listed only for a system admin or a member of
                // it, its parent, grandparent or great-grandparent. Deeper ancestors are not
                // checked here. Users holds members who are not deleted and are linked to this
                // school. Roles are ordered by Order.
                var roles = await db.UserRoles.Include(a => a.UserRole_Apps).Include(a => a.UserRole_Memberships).ThenInclude(a => a.User).ThenInclude(a => a.Person).ThenInclude(a => a.SchoolPeople).Where(a => a.Name != "Users" && (a.SchoolID == schoolId || a.SchoolID == 0) && a.RecycledOn.HasValue != notRecycled && (!a.AssignOnlyIfHave || isSysAdmin || a.UserRole_Memberships.Any(b => b.UserID == requestorId) || (a.Parent != null && (a.Parent.UserRole_Memberships.Any(b => b.UserID == requestorId) || (a.Parent.Parent != null && (a.Parent.Parent.UserRole_Memberships.Any(b => b.UserID == requestorId) || (a.Parent.Parent.Parent != null && a.Parent.Parent.Parent.UserRole_Memberships.Any(b => b.UserID == requestorId)))))))).OrderBy(a => a.Order).Select(a => new UserRole
                {
                    ID = a.ID,
                    Name = a.Name,
                    Description = a.Description,
                    Apps = a.UserRole_Apps.Select(a => a.ClientSystemID).ToArray(),
                    Users = a.UserRole_Memberships.Where(b => !b.User.IsDeleted && b.User.Person.SchoolPeople.Any(c => c.SchoolID == schoolId)).Select(b => b.UserID).ToList()
                }).ToListAsync();
                result = roles;
                // Pairs each role's apps with this school's subscriptions through a left join,
                // then groups the pairs by role. Roles with no apps produce no pairs and so no
                // group.
                var licenced = from a in roles.SelectMany(a => a.Apps, (a, b) => new { a, b })
                               join c in subscriptions on a.b equals c.ClientSystemID into c2
                               from c in c2.DefaultIfEmpty()
                               group new { ClientSystemID = a.b, Subscription = c } by a.a into d select d;
                foreach (var d in licenced)
                {
                    // A role is licensed only if every app has a subscription. The count is the
                    // smallest subscription count, with a missing subscription or count taken as
                    // 10000. For example, app A with 50 and app B unsubscribed gives Licenced
                    // false and LicenceCount 50.
                    d.Key.Licenced = d.All(a => a.Subscription != null);
                    d.Key.LicenceCount = d.Min(b => b.Subscription?.LicenceCount ?? 10000);
                }
                foreach (var a in result)
                {
                    // Roles without apps are not covered by the grouping, so they are marked
                    // licensed with the 10000 default here.
                    if (!a.Apps.Any())
                    {
                        a.Licenced = true;
                        a.LicenceCount = 10000;
                    }
                }
                subscriptions = null;
            }
            return result;
        }
        /// <summary>
        /// Unlike List, this includes the "Users" role and roles of any recycled state. It returns
        /// only ID, name and description.
        /// </summary>
        public static async Task<List<UserRole>> GetUserRoles(int schoolId, int userId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = new List<UserRole>();
            using (var db = new TDSContext())
            {
                result = (from m in db.UserRole_Memberships
                          join r in db.UserRoles on m.UserRoleID equals r.ID
                          where m.UserID == userId && (r.SchoolID == schoolId || r.SchoolID == 0)
                          select new UserRole
                          {
                              ID = m.UserRoleID,
                              Name = r.Name,
                              Description = r.Description
                          }).ToList();
            }
            return result;
        }
        public static async Task AddRole(int schoolId, int userId, string roleName, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (var db = new TDSContext())
            {
                // The target user must be linked to this school, otherwise
                // UnauthorizedAccessException is thrown before the role is looked up.
                if (!db.Users.Any(u => u.UserID == userId && u.Person.SchoolPeople.Any(c => c.SchoolID == schoolId))) throw new UnauthorizedAccessException("You do not have permission to modify this user's role memberships");
                // The role is resolved by name among the school's own and shared roles, taking the
                // first match.
                var role = db.UserRoles.FirstOrDefault(r => r.Name == roleName && (r.SchoolID == schoolId || r.SchoolID == 0));
                if (role == null) throw new InvalidInputException("UserRole '" + roleName + "' not exists");
                await CheckRoleAccess(new UserRole { ID = role.ID, Name = role.Name }, requestorId, db);
                // Adding a role the user already holds saves nothing, so repeated calls are
                // harmless.
                if (!db.UserRole_Memberships.Any(m => m.UserID == userId && m.UserRoleID == role.ID))
                {
                    db.UserRole_Memberships.Add(new UserRole_Membership { UserID = userId, UserRoleID = role.ID });
                    await db.SaveChangesAsync();
                }
            }
        }
        /// <summary>
        /// Replaces a role's membership for one school with role.Users and returns the role with
        /// its user list filtered.
        /// </summary>
        public static async Task<UserRole> Update(int schoolId, UserRole role, int requestorId)
        {
            // The access check is keyed on the role ID, not on schoolId.
            await DataAccessSecurity.CheckUserRolesAccess(role.ID, requestorId);
            using var db = new TDSContext();
            await CheckRoleAccess(role, requestorId, db);
            //Check License
            var minLicenceCount = db.ProductSubscriptions.Where(a => a.SchoolID == schoolId && role.Apps.Contains(a.ClientSystemID)).Select(a => a.LicenceCount).Min();
            if (minLicenceCount.HasValue && role.Users.Count() > minLicenceCount.Value) throw new InvalidInputException("Assigning this role would exceed your licensed number of users");
            // IDs of deleted users and users not linked to this school are removed from
            // role.Users, so they are neither added nor kept.
            var inactiveUsers = db.Users.Where(a => role.Users.Contains(a.UserID) && (a.IsDeleted || !a.Person.SchoolPeople.Any(c => c.SchoolID == schoolId))).Select(a => a.UserID).ToArray();
            role.Users = role.Users.Where(a => !inactiveUsers.Contains(a)).ToList();
            // Only members linked to this school are candidates for removal, so other schools'
            // members stay. Additions are checked against every membership of the role, so no
            // duplicate rows are created.
            var memberships = db.UserRole_Memberships.Where(a => a.User.Person.SchoolPeople.Any(c => c.SchoolID == schoolId) && a.UserRoleID == role.ID).ToArray();
            var allMembers = db.UserRole_Memberships.Where(a => a.UserRoleID == role.ID).ToArray();
            // For example, with existing members {1, 2} and role.Users {2, 3}, user 3 is added and
            // user 1 removed if linked to this school.
            var addMembers = role.Users.Where(a => !allMembers.Select(b => b.UserID).Contains(a)).Select(a => new UserRole_Membership { UserID = a, UserRoleID = role.ID }).ToArray();
            var remMembers = memberships.Where(a => !role.Users.Contains(a.UserID)).ToArray();

            if (addMembers.Any()) db.UserRole_Memberships.AddRange(addMembers);
            if (remMembers.Any()) db.UserRole_Memberships.RemoveRange(remMembers);

            // Every user in the role loses all group memberships except those in the three named
            // groups. Membership changes and group removals are committed together by the single
            // save below.
            var retainGroups = db.UserGroups.Where(a => a.GroupName == "Users" || a.GroupName == "Multisite Access" || a.GroupName == "CALLANIX Support").Select(a => a.ID).ToArray();
            var existingGroupMemberships = db.UserGroupMemberships.Where(a => role.Users.Contains(a.UserID)).ToArray();
            var removeGroups = existingGroupMemberships.Where(a => !retainGroups.Contains(a.GroupID)).ToArray();
            db.UserGroupMemberships.RemoveRange(removeGroups);
            await db.SaveChangesAsync();
            return role;
        }
        /// <summary>
        /// Returns without error when the requestor is an admin, when the role is not
        /// AssignOnlyIfHave or does not exist, or when the requestor belongs to the role or any
        /// ancestor. Otherwise it throws UnauthorizedAccessException.
        /// </summary>
        public static async Task CheckRoleAccess(UserRole role, int requestorId, TDSContext db)
        {
            if (await AuthenticationData.CheckHasAdmin(requestorId)) return;
            if (!db.UserRoles.Any(a => a.ID == role.ID && a.AssignOnlyIfHave)) return;
            if (db.UserRole_Memberships.Any(a => a.UserRoleID == role.ID && a.UserID == requestorId)) return;
            int? tempRoleId = role.ID;
            // Walks ParentID upward one role at a time until a parent is null or missing, so the
            // whole ancestor chain is checked, not just three levels.
            do
            {
                tempRoleId = db.UserRoles.Where(a => a.ID == tempRoleId).Select(a => a.ParentID).FirstOrDefault();
                if (tempRoleId.HasValue && db.UserRole_Memberships.Any(a => a.UserRoleID == tempRoleId && a.UserID == requestorId)) return;
            }
            while (tempRoleId.HasValue);
            throw new UnauthorizedAccessException("You do not have permission to modify user role " + role.Name + " memberships");
        }
    }
}
