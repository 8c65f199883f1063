/*
 * Deletes user groups after an access check, then recalculates permissions for members left
 * without any group. A group with SchoolID 0 stops the run with an exception; every other group is
 * removed, logged and saved one at a time, so groups handled before a system group stay deleted.
 * Afterwards, each distinct member of the groups whose count of unrecycled memberships is zero
 * gets a forced permission refresh on the same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Security;

namespace SelteRia.Business
{
    public partial class UserGroupData
    {
        public static async Task DeleteUserGroup(int userGroupId, int requestorId)
        {
            // The single-id form goes through the same access check and system-group rule as the
            // array form.
            await DeleteUserGroups(new int[] { userGroupId }, requestorId);
        }

        public static async Task DeleteUserGroups(int[] userGroupIds, int requestorId)
        {
            await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);
                UserGroup[] dbGroups = await db.UserGroups.Where(p => userGroupIds.Contains(p.ID)).ToArrayAsync();

                IQueryable<int> members = db.UserGroupMemberships.Where(p => userGroupIds.Contains(p.GroupID)).Select(p => p.UserID).Distinct();

                foreach (UserGroup dbGroup in dbGroups)
                {
                    if (dbGroup.SchoolID.Equals(0))
                    {
                        throw new Exception("You cannot delete this user group as it is a system group");
                    }

                    db.UserGroups.Remove(dbGroup);
                    await Log.AddLog(Log.Operation.Delete, Log.DataType.UserGroup, dbGroup.ID, dbGroup.GroupName, dbGroup.ID.ToString(), null, null, null, requestorId);

                    await db.SaveChangesAsync();
                }

                foreach (int memberId in members)
                {
                    // Only memberships with no RecycledBy value are counted; a count of zero means
                    // the user is in no active group, so permissions are rebuilt with forceRefresh
                    // set.
                    int count = await db.UserGroupMemberships.Where(p => p.UserID.Equals(memberId) && !p.RecycledBy.HasValue).CountAsync();
                    if (count.Equals(0))
                    {
                        UserData.GetUserMemberPermissionsArgs args = new UserData.GetUserMemberPermissionsArgs();
                        args.userId = memberId;
                        args.wcssOnly = false;
                        args.forceRefresh = true;

                        await UserData.RefreshCombinedUserMemberPermissions(args, requestorId, db);
                    }
                }
            }
        }


    }
}
