/*
 * Blocking wrappers over the query filter service. Each method creates and disposes its own
 * ServicesClient for QueryFiltersClient, blocks on one async call with WaitAndUnwrapException, and
 * returns the service result. Exceptions come out unwrapped.
 */
using System.Collections.Generic;
using Nito.AsyncEx.Synchronous;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class QueryFilters
	{
		public static IEnumerable<TDS_QueryFilter> List()
		{
			IEnumerable<TDS_QueryFilter> result = new TDS_QueryFilter[] {};
			using (var client = new ServicesClient<QueryFiltersClient>())
			{
				result = client.GetClient().QueryFilters_ListAsync().WaitAndUnwrapException();
			}
			return result;
		} //end List

		/// <summary>
		/// queryId is forwarded as the id for QueryFilters_GetAsync; no translation is done here.
		/// </summary>
		public static TDS_QueryFilter Get(int queryId)
		{
			TDS_QueryFilter result = new TDS_QueryFilter();
			using (var client = new ServicesClient<QueryFiltersClient>())
			{
				result = client.GetClient().QueryFilters_GetAsync(queryId).WaitAndUnwrapException();
			}
			return result;
		} //end Get

		public static TDS_QueryFilter GetNew()
		{
			TDS_QueryFilter result = new TDS_QueryFilter();
			using (var client = new ServicesClient<QueryFiltersClient>())
			{
				result = client.GetClient().QueryFilters_GetNewAsync().WaitAndUnwrapException();
			}
			return result;
		} //end GetNew

		public static TDS_QueryFilter Add(TDS_QueryFilter query)
		{
			TDS_QueryFilter result = new TDS_QueryFilter();
			using (var client = new ServicesClient<QueryFiltersClient>())
			{
				result = client.GetClient().QueryFilters_AddAsync(query).WaitAndUnwrapException();
			}
			return result;
		} //end Add

		/// <summary>
		/// Returns nested string rows in the same shape as the query field lists.
		/// </summary>
		public static IEnumerable<IEnumerable<string>> GetQueryTagList()
		{
			IEnumerable<IEnumerable<string>> result = new string[][] {};
			using (var client = new ServicesClient<QueryFiltersClient>())
			{
				result = client.GetClient().QueryFilters_GetQueryTagListAsync().WaitAndUnwrapException();
			}
			return result;
		} //end GetQueryTagList

		/// <summary>
		/// Returns nothing, but still blocks until the service finishes, so a failed action
		/// surfaces here as an exception.
		/// </summary>
		public static void ProcessAlertAction(int actionId)
		{
			using (var client = new ServicesClient<QueryFiltersClient>())
			{
				client.GetClient().QueryFilters_ProcessAlertActionAsync(actionId).WaitAndUnwrapException();
			}
		} //end ProcessAlertAction
	} //end Class
} //end Namespace
