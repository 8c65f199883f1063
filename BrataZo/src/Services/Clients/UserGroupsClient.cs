// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Groups are added and updated in batches. Membership is set either for one user or in bulk,
    /// and deletion, recycling and restoring come in single and batch forms.
    /// </summary>
    public class UserGroupsClient : ServiceClientBase
    {
        public UserGroupsClient() : base("UserGroups") { }

        public Task<ICollection<TDS_UserGroup>> UserGroups_AddAsync(IEnumerable<TDS_UserGroup> groups) => Call<ICollection<TDS_UserGroup>>(new { groups });
        /// <summary>
        /// Assigns one user to several groups in one call. An empty userGroupIds sequence is still
        /// sent as an object property.
        /// </summary>
        public Task UserGroups_AssignUserToAsync(int userId, IEnumerable<int> userGroupIds) => Call(new { userId, userGroupIds });
        /// <summary>
        /// The property is named userGroupIds even though it holds the whole dictionary. Each
        /// string key maps to a sequence of group ids, and the dictionary is placed by reference,
        /// not copied.
        /// </summary>
        public Task UserGroups_BulkAssignUserToAsync(Dictionary<string, IEnumerable<int>> userGroupIds) => Call(new { userGroupIds });
        public Task UserGroups_DeleteAllAsync(IEnumerable<int> userGroupIds) => Call(new { userGroupIds });
        public Task UserGroups_DeleteAsync(int userGroupId) => Call(new { userGroupId });
        public Task<TDS_UserGroup> UserGroups_GetAsync(int userGroupId) => Call<TDS_UserGroup>(new { userGroupId });
        public Task<ICollection<TDS_UserGroup>> UserGroups_ListAsync() => Call<ICollection<TDS_UserGroup>>(null);
        public Task<ICollection<TDS_UserGroup>> UserGroups_ListForUserAsync(int userId) => Call<ICollection<TDS_UserGroup>>(new { userId });
        /// <summary>
        /// Returns only the int ids, where ListForUserAsync returns full groups.
        /// </summary>
        public Task<ICollection<int>> UserGroups_ListIdsForUserAsync(int userId) => Call<ICollection<int>>(new { userId });
        public Task<ICollection<TDS_UserGroup>> UserGroups_ListRecycledAsync() => Call<ICollection<TDS_UserGroup>>(null);
        public Task UserGroups_RecycleAsync(int userGroupId) => Call(new { userGroupId });
        public Task UserGroups_RestoreAllAsync(IEnumerable<int> userGroupIds) => Call(new { userGroupIds });
        public Task UserGroups_RestoreAsync(int userGroupId) => Call(new { userGroupId });
        public Task<ICollection<TDS_UserGroup>> UserGroups_UpdateAsync(IEnumerable<TDS_UserGroup> groups) => Call<ICollection<TDS_UserGroup>>(new { groups });
    }
}
