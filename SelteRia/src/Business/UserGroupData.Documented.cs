using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ZenvaFen.Security;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Business
{
  /// <summary>
  /// Every method opens its own context, and methods that take requestorId run the access check
  /// before the context is created.
  /// </summary>
  public class UserGroupData
  {
    /// <summary>
    /// Returns the list of user groups based on schoolId and include recycled user groups
    /// </summary>
    /// <param name="schoolId">School Id</param>
    /// <param name="notRecycled">State whether recycled user groups will be included or excluded in list</param> 
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.TDS_UserGroup>> GetUserGroupList(int schoolId, bool notRecycled, int requestorId)
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

      using (var db = new DBData.Primary.TDSContext())
      {
        IEnumerable<DBData.Primary.Model.UserGroup> dbReturn;
        // When notRecycled is true, only groups with no RecycledOn are listed. Otherwise recycled
        // groups are included.
        if (notRecycled)
          dbReturn = (await db.UserGroups.Where(p => p.SchoolID.Equals(schoolId) && p.RecycledOn == null).ToArrayAsync());
        else
          dbReturn = await db.UserGroups.Where(p => p.SchoolID.Equals(schoolId)).ToArrayAsync();

        List<Model.TDS_UserGroup> returnArray = new List<Model.TDS_UserGroup>();

        foreach (DBData.Primary.Model.UserGroup query in dbReturn)
        {
          returnArray.Add(new Model.TDS_UserGroup(query));
        }

        return returnArray.ToArray();
      }
    }

    /// <summary>
    /// Returns the user group based on userGroupId
    /// </summary>
    /// <param name="userGroupId">User Group Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<Model.TDS_UserGroup> GetUserGroup(int userGroupId, int requestorId)
    {
      await DataAccessSecurity.RequireAccessToUserGroups(userGroupId, requestorId);

      Model.TDS_UserGroup result = null;
      using (var db = new DBData.Primary.TDSContext())
      {
        // The group named "Users" is never returned here. For it, or for an unknown ID, the result
        // is null.
        var query = await db.UserGroups.Where(p => p.GroupName != "Users" && p.ID.Equals(userGroupId)).FirstOrDefaultAsync();
        if (query != null)
        {
          result = new Model.TDS_UserGroup(query);
        }
      }

      return result;
    }

    /// <summary>
    /// Returns a new user group
    /// </summary>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static Model.TDS_UserGroup GetNewUserGroup(int requestorId)
    {
      return new Model.TDS_UserGroup();
    }

    /// <summary>
    /// Creates and adds a user group for given name and school Ids to the Database
    /// </summary>
    /// <param name="groupName">Name of User Group to be added</param>
    /// <param name="schoolId">School Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<Model.TDS_UserGroup> AddUserGroup(string groupName, int schoolId, int requestorId)
    {
      // GetNewUserGroup only builds an empty model; requestorId is not used there.
      Model.TDS_UserGroup group = UserGroupData.GetNewUserGroup(requestorId);
      group.GroupName = groupName;

      return await UserGroupData.AddUserGroup(group, schoolId, requestorId);
    }

    /// <summary>
    /// Adds a user group for given school Id to the Database
    /// </summary>
    /// <param name="group">User Group to be added</param>
    /// <param name="schoolId">School Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<Model.TDS_UserGroup> AddUserGroup(Model.TDS_UserGroup group, int schoolId, int requestorId)
    {
      // A single add goes through the batch path with no file info, so stripping and logging still
      // apply. It returns null only if the batch returns nothing.
      return (await UserGroupData.AddUserGroups(new Model.TDS_UserGroup[] { group }, schoolId, null, null, requestorId)).FirstOrDefault();
    }

    /// <summary>
    /// Adds a set of user groups with the specified schoolId to the database.
    /// </summary>
    /// <param name="groups">User Groups to be added</param>
    /// <param name="schoolId">School Id</param>
    /// <param name="fileType">File Type if data is imported</param>
    /// <param name="fileId">File Id if data is imported</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.TDS_UserGroup>> AddUserGroups(IEnumerable<Model.TDS_UserGroup> groups, int schoolId, FileType? fileType, int? fileId, int requestorId)
    {
      List<Model.TDS_UserGroup> result = new List<Model.TDS_UserGroup>();

      // Empty input returns an empty list without an access check or a database call.
      if (groups.Any())
      {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
        using (var db = new DBData.Primary.TDSContext())
        {
          // The 600-second timeout allows for large imported batches saved in one call.
          db.Database.SetCommandTimeout(600);

          foreach (Model.TDS_UserGroup group in groups)
          {
            DBData.Primary.Model.UserGroup groupData = group.UserGroupData;
            groupData.SchoolID = schoolId;

            //New groups should never have RestrictedPermissions set if any are they are added when importing data for some reason
            foreach (int permission in System.Enum.GetValues(typeof(ZenvaFen.Security.Security.RestrictedPermissions)))
            {
              // Math.Pow(2, permission) turns a restricted permission number into its bit, and ~
              // clears only that bit. For example, permission 3 gives 8, so 0b1111 becomes 0b0111.
              // New groups therefore never carry a restricted permission, whoever makes the
              // request.
              groupData.ReadSinglePermissions &= ~(long)(Math.Pow(2, permission));
              groupData.ReadMultiPermissions &= ~(long)(Math.Pow(2, permission));
              groupData.ReadAdminPermissions &= ~(long)(Math.Pow(2, permission));
              groupData.WriteSinglePermissions &= ~(long)(Math.Pow(2, permission));
              groupData.WriteMultiPermissions &= ~(long)(Math.Pow(2, permission));
              groupData.WriteAdminPermissions &= ~(long)(Math.Pow(2, permission));
            }


            db.UserGroups.Add(groupData);

            result.Add(new Model.TDS_UserGroup(groupData));
          }

          // The log entries go through the same context, so they are written by the
          // SaveChangesAsync below together with the groups.
          await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.UserGroup, fileType, fileId, "ID", null, "GroupName", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

          await db.SaveChangesAsync();

          foreach (Model.TDS_UserGroup group in result)
          {
            // IDs are generated when the rows are saved. The returned models are refreshed so
            // callers see them.
            group.RefreshIds();
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Updates the given user group in database
    /// </summary>
    /// <param name="group">User Group to be updated</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<Model.TDS_UserGroup> UpdateUserGroup(Model.TDS_UserGroup group, int requestorId)
    {
      // A single update goes through the batch path, so it gets the same permission stripping and
      // change logging.
      return (await UserGroupData.UpdateUserGroups(new Model.TDS_UserGroup[] { group }, null, null, requestorId)).FirstOrDefault();
    }

    /// <summary>
    /// Updates the given set of user groups to the database
    /// </summary>
    /// <param name="groups">User Groups to be updated</param>
    /// <param name="fileType">File Type if data is imported</param>
    /// <param name="fileId">File Id if data is imported</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.TDS_UserGroup>> UpdateUserGroups(IEnumerable<Model.TDS_UserGroup> groups, FileType? fileType, int? fileId, int requestorId)
    {
      List<Model.TDS_UserGroup> result = new List<Model.TDS_UserGroup>();

      if (groups.Any())
      {
        // Access is checked for every ID before any group is loaded or changed.
        await DataAccessSecurity.RequireAccessToUserGroups(groups.Select(p => p.ID).ToArray(), requestorId);

        using (var db = new DBData.Primary.TDSContext())
        {
          db.Database.SetCommandTimeout(600);

          SelteRia.Logging.TypedLogChangeSetCollection<Model.TDS_UserGroup> logs = new Logging.TypedLogChangeSetCollection<Model.TDS_UserGroup>();

          foreach (Model.TDS_UserGroup uGroup in groups)
          {
            // An ID of 0 means the group was never inserted. The throw happens before
            // SaveChangesAsync, so no group in the batch is saved.
            if (uGroup.ID == 0)
            {
              throw new Exception("A new user group cannot be updated, it must be inserted");
            }

            // select the usergroup based on uGroup.ID
            var dbData = db.UserGroups.Where(p => p.ID.Equals(uGroup.ID)).FirstOrDefault();

            // we don't want users to edit Admin or default groups
            if (dbData.SchoolID.Equals(0))
            {
              throw new Exception("You cannot update this user groups details as it is a system group");
            }

            // Groups with SchoolID 0 are system groups shared across schools. Reaching this line
            // means dbData belongs to a school.
            var changeSet = new Logging.TypedLogChangeSet<Model.TDS_UserGroup>(uGroup.ID, uGroup.GroupName, uGroup.ID.ToString(), uGroup);

            //Make sure only restricted permissions set request can update
            foreach (int permission in System.Enum.GetValues(typeof(ZenvaFen.Security.Security.RestrictedPermissions)))
            {
              // A restricted bit survives only if the stored group already has it. It can be kept
              // or dropped, but an update never grants it. For example, with permission 3
              // restricted, stored 0b0100 and requested 0b1100 give 0b0100.
              if ((dbData.ReadSinglePermissions & (long)(Math.Pow(2, permission))) == 0)
                uGroup.ReadSinglePermissions &= ~(long)(Math.Pow(2, permission));
              if ((dbData.ReadMultiPermissions & (long)(Math.Pow(2, permission))) == 0)
                uGroup.ReadMultiPermissions &= ~(long)(Math.Pow(2, permission));
              if ((dbData.ReadAdminPermissions & (long)(Math.Pow(2, permission))) == 0)
                uGroup.ReadAdminPermissions &= ~(long)(Math.Pow(2, permission));       
              if ((dbData.WriteSinglePermissions & (long)(Math.Pow(2, permission))) == 0)
                uGroup.WriteSinglePermissions &= ~(long)(Math.Pow(2, permission));
              if ((dbData.WriteMultiPermissions & (long)(Math.Pow(2, permission))) == 0)
                uGroup.WriteMultiPermissions &= ~(long)(Math.Pow(2, permission));
              if ((dbData.WriteAdminPermissions & (long)(Math.Pow(2, permission))) == 0)
                uGroup.WriteAdminPermissions &= ~(long)(Math.Pow(2, permission));
            }

            // These calls come after the stripping loop, so the uGroup values compared against
            // dbData are the stripped ones.
            changeSet.LoggedChange(dbData, uGroup, "GroupName");
            changeSet.LoggedChange(dbData, uGroup, "ReadSinglePermissions");
            changeSet.LoggedChange(dbData, uGroup, "ReadMultiPermissions");
            changeSet.LoggedChange(dbData, uGroup, "ReadAdminPermissions");
            changeSet.LoggedChange(dbData, uGroup, "WriteSinglePermissions");
            changeSet.LoggedChange(dbData, uGroup, "WriteMultiPermissions");
            changeSet.LoggedChange(dbData, uGroup, "WriteAdminPermissions");

            logs.Add(changeSet);

            result.Add(new Model.TDS_UserGroup(dbData));
          }

          await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.UserGroup, fileType, fileId, logs, requestorId, db);

          await db.SaveChangesAsync();
        }        
      }
      return result;
    }

    /// <summary>
    /// Recycles a give user group in database
    /// </summary>
    /// <param name="userGroupId">User Group Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task RecycleUserGroup(int userGroupId, int requestorId)
    {
      await DataAccessSecurity.RequireAccessToUserGroups(userGroupId, requestorId);

      using (var db = new DBData.Primary.TDSContext())
      {
        var dbUserGroup = db.UserGroups.Where(p => p.ID.Equals(userGroupId)).FirstOrDefault();
        dbUserGroup.RecycledBy = requestorId;
        dbUserGroup.RecycledOn = DateTime.UtcNow;

        // The group's memberships are recycled too. The membership lookups below exclude recycled
        // rows on either side, so members stop seeing the group.
        var dbTestGroupMembership = db.UserGroupMemberships.Where(p => p.GroupID.Equals(userGroupId));
        foreach (var group in dbTestGroupMembership)
        {
          group.RecycledBy = requestorId;
          group.RecycledOn = DateTime.UtcNow;
        }

        await db.SaveChangesAsync();
      }
    }

    /// <summary>
    /// Restores a given user group in database
    /// </summary>
    /// <param name="userGroupId">User Group Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task RestoreUserGroup(int userGroupId, int requestorId)
    {
      await RestoreUserGroups(new int[] { userGroupId }, requestorId);
    }

    /// <summary>
    /// Restores a given set of user groups in database
    /// </summary>
    /// <param name="userGroupIds">User Group Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task RestoreUserGroups(int[] userGroupIds, int requestorId)
    {
      await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

      using (var db = new DBData.Primary.TDSContext())
      {
        // The query runs when the foreach enumerates it. Only tracked rows whose IDs were passed
        // are changed, and IDs with no row are ignored.
        var dbUserGroups = db.UserGroups.Where(p => userGroupIds.Contains(p.ID));

        foreach (var group in dbUserGroups)
        { 
          group.RecycledBy = null;
          group.RecycledOn = null;
        }
        await db.SaveChangesAsync();
      }
    }

    /// <summary>
    /// Returns the set of user group ids that belongs to a given user
    /// </summary>
    /// <param name="userId">User Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<IEnumerable<int>> GetUserMemberUserGroupIds(int userId, int requestorId)
    {
      await DataAccessSecurity.CheckUserAccess(userId, requestorId);

      var returnArray = new int[0];

      using (var db = new DBData.Primary.TDSContext())
      {
        // A group is returned only when both the group and the user's membership in it are not
        // recycled.
        returnArray =
          (
          await db.UserGroups.Join
          (
          db.UserGroupMemberships,
          p => p.ID,
          q => q.GroupID,
          (p, q) => new { p, q }
          ).Where(a => a.q.UserID.Equals(userId) && a.p.RecycledOn == null && a.q.RecycledOn == null).Select(a => a.p.ID).ToArrayAsync()
          );
      }

      return returnArray.ToArray();
    }

    /// <summary>
    /// Returns the set of user groups that belongs to a given user
    /// </summary>
    /// <param name="userId">User Id</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.TDS_UserGroup>> GetUserMemberUserGroups(int userId, int requestorId)
    {
      await DataAccessSecurity.CheckUserAccess(userId, requestorId);

      var returnArray = new List<Model.TDS_UserGroup>();

      using (var db = new DBData.Primary.TDSContext())
      {
        var resultSet =
          (
          await db.UserGroups.Join
          (
          db.UserGroupMemberships,
          p => p.ID,
          q => q.GroupID,
          (p, q) => new { p, q }
          ).Where(a => a.q.UserID.Equals(userId) && a.p.RecycledOn == null && a.q.RecycledOn == null).Select(a => a.p).ToArrayAsync());

        foreach (DBData.Primary.Model.UserGroup member in resultSet)
        {
          returnArray.Add(new Model.TDS_UserGroup(member));
        }
      }

      return returnArray.ToArray();
    }

    /// <summary>
    /// Updates user group of a given user
    /// </summary>
    /// <param name="userId">User Id</param>
    /// <param name="userGroupIds">User Group Ids</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task SetUserMemberUserGroupIds(int userId, int[] userGroupIds, int requestorId)
    {
      await DataAccessSecurity.CheckUserAccess(userId, requestorId);
      await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

      using (var db = new DBData.Primary.TDSContext())
      {
        // Memberships for groups outside userGroupIds are removed, whether recycled or not. An
        // empty array removes all of the user's memberships.
        db.UserGroupMemberships.RemoveRange(db.UserGroupMemberships.Where(p => p.UserID.Equals(userId) && (!userGroupIds.Contains(p.GroupID))));
        // Memberships to keep that were recycled are reactivated, so they are not added again as
        // new rows.
        foreach (var item in await db.UserGroupMemberships.Where(a => a.UserID.Equals(userId) && userGroupIds.Contains(a.GroupID) && a.RecycledOn != null).ToArrayAsync())
        {
          item.RecycledBy = null;
          item.RecycledOn = null;
        }

        // The filter checks the database, where the removals above are not yet saved. Removed rows
        // are never in userGroupIds, so this makes no difference. Existing memberships, including
        // reactivated ones, are skipped, so only missing pairs are inserted.
        db.UserGroupMemberships.AddRange(userGroupIds.Where(p => !db.UserGroupMemberships.Where(q => q.UserID.Equals(userId)).Select(q => q.GroupID).Contains(p)).Select(p => new DBData.Primary.Model.UserGroupMembership() { UserID = userId, GroupID = p }));

        // One SaveChangesAsync applies the removals, reactivations and inserts together.
        await db.SaveChangesAsync();
      }
    }

    /// <summary>
    /// Adds a user to user group of a given user
    /// </summary>
    /// <param name="userId">User Id</param>
    /// <param name="userGroupIds">User Group Id to add user to</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task AddUserMemberUserGroupIds(int userId, int[] userGroupIds, int requestorId)
    {
      await DataAccessSecurity.CheckUserAccess(userId, requestorId);
      await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds, requestorId);

      using (var db = new DBData.Primary.TDSContext())
      {
        // Unlike SetUserMemberUserGroupIds, this never removes memberships. It only reactivates or
        // adds the listed groups.
        foreach (var item in await db.UserGroupMemberships.Where(a => a.UserID.Equals(userId) && userGroupIds.Contains(a.GroupID) && a.RecycledOn != null).ToArrayAsync())
        {
          item.RecycledBy = null;
          item.RecycledOn = null;
        }

        db.UserGroupMemberships.AddRange(userGroupIds.Where(p => !db.UserGroupMemberships.Where(q => q.UserID.Equals(userId)).Select(q => q.GroupID).Contains(p)).Select(p => new DBData.Primary.Model.UserGroupMembership() { UserID = userId, GroupID = p }));

        await db.SaveChangesAsync();
      }
    }

    /// <summary>
    /// Updates user group of a given set of users
    /// </summary>
    /// <param name="userGroupIds">User Ids along with UserGroupIds to update them to</param>
    /// <param name="requestorId">Id of member requesting data</param>
    /// <returns></returns>
    public static async Task SetUserMemberUserGroupIds(Dictionary<int, int[]> userGroupIds, int requestorId)
    {
      // Keys are widened to long to match the CheckUserAccess overload that takes an array.
      await DataAccessSecurity.CheckUserAccess(userGroupIds.Keys.Select(p => (long)p).ToArray(), requestorId);
      await DataAccessSecurity.RequireAccessToUserGroups(userGroupIds.Values.SelectMany(p => p).ToArray(), requestorId);

      using (var db = new DBData.Primary.TDSContext())
      {
        foreach (var entry in userGroupIds)
        {
          // Each user's set is replaced separately. The removals here are not saved until the
          // single SaveChangesAsync below.
          db.UserGroupMemberships.RemoveRange(await db.UserGroupMemberships.Where(p => p.UserID.Equals(entry.Key) && (!entry.Value.Contains(p.GroupID))).ToArrayAsync());

          foreach (var item in await db.UserGroupMemberships.Where(a => a.UserID.Equals(entry.Key) && entry.Value.Contains(a.GroupID) && a.RecycledOn != null).ToArrayAsync())
          {
            item.RecycledBy = null;
            item.RecycledOn = null;
          }

          // Pending inserts for earlier users are not visible to this database query. The filter
          // is per user, so entries do not affect each other.
          db.UserGroupMemberships.AddRange(entry.Value.Where(p => !db.UserGroupMemberships.Where(q => q.UserID.Equals(entry.Key)).Select(q => q.GroupID).Contains(p)).Select(p => new DBData.Primary.Model.UserGroupMembership() { UserID = entry.Key, GroupID = p }));
        }

        // All users' changes are saved in one call, so either all of them are applied or none are.
        await db.SaveChangesAsync();
      }
    }
  }
}
