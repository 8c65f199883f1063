using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
	/// <summary>
	/// Provides access to the User Group WCF services on the DORTERIX server.
	/// </summary>
	public class UserGroups
	{
		/// <summary>
		/// Returns a list of user groups.
		/// </summary>
		/// <returns>The list of user groups.</returns>
		public static async Task<IEnumerable<TDS_UserGroup>> List()
		{
			IEnumerable<TDS_UserGroup> result;

			// The result is awaited inside the using block and returned after it, so the client is
			// disposed only after the response has arrived.
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				result = await client.GetClient().UserGroups_ListAsync();
			}

			return result;
		}

		/// <summary>
		/// Returns a list of user groups which have been recycled.
		/// </summary>
		/// <returns>The list of recycled user groups.</returns>
		public static async Task<IEnumerable<TDS_UserGroup>> ListRecycled()
		{
			IEnumerable<TDS_UserGroup> result;

			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				result = await client.GetClient().UserGroups_ListRecycledAsync();
			}

			return result;
		}

		/// <summary>
		/// Returns a list of user group identifiers for a given user.
		/// </summary>
		/// <param name="userId">The unique identifier of the user.</param>
		/// <returns>The list of unique identifiers for user groups.</returns>
		public static async Task<IEnumerable<int>> ListIdsForUser(int userId)
		{
			IEnumerable<int> result;

			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				result = await client.GetClient().UserGroups_ListIdsForUserAsync(userId);
			}

			return result;
		}

		/// <summary>
		/// Returns a list of user groups for a user.
		/// </summary>
		/// <param name="userId">The unique identifier of the user.</param>
		/// <returns>The list of user groups for the user.</returns>
		public static async Task<IEnumerable<TDS_UserGroup>> ListForUser(int userId)
		{
			IEnumerable<TDS_UserGroup> result;

			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				result = await client.GetClient().UserGroups_ListForUserAsync(userId);
			}

			return result;
		}

		/// <summary>
		/// Gets a user group by it unique identifier.
		/// </summary>
		/// <param name="userGroupId">The unique identifier of the user group.</param>
		/// <returns>The user group.</returns>
		public static async Task<TDS_UserGroup> Get(int userGroupId)
		{
			TDS_UserGroup result;

			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				result = await client.GetClient().UserGroups_GetAsync(userGroupId);
			}

			return result;
		}

		/// <summary>
		/// Adds a set of user groups.
		/// </summary>
		/// <param name="groups">The user groups to add.</param>
		/// <returns>The user groups.</returns>
		public static async Task<IEnumerable<TDS_UserGroup>> Add(IEnumerable<TDS_UserGroup> groups)
		{
			IEnumerable<TDS_UserGroup> result;

			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				// The returned groups come from the service rather than echoing the input, so
				// callers should use them for any values the server assigns.
				result = await client.GetClient().UserGroups_AddAsync(groups);
			}

			return result;
		}

		/// <summary>
		/// Updates a set of user groups.
		/// </summary>
		/// <param name="groups">The user groups to update.</param>
		/// <returns>The user groups.</returns>
		public static async Task<IEnumerable<TDS_UserGroup>> Update(IEnumerable<TDS_UserGroup> groups)
		{
			IEnumerable<TDS_UserGroup> result;

			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				result = await client.GetClient().UserGroups_UpdateAsync(groups);
			}

			return result;
		}

		/// <summary>
		/// Recycles a user group by it unique identifier. Recycled user groups are able to be retrieved and restored by users with permission.
		/// </summary>
		/// <param name="userGroupId">The unique identifier of the user group.</param>
		public static async Task Recycle(int userGroupId)
		{
			// Recycle takes a single id while RestoreAll and DeleteAll take arrays; there is no
			// bulk recycle on this wrapper.
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				await client.GetClient().UserGroups_RecycleAsync(userGroupId);
			}
		}

		/// <summary>
		/// Restores a user group that has been recycled.
		/// </summary>
		/// <param name="userGroupId">The unique identifier of the group to restore.</param>
		public static async Task Restore(int userGroupId)
		{
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				await client.GetClient().UserGroups_RestoreAsync(userGroupId);
			}
		}

		/// <summary>
		/// Restores a set of user groups that have been recycled.
		/// </summary>
		/// <param name="userGroupIds">The unique identifiers for the groups to restore.</param>
		public static async Task RestoreAll(int[] userGroupIds)
		{
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				// An empty array is passed through unchanged; no local check guards against it.
				await client.GetClient().UserGroups_RestoreAllAsync(userGroupIds);
			}
		}

		/// <summary>
		/// Deletes a user group. Unlike recycling, this cannot be restored.
		/// </summary>
		/// <param name="userGroupId">The unique identifier of the group to delete.</param>
		public static async Task Delete(int userGroupId)
		{
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				await client.GetClient().UserGroups_DeleteAsync(userGroupId);
			}
		}

		/// <summary>
		/// Deletes a set of user groups.
		/// </summary>
		/// <param name="userGroupIds">The unique identifiers of the groups to delete.</param>
		public static async Task DeleteAll(int[] userGroupIds)
		{
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				await client.GetClient().UserGroups_DeleteAllAsync(userGroupIds);
			}
		}

		/// <summary>
		/// Assigns a user to a set of user groups.
		/// </summary>
		/// <param name="userId">The unique identifier of the user.</param>
		/// <param name="userGroupIds">The unique identifiers of the user groups.</param>
		public static async Task AssignUserTo(int userId, int[] userGroupIds)
		{
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				await client.GetClient().UserGroups_AssignUserToAsync(userId, userGroupIds);
			}
		}

		/// <summary>
		/// Assigns multiple users to a set of user groups.
		/// </summary>
		/// <param name="userGroupIds">The dictionary of users and their associated user group unique identifiers.</param>
		public static async Task BulkAssignUserTo(Dictionary<int, int[]> userGroupIds)
		{
			using (ServicesClient<UserGroupsClient> client = new ServicesClient<UserGroupsClient>())
			{
				// The service takes string keys, so each user id is converted with ToString;
				// duplicate user ids cannot occur because the source dictionary keys are unique.
				await client.GetClient().UserGroups_BulkAssignUserToAsync(userGroupIds.ToDictionary(a => a.Key.ToString(), b => (IEnumerable<int>)b.Value));
			}
		}
	}
}
