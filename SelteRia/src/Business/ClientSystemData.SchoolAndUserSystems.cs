using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class ClientSystemData
    {
        /// <summary>
        /// The Client System ID list of a school
        /// <para/>this also checks if the school does not have an admin and checks if requester has access to the school
        /// </summary>
        /// <param name="schoolId">School ID to get client system ids</param>
        /// <param name="requestorId">ID of user requesting action</param>
        public async static Task<IEnumerable<Int32>> GetClientSystemIdsOfSchool(Int32 schoolId, Int32 clientSystemId, Int32 requestorId)
        {
            // The access check runs before any query, so no data is read for a school the
            // requestor may not see.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            Int32[]? schoolClientIds = null;

            using var tdsContext = new DBData.Primary.TDSContext();

            // Recycled client systems are left out; a school with none gives an empty array.
            schoolClientIds = await tdsContext.ClientSystems
                .Where(a => a.SchoolID == schoolId && a.RecycledOn == null)
                .Select(a => a.ID)
                .ToArrayAsync();

            return schoolClientIds;
        }

        /// <summary>
        /// Get list of client system version of a front end client system
        /// <para/>this also checks if the school does not have an admin and checks if requester has access to the school
        /// </summary>
        /// <param name="schoolId">the school ID</param>
        /// <param name="requestorId">the ID of user requesting the action</param>
        /// <param name="pageIndex">the page index to skip to, null to get all list</param>
        /// <param name="pageSize">the amount of item to receive, null to get all list</param>
        public async static Task<IEnumerable<Model.ClientSystemVersion>?> GetClientSystemVersionOfClientSystem(int schoolId, int requestorId, Int32? pageIndex, Int32? pageSize)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            IEnumerable<Model.ClientSystemVersion>? clientSystemVersions = null;

            Boolean userCanViewAllSchool = await AuthenticationData.CheckHasAdmin(requestorId) ? true : await AuthenticationData.CheckHasSupport(requestorId);

            using var tdsContext = new DBData.Primary.TDSContext();

            var queryResult = tdsContext.ClientSystems
                .Join(tdsContext.ClientSystemVersions, a => a.ID, b => b.ClientSystemID, (a, b) => new
                {
                    client = a,
                    version = b,
                })
                .Where(a => (a.client.SchoolID == schoolId || a.client.SchoolID == 0) && a.client.RecycledOn == null && a.version.RecycledOn == null && a.client.ID != 1)
                .Select(a => a.version);

            // Paging applies only when both values are given, and otherwise the whole list is
            // returned. For example, pageIndex 2 and pageSize 10 skip 20 rows and return the next
            // 10.
            if (pageIndex != null && pageSize != null)
                queryResult = queryResult.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);

            clientSystemVersions = await queryResult.Select(a => new Model.ClientSystemVersion(a)).ToArrayAsync();

            return clientSystemVersions;
        }


        /// <summary>
        /// Get a dictionary of school ID and their respective list of client system ids
        /// <para/>this also checks if the school does not have an admin and checks if requester has access to the school
        /// </summary>
        /// <param name="schoolId">the ID of schools, received from EdFi common function</param>
        /// <param name="requestorId">the ID of user requesting an action</param>
        /// <exception cref="Exception">requested method failed</exception>
        public async static Task<Dictionary<Int32, IEnumerable<Int32>>> GetClientSystemIdsOfSchools(Int32 schoolId, Int32[] clientSystemIds, Int32 requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            Dictionary<Int32, IEnumerable<Int32>>? schoolClientSystems = null;

            using var tdsContext = new DBData.Primary.TDSContext();

            schoolClientSystems = tdsContext.ClientSystems
                .Where(a => a.RecycledOn == null && a.SchoolID != 0 && a.ID != 1 && clientSystemIds.Contains(a.ID))
                .Select(a => new
                {
                    schoolId = a.SchoolID,
                    systemId = a.ID,
                })
                .GroupBy(a => a.schoolId)
                .ToDictionary(a => a.Key, a => a.Select(b => b.systemId));

            // Access is checked again for every other school that owns one of the requested ids,
            // so a result holding another school's systems is returned only if each of those
            // checks passes; schoolId is skipped because it was checked at the start.
            foreach (Int32 resultSchoolId in schoolClientSystems.Keys)
            {
                if (resultSchoolId != schoolId)
                    await DataAccessSecurity.CheckSchoolAccess(resultSchoolId, requestorId);
            }

            return schoolClientSystems;
        }

        /// <summary>
        /// Get the front end system component of a user
        /// <para/>this also checks if the school does not have an admin and checks if requester has access to the user
        /// </summary>
        /// <param name="userId">the ID of user that has the front end client system</param>
        /// <param name="requestorId">the ID of user requesting the action</param>
        /// <exception cref="Exception">requested method failed</exception>
        public async static Task<Model.ClientSystem[]> GetFrontEndSystemOfUser(Int32 userId, Int32 requestorId)
        {
            List<Model.ClientSystem> clientSystemList = new List<Model.ClientSystem>();

            // The requestor's admin flag is read once and passed to every ClientSystem built
            // below.
            Boolean UserHasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            await DataAccessSecurity.CheckUserAccess(userId, requestorId);

            using (var tdsContext = new DBData.Primary.TDSContext())
            {
                var clientSystemQueryUsingSystemAccess = tdsContext.UserSystemAccesses
                    .Where(a => a.UserID.Equals(userId) && a.RecycledOn == null)
                    .Select(a => a.System);

                var clientSystemQueryUsingRoleMemberhip = tdsContext.UserRole_Memberships
                    .Join(tdsContext.UserRole_Apps, a => a.UserRoleID, b => b.UserRoleID, (a, b) => new
                    {
                        membership = a,
                        app = b
                    })
                    .Where(a => a.membership.UserID.Equals(userId))
                    .Select(a => a.app.ClientSystem);

                // Union removes duplicates, so a system reached both through direct access and
                // through a role appears once.
                var finalQuery = clientSystemQueryUsingSystemAccess.Union(clientSystemQueryUsingRoleMemberhip);

                var clientSystems = await finalQuery.ToArrayAsync();

                foreach (var cs in clientSystems)
                {
                    clientSystemList.Add(new Model.ClientSystem(cs, UserHasAdmin));
                }
            }

            return clientSystemList.ToArray();
        }

        /// <summary>
        /// Every client system that is not recycled, the Administration Console (1) among them, as the Salesforce sync
        /// matches subscriptions to them by name
        /// </summary>
        public static async Task<IEnumerable<Model.ClientSystem>> GetClientSystemList()
        {
            using var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, editTracking: false);
            return await ctx.ClientSystems.Where(a => !a.RecycledOn.HasValue).OrderBy(a => a.Order).Select(Model.ClientSystem.Projection).ToArrayAsync();
        }
    }
}
