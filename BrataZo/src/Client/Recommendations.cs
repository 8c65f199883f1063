/*
 * Awaits the service's school recommendations through a short-lived ServicesClient and returns
 * them as given.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nito.AsyncEx;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class Recommendations
	{
		public static async Task<IEnumerable<BaseRecommendation>> GetSchoolRecommendations()
		{
			IEnumerable<BaseRecommendation> result;
			using (var client = new ServicesClient<RecommendationsClient>())
			{
				result = await client.GetClient().Recommendations_GetSchoolRecommendationsAsync();
			}
			return result;
		} //end GetSchoolRecommendations
	} //end Class
} //end Namespace
