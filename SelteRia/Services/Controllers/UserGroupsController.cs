/*
 * Exposes user-group operations as controller actions that each read named arguments from the JSON
 * request body and pass them, with RequestorId, to UserGroupData. Each task is returned as is, so
 * results and exceptions come straight from the data call. Actions without a body use SchoolId to
 * scope the list.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class UserGroupsController : ServiceController
    {
        /// <summary>
        /// Unlike Update, Add also passes SchoolId; both read the same "groups" array and pass null
        /// for the two middle arguments.
        /// </summary>
        public Task<IEnumerable<TDS_UserGroup>> Add([FromBody] JObject body) => UserGroupData.AddUserGroups(body.Arg<TDS_UserGroup[]>("groups"), SchoolId, null, null, RequestorId);

        public Task<IEnumerable<TDS_UserGroup>> Update([FromBody] JObject body) => UserGroupData.UpdateUserGroups(body.Arg<TDS_UserGroup[]>("groups"), null, null, RequestorId);

        public Task<TDS_UserGroup> Get([FromBody] JObject body) => UserGroupData.GetUserGroup(body.Arg<int>("userGroupId"), RequestorId);

        /// <summary>
        /// List and ListRecycled make the same call and differ only in the boolean: true here,
        /// false for ListRecycled.
        /// </summary>
        public Task<IEnumerable<TDS_UserGroup>> List() => UserGroupData.GetUserGroupList(SchoolId, true, RequestorId);

        public Task<IEnumerable<TDS_UserGroup>> ListRecycled() => UserGroupData.GetUserGroupList(SchoolId, false, RequestorId);

        public Task<IEnumerable<TDS_UserGroup>> ListForUser([FromBody] JObject body) => UserGroupData.GetUserMemberUserGroups(body.Arg<int>("userId"), RequestorId);

        public Task<IEnumerable<int>> ListIdsForUser([FromBody] JObject body) => UserGroupData.GetUserMemberUserGroupIds(body.Arg<int>("userId"), RequestorId);

        /// <summary>
        /// The user's groups become the ones given (memberships of others are removed).
        /// </summary>
        public Task AssignUserTo([FromBody] JObject body) => UserGroupData.SetUserMemberUserGroupIds(body.Arg<int>("userId"), body.Arg<int[]>("userGroupIds"), RequestorId);

        /// <summary>
        /// The "userGroupIds" key here must hold a map from int to int arrays, while AssignUserTo,
        /// RestoreAll and DeleteAll read a plain int array under that key.
        /// </summary>
        public Task BulkAssignUserTo([FromBody] JObject body) => UserGroupData.SetUserMemberUserGroupIds(body.Arg<Dictionary<int, int[]>>("userGroupIds"), RequestorId);

        public Task Recycle([FromBody] JObject body) => UserGroupData.RecycleUserGroup(body.Arg<int>("userGroupId"), RequestorId);

        public Task Restore([FromBody] JObject body) => UserGroupData.RestoreUserGroup(body.Arg<int>("userGroupId"), RequestorId);

        /// <summary>
        /// RestoreAll and DeleteAll read an array under "userGroupIds" instead of a single
        /// "userGroupId".
        /// </summary>
        public Task RestoreAll([FromBody] JObject body) => UserGroupData.RestoreUserGroups(body.Arg<int[]>("userGroupIds"), RequestorId);

        public Task Delete([FromBody] JObject body) => UserGroupData.DeleteUserGroup(body.Arg<int>("userGroupId"), RequestorId);

        public Task DeleteAll([FromBody] JObject body) => UserGroupData.DeleteUserGroups(body.Arg<int[]>("userGroupIds"), RequestorId);
    }
}
