/*
 * Blocking wrappers over the query service. Each method opens a short-lived ServicesClient for
 * QueriesClient, waits on one async call with WaitAndUnwrapException, and disposes the client
 * before returning. WaitAndUnwrapException rethrows the task's own exception rather than an
 * AggregateException, so callers see the service error directly.
 */
using System.Collections.Generic;
using Nito.AsyncEx.Synchronous;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class Queries
	{
		public static IEnumerable<TDS_Query> List()
		{
			IEnumerable<TDS_Query> result = new TDS_Query[] {};
			using (var client = new ServicesClient<QueriesClient>())
			{
				result = client.GetClient().Queries_ListAsync().WaitAndUnwrapException();
			}
			return result;
		} //end List

		public static TDS_Query Get(int queryId)
		{
			TDS_Query result = new TDS_Query();
			using (var client = new ServicesClient<QueriesClient>())
			{
				result = client.GetClient().Queries_GetAsync(queryId).WaitAndUnwrapException();
			}
			return result;
		} //end Get

		/// <summary>
		/// Gets a blank query from the service; Add below returns the service's copy of the saved
		/// query, not the object passed in.
		/// </summary>
		public static TDS_Query GetNew()
		{
			TDS_Query result = new TDS_Query();
			using (var client = new ServicesClient<QueriesClient>())
			{
				result = client.GetClient().Queries_GetNewAsync().WaitAndUnwrapException();
			}
			return result;
		} //end GetNew

		public static TDS_Query Add(TDS_Query query)
		{
			TDS_Query result = new TDS_Query();
			using (var client = new ServicesClient<QueriesClient>())
			{
				result = client.GetClient().Queries_AddAsync(query).WaitAndUnwrapException();
			}
			return result;
		} //end Add
	} //end Class
} //end Namespace
