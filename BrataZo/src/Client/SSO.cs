/*
 * Static async wrappers around SSOClient handle SAML identity-provider records: count, full and
 * paged lists, get, new, add, update and delete. Each method opens its own
 * ServicesClient<SSOClient>, awaits one call through GetClient() and disposes the client before
 * returning. The class holds no fields, so calls share no state.
 */
using System.Linq;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class SSO
	{
		public static async Task<int> SAMLIPDCount()
		{
			int count = 0;

			using (var client = new ServicesClient<SSOClient>())
			{
				count = await client.GetClient().SSO_SAMLIPDCountAsync();
			}

			return count;
		}

		public static async Task<ICollection<TDS_SAMLIdentityProvider>> SAMLIPDList()
		{
			// The empty initializer is overwritten by the awaited result or bypassed by an
			// exception, so it never stands in for a failed call.
			ICollection<TDS_SAMLIdentityProvider> ret = [];

			using (var client = new ServicesClient<SSOClient>())
			{
				ret = await client.GetClient().SSO_SAMLIPDListAsync();
			}

			return ret;
		}

		public static async Task<ICollection<TDS_SAMLIdentityProvider>> SAMLIPDPagedList(int pageIndex, int pageSize)
		{
			ICollection<TDS_SAMLIdentityProvider> ret = [];

			using (var client = new ServicesClient<SSOClient>())
			{
				ret = await client.GetClient().SSO_SAMLIPDPagedListAsync(pageIndex, pageSize);
			}

			return ret;
		}

		public static async Task<TDS_SAMLIdentityProvider> SAMLIPDGet(int id)
		{
			TDS_SAMLIdentityProvider ret;

			using (var client = new ServicesClient<SSOClient>())
			{
				ret = await client.GetClient().SSO_SAMLIPDGetAsync(id);
			}

			return ret;
		}

		public static async Task<TDS_SAMLIdentityProvider> SAMLIPDNew()
		{
			TDS_SAMLIdentityProvider ret;

			using (var client = new ServicesClient<SSOClient>())
			{
				ret = await client.GetClient().SSO_SAMLIPDNewAsync();
			}

			return ret;
		}

		public static async Task<ICollection<TDS_SAMLIdentityProvider>> SAMLIPDAdd(ICollection<TDS_SAMLIdentityProvider> samlIdentityProviders)
		{
			ICollection<TDS_SAMLIdentityProvider> ret = [];

			using (var client = new ServicesClient<SSOClient>())
			{
				// ToArray copies the incoming collection into an array for the call; a null
				// argument makes ToArray throw ArgumentNullException before the service call runs.
				ret = await client.GetClient().SSO_SAMLIPDAddAsync(samlIdentityProviders.ToArray());
			}

			return ret;
		}

		public static async Task<ICollection<TDS_SAMLIdentityProvider>> SAMLIPDUpdate(ICollection<TDS_SAMLIdentityProvider> samlIdentityProviders)
		{
			ICollection<TDS_SAMLIdentityProvider> ret = [];

			using (var client = new ServicesClient<SSOClient>())
			{
				// Same array copy as SAMLIPDAdd, and the service's returned collection is handed
				// back rather than the input.
				ret = await client.GetClient().SSO_SAMLIPDUpdateAsync(samlIdentityProviders.ToArray());
			}

			return ret;
		}

		/// <summary>
		/// Removes one provider by id, unlike the SIF deletes that take a list of ids.
		/// </summary>
		public static async Task SAMLIPDDelete(int id)
		{
			using (var client = new ServicesClient<SSOClient>())
			{
				await client.GetClient().SSO_SAMLIPDDeleteAsync(id);
			}
		}
	}
}
