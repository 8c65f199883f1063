/*
 * Merges a user's group permissions into one PermissionSet, and lets a caller with admin-scope
 * write access to user permissions mark sessions as impersonating another user. GetUserPermissions
 * opens its own context, joins the user's memberships to their groups and ORs six bitmask fields
 * across every group. GetAsDelegate checks the token's permission level and the requestor's access
 * to the target user first. Only then does it set ImpersonatingID on the matching session rows and
 * save them.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.Base;
using System;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen.Security;
using ClientSystem = SelteRia.Model.ClientSystem;


namespace SelteRia.Business
{
    public partial class AuthenticationData : IDisposable
    {
        private delegate ClientSystem ValidateType(Guid authenticationToken);


        public static async Task<PermissionSet> GetUserPermissions(int userId)
        {
            // A default set, kept only if the query yields null; an empty membership array still
            // replaces it with an all-zero set.
            PermissionSet result = new PermissionSet();
            using (var db = new TDSContext())
            {
                // Each mask starts at zero so OR-ing builds a union, e.g. groups with 0b0101 and
                // 0b0011 give 0b0111.
                long readSinglePermissions = 0;
                long readMultiPermissions = 0;
                long readAdminPermissions = 0;
                long writeSinglePermissions = 0;
                long writeMultiPermissions = 0;
                long writeAdminPermissions = 0;

                // Joins memberships to groups on GroupID = ID, keeps rows for this user and
                // projects the group itself, so a user in several groups yields several rows.
                UserGroup[] userGroupMemberships = await db.UserGroupMemberships.Join(db.UserGroups, a => a.GroupID, b => b.ID, (a, b) => new { a, b }).Where(h => h.a.UserID == userId).Select(h => h.b).ToArrayAsync();

                if (userGroupMemberships != null)
                {
                    foreach (UserGroup userGroup in userGroupMemberships)
                    {
                        readSinglePermissions = readSinglePermissions | userGroup.ReadSinglePermissions;
                        readMultiPermissions = readMultiPermissions | userGroup.ReadMultiPermissions;
                        readAdminPermissions = readAdminPermissions | userGroup.ReadAdminPermissions;

                        writeSinglePermissions = writeSinglePermissions | userGroup.WriteSinglePermissions;
                        writeMultiPermissions = writeMultiPermissions | userGroup.WriteMultiPermissions;
                        writeAdminPermissions = writeAdminPermissions | userGroup.WriteAdminPermissions;
                    }

                    // Built only after the loop, so each mask holds the union over all of the
                    // user's groups.
                    result = new PermissionSet(readSinglePermissions, readMultiPermissions, readAdminPermissions, writeSinglePermissions, writeMultiPermissions, writeAdminPermissions, false, false, false);
                }

            }
            return result;
        }

        public static async Task GetAsDelegate(int userId, int requestorId, Guid authenticationToken)
        {
            // Only write access to user permissions at admin scope may impersonate. Both checks run
            // before any session row is loaded or changed.
            Security.AccessLevel accessLevel = await CheckUserPermission(authenticationToken, Security.AccessScope.Admin, Security.Permission.Permissions);
            if (accessLevel != Security.AccessLevel.WriteAccess && accessLevel != Security.AccessLevel.ReadWriteAccess) {
                throw new AuthenticationException("You are not authorised to impersonate other users");
            }

            // Awaited before the context opens, so no session row is read unless this completes.
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);
            using (TDSContext db = new TDSContext())
            {
                // Self-join on SessionID: finds the row holding this token, then returns every row
                // sharing its SessionID, so all of them switch to the impersonated user together.
                UserSession[] impersonatingSessions = (db.UserSessions.Join(db.UserSessions, a => a.SessionID, b => b.SessionID, (a, b) => new { a, b }).Where(h => h.a.AuthenticationToken == authenticationToken).Select(h => h.b).ToArray());
                if (impersonatingSessions == null || impersonatingSessions.Length == 0) {
                    throw new AuthenticationException("Could not find session to start impersonation session");
                }

                foreach (UserSession userSession in impersonatingSessions) {
                    userSession.ImpersonatingID = userId;
                }
                // One save writes all rows' ImpersonatingID changes together.
                await db.SaveChangesAsync();
                
            }
        }

    }
}
