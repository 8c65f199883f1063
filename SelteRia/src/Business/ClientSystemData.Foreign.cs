using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using ZenvaFen;
using TDSPrimary = SelteRia.DBData.Primary.Model;
using TDSAuth = SelteRia.DBData.Authentication.Model;

namespace SelteRia.Business
{
    public partial class ClientSystemData
    {
    /// <summary>
    /// Get list of client system versions relevant to the user
    /// </summary>
    /// <param name="schoolId">The schoolId of the user requesting</param>
    /// <param name="requestorId">The user requesting the version list</param>
    /// <param name="pageIndex">The index number for the page being fetched, or null to return all pages</param>
    /// <param name="pageSize">The maximum number of results to be returned by each page, or null to return all pages</param>
    public static async Task<IEnumerable<Model.ClientSystemVersion>> GetClientSystemVersionList(int schoolId, int requestorId, int? pageIndex = null, int? pageSize = null)
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // A version is listed only if it has at least one school mapping and every mapping is
        // shared (0) or this school. Results are ordered by the subscription start of the mapping
        // with the highest SchoolID.
        IQueryable<TDSPrimary.ClientSystemVersion> query = ctx.ClientSystemVersions.Include(a=> a.ClientSystemSchoolMappings).Where(
          a => a.ClientSystemSchoolMappings.All(s => s.SchoolID == 0 || s.SchoolID == schoolId) && a.ClientSystemSchoolMappings.Any()
              ).OrderBy(a => a.ClientSystemSchoolMappings.OrderByDescending(b => b.SchoolID).FirstOrDefault().SubscriptionStart);

        if (pageIndex.HasValue && pageSize.HasValue)
        {
          // Paging applies only when both values are given. For example, pageIndex 2 with pageSize
          // 20 skips 40 rows and takes 20.
          query = query.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);
        }

