/*
 * Blocking lookups against the query field service. Each one uses its own ServicesClient and
 * WaitAndUnwrapException, so the calling thread waits and service errors surface unwrapped.
 */
using System.Collections.Generic;
using Nito.AsyncEx.Synchronous;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class QueryFields
	{
		public static TDS_QueryField Get(int queryFieldId)
		{
			TDS_QueryField result = new TDS_QueryField();
			using (var client = new ServicesClient<QueryFieldsClient>())
			{
				result = client.GetClient().QueryFields_GetAsync(queryFieldId).WaitAndUnwrapException();
			}
			return result;
		} //end Get

		/// <summary>
		/// Returns rows of strings for dataTypeId, with one inner sequence per row; what each
		/// position means is set by the service.
		/// </summary>
		public static IEnumerable<IEnumerable<string>> GetOperationList(int dataTypeId)
		{
			IEnumerable<IEnumerable<string>> result = new string[][] {};
			using (var client = new ServicesClient<QueryFieldsClient>())
			{
				result = client.GetClient().QueryFields_GetOperationListAsync(dataTypeId).WaitAndUnwrapException();
			}
			return result;
		} //end GetOperationList
		
		/// <summary>
		/// Has the same nested-string shape as GetOperationList, but takes no argument.
		/// </summary>
		public static IEnumerable<IEnumerable<string>> GetLogicList()
		{
			IEnumerable<IEnumerable<string>> result = new string[][] {};
			using (var client = new ServicesClient<QueryFieldsClient>())
			{
				result = client.GetClient().QueryFields_GetLogicListAsync().WaitAndUnwrapException();
			}
			return result;
		} //end GetLogicList
	} //end Class
} //end Namespace
