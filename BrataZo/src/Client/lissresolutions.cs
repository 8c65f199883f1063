/*
 * Wraps the resolution-rule operations for a LISS consumption: listing, deleting a rule by its
 * long id, and batch updating. Each call uses its own ServicesClient for LISSResolutionsClient. It
 * returns from inside the using block, which still disposes the client after the await.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class LISSResolutions
    {
        public static async Task<IEnumerable<LISSResolutionRule>> LISSResolutionRuleList(int lissConsumptionId)
        {
            using (var client = new ServicesClient<LISSResolutionsClient>())
            {
                return await client.GetClient().LISSResolutions_LISSResolutionRuleListAsync(lissConsumptionId);
            }
        }
        public static async Task LISSResolutionRuleDelete(long id)
        {
            using (var client = new ServicesClient<LISSResolutionsClient>())
            {
                await client.GetClient().LISSResolutions_LISSResolutionRuleDeleteAsync(id);
            }
        }
        /// <summary>
        /// The consumption id travels separately from the rules. The returned sequence is the
        /// service's result, not the input items.
        /// </summary>
        public static async Task<IEnumerable<LISSResolutionRule>> LISSResolutionRuleUpdate(int consumptionId, IEnumerable<LISSResolutionRule> items)
        {
            using (var client = new ServicesClient<LISSResolutionsClient>())
            {
                return await client.GetClient().LISSResolutions_LISSResolutionRuleUpdateAsync(consumptionId, items);
            }
        }
    }
}
