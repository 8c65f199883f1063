using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
	/// <summary>
	/// Provides access to the User Set WCF services on the DORTERIX server.
	/// </summary>
	public class UserSets
	{
		/// <summary>
		/// Gets a list of users in a set.
		/// </summary>
		/// <param name="setId">The id of the set.</param>
		/// <returns>The list of users in the set.</returns>
		public static async Task<IEnumerable<User>> GetUserSet(Guid setId)
		{
			// Set ids are Guids, unlike the integer ids used by the other entities in this
			// adapter.
			using (ServicesClient<UserSetsClient> client = new ServicesClient<UserSetsClient>())
			{
				return await client.GetClient().UserSets_GetUserSetAsync(setId);
			}
		}

		/// <summary>
		/// Gets the requestor of a set as a user.
		/// </summary>
		/// <param name="setId">The id of the set.</param>
		/// <returns>The user who requested the set be made..</returns>
		public static async Task<User> GetUserSetRequestor(Guid setId)
		{
			using (ServicesClient<UserSetsClient> client = new ServicesClient<UserSetsClient>())
			{
				return await client.GetClient().UserSets_GetUserSetRequestorAsync(setId);
			}
		}

		/// <summary>
		/// Provides a response to a set after the receiver has accepted or denied ownership.
		/// </summary>
		/// <param name="setId">The id of the set.</param>
		/// <param name="response">True if developer accepts the set, false if denied.</param>
		public static async Task ActionUserSet(Guid setId, bool response)
		{
			using (ServicesClient<UserSetsClient> client = new ServicesClient<UserSetsClient>())
			{
				// response is true to accept the set and false to deny it; the call returns
				// nothing, so any outcome beyond success surfaces only as an exception.
				await client.GetClient().UserSets_ActionUserSetAsync(setId, response);
			}
		}
	}
}
