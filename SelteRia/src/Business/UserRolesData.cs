/*
 * Manages a school's user roles: it counts the roles, adds one user to a role by name, and
 * replaces a role's member list. Each public entry runs a DataAccessSecurity check on the
 * requestor first. It then opens its own primary TDSContext and disposes it before returning. Any
 * change to memberships also goes through CheckRoleAssignAccess. That check lets administrators
 * through. Otherwise, for roles flagged AssignOnlyIfHave, the requestor must hold the role or one
 * of its ancestors.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business {
    public class UserRolesData {
        /// <summary>
        /// Counts the school's own roles plus shared roles stored with SchoolID 0, and never the
        /// role named Users. The recycled test compares RecycledOn.HasValue with notRecycled. With
        /// notRecycled true it counts roles with no RecycledOn; with false it counts only recycled
        /// ones.
        /// </summary>
        public static async Task<int> Count(int schoolId, bool notRecycled, int requestorId) {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			int result = 0;
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary)) {
				result = db.UserRoles.Where(a => a.Name != "Users" && (a.SchoolID == schoolId || a.SchoolID == 0) && a.RecycledOn.HasValue != notRecycled).Count();
			}
			return result;
		}

		public static async Task AddRole(int schoolId, int userId, string roleName, int requestorId) {
			await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary)) {
				// The name is looked up among both this school's roles and the shared roles. If
				// both hold the name, whichever matching row the database returns first is used.
				var role = db.UserRoles.FirstOrDefault(r => r.Name == roleName && (r.SchoolID == schoolId || r.SchoolID == 0));
				if (role == null)
					throw new InvalidInputException($"UserRole '{roleName}' not exists");
				await CheckRoleAssignAccess(role.ID, role.Name, requestorId, db);
				// Adding is idempotent: an existing membership is left alone and nothing is saved.
				if (!db.UserRole_Memberships.Any(m => m.UserID == userId && m.UserRoleID == role.ID)) {
					db.UserRole_Memberships.Add(new DBData.Primary.Model.UserRole_Membership() {
						UserID = userId,
						UserRoleID = role.ID,
					});
					await db.SaveChangesAsync();
				}
			}
		}

		public static async Task<UserRole> Update(int schoolId, UserRole role, int requestorId) {
			await DataAccessSecurity.CheckUserRolesAccess(role.ID, requestorId);
			using (var db = new TDSContext(TDSContext.ConnectionType.Primary)) {
				await CheckRoleAccess(role, requestorId, db);
				// Finds the lowest licence count among the school's subscriptions for the role's
				// apps; a null minimum skips the check. For example, 12 requested users against
				// subscriptions of 10 and 25 gives a minimum of 10, so the call throws.
				var minLicenceCount = db.ProductSubscriptions.Where(a => a.SchoolID == schoolId && role.Apps.Contains(a.ClientSystemID)).Select(a => a.LicenceCount).Min();
				if (minLicenceCount != null && role.Users.Count() > minLicenceCount)
					throw new InvalidInputException("Assigning this role would exceed your licensed number of users");
				// Deleted users are dropped from the incoming list only after the licence check,
				// and the returned role carries this filtered list.
				var inactiveUsers = db.Users.Where(a => role.Users.Contains(a.UserID) && a.IsDeleted).Select(a => a.UserID).ToArray();
				role.Users = role.Users.Where(a => !inactiveUsers.Contains(a)).ToList();
				// Removals only consider members whose person belongs to this school, while
				// additions compare against every member of the role. So members from other
				// schools are never removed here and never added twice.
				var memberships = db.UserRole_Memberships.Where(a => a.User.Person.SchoolPeople.Any(c => c.SchoolID == schoolId) && a.UserRoleID == role.ID).ToArray();
				var allMembers = db.UserRole_Memberships.Where(a => a.UserRoleID == role.ID).ToArray();
				var addMembers = role.Users.Where(a => !allMembers.Select(b => b.UserID).Contains(a)).Select(a => new DBData.Primary.Model.UserRole_Membership() {
					UserID = a,
					UserRoleID = role.ID
				}).ToArray();
				var remMembers = memberships.Where(a => !role.Users.Contains(a.UserID)).ToArray();
				if (addMembers.Any())
					db.UserRole_Memberships.AddRange(addMembers);
				if (remMembers.Any())
					db.UserRole_Memberships.RemoveRange(remMembers);
				// Every user in the new list loses all group memberships except those in the three
				// named groups. This includes users who were already members of the role.
				var retainGroups = db.UserGroups.Where(a => a.GroupName == "Users" || a.GroupName == "Multisite Access" || a.GroupName == "CALLANIX Support").Select(a => a.ID).ToArray();
				var existingGroupMemberships = db.UserGroupMemberships.Where(a => role.Users.Contains(a.UserID)).ToArray();
				var removeGroups = existingGroupMemberships.Where(a => !retainGroups.Contains(a.GroupID)).ToArray();
				db.UserGroupMemberships.RemoveRange(removeGroups);
				await db.SaveChangesAsync();
			}
			return role;
		}

		public async static Task CheckRoleAccess(UserRole role, int requestorId, TDSContext db) {
			await CheckRoleAssignAccess(role.ID, role.Name, requestorId, db);
		}

		private async static Task CheckRoleAssignAccess(int roleId, string roleName, int requestorId, TDSContext db) {
			// Administrators always pass. Otherwise, a role without AssignOnlyIfHave is open to
			// any requestor, and holding the role itself is enough.
			if (await AuthenticationData.CheckHasAdmin(requestorId) == true) return;
			bool aoih = db.UserRoles.Any(a => a.ID == roleId && a.AssignOnlyIfHave);
			if (aoih == false) return;
			bool exists = db.UserRole_Memberships.Any(a => a.UserRoleID == roleId && a.UserID == requestorId);
			if (exists == true) return;
			int? tempRoleId = roleId;
			// Walks up the ParentID chain, and a null parent ends the loop and falls through to
			// the exception. For example, take role 5 whose parent is 2, whose parent is null:
			// holding role 2 grants access to role 5.
			do {
				tempRoleId = db.UserRoles.Where(a => a.ID == tempRoleId).Select(a => a.ParentID).FirstOrDefault();
				if (tempRoleId == null) continue;
				exists = db.UserRole_Memberships.Any(a => a.UserRoleID == tempRoleId && a.UserID == requestorId);
				if (exists == true) return;
			} while (tempRoleId != null);
			throw new UnauthorizedAccessException($"You do not have permission to modify user role {roleName} memberships");
		}
	}
}
