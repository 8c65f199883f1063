using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
	/// <summary>
	/// Provides access to the User WCF services on the DORTERIX server.
	/// </summary>
	public class Users
	{
		/// <summary>
		/// Performs a count of users matching the specified criteria.
		/// </summary>
		/// <returns>The number of users.</returns>
		/// <remarks>This is based on the criteria set in the AppLogic code, not the actual UI, so there will/may be discrepencies.</remarks>
		public static async Task<int> Count()
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				return await client.GetClient().Users_CountAsync();
			}
		}

		/// <summary>
		/// Gets a user by its unique identifier.
		/// </summary>
		/// <param name="userId">The unique identifier of the user.</param>
		/// <returns>The user.</returns>
		public static async Task<User> Get(long userId)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// The long id is cast to int without a checked context, so ids above int.MaxValue
				// wrap silently to a different value.
				return await client.GetClient().Users_GetAsync((int)userId);
			}
		}
		
		/// <summary>
		/// Gets a boolean indicating if a username is already in use or not.
		/// </summary>
		/// <param name="username">The username to check.</param>
		/// <param name="userId">The id of the user the username belongs to.</param>
		/// <returns>True if the username is in use, false otherwise.</returns>
		public static async Task<bool> UsernameInUse(string username, int userId)
		{
			// userId is passed alongside the username so the service can judge the name against
			// the given user.
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				return await client.GetClient().Users_UsernameInUseAsync(username, userId);
			}
		}

		/// <summary>
		/// Gets a list of users.
		/// </summary>
		/// <returns>The list of users.</returns>
		/// <remarks>This is based on the criteria set in the AppLogic code, not the actual UI, so there will/may be discrepencies.</remarks>
		public static async Task<IEnumerable<User>> List()
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				return await client.GetClient().Users_ListAsync();
			}
		}

		/// <summary>
		/// Gets a simplified digest of a list of users.
		/// </summary>
		/// <param name="userIds">The unique identifiers of the user.</param>
		/// <returns>The list of digested users.</returns>
		public static async Task<IEnumerable<UserDigest>> Digest(IEnumerable<long> userIds)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// Unlike Get, the long ids are sent as they are, with no narrowing to int.
				return await client.GetClient().Users_DigestAsync(userIds);
			}
		}

		/// <summary>
		/// Adds a list of users.
		/// </summary>
		/// <param name="users">The users to add.</param>
		/// <returns>The added users.</returns>
		public static async Task<IEnumerable<User>> Add(IEnumerable<User> users)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// Add and Update return the service's results, which may differ from the supplied
				// users, so callers should use the returned list.
				return await client.GetClient().Users_AddAsync(users);
			}
		}

		/// <summary>
		/// Updates a set of users.
		/// </summary>
		/// <param name="users">The users to update.</param>
		/// <returns>The updated users.</returns>
		public static async Task<IEnumerable<User>> Update(IEnumerable<User> users)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				return await client.GetClient().Users_UpdateAsync(users);
			}
		}

		/// <summary>
		/// Updates the current user.
		/// </summary>
		/// <param name="user">The current user.</param>
		/// <returns>The updated user.</returns>
		public static async Task<User> UpdateSelf(User user)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// UpdateSelf takes a whole user but targets the current user on the service side,
				// separate from the bulk Update path.
				return await client.GetClient().Users_UpdateSelfAsync(user);
			}
		}

		/// <summary>
		/// Updates a user's profile picture.
		/// </summary>
		/// <param name="userId">The unique identifier of the user.</param>
		/// <param name="data">The binary data of the profile picture.</param>
		public static async Task UpdateProfilePicture(int userId, byte[] data)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// The picture bytes are sent whole in one call; there is no size check or chunking
				// here.
				await client.GetClient().Users_UpdateProfilePictureAsync(userId, data);
			}
		}

		/// <summary>
		/// Removes a user's profile picture.
		/// </summary>
		/// <param name="userId">The unique identifier of the user.</param>
		public static async Task ClearProfilePicture(int userId)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				await client.GetClient().Users_ClearProfilePictureAsync(userId);
			}
		}

		/// <summary>
		/// Recycles users. Recycled users are able to be restored by users with permission.
		/// </summary>
		/// <param name="userIds">The unique identifiers of the users to recycle.</param>
		public static async Task Recycle(IEnumerable<long> userIds)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				await client.GetClient().Users_RecycleAsync(userIds);
			}
		}

		/// <summary>
		/// Restores users from recycling.
		/// </summary>
		/// <param name="userIds">The unique identifiers of the users to restore.</param>
		public static async Task Restore(IEnumerable<long> userIds)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				await client.GetClient().Users_RestoreAsync(userIds);
			}
		}

		/// <summary>
		/// Deletes users. Unlike recycling, this cannot be restored.
		/// </summary>
		/// <param name="userIds">The unique identifiers of the users to delete.</param>
		public static async Task Delete(IEnumerable<long> userIds)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				await client.GetClient().Users_DeleteAsync(userIds);
			}
		}

		/// <summary>
		/// Imports users from a TDF.
		/// </summary>
		/// <param name="tdfId">The unique identifier of the TDF.</param>
		/// <returns>The log of the import result.</returns>
		public static async Task<TDS_ImportLog> ImportFromTDF(int tdfId, User_ImportOptions options)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// options is forwarded unchanged; the import log is the only result, so failures
				// in single rows surface through it rather than as exceptions.
				return await client.GetClient().Users_ImportFromTDFAsync(tdfId, options);
			}
		}

		/// <summary>
		/// Imports users from the configured Azure Active Directory.
		/// </summary>
		/// <param name="mappingConfig">The mapping configuration of the data sctructures used within Active Directory against TDS accounts.</param>
		/// <returns>The log of the import result.</returns>
		public static async Task<TDS_ImportLog> ImportFromAzureAD(Mapping mappingConfig)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// The mapping config is forwarded without validation on this side.
				return await client.GetClient().Users_ImportFromAzureADAsync(mappingConfig);
			}
		}

		/// <summary>
		/// This function will currently resend the given users a login email.
		/// </summary>
		/// <param name="userIds">A collection of user ids to send activations to.</param>
		public static async Task SendActivations(IEnumerable<long> userIds)
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				await client.GetClient().Users_SendActivationsAsync(userIds);
			}
		}

		/// <summary>
		/// This function will update the passwords of the user
		/// </summary>
		public static async Task UpdatePasswords()
		{
			using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
			{
				// No ids or arguments are passed; which users are affected is decided by the
				// service.
				await client.GetClient().Users_UpdatePasswordsAsync();
			}
		}

        /// <summary>
        /// This function will provide the schools within the user group the user has access to.
        /// </summary>
        public async static Task<ICollection<UserDigest>> GetUserDigestSchoolList(string userGroup)
        {
            ICollection<UserDigest> list;

            using (ServicesClient<UsersClient> client = new ServicesClient<UsersClient>())
            {
                // The group name is passed as a string with no null or empty check.
                list = await client.GetClient().Users_GetUserDigestSchoolListAsync(userGroup);
            }

            return list;
        }
    }
}
