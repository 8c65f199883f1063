/*
 * Asynchronous wrappers over the school resource service. Each method creates a ServicesClient for
 * SchoolResourcesClient, awaits one call, and returns the service's result after the client is
 * disposed. Nothing is cached, so repeated calls always reach the service. Plain and "Details"
 * variants of lookup are separate service operations, and resources can be looked up by id or by
 * name.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class SchoolResources
	{
		public static async Task<IEnumerable<TDS_SchoolResource>> List()
		{
			IEnumerable<TDS_SchoolResource> result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_ListAsync();
			}
			return result;
		} //end List

		/// <summary>
		/// Lists recycled resources; List above returns the ones not in the recycled set, as chosen
		/// by the service.
		/// </summary>
		public static async Task<IEnumerable<TDS_SchoolResource>> ListRecycled()
		{
			IEnumerable<TDS_SchoolResource> result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_ListRecycledAsync();
			}
			return result;
		} //end ListRecycled

		public static async Task<TDS_SchoolResource> Get(int resourceId)
		{
			TDS_SchoolResource result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_GetAsync(resourceId);
			}
			return result;
		} //end Get

		/// <summary>
		/// Uses a separate service operation from Get for the same id; what extra data it carries
		/// is set by the service.
		/// </summary>
		public static async Task<TDS_SchoolResource> GetDetails(int resourceId)
		{
			TDS_SchoolResource result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_GetDetailsAsync(resourceId);
			}
			return result;
		} //end GetDetails

		/// <summary>
		/// resourceName is passed exactly as given, so matching rules such as case handling belong
		/// to the service.
		/// </summary>
		public static async Task<TDS_SchoolResource> Find(string resourceName)
		{
			TDS_SchoolResource result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_FindAsync(resourceName);
			}
			return result;
		} //end Find

		public static async Task<TDS_SchoolResource> FindDetails(string resourceName)
		{
			TDS_SchoolResource result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_FindDetailsAsync(resourceName);
			}
			return result;
		} //end FindDetails

		/// <summary>
		/// Takes no input and returns a new resource built by the service; nothing here saves it.
		/// </summary>
		public static async Task<TDS_SchoolResource> AddNew ()
		{
			TDS_SchoolResource result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_AddNewAsync();
			}
			return result;
		} //end AddNew

		/// <summary>
		/// Sends the collection in one request and returns the service's collection, which carries
		/// any values the service filled in.
		/// </summary>
		public static async Task<IEnumerable<TDS_SchoolResource>> Add(IEnumerable<TDS_SchoolResource> resources)
		{
			IEnumerable<TDS_SchoolResource> result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_AddAsync(resources);
			}
			return result;
		} //end Add

		public static async Task<IEnumerable<TDS_SchoolResource>> Update(IEnumerable<TDS_SchoolResource> resources)
		{
			IEnumerable<TDS_SchoolResource> result;
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				result = await client.GetClient().SchoolResources_UpdateAsync(resources);
			}
			return result;
		} //end Update

		/// <summary>
		/// Recycle, Restore and Delete each act on one resourceId; this class has no batch version
		/// of them.
		/// </summary>
		public static async Task Recycle(int resourceId)
		{
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				await client.GetClient().SchoolResources_RecycleAsync(resourceId);
			}
		} //end Recycle

		public static async Task Restore(int resourceId)
		{
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				await client.GetClient().SchoolResources_RestoreAsync(resourceId);
			}
		} //end Restore

		public static async Task Delete(int resourceId)
		{
			using (var client = new ServicesClient<SchoolResourcesClient>())
			{
				await client.GetClient().SchoolResources_DeleteAsync(resourceId);
			}
		} //end Delete
	} //end Class
} //end Namespace
