/*
 * Asynchronous wrappers over the product subscription service. Each method opens its own
 * ServicesClient for ProductSubscriptionsClient, awaits one call through GetClient(), and returns
 * what the service sends back. No state is kept between calls, so the methods can run in any order
 * and each one creates and disposes its own client. The await sits inside the using block, so the
 * client is disposed only after the call has finished or thrown. A service exception reaches the
 * caller unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nito.AsyncEx;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class ProductSubscriptions
	{
		public static async Task<int> Count()
		{
			int result = 0;
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				result = await client.GetClient().ProductSubscriptions_CountAsync();
			}
			return result;
		} //end Count

		public static async Task<IEnumerable<TDS_ProductSubscription>> List()
		{
			IEnumerable<TDS_ProductSubscription> result;
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				result = await client.GetClient().ProductSubscriptions_ListAllAsync();
			}
			return result;
		} //end List

		/// <summary>
		/// Which subscriptions count as expiring is decided by the service; this method adds no
		/// date or filter logic of its own.
		/// </summary>
		public static async Task<IEnumerable<TDS_ProductSubscription>> Expiring()
		{
			IEnumerable<TDS_ProductSubscription> result;
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				result = await client.GetClient().ProductSubscriptions_ExpiringAsync();
			}
			return result;
		} //end Expiring

		/// <summary>
		/// productSubscriptionId is forwarded without any check, so the service decides what an
		/// unknown or zero id returns.
		/// </summary>
		public static async Task<TDS_ProductSubscription> Get(int productSubscriptionId)
		{
			TDS_ProductSubscription result = new TDS_ProductSubscription();
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				result = await client.GetClient().ProductSubscriptions_GetAsync(productSubscriptionId);
			}
			return result;
		} //end Get

		/// <summary>
		/// Returns the subscription the service builds for clientSystemId; nothing on this side
		/// stores it.
		/// </summary>
		public static async Task<TDS_ProductSubscription> New(int clientSystemId)
		{
			TDS_ProductSubscription result = new TDS_ProductSubscription();
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				result = await client.GetClient().ProductSubscriptions_NewAsync(clientSystemId);
			}
			return result;
		} //end New

		/// <summary>
		/// Sends the whole collection in one request and returns the service's collection rather
		/// than the input. Values set by the service reach the caller only through the returned
		/// collection.
		/// </summary>
		public static async Task<IEnumerable<TDS_ProductSubscription>> Add(IEnumerable<TDS_ProductSubscription> productSubscriptions)
		{
			IEnumerable<TDS_ProductSubscription> result;
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				result = await client.GetClient().ProductSubscriptions_AddAsync(productSubscriptions);
			}
			return result;
		} //end Add

		/// <summary>
		/// Works like Add: one request for the whole collection, and the result is the service's
		/// returned collection.
		/// </summary>
		public static async Task<IEnumerable<TDS_ProductSubscription>> Update(IEnumerable<TDS_ProductSubscription> productSubscriptions)
		{
			IEnumerable<TDS_ProductSubscription> result;
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				result = await client.GetClient().ProductSubscriptions_UpdateAsync(productSubscriptions);
			}
			return result;
		} //end Update

		/// <summary>
		/// Recycle and Restore each act on a single id, while RestoreAll and DeleteAll send the
		/// entire id array in one call instead of looping here.
		/// </summary>
		public static async Task Recycle(int productSubscriptionId)
		{
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				await client.GetClient().ProductSubscriptions_RecycleAsync(productSubscriptionId);
			}
		} //end Recycle

		public static async Task Restore(int productSubscriptionId)
		{
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				await client.GetClient().ProductSubscriptions_RestoreAsync(productSubscriptionId);
			}
		} //end Restore
		
		public static async Task RestoreAll(int[] productSubscriptionIds)
		{
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				await client.GetClient().ProductSubscriptions_RestoreAllAsync(productSubscriptionIds);
			}
		} //end RestoreAll

		/// <summary>
		/// Delete is its own service operation, separate from Recycle.
		/// </summary>
		public static async Task Delete(int productSubscriptionId)
		{
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				await client.GetClient().ProductSubscriptions_DeleteAsync(productSubscriptionId);
			}
		} //end Delete

		public static async Task DeleteAll(int[] productSubscriptionIds)
		{
			using (var client = new ServicesClient<ProductSubscriptionsClient>())
			{
				await client.GetClient().ProductSubscriptions_DeleteAllAsync(productSubscriptionIds);
			}
		} //end DeleteAll
	} //end Class
} //end Namespace
