/*
 * Reads and changes user groups and user-to-group memberships through TDSContext, each public
 * method opening its own context and calling a DataAccessSecurity check before it queries or
 * edits. Single-item methods wrap their argument in an array and delegate to the batch methods,
 * which make their checks and edits on tracked entities and then commit with one SaveChangesAsync.
 * Groups are soft-deleted by setting RecycledBy and RecycledOn, and a SchoolID of 0 marks a system
 * group that update, recycle and restore refuse. Bits named in Security.RestrictedPermissions are
 * stripped on insert and can only be kept, never newly granted, on update.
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

        public static async Task<IEnumerable<TDS_UserGroup>> GetUserGroupList(int schoolId, bool notRecycled, int requestorId)
        {
            // An empty list, not null, is returned when no group matches.
            List<TDS_UserGroup> result = new List<TDS_UserGroup>();

            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {

                // A null SchoolID is compared as 0, so passing schoolId 0 lists the groups that
                // have no school. When notRecycled is false, only recycled groups are listed.
                foreach (UserGroup dbData in await db.UserGroups.Where(p => ((p.SchoolID == null ? 0 : p.SchoolID).Equals(schoolId) && p.RecycledBy.HasValue != notRecycled)).ToArrayAsync())
                {
                    result.Add(new TDS_UserGroup(dbData));
                }

            }

            return result;

        }

        public static async Task<TDS_UserGroup> GetUserGroup(int userGroupId, int requestorId)
        {
            TDS_UserGroup result = null;
            await DataAccessSecurity.RequireAccessToUserGroups(userGroupId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {

                // Null is returned both when no row has the ID and when the row's GroupName is
                // "Users", so that group cannot be fetched by ID here.
                UserGroup query = await db.UserGroups.Where(p => (p.GroupName != "Users" && p.ID.Equals(userGroupId))).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new TDS_UserGroup(query);
                }

            }
            return result;
        }

        public static TDS_UserGroup GetNewUserGroup(int requestorId)
        {
            // requestorId is not used and no access check is made; the blank group is filled in by
            // the name-only AddUserGroup overload.
            return new TDS_UserGroup();
        }

        public static async Task<TDS_UserGroup> AddUserGroup(string groupName, int schoolId, int requestorId)
        {
            TDS_UserGroup group = GetNewUserGroup(requestorId);
            group.GroupName = groupName;

            return await AddUserGroup(group, schoolId, requestorId);
        }

        public static async Task<TDS_UserGroup> AddUserGroup(TDS_UserGroup group, int schoolId, int requestorId)
        {
            // No import file type or ID is passed to the batch method; with one input group the
            // batch returns one wrapper, which is taken here.
            return (await AddUserGroups(new TDS_UserGroup[] { group }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TDS_UserGroup>> AddUserGroups(IEnumerable<TDS_UserGroup> groups, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            List<TDS_UserGroup> result = new List<TDS_UserGroup>();

            // An empty input returns an empty list at once, skipping the school access check and
            // the database.
            if (groups.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    db.Database.SetCommandTimeout(600);
                    foreach (TDS_UserGroup group in groups)
                    {
                        UserGroup data = group.UserGroupData;
                        // The schoolId argument replaces any SchoolID already on the group.
                        data.SchoolID = schoolId;

                        // Each RestrictedPermissions value is a bit position: for value 3 the mask
                        // is 2^3 = 8, and ANDing with ~8 clears bit 3 in all six masks, so a newly
                        // added group never starts with a restricted permission.
                        foreach (int permission in Enum.GetValues(typeof(Security.RestrictedPermissions)))
                        {
                            data.ReadSinglePermissions &= ~((long)Math.Pow(2, permission));
                            data.ReadMultiPermissions &= ~((long)Math.Pow(2, permission));
                            data.ReadAdminPermissions &= ~((long)Math.Pow(2, permission));
                            data.WriteSinglePermissions &= ~((long)Math.Pow(2, permission));
                            data.WriteMultiPermissions &= ~((long)Math.Pow(2, permission));
                            data.WriteAdminPermissions &= ~((long)Math.Pow(2, permission));
                        }
                        db.UserGroups.Add(data);
                        result.Add(new TDS_UserGroup(data));
                    }

                    // Logging receives this context and runs before SaveChangesAsync; RefreshIds
                    // is called only after the save so the wrappers can read values the save
                    // produces, such as generated IDs.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.UserGroup, fileType, fileId, "ID", null, "GroupName", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();
                    foreach (TDS_UserGroup group in result)
                    {
                        group.RefreshIds();
                    }
                }
            }
            return result;
        }

        public static async Task<TDS_UserGroup> UpdateUserGroup(TDS_UserGroup group, int requestorId)
        {
            return (await UpdateUserGroups(new TDS_UserGroup[] { group }, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TDS_UserGroup>> UpdateUserGroups(IEnumerable<TDS_UserGroup> groups, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            List<TDS_UserGroup> result = new List<TDS_UserGroup>();

            // Empty input returns an empty list without any access check.
            if (groups.Any())
            {
                await DataAccessSecurity.RequireAccessToUserGroups(groups.Select(p => p.ID).ToArray(), requestorId);

                using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    db.Database.SetCommandTimeout(600);
                    TypedLogChangeSetCollection<TDS_UserGroup> logs = new TypedLogChangeSetCollection<TDS_UserGroup>();

                    foreach (TDS_UserGroup uGroup in groups)
                    {
                        // An ID of 0 marks a group that was never inserted; this throw, like the
                        // system-group throw below, aborts the whole batch before anything is
                        // logged or saved.
                        if (uGroup.ID == 0)
                        {
                            throw new Exception("A new user group cannot be updated, it must be inserted");
                        }
                        // The stored row is the baseline for the restricted-bit check and the
                        // target of the logged changes.
                        UserGroup dbData = db.UserGroups.Where(p => p.ID.Equals(uGroup.ID)).FirstOrDefault();

                        if (dbData.SchoolID.Equals(0))
                        {
                            throw new Exception("You cannot update this user groups details as it is a system group");
                        }

                        TypedLogChangeSet<TDS_UserGroup> changeSet = new TypedLogChangeSet<TDS_UserGroup>(uGroup.ID, uGroup.GroupName, uGroup.ID.ToString(), uGroup);

                        // A restricted bit stays in the incoming masks only if the stored mask
                        // already has it. Example: stored WriteAdminPermissions lacks bit 2 (value
                        // 4) and the incoming value has it, so it is cleared; if the stored mask
                        // has bit 2 and the incoming one does not, nothing adds it back, so
                        // restricted permissions can be removed here but not granted.
                        foreach (int permission in Enum.GetValues(typeof(Security.RestrictedPermissions)))
                        {
                            if ((dbData.ReadSinglePermissions & (long)Math.Pow(2, permission)) == 0) { uGroup.ReadSinglePermissions &= ~((long)Math.Pow(2, permission)); }
                            if ((dbData.ReadMultiPermissions & (long)Math.Pow(2, permission)) == 0) { uGroup.ReadMultiPermissions &= ~((long)Math.Pow(2, permission)); }
                            if ((dbData.ReadAdminPermissions & (long)Math.Pow(2, permission)) == 0) { uGroup.ReadAdminPermissions &= ~((long)Math.Pow(2, permission)); }
                            if ((dbData.WriteSinglePermissions & (long)Math.Pow(2, permission)) == 0) { uGroup.WriteSinglePermissions &= ~((long)Math.Pow(2, permission)); }
                            if ((dbData.WriteMultiPermissions & (long)Math.Pow(2, permission)) == 0) { uGroup.WriteMultiPermissions &= ~((long)Math.Pow(2, permission)); }
                            if ((dbData.WriteAdminPermissions & (long)Math.Pow(2, permission)) == 0) { uGroup.WriteAdminPermissions &= ~((long)Math.Pow(2, permission)); }
                        }

                        // LoggedChange gets the stored row, the edited group and a field name; the
                        // name and the six masks are the only fields passed, so SchoolID and the
                        // recycle fields are not among them.
                        changeSet.LoggedChange(dbData, uGroup, "GroupName");
                        changeSet.LoggedChange(dbData, uGroup, "ReadSinglePermissions");
                        changeSet.LoggedChange(dbData, uGroup, "ReadMultiPermissions");
                        changeSet.LoggedChange(dbData, uGroup, "ReadAdminPermissions");
                        changeSet.LoggedChange(dbData, uGroup, "WriteSinglePermissions");
                        changeSet.LoggedChange(dbData, uGroup, "WriteMultiPermissions");
                        changeSet.LoggedChange(dbData, uGroup, "WriteAdminPermissions");

                        logs.Add(changeSet);
                        // The result wraps the stored row after these calls, not the incoming
                        // object.
                        result.Add(new TDS_UserGroup(dbData));
                    }

                    // The change sets of all groups are logged in one call and committed by one
                    // save.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.UserGroup, fileType, fileId, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }

            }

            return result;
        }

        public static async Task RecycleUserGroup(int userGroupId, int requestorId)
        {
            await DataAccessSecurity.RequireAccessToUserGroups(userGroupId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);
                UserGroup[] dbGroups = await db.UserGroups.Where(p => p.ID.Equals(userGroupId)).ToArrayAsync();

                // Single throws when no row has the ID.
                UserGroup dbGroup = dbGroups.Single();

                if (dbGroup.SchoolID.Equals(0))
                {
                    throw new Exception("You cannot delete this user group as it is a system group");
                }

                // The recycle fields are set on the tracked entity before the membership check but
                // stored only by the SaveChangesAsync at the end, so the throw below leaves the
                // group unrecycled in the database.
                dbGroup.RecycledBy = requestorId;
                dbGroup.RecycledOn = DateTime.Now;

                await Log.AddLog(Log.Operation.Recycle, Log.DataType.UserGroup, dbGroup.ID, dbGroup.GroupName, dbGroup.ID.ToString(), null, null, null, requestorId);

                // Only memberships without RecycledOn are counted, so a group whose memberships
                // are all recycled can still be recycled.
                int userCount = await db.UserGroupMemberships.Where(p => p.GroupID.Equals(userGroupId) && !p.RecycledOn.HasValue).CountAsync();

                if (userCount > 0)
                {
                    throw new Exception("You cannot delete this user group as it is not empty");
                }

                await db.SaveChangesAsync();

            }
        }

        /// <summary>
        /// Deletes a given user group in database
        /// </summary>
        /// <param name="userGroupId">User Group Id</param>
        /// <param name="requestorId">Id of member requesting data</param>
        /// <returns></returns>
        public static async Task DeleteUserGroup(int userGroupId, int requestorId)
        {
          await DeleteUserGroups(new int[] { userGroupId }, requestorId);
        }

        /// <summary>
        /// Deletes a given set of user groups in database
        /// </summary>
        /// <param name="userGroupIds">User Group Ids</param>
        /// <param name="requestorId">Id of member requesting data</param>
        /// <returns></returns>
        public static async Task DeleteUserGroups(int[] userGroupIds, int requestorId)
        {
          // Unlike RecycleUserGroup, this makes no system-group or empty-group check, writes no
          // log and opens the context with its parameterless constructor.
          await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

          using (var db = new DBData.Primary.TDSContext())
          {
            foreach (var group in db.UserGroups.Where(p => userGroupIds.Contains(p.ID)))
            {
              // Every membership of the group, recycled or not, has its recycle fields cleared, so
              // memberships stay active while the group itself is marked recycled with a UTC
              // timestamp.
              foreach (var membership in db.UserGroupMemberships.Where(p => p.GroupID.Equals(group.ID)))
              {
                membership.RecycledBy = null;
                membership.RecycledOn = null;
              }
              group.RecycledBy = requestorId;
              group.RecycledOn = DateTime.UtcNow;
            }
            // All matched groups are committed by this one save.
            await db.SaveChangesAsync();
          }
        }

        public static async Task RestoreUserGroup(int userGroupId, int requestorId)
        {
            await RestoreUserGroups(new int[] { userGroupId }, requestorId);
        }

        public static async Task RestoreUserGroups(int[] userGroupIds, int requestorId)
        {
            await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);
                UserGroup[] dbGroups = await db.UserGroups.Where(p => userGroupIds.Contains(p.ID)).ToArrayAsync();

                // A system group anywhere in the list throws before SaveChangesAsync, so no group
                // in the batch is restored.
                foreach (UserGroup dbGroup in dbGroups)
                {
                    if (dbGroup.SchoolID.Equals(0))
                    {
                        throw new Exception("You cannot restore this user group as it is a system group");
                    }

                    dbGroup.RecycledBy = null;
                    dbGroup.RecycledOn = null;

                    // One log entry is written per restored group.
                    await Log.AddLog(Log.Operation.Restore, Log.DataType.UserGroup, dbGroup.ID, dbGroup.GroupName, dbGroup.ID.ToString(), null, null, null, requestorId);
                }

                await db.SaveChangesAsync();

            }
        }

        public static async Task<IEnumerable<int>> GetUserMemberUserGroupIds(int userId, int requestorId)
        {
            List<int> result = new List<int>();

            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {

                // Memberships are not filtered on RecycledOn, so groups from recycled memberships
                // are included.
                result.AddRange(await db.UserGroupMemberships.Where(p => p.UserID.Equals(userId)).Select(p => p.GroupID).ToArrayAsync());
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_UserGroup>> GetUserMemberUserGroups(int userId, int requestorId)
        {
            List<TDS_UserGroup> result = new List<TDS_UserGroup>();

            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {

                // Each group is built from the membership's Group navigation inside the query
                // projection; as in the ID variant, recycled memberships are included.
                result.AddRange(await db.UserGroupMemberships.Where(p => p.UserID.Equals(userId)).Select(p => new TDS_UserGroup(p.Group)).ToArrayAsync());
            }

            return result;
        }

        public static async Task SetUserMemberUserGroupIds(int userId, int[] userGroupIds, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);
            await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Three steps bring the user's memberships in line with userGroupIds: rows for
                // unlisted groups are removed outright, recycled rows for listed groups are
                // reactivated, and listed groups with no row at all get a new one.
                db.UserGroupMemberships.RemoveRange(db.UserGroupMemberships.Where(p => p.UserID.Equals(userId) && !userGroupIds.Contains(p.GroupID)));

                foreach (UserGroupMembership item in await (db.UserGroupMemberships.Where(a => a.UserID.Equals(userId) && userGroupIds.Contains(a.GroupID) && a.RecycledOn.HasValue).ToArrayAsync()))
                {
                    item.RecycledBy = null;
                    item.RecycledOn = null;
                }

                // The Where runs over the array, and each element runs a database query for the
                // user's existing group IDs; that query still sees the rows queued for removal,
                // which is harmless since those groups are not listed. A group ID given twice with
                // no existing row is queued twice, because the check reads the database and not
                // the pending additions.
                db.UserGroupMemberships.AddRange(userGroupIds.Where(p => !db.UserGroupMemberships.Where(q => q.UserID.Equals(userId)).Select(q => q.GroupID).Contains(p)).Select(p => new UserGroupMembership() { UserID = userId, GroupID = p }));

                await db.SaveChangesAsync();
            }
        }

        public static async Task AddUserMemberUserGroupIds(int userId, int[] userGroupIds, int requestorId)
        {
            await DataAccessSecurity.CheckUserAccess(userId, requestorId);
            await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {

                // The same steps as SetUserMemberUserGroupIds without the removal, so memberships
                // for unlisted groups are left as they are.
                foreach (UserGroupMembership item in await (db.UserGroupMemberships.Where(a => a.UserID.Equals(userId) && userGroupIds.Contains(a.GroupID) && a.RecycledOn.HasValue).ToArrayAsync()))
                {
                    item.RecycledBy = null;
                    item.RecycledOn = null;
                }

                db.UserGroupMemberships.AddRange(userGroupIds.Where(p => !db.UserGroupMemberships.Where(q => q.UserID.Equals(userId)).Select(q => q.GroupID).Contains(p)).Select(p => new UserGroupMembership() { UserID = userId, GroupID = p }));

                await db.SaveChangesAsync();

            }

        }

        public static async Task SetUserMemberUserGroupIds(Dictionary<int, int[]> userGroupIds, int requestorId)
        {
            // Keys are widened to long for CheckUserAccess, and the group IDs of all users are
            // flattened into one access check before any change is made.
            await DataAccessSecurity.CheckUserAccess(userGroupIds.Keys.Select(p => (long)p), requestorId);
            await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds.Values.SelectMany(p => p), requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (var entry in userGroupIds)
                {
                    db.UserGroupMemberships.RemoveRange(db.UserGroupMemberships.Where(p => p.UserID.Equals(entry.Key) && !entry.Value.Contains(p.GroupID)));

                    foreach (UserGroupMembership item in await (db.UserGroupMemberships.Where(a => a.UserID.Equals(entry.Key) && entry.Value.Contains(a.GroupID) && a.RecycledOn.HasValue).ToArrayAsync()))
                    {
                        item.RecycledBy = null;
                        item.RecycledOn = null;
                    }

                    db.UserGroupMemberships.AddRange(entry.Value.Where(p => !db.UserGroupMemberships.Where(q => q.UserID.Equals(entry.Key)).Select(q => q.GroupID).Contains(p)).Select(p => new UserGroupMembership() { UserID = entry.Key, GroupID = p }));

                    // Saving inside the loop commits each user's changes before the next user is
                    // handled, so a failure partway leaves earlier users updated.
                    await db.SaveChangesAsync();
                }
            }
        }

    }

}