        return await query.Select(Model.ClientSystemVersion.Projection).ToArrayAsync();
      }
    }


    /// <summary>
    /// Sets a list of the user ids who have access to the client system
    /// </summary>
    /// <param name="schoolId">The school that the user and client system belongs to</param>
    /// <param name="clientSystemId">The client system to set the users for</param>
    /// <param name="userIds">The user ids to set against the client system</param>
    /// <param name="requestorId">The user requesting the user and school information</param>
    public static async Task SetAppAcessMemberUserIds(int schoolId, int clientSystemId, IEnumerable<int> userIds, int requestorId)
    {
      await DataAccessSecurity.CheckClientSystemAccess(clientSystemId, requestorId);

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        Model.ClientSystem system = await GetClientSystem(clientSystemId, requestorId);
        // Captured before any change so the log can name the users whose access is removed.
        int[] removedUsers = await db.UserSystemAccesses.Where(a => !userIds.Contains(a.UserID) && a.SystemID.Equals(clientSystemId) && !a.RecycledOn.HasValue).Select(a => a.UserID).ToArrayAsync();
        // Held as an array so it can grow below for the Management Portal case and still be used
        // in later queries.
        int[] access = userIds.ToArray();

        foreach (TDSPrimary.UserSystemAccess add in userIds.Where(a =>
            !db.UserSystemAccesses.Any(b => b.UserID.Equals(a) && b.SystemID.Equals(clientSystemId) && !b.RecycledOn.HasValue))
            .Select(a => new TDSPrimary.UserSystemAccess
            {
              SystemID = clientSystemId,
              UserID = a,
              CreatedOn = DatesAndTimes.Now,
              CreatedBy = requestorId,
              EditedOn = DatesAndTimes.Now,
              EditedBy = requestorId
            }))
        {
          db.UserSystemAccesses.Add(add);
        }


        foreach (TDSPrimary.UserSystemAccess userAccess in await db.UserSystemAccesses.Where(a => !access.Contains(a.UserID) && a.SystemID.Equals(clientSystemId) && !a.RecycledOn.HasValue).ToArrayAsync())
        {
          userAccess.RecycledOn = DatesAndTimes.Now;
          userAccess.RecycledBy = requestorId;
        }

        foreach (TDSPrimary.UserSystemAccess userAccess in await db.UserSystemAccesses.Where(a => userIds.Contains(a.UserID) && a.SystemID.Equals(clientSystemId) && a.RecycledOn.HasValue).ToArrayAsync())
        {
          userAccess.RecycledOn = null;
          userAccess.RecycledBy = null;
        }

        // The Management Portal gets extra handling for members of its mapped user group.
        if (system.Name == "Management Portal")
        {
          // Every other user of the school, except user 1, is added to the keep list. This way,
          // the group clean-up below only touches users who were explicitly left out.
          access = access.Union((await UserData.GetUserIdsForSchool(schoolId, requestorId)).Where(a => !access.Contains(a) && a != 1)).ToArray();

          // Finds the first mapping that contains this system's id and takes the first group in
          // it. For the Management Portal (id 1), this gives group 1.
          int groupId = ClientSystemGroupMappings.Mappings.FirstOrDefault(a => a.Value.Contains(clientSystemId)).Value.FirstOrDefault();

          //get the rest of the integration ids. we dont want to remove these students.
          string[] otherApps = ClientSystemGroupMappings.Mappings.Where(a => a.Value.Contains(groupId) && a.Key != system.Name).Select(a => a.Key).ToArray();

          // Selects school people in the group, directly or through an enabled membership, whose
          // enabled groups have active integration links. A person qualifies if they hold no
          // access to systems mapped to the other apps. They also qualify if every group has
          // exactly as many active links as there are other apps and they hold a direct
          // client-admin integration permission.
          IEnumerable<int> memberUsers = await db.SchoolPeople.Include(a => a.UserGroupMemberships)
              .ThenInclude(a => a.User).ThenInclude(a => a.UserSystemAccesses)
              .ThenInclude(a => a.UserUserGroupPermissionLinks).Where(a => !a.RecycledOn.HasValue && a.SchoolID == schoolId && a.UserID.HasValue && (a.GroupID.Equals(groupId) || a.UserGroupMemberships.Any(b => b.GroupID.Equals(groupId) && b.Enabled)))
              .Select(a => new
              {
                a.UserID,
                AccessSystems = a.User.UserSystemAccesses.Where(b => !b.RecycledOn.HasValue).Select(a => a.SystemID).ToArray(),
                ManagementGroup = a.UserGroupMemberships.Where(c => !c.RecycledOn.HasValue && c.Enabled).Select(a => a.UserGroup),
                UserPermissions = a.User.UserSystemAccesses.Where(b => !b.RecycledOn.HasValue).SelectMany(b => b.UserUserGroupPermissionLinks)
              })
              .Where(a => a.ManagementGroup.Any(g => g.UserGroupIntegrationLinks.Any(b => !b.RecycledOn.HasValue)) &&
              ((
                !a.AccessSystems.Any(s => otherApps.Select(o => ClientSystemGroupMappings.Mappings[o]).SelectMany(cs => cs).Contains(s))) ||
              (
                a.ManagementGroup.All(g => g.UserGroupIntegrationLinks.Count(l => !l.RecycledOn.HasValue) == otherApps.Length) &&
                a.UserPermissions.Any(p => !p.RecycledOn.HasValue && !p.UserPermissionTemplateID.HasValue && p.Permission == (long)Model.ClientSystem.Permissions.PORTAL_ADMIN_SYSTEM_INTEGRATION_CLIENT_ADMIN)
              ))
              ).Select(a => a.UserID.Value).ToListAsync();

          // Group members outside the keep list are removed, and user 1 is always spared.
          int[] removedManagementUsers = memberUsers.Where(a => !access.Contains(a) && a != 1).ToArray();

          // These users are merged into the removal list so the log reports them as losing access.
          removedUsers = removedUsers.Union(removedManagementUsers).ToArray();

          // Users being removed from the group who still hold user group permission links are
          // given a new access row for this system.
          db.UserSystemAccesses.AddRange((await db.Users.Include(c => c.UserUserGroupPermissionLinks)
              .Where(a => removedManagementUsers.Contains(a.UserID) && a.UserUserGroupPermissionLinks.Any()).ToArrayAsync()).Select(a => new TDSPrimary.UserSystemAccess
              {
                UserID = a.UserID,
                SystemID = clientSystemId,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
              }));

          //get the users corrosponding to the unchecked ids as we only want to remove non system and non user group users
          //also dont remove the system administrator, ever.
          db.UserGroupMemberships.RemoveRange(await db.UserGroupMemberships.Where(a => removedManagementUsers.Contains(a.UserID)
          && a.GroupID == groupId && a.User.UserID != 1 && a.User.SchoolID == schoolId && !(a.UserGroup != null && a.UserGroup.SchoolID == 1)).ToArrayAsync());
        }



        // All adds, recycles, restores and membership removals are saved together in one save.
        await db.SaveChangesAsync();

        await Log.MultiLog(Log.Operation.Edit, Log.DataType.Student, "ID", "Username", system.Name,
                    "Access", userIds.Select(a => new
                    {
                      UserID = (long)a,
                      system.Name,
                      Access = true
                    }).Union(removedUsers.Select(a => new
                    {
                      UserID = (long)a,
                      system.Name,
                      Access = false
                    })).OrderByDescending(a => a.Access).ToArray(), requestorId);
      }
    }


    }
}
