using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
	/// <summary>
	/// Provides access to the User Role WCF services on the DORTERIX server.
	/// </summary>
	public class UserRoles
	{
		/// <summary>
		/// Returns a count of user roles.
		/// </summary>
		/// <returns>The count of user roles.</returns>
		public static async Task<int> Count()
		{
			// The initial zero is always overwritten by the awaited count unless the call throws,
			// in which case the exception propagates and zero is never returned.
			int result = 0;
			using (ServicesClient<UserRolesClient> client = new ServicesClient<UserRolesClient>())
			{
				result = await client.GetClient().UserRoles_CountAsync();
			}
			return result;
		}

		/// <summary>
		/// Returns a list of user roles.
		/// </summary>
		/// <returns>The list of user roles.</returns>
		public static async Task<IEnumerable<UserRole>> List()
		{
			IEnumerable<UserRole> result;
			using (ServicesClient<UserRolesClient> client = new ServicesClient<UserRolesClient>())
			{
				result = await client.GetClient().UserRoles_ListAsync();
			}
			return result;
		}

		/// <summary>
		/// Updates the supplied user role.
		/// </summary>
		/// <param name="role">The user role to update.</param>
		/// <returns>The updated user role.</returns>
		public static async Task<UserRole> Update(UserRole role)
		{
			UserRole result;
			using (ServicesClient<UserRolesClient> client = new ServicesClient<UserRolesClient>())
			{
				// The returned role is the service's copy and should replace the caller's
				// instance.
				result = await client.GetClient().UserRoles_UpdateAsync(role);
			}
			return result;
		}
	}
}
